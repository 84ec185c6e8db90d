/*
 * Calls the core's terms, device information and virtual meter services directly against the
 * portal server, without the phone. Each call waits through PortalFixture.Wait on the service's
 * callback. Accounts and devices are made with PortalFixture's NewAccount, Login and AddDevice.
 * Besides successful calls, each service is checked with wrong credentials or unknown input to pin
 * which ServerCallbackEnum it reports.
 */
using belbeNex.Containers;
using belbeNex.Enumerations;
using belbeNex.Events;
using belbeNex.Services;
using Xunit;

namespace belbeNex.Tests
{
    /// <summary>
    /// The core's existing services against the stand-in portal server.
    /// </summary>
    public class PortalServicesTests
    {
        [Fact]
        public void TermsAreAcceptedOncePerAccount()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            var api = new TermsAndConditionsApi { Username = user, Password = pwd };

            // The terms URL carries the two-letter language and the branding as query parameters.
            var info = PortalFixture.Wait<ApiEventArgs<TermsAndConditionsInfos>>(done => { api.GetTermsAndConditionsCallback += (s, e) => done(e); api.GetTermsAndConditionsInfo("brand"); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, info.State);
            Assert.False(info.Result.IsAccepted);
            Assert.Contains("lang=" + TermsAndConditionsApi.TwoLetterLanguageName() + "&branding=brand", info.Result.TermsUrl);

            var accepted = PortalFixture.Wait<ApiEventArgs<bool>>(done => { api.AcceptTermsAndConditionsCallback += (s, e) => done(e); api.AcceptTermsAndConditions(); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, accepted.State);
            Assert.True(accepted.Result);

            // Assigning with = replaces the handlers added so far, so only this wait's handler
            // runs on the second callback.
            var again = PortalFixture.Wait<ApiEventArgs<TermsAndConditionsInfos>>(done => { api.GetTermsAndConditionsCallback = (s, e) => done(e); api.GetTermsAndConditionsInfo(""); });
            Assert.True(again.Result.IsAccepted);
        }

        [Fact]
        public void TermsWithWrongCredentials()
        {
            var (user, _) = PortalFixture.NewAccount();
            var api = new TermsAndConditionsApi { Username = user, Password = "wrong" };

            // A wrong password gives Unauthorized on accepting but Failed with a null Result on
            // reading the terms.
            var accepted = PortalFixture.Wait<ApiEventArgs<bool>>(done => { api.AcceptTermsAndConditionsCallback += (s, e) => done(e); api.AcceptTermsAndConditions(); });
            Assert.Equal(ServerCallbackEnum.Unauthorized, accepted.State);

            var info = PortalFixture.Wait<ApiEventArgs<TermsAndConditionsInfos>>(done => { api.GetTermsAndConditionsCallback += (s, e) => done(e); api.GetTermsAndConditionsInfo(""); });
            Assert.Equal(ServerCallbackEnum.Failed, info.State);
            Assert.Null(info.Result);
        }

        /// <summary>
        /// A new service for each lookup, with the session's cookies passed to its constructor.
        /// </summary>
        static GetAdditionalDeviceInformationEventArgs AdditionalInformation(List<System.Net.Cookie> cookies, long serial)
        {
            var service = new GetAdditionalDeviceInformationService(cookies);
            return PortalFixture.Wait<GetAdditionalDeviceInformationEventArgs>(done => { service.AdditionalDeviceInformationallback += (s, e) => done(e); service.GetAdditionalDeviceInformation(serial); });
        }

        [Fact]
        public void AdditionalDeviceInformationBySerial()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            var cookies = PortalFixture.Login(user, pwd);

            // Device 9312345 is found although it was never added to this account.
            var found = AdditionalInformation(cookies, 9312345);
            Assert.Equal(ServerCallbackEnum.Sucessfull, found.State);
            Assert.Equal(Guid.Parse("5d6a2f1e-3c4b-4a59-8e7f-1a2b3c4d5e6f"), found.AdditionalDeviceInformation.ID);
            Assert.True(found.AdditionalDeviceInformation.IsConnectedOverWiFi());

            Assert.Equal(ServerCallbackEnum.Failed, AdditionalInformation(cookies, 1234).State);
            // An unknown serial gives Failed. An empty cookie list gives Unauthorized.
            Assert.Equal(ServerCallbackEnum.Unauthorized, AdditionalInformation(new List<System.Net.Cookie>(), 9312345).State);
            // A cookie the request can't take fails the lookup rather than leaving it unanswered.
            Assert.Equal(ServerCallbackEnum.Failed, AdditionalInformation(new List<System.Net.Cookie> { new System.Net.Cookie("session", "a,b") }, 9312345).State);
        }

        [Fact]
        public void VirtualMetersOfTheAccount()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            // The device is added under a serial with "-1", but it is listed with the plain number
            // 6412345.
            PortalFixture.AddDevice(PortalFixture.Login(user, pwd), "6412345-1");

            var available = new VirtualMetersServices(user, pwd);
            var meters = PortalFixture.Wait<GetMetersDataEventArgs>(done => { available.Callback += (s, e) => done(e); available.GetAllMetersAvailableAsVirtualMeters(); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, meters.State);
            var original = Assert.Single(meters.Devices);
            Assert.Equal(6412345, original.Serial);

            var service = new VirtualMeterActiveService(user, pwd);
            // Activating a meter yields a new device whose Id differs from the original's.
            var activated = PortalFixture.Wait<GetMeterDataEventArgs>(done => { service.ActiveVirtualMeterCallback += (s, e) => done(e); service.ActivateVirtualMeter(original.Id.ToString()); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, activated.State);
            Assert.NotEqual(original.Id, activated.Device.Id);

            var active = PortalFixture.Wait<GetMetersDataEventArgs>(done => { service.GetActiveVirtualMetersCallback += (s, e) => done(e); service.GetAllActiveVirtualMeters(); });
            Assert.Equal(activated.Device.Id, Assert.Single(active.Devices).Id);

            // A random GUID fails the activation.
            var unknown = PortalFixture.Wait<GetMeterDataEventArgs>(done => { service.ActiveVirtualMeterCallback += (s, e) => done(e); service.ActivateVirtualMeter(Guid.NewGuid().ToString()); });
            Assert.Equal(ServerCallbackEnum.Failed, unknown.State);

            // Two activations at once: each request sends its own meter.
            PortalFixture.AddDevice(PortalFixture.Login(user, pwd), "7012345");
            var twice = new VirtualMeterActiveService(user, pwd);
            // One service starts both activations. The lock guards the shared list in case the
            // callbacks run at the same time, and done fires on the second callback.
            var both = PortalFixture.Wait<List<long>>(done =>
            {
                var serials = new List<long>();
                twice.ActiveVirtualMeterCallback += (s, e) => { lock (serials) { serials.Add(e.Device.Serial); if (serials.Count == 2) done(serials); } };
                // Here the argument is a serial, where the activation above passed a meter Id.
                twice.ActivateVirtualMeter("6412345");
                twice.ActivateVirtualMeter("7012345");
            });
            // The callbacks may arrive in either order, so the serials are sorted before they are
            // compared.
            Assert.Equal(new long[] { 6412345, 7012345 }, both.Order());
        }

        [Fact]
        public void VirtualMetersWithWrongCredentials()
        {
            var (user, _) = PortalFixture.NewAccount();
            var available = new VirtualMetersServices(user, "wrong");
            var meters = PortalFixture.Wait<GetMetersDataEventArgs>(done => { available.Callback += (s, e) => done(e); available.GetAllMetersAvailableAsVirtualMeters(); });
            Assert.Equal(ServerCallbackEnum.Unauthorized, meters.State);

            var service = new VirtualMeterActiveService(user, "wrong");
            var active = PortalFixture.Wait<GetMetersDataEventArgs>(done => { service.GetActiveVirtualMetersCallback += (s, e) => done(e); service.GetAllActiveVirtualMeters(); });
            Assert.Equal(ServerCallbackEnum.Unauthorized, active.State);
            // With wrong credentials the result is Unauthorized and Devices is null, not an empty
            // list.
            Assert.Null(active.Devices);
        }
    }
}
