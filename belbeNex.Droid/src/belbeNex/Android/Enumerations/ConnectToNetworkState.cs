/*
 * States of a network connect sequence: do nothing, wait for a disconnect, or wait for a connect.
 */
namespace belbeNex.Android.Enumerations
{
    public enum ConnectToNetworkState
    {
        ConnectToNetworkDoNothing,
        ConnectToNetworkWaitForDisconnect,
        ConnectToNetworkWaitForConnect
    }
}
