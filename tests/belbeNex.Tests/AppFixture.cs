using Android.StandIn;
using Xunit;

namespace belbeNex.Tests
{
    /// <summary>
    /// Runs the app on the stand-in phone against the stand-in portal server, through the device
    /// console's commands.
    /// </summary>
    public static class AppFixture
    {
        public const string WifiNetworks = "Home:WPA2:secret123;Cafe:Open::5180:-65;ixveria_9312348:Open::2412:-40";

        /// <summary>
        /// A new install of the app, started from the launcher, on the phone's home Wi-Fi.
        /// </summary>
        public static void Start()
        {
            Environment.SetEnvironmentVariable("BELBENEX_WIFI_NETWORKS", WifiNetworks);
            Environment.SetEnvironmentVariable("BELBENEX_PHONE_NFC", null);
            Assert.NotNull(PortalFixture.Url);
            Phone.Reset();
            global::Android.Net.Wifi.WifiManager.Instance.Join("Home", "secret123");
            Phone.Launch(typeof(belbeNex.Android.Viewmodel.Login).Assembly);
            Phone.WaitIdle();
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
        /// Logs in with a new, confirmed account whose terms are accepted, up to the portal.
        /// </summary>
        public static (string User, string Pwd) LoggedIn()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            var terms = new belbeNex.Services.TermsAndConditionsApi { Username = user, Password = pwd };
            PortalFixture.Wait<belbeNex.Events.ApiEventArgs<bool>>(done => { terms.AcceptTermsAndConditionsCallback += (s, e) => done(e); terms.AcceptTermsAndConditions(); });
            Start();
            Do("type editText_Login_Username " + user, "type editText_Login_Password " + pwd, "tap button_Login_Login");
            Shows("== WebViewActivity");
            Shows("page: Overview");
            return (user, pwd);
        }
    }
}
