/*
 * Static holder for the scan result and password picked during setup, so one screen can store them
 * and a later screen can read them. Both are null until first set, and they stay for the life of
 * the process until overwritten.
 */
using Android.Net.Wifi;

namespace belbeNex.Android.Services.WiFi
{
    public static class IxveRiaWifiConfiguration
    {
        private static ScanResult selectedNetwork;
        private static string selectedNetworkPwd;

        public static string GetSelectedNetworkPwd()
        {
            return (selectedNetworkPwd);
        }

        public static void SetSelectedNetworkPwd(string newSelectedNetworkPwd)
        {
            selectedNetworkPwd = newSelectedNetworkPwd;
        }

        public static ScanResult GetSelectedNetwork()
        {
            return (selectedNetwork);
        }

        public static void SetSelectedNetwork(ScanResult newSelectedNetwork)
        {
            selectedNetwork = newSelectedNetwork;
        }

    }
}
