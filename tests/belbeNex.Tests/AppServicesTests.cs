/*
 * Runs the app's core service classes directly against the portal server that PortalFixture
 * starts, without the phone's screens. Each service reports through an event. The private helpers
 * attach a handler that passes the event args to PortalFixture.Wait, which blocks until the
 * callback arrives or fails the test after 20 seconds. A session is either a cookie list from
 * PortalFixture.Login or the cookies a service raises through SetCookiesInWebViewEvent. Mails are
 * read back from the server's control/mail endpoint, and devices are brought online through
 * PortalFixture.AddDevice. One test points BELBENEX_PORTAL_URL at another address and restores it
 * afterwards, which relies on the assembly-wide setting that turns off parallel tests.
 */
using System.Net;
using System.Net.Http.Json;
using belbeNex.Containers;
using belbeNex.Enumerations;
using belbeNex.Events;
using belbeNex.Resources;
using belbeNex.Services;
using Xunit;

namespace belbeNex.Tests
{
    /// <summary>
    /// The core services the app calls, against the stand-in portal server.
    /// </summary>
    public class AppServicesTests
    {
        /// <summary>
        /// A fresh service per call means only this call's handler is attached. The handler is
        /// added before Register starts, so a callback raised at once is not missed.
        /// </summary>
        static ServerCallEventArgs SignUp(string user, string pwd)
        {
            var service = new SignUpService();
            return PortalFixture.Wait<ServerCallEventArgs>(done => { service.Callback += (s, e) => done(e); service.Register(user, pwd); });
        }

        /// <summary>
        /// Returns the callback args together with the cookies the service raised through
        /// SetCookiesInWebViewEvent. Cookies stays null unless that event has been raised by the
        /// time the callback arrives.
        /// </summary>
        static (ServerCallEventArgs Result, CookieCollection Cookies) Login(string user, string pwd)
        {
            var service = new LoginService();
            CookieCollection cookies = null;
            service.SetCookiesInWebViewEvent += (s, e) => cookies = e.Cookies;
            var result = PortalFixture.Wait<ServerCallEventArgs>(done => { service.Callback += (s, e) => done(e); service.Login(user, pwd); });
            return (result, cookies);
        }

        /// <summary>
        /// The callback has a third argument, the registration outcome. It is stored before done is
        /// called, so it is set when Wait returns. Every check uses the fixed time zone
        /// "Europe/Zurich".
        /// </summary>
        static (ServerCallEventArgs Result, StartRegistrationResult? Registration) CheckSerial(List<Cookie> cookies, string serial)
        {
            var service = new SerialNumberService();
            StartRegistrationResult? registration = null;
            var result = PortalFixture.Wait<ServerCallEventArgs>(done => { service.Callback += (s, e, r) => { registration = r; done(e); }; service.CheckSerialNumber(serial, "Europe/Zurich", cookies); });
            return (result, registration);
        }

        /// <summary>
        /// Seconds goes to the service's constructor. Tests pass 0 where they expect Failed at once
        /// and 10 where they expect the registration to appear.
        /// </summary>
        static ServerCallEventArgs IsRegistered(List<Cookie> cookies, string serial, int seconds)
        {
            var service = new IsDeviceRegistredService(seconds);
            return PortalFixture.Wait<ServerCallEventArgs>(done => { service.Callback += (s, e) => done(e); service.Start(serial, cookies); });
        }

        /// <summary>
        /// A new confirmed account, logged in, for tests that need only the session cookies and not
        /// the credentials.
        /// </summary>
        static List<Cookie> Session()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            return PortalFixture.Login(user, pwd);
        }

        [Fact]
        public void SignUpConfirmAndLogin()
        {
            // Sign-up succeeds, but the account can't log in (Unauthorized) until the mailed link
            // has been followed.
            Assert.Equal(ServerCallbackEnum.Sucessfull, SignUp("new@mail.example", "longenough").State);
            Assert.Equal(ServerCallbackEnum.Unauthorized, Login("new@mail.example", "longenough").Result.State);

            var mail = PortalFixture.Client().GetFromJsonAsync<List<string>>("control/mail/new@mail.example").Result.Single();
            PortalFixture.Client().GetAsync(mail.Substring(mail.IndexOf("/account/") + 1)).Result.EnsureSuccessStatusCode();

            // After confirmation the login succeeds and raises exactly one cookie, named
            // "session". A wrong password is still Unauthorized.
            var (result, cookies) = Login("new@mail.example", "longenough");
            Assert.Equal(ServerCallbackEnum.Sucessfull, result.State);
            Assert.Equal("session", Assert.Single(cookies).Name);
            Assert.Equal(ServerCallbackEnum.Unauthorized, Login("new@mail.example", "wrongpassword").Result.State);
        }

        [Fact]
        public void RefusedSignUpCarriesTheResourceMessage()
        {
            // NewAccount has already signed this address up, so a second sign-up with it fails.
            var (user, _) = PortalFixture.NewAccount();
            var used = SignUp(user, "longenough");
            Assert.Equal(ServerCallbackEnum.Failed, used.State);
            Assert.Equal(Resource.EmailAlreadyUsed, used.Message);
            Assert.Equal(Resource.InvalidEmailAddress, SignUp("no-address", "longenough").Message);
            // The short-password refusal is a literal text, not a Resource string like the two
            // checks before it.
            Assert.Equal("Minimal length request", SignUp("short@mail.example", "short").Message);
        }

        [Fact]
        public void ResetPasswordMailsANewOne()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            var service = new ResetPwdService();
            // After the reset the old password no longer works. The new one is read from the last
            // mail to the account: everything after the first ": ".
            var reset = PortalFixture.Wait<ServerCallEventArgs>(done => { service.Callback += (s, e) => done(e); service.ResetPwd(user); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, reset.State);
            Assert.Equal(ServerCallbackEnum.Unauthorized, Login(user, pwd).Result.State);
            var mail = PortalFixture.Client().GetFromJsonAsync<List<string>>("control/mail/" + user).Result.Last();
            Assert.Equal(ServerCallbackEnum.Sucessfull, Login(user, mail.Substring(mail.IndexOf(": ") + 2)).Result.State);

            var unknown = new ResetPwdService();
            // An unknown address is refused with Failed and a literal message.
            var failed = PortalFixture.Wait<ServerCallEventArgs>(done => { unknown.Callback += (s, e) => done(e); unknown.ResetPwd("nobody@mail.example"); });
            Assert.Equal(ServerCallbackEnum.Failed, failed.State);
            Assert.Equal("There is no account for this email address.", failed.Message);
        }

        [Fact]
        public void OauthTokenSignInAndLogout()
        {
            var service = new SendOauthTokenService();
            CookieCollection cookies = null;
            service.SetCookiesInWebViewEvent += (s, e) => cookies = e.Cookies;
            var result = PortalFixture.Wait<ServerCallEventArgs>(done => { service.Callback += (s, e) => done(e); service.SendOauthTokenToServer("anna@gmail.example", "google"); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, result.State);
            // ToList turns the CookieCollection into the List<Cookie> that CheckSerial and Logout
            // take. CheckSerial then serves as a probe of the session: Sucessfull before the
            // logout and Unauthorized after it.
            var session = cookies.ToList();
            Assert.Equal(ServerCallbackEnum.Sucessfull, CheckSerial(session, "9312345").Result.State);

            var logout = new LogoutService();
            var loggedOut = PortalFixture.Wait<ServerCallEventArgs>(done => { logout.Callback += (s, e) => done(e); logout.Logout(session); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, loggedOut.State);
            Assert.Equal(ServerCallbackEnum.Unauthorized, CheckSerial(session, "9312345").Result.State);

            var refused = new SendOauthTokenService();
            // The provider "other" is refused as Unauthorized rather than Failed.
            var wrongProvider = PortalFixture.Wait<ServerCallEventArgs>(done => { refused.Callback += (s, e) => done(e); refused.SendOauthTokenToServer("anna@gmail.example", "other"); });
            Assert.Equal(ServerCallbackEnum.Unauthorized, wrongProvider.State);
        }

        [Fact]
        public void SwitchStateWithStoredCredentials()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            PortalFixture.AddDevice(PortalFixture.Login(user, pwd), "6301900");
            // The switch is set through IxveRiaApi with the account's credentials and read back
            // through VirtualMetersServices.
            new IxveRiaApi(user, pwd).SetSwitchState("3b0e3c28-9888-4e9b-9973-d09d348681f4", true);

            // Polls up to 50 times, 100 ms apart, because the test does not assume the new state
            // shows on the first read.
            for (int i = 0; i < 50; i++)
            {
                // A new service each round keeps one handler per request.
                var meters = new VirtualMetersServices(user, pwd);
                var devices = PortalFixture.Wait<GetMetersDataEventArgs>(done => { meters.Callback += (s, e) => done(e); meters.GetAllMetersAvailableAsVirtualMeters(); });
                // Single also asserts that the account has exactly the one device that was added.
                if (devices.Devices.Single().SwitchOn == true)
                {
                    return;
                }
                Thread.Sleep(100);
            }
            Assert.Fail("switch not turned on");
        }

        [Fact]
        public void PushIdsAndAlarms()
        {
            var cookies = Session();
            var service = new PushNotificationService();
            // This call returns nothing to check, so success here means only that it did not
            // throw. With an empty cookie list the same call throws WebException.
            service.SendPushNotificationDeviceIdToServer("gcm-token", cookies, DeviceTypeEnum.ANDROID);
            Assert.Throws<WebException>(() => service.SendPushNotificationDeviceIdToServer("gcm-token", new List<Cookie>(), DeviceTypeEnum.ANDROID));

            PortalFixture.AddDevice(cookies, "9312346");
            // The alarm is posted for the device just added. The check delivers it with that
            // device's meter ID.
            PortalFixture.Client().PostAsync("control/alarm/9312346?message=Power%20too%20high", null).Result.EnsureSuccessStatusCode();
            var alarms = PortalFixture.Wait<PushNotificationEventArgs>(done => { service.PushNotificationCallback += (s, e) => done(e); service.StartCheckForPushNotifications(cookies); });
            var alarm = Assert.Single(alarms.PushNotifications);
            Assert.Equal("Power too high", alarm.Message);
            Assert.Equal(Guid.Parse("6f7a8b9c-0d1e-4f2a-8b3c-4d5e6f7a8b9c"), alarm.MeterID);

            // A second, new service with the same session finds nothing, so the test expects
            // alarms that were already fetched not to be returned again.
            var seen = new PushNotificationService();
            Assert.Empty(PortalFixture.Wait<PushNotificationEventArgs>(done => { seen.PushNotificationCallback += (s, e) => done(e); seen.StartCheckForPushNotifications(cookies); }).PushNotifications);
        }

        [Fact]
        public void SerialCheckStartsTheRegistration()
        {
            var cookies = Session();
            // Each serial here yields a different outcome: a started registration that waits for
            // action, one that waits for the device to connect, or Failed with no registration
            // value.
            var offline = CheckSerial(cookies, "9312347-1");
            Assert.Equal(ServerCallbackEnum.Sucessfull, offline.Result.State);
            Assert.Equal(StartRegistrationResult.DeviceRegistrationStartedWaitForAction, offline.Registration);

            Assert.Equal(StartRegistrationResult.DeviceRegistrationFinishWaitForDeviceToConnect, CheckSerial(cookies, "7012345").Registration);

            var unknown = CheckSerial(cookies, "1234567");
            Assert.Equal(ServerCallbackEnum.Failed, unknown.Result.State);
            Assert.Null(unknown.Registration);
        }

        [Fact]
        public void AccessPointProvisioningRegistersTheDevice()
        {
            var cookies = Session();
            // The serial check starts the registration. Until Wi-Fi settings are sent, the
            // registration check with 0 seconds reports Failed.
            CheckSerial(cookies, "9312348-1");
            Assert.Equal(ServerCallbackEnum.Failed, IsRegistered(cookies, "9312348-1", 0).State);

            // The device joins the home network only with its password.
            Environment.SetEnvironmentVariable("BELBENEX_WIFI_NETWORKS", AppFixture.WifiNetworks);
            // The network list comes from the variable set just above. Sending a wrong password
            // still reports Sucessfull, so the callback tells only that the settings went out, not
            // that the device joined. The registration check after it stays Failed.
            var wrong = new SendWiFiSettingsToIxveRiaDeviceApModeService();
            Assert.Equal(ServerCallbackEnum.Sucessfull, PortalFixture.Wait<ServerCallEventArgs>(done => { wrong.Callback += (s, e) => done(e); wrong.Start("Home", "secret", "9312348-1"); }).State);
            Assert.Equal(ServerCallbackEnum.Failed, IsRegistered(cookies, "9312348-1", 0).State);

            var service = new SendWiFiSettingsToIxveRiaDeviceApModeService();
            // The password given for "Home" in AppFixture.WifiNetworks lets the registration show
            // up within the 10 seconds.
            var sent = PortalFixture.Wait<ServerCallEventArgs>(done => { service.Callback += (s, e) => done(e); service.Start("Home", "secret123", "9312348-1"); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, sent.State);
            Assert.Equal(ServerCallbackEnum.Sucessfull, IsRegistered(cookies, "9312348-1", 10).State);
        }

        [Fact]
        public void ChartDataOfAMeter()
        {
            var cookies = Session();
            PortalFixture.AddDevice(cookies, "7012345");
            // This meter ID belongs to device 7012345, which was just added to the account.
            var meter = Guid.Parse("2c3d4e5f-6a7b-4c8d-9e0f-1a2b3c4d5e60");

            var service = new ChartDataService(cookies);
            var chart = PortalFixture.Wait<ChartDataEventArgs>(done => { service.Callback += (s, e) => done(e); service.GetChartData(meter, LoadprofileChartType.LoadprofileComparisonWithLastWeekChart); });
            Assert.Equal(ServerCallbackEnum.Sucessfull, chart.State);
            Assert.Equal("kWh", chart.ChartData.PowerUnit);
            // The comparison chart has 24 values with two consumptions each.
            Assert.Equal(24, chart.ChartData.Values.Count);
            Assert.Equal(2, chart.ChartData.Values[0].Consumptions.Count);

            // A session of another account is refused with Failed and no chart data.
            var other = new ChartDataService(Session());
            var refused = PortalFixture.Wait<ChartDataEventArgs>(done => { other.Callback += (s, e) => done(e); other.GetChartData(meter, LoadprofileChartType.LoadprofileColumnChart); });
            Assert.Equal(ServerCallbackEnum.Failed, refused.State);
            Assert.Null(refused.ChartData);
        }

        [Fact]
        public void UnreachableServerIsNoConnection()
        {
            // The session is taken while the portal URL is still the server's own.
            var cookies = Session();
            Environment.SetEnvironmentVariable("BELBENEX_PORTAL_URL", "http://127.0.0.1:9/");
            try
            {
                // Login, serial check and registration check each report NoConnection, not Failed,
                // when nothing answers.
                Assert.Equal(ServerCallbackEnum.NoConnection, Login("a@mail.example", "secret123").Result.State);
                Assert.Equal(ServerCallbackEnum.NoConnection, CheckSerial(cookies, "9312345").Result.State);
                Assert.Equal(ServerCallbackEnum.NoConnection, IsRegistered(cookies, "9312345", 10).State);
            }
            finally
            {
                // Restoring the URL in finally keeps later tests on the portal even when an
                // assertion above fails.
                Environment.SetEnvironmentVariable("BELBENEX_PORTAL_URL", PortalFixture.Url);
            }
        }
    }
}
