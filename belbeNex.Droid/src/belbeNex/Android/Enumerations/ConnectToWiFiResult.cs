/*
 * Outcome of a WiFi connection attempt, passed to IIxveRiaWifiCallback.CheckWifiNetworkCallback.
 */
namespace belbeNex.Android.Enumerations
{
    public enum ConnectToWiFiResult
    {
        ConnectionOk,
        ConnectionFailed
    }
}
