/*
 * Drives the whole app on the phone through AppFixture's console commands and checks what the
 * screen shows. Each test starts with LoggedIn, whose prepare callback adds devices or alarms to
 * the account before the app starts. The test then follows links, presses back, taps, answers
 * dialogs, scans, pushes or joins networks, and waits for screen text with Shows.
 */
using System.Net.Http.Json;
using Android.StandIn;
using belbeNex.Events;
using belbeNex.Services;
using Xunit;
using static belbeNex.Tests.AppFixture;

namespace belbeNex.Tests
{
    /// <summary>
    /// The portal in the app's web view, and what opens from it: routing, back key, no-connection
    /// page, alarms, push, chart, barcode scan and the background switch service.
    /// </summary>
    public class PortalScreensTests
    {
        /// <summary>
        /// HeatPump is the meter ID that PortalServicesTests gets back for device 9312345.
        /// SolarMeter is the meter charted for device 7012345.
        /// </summary>
        const string HeatPump = "5d6a2f1e-3c4b-4a59-8e7f-1a2b3c4d5e6f";
        const string SolarMeter = "2c3d4e5f-6a7b-4c8d-9e0f-1a2b3c4d5e60";

        [Fact]
        public void RoutingAndBackKey()
        {
            LoggedIn(cookies => PortalFixture.AddDevice(cookies, "9312345"));
            // The overview must list the link to the heat pump's details before the test follows
            // it.
            Shows("link " + PortalFixture.Url + "app/DetailsNew.aspx?id=" + HeatPump);
            Do(Link("DetailsNew.aspx?id=" + HeatPump));
            Shows("page: Heat pump");
            Do(Link("EventActions.aspx"));
            Shows("page: Event actions");

            // Back on the alarms goes to the last details page, back there closes the app.
            Do("back");
            Shows("page: Heat pump");
            Do("back");
            Shows("== (no activity: the app is closed)");
        }

        [Fact]
        public void EndedSessionReturnsToTheLogin()
        {
            LoggedIn();
            var logout = new LogoutService();
            // The session is ended from outside the app, using the cookies read from the web view.
            // The next page load then leads back to the login.
            PortalFixture.Wait<ServerCallEventArgs>(done => { logout.Callback += (s, e) => done(e); logout.Logout(belbeNex.Android.Helper.CookieHelper.GetCookiesFromWebView()); });
            Do(Link("Overview.aspx"));
            Shows("== Login");
        }

        [Fact]
        public void NoConnectionPageRetriesThenTellsTheUser()
        {
            LoggedIn();
            Do("link http://127.0.0.1:9/app/Overview.aspx");
            // The no-connection page keeps the link it failed on.
            Shows("page:  | No connection loading... Try again\n    link http://127.0.0.1:9/app/Overview.aspx");
            // Allows 30 seconds instead of Shows' default 15, because the dialog comes only after
            // the no-connection page.
            Shows("dialog: Error | There is no connection to the server.", 30000);
            Do("dialog OK");
        }

        [Fact]
        public void AlarmsAreShownAfterLogin()
        {
            LoggedIn(cookies =>
            {
                PortalFixture.AddDevice(cookies, "9312345");
                PortalFixture.Client().PostAsync("control/alarm/9312345?message=Power%20too%20high", null).Result.EnsureSuccessStatusCode();
                PortalFixture.Client().PostAsync("control/alarm/9312345?message=Offline", null).Result.EnsureSuccessStatusCode();
            });
            // Both alarms were posted before the app started. They show one after another,
            // numbered out of the total.
            Shows("dialog: Alarm (1/2) | Power too high");
            Shows("dialog: Alarm (2/2) | Offline");
            // Choosing "Device" opens the device's page and leaves no dialog open.
            Do("dialog Device");
            Shows("page: Heat pump");
            Assert.Empty(Phone.Run(() => Phone.Dialogs.ToList()));
        }

        [Fact]
        public void PushRegistrationAndIncomingPush()
        {
            var (user, _) = LoggedIn();
            // Waits until the registration ID stored in the "IxveRiaGcmRegId" preferences equals
            // the token, then checks that the logged-in user is stored beside it.
            Assert.True(Phone.WaitUntil(() => Phone.AppContext.GetSharedPreferences("IxveRiaGcmRegId", 0).GetString("registration_id", "") == global::Android.Gms.Iid.InstanceID.Token));
            Assert.Equal(user, Phone.Run(() => Phone.AppContext.GetSharedPreferences("IxveRiaGcmRegId", 0).GetString("serverUserID", "")));

            Do("push Power too high");
            Shows("notification: ixveria Alarm | Power too high");
        }

        [Fact]
        public void ChartOfAMeter()
        {
            LoggedIn(cookies => PortalFixture.AddDevice(cookies, "7012345"));
            // With type=11 the chart is a bar chart of 24 hourly entries, the last at 23:00.
            Do(Link("Chart.aspx?meterId=" + SolarMeter + "&type=11"));
            Shows("== Chart");
            var screen = Shows("chart (BarChart): Consumption");
            Assert.Matches(@"\[23\] 23:00: [0-9.]+ kWh", screen);
            Do("tap chart 3");
            // Tapping entry 3 shows a marker for 03:00 with two kWh values.
            Assert.Matches(@"marker: \S+ 03:00 \| [0-9.]+ kWh / [0-9.]+ kWh", DeviceConsole.Screen());

            Do("back", Link("Chart.aspx?meterId=" + HeatPump + "&type=0"));
            // The heat pump's device is not on this account, so its chart fails with an error
            // dialog.
            Shows("dialog: Error | The chart data could not be loaded.");
        }

        [Fact]
        public void BarcodeScanReturnsToThePortal()
        {
            LoggedIn(cookies => PortalFixture.AddDevice(cookies, "7012345"));
            Do(Link("Edit.aspx?id=" + SolarMeter));
            Shows("page: Edit Solar meter");
            Do(Link("ScanBarcode.aspx?url=Edit.aspx&id=" + SolarMeter));
            Shows("camera: open");
            Do("scan M-4711");
            // The scanned text ends up on the edit page the scan was opened from.
            Shows("page: Edit Solar meter | Edit Solar meter Meter serial: M-4711");
        }

        [Fact]
        public void BackgroundServiceSwitchesOnTheSpecialWifi()
        {
            var (user, pwd) = LoggedIn(cookies => PortalFixture.AddDevice(cookies, "6301900"));
            // "hallowelt" is an open network in AppFixture.WifiNetworks. Joining it should make
            // the background service switch the device on.
            Do("join hallowelt");
            Assert.True(SpinWait.SpinUntil(() =>
            {
                var meters = new VirtualMetersServices(user, pwd);
                var devices = PortalFixture.Wait<GetMetersDataEventArgs>(done => { meters.Callback += (s, e) => done(e); meters.GetAllMetersAvailableAsVirtualMeters(); });
                // Each poll pauses 200 ms. SpinUntil gives up after 20 seconds.
                Thread.Sleep(200);
                return devices.Devices.Single().SwitchOn == true;
            }, 20000));
        }
    }
}
