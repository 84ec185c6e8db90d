/*
 * Abstract contract for reading and applying Wi-Fi security settings on scan results and
 * configurations; newInstance always returns ConfigurationSecuritiesV8, the class
 * IxveRiaWifiManager also builds directly when joining a network.
 */
using Android.Net.Wifi;
using Android.Content;
using Android.OS;

namespace belbeNex.Android.Services.WiFi
{
    public abstract class ConfigurationSecurities
    {
        public static ConfigurationSecurities newInstance()
        {
            return new ConfigurationSecuritiesV8();
        }

        public abstract string getWifiConfigurationSecurity(WifiConfiguration wifiConfig);

        public abstract string getScanResultSecurity(ScanResult scanResult);

        public abstract void setupSecurity(WifiConfiguration config, string security, string password);

        public abstract string getDisplaySecirityString(ScanResult scanResult);


        public abstract bool isOpenNetwork(string security);
    }
}
