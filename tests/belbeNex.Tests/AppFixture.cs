using System.Net;
using Android.StandIn;
using belbeNex.Services;
using Xunit;

namespace belbeNex.Tests
{
    /// <summary>
    /// Runs the app on the stand-in phone against the stand-in portal server, through the device
    /// console's commands.
    /// </summary>
    public static class AppFixture
    {
        public const string WifiNetworks = "Home:WPA2:secret123;Cafe:Open::5180:-65;hallowelt:Open:;ixveria_9312349:Open::2412:-40";

        /// <summary>
        /// A new install of the app, started from the launcher, on the phone's home Wi-Fi.
        /// </summary>
        public static void Start(string wifiNetworks = WifiNetworks)
        {
            Environment.SetEnvironmentVariable("BELBENEX_WIFI_NETWORKS", wifiNetworks);
            Environment.SetEnvironmentVariable("BELBENEX_PHONE_NFC", null);
            Assert.NotNull(PortalFixture.Url);
            Phone.Reset();
            global::Android.Net.Wifi.WifiManager.Instance.Join("Home", "secret123");
            SetupIxveRiaDeviceService.SSIDToConnect = null;
            SetupIxveRiaDeviceService.WiFiPassword = null;
            SetupIxveRiaDeviceService.StartRegistrationResult = null;
            SetupIxveRiaDeviceService.IsNewDeviceInstalled = false;
            Phone.Launch(typeof(belbeNex.Android.Viewmodel.Login).Assembly);
            Shows("== Login");
        }

        public static void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                DeviceConsole.Execute(command);
                Phone.WaitIdle();
            }
        }

        /// <summary>
        /// Waits until the screen shows the text.
        /// </summary>
        public static string Shows(string text, int timeoutMilliseconds = 15000)
        {
            Assert.True(Phone.WaitUntil(() => DeviceConsole.Screen().Contains(text), timeoutMilliseconds), "screen does not show \"" + text + "\":\n" + DeviceConsole.Screen());
            return DeviceConsole.Screen();
        }

        /// <summary>
        /// Logs in through the login screen with a new, confirmed account whose terms are
        /// accepted, up to the portal's overview. Prepare runs before, with a session of the
        /// account.
        /// </summary>
        public static (string User, string Pwd) LoggedIn(Action<List<Cookie>> prepare = null, string wifiNetworks = WifiNetworks)
        {
            var (user, pwd) = PortalFixture.NewAccount();
            var terms = new TermsAndConditionsApi { Username = user, Password = pwd };
            PortalFixture.Wait<belbeNex.Events.ApiEventArgs<bool>>(done => { terms.AcceptTermsAndConditionsCallback += (s, e) => done(e); terms.AcceptTermsAndConditions(); });
            prepare?.Invoke(PortalFixture.Login(user, pwd));
            Start(wifiNetworks);
            Do("type editText_Login_Username " + user, "type editText_Login_Password " + pwd, "tap button_Login_Login");
            Shows("page: Overview");
            return (user, pwd);
        }

        public static string Link(string page) => "link " + PortalFixture.Url + "app/" + page;
    }
}
