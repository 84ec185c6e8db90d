/*
 * Callback contract that receives the networks found by a WiFi scan and the ConnectToWiFiResult of
 * a connection check.
 */
using Android.Net.Wifi;
using belbeNex.Android.Enumerations;
using System.Collections.Generic;

namespace belbeNex.Android.Services
{
    public interface IIxveRiaWifiCallback
    {
        void WifiNetworksAvailable(ICollection<ScanResult> networks);
        void CheckWifiNetworkCallback(ConnectToWiFiResult isOk);
    }
}
