/*
 * Wraps Android's Wi-Fi and connectivity services to scan for networks, report the current
 * connection and join a network with a password, passing results to registered
 * IIxveRiaWifiCallback objects. The constructor registers a WiFiBroadcastReceiver for scan-results
 * broadcasts. ScanNetworks starts a scan and a one-shot 10 second timer, and either of the two
 * reads WifiManager.ScanResults and hands them to the callbacks. AddNetworkAndActivate adds or
 * updates the configuration and starts connecting. A background task then polls until it can
 * report ConnectionOk or ConnectionFailed. Callback list access goes through callbackLock, and
 * Dispose unregisters the receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using belbeNex.Android.Enumerations;
using belbeNex.Android.Services.WiFi;

using Android.Content;

using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V4.Content;
using Android.Util;

using Timer = System.Timers.Timer;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using System.Threading.Tasks;

namespace belbeNex.Android.Services
{
    public class IxveRiaWifiManager
    {
        /// <summary>
        /// Set only after RegisterReceiver succeeds and cleared by Dispose, so the receiver is
        /// unregistered at most once; Android throws when unregistering a receiver that is not
        /// registered.
        /// </summary>
        private bool isContextCallbackRegisterd;

        /// <summary>
        /// The lock and callback list exist before the receiver's event is wired and registered,
        /// because a scan broadcast can reach WifiScanResultsAvailable_ReceiveComplete as soon as
        /// registration completes.
        /// </summary>
        public IxveRiaWifiManager(Context mContext)
        {
            callbackLock = new object();
            isContextCallbackRegisterd = false;
            this.mContext = mContext;
            this.callbacks = new List<IIxveRiaWifiCallback>();

            wifiScanResultsAvailable = new WiFiBroadcastReceiver();
            wifiScanResultsAvailable.ReceiveComplete += WifiScanResultsAvailable_ReceiveComplete;

            CreateWifiManager();

        }

        /// <summary>
        /// Switches Wi-Fi on when it is off, captures the current connection once and registers the
        /// receiver. Any exception inside the try is only logged, which leaves the receiver
        /// unregistered and the flag false.
        /// </summary>
        private void CreateWifiManager()
        {
            mWifiManager = (WifiManager)this.mContext.GetSystemService(Context.WifiService);

            try
            {
                if (!mWifiManager.IsWifiEnabled)
                {
                    mWifiManager.SetWifiEnabled(true);
                }
                // A snapshot from construction time: GetBaseSSID and GetCurrentSSID read it, while
                // GetConnectedWiFiName and GetCurrentWiFiSsid query the live connection.
                mWifiInfo = mWifiManager.ConnectionInfo;

                mContext.RegisterReceiver(wifiScanResultsAvailable, new IntentFilter(WifiManager.ScanResultsAvailableAction));
                isContextCallbackRegisterd = true;
            }
            catch (System.Exception exception)
            {
                global::Android.Util.Log.Warn("error", exception.Message);
            }
        }

        /// <summary>
        /// Runs when the scan-results broadcast arrives. Stopping the timer first keeps the 10
        /// second fallback in ScanWiFiTimeoutTimerOnElapsed from delivering the same scan again.
        /// </summary>
        private void WifiScanResultsAvailable_ReceiveComplete(object sender, System.EventArgs eventArgs)
        {
            scanWiFiTimeoutTimer?.Stop();
            this.mWiFiNetworks = mWifiManager.ScanResults;
            lock (callbackLock)
            {
                // Callbacks run while the lock is held. The lock is reentrant, so a callback that
                // registers or unregisters on this thread would change the list during the foreach
                // and throw.
                foreach (IIxveRiaWifiCallback callback in callbacks)
                {
                    callback.WifiNetworksAvailable(this.mWiFiNetworks);
                }
            }
        }

        /// <summary>
        /// Only the broadcast receiver is released; the timer and the callback list stay as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            if (isContextCallbackRegisterd)
            {
                mContext.UnregisterReceiver(wifiScanResultsAvailable);
                isContextCallbackRegisterd = false;
            }
        }

        /// <summary>
        /// Once CancelCheckWifiState has been called, results of the current connection attempt are
        /// dropped here instead of delivered.
        /// </summary>
        private void notifyNetworkSettingsCallbacks(ConnectToWiFiResult connectToWiFiResult)
        {
            if (IsCheckWifiStateCancelled)
            {
                return;
            }

            lock (callbackLock)
            {
                foreach (IIxveRiaWifiCallback callback in callbacks)
                {
                    callback.CheckWifiNetworkCallback(connectToWiFiResult);
                }
            }
        }

        /// <summary>
        /// Returns WifiManager.StartScan's result; the scan results themselves arrive later through
        /// the callbacks. Even when StartScan returns false the timer keeps running, so after 10
        /// seconds the callbacks get whatever ScanResults holds.
        /// </summary>
        public bool ScanNetworks()
        {
            // The timer field is static, so a scan started on any instance disposes the pending
            // timer of an earlier scan, including one started by another instance.
            scanWiFiTimeoutTimer?.Dispose();
            scanWiFiTimeoutTimer = new Timer(10000);
            // With AutoReset false the timer fires once, 10000 ms after Start.
            scanWiFiTimeoutTimer.AutoReset = false;
            scanWiFiTimeoutTimer.Elapsed += ScanWiFiTimeoutTimerOnElapsed;

            scanWiFiTimeoutTimer.Start();
            return mWifiManager.StartScan();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so callbacks delivered from
        /// here run off the main thread, unlike those from the broadcast receiver.
        /// </summary>
        private void ScanWiFiTimeoutTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            this.mWiFiNetworks = mWifiManager.ScanResults;
            lock (callbackLock)
            {
                foreach (IIxveRiaWifiCallback callback in callbacks)
                {
                    callback.WifiNetworksAvailable(this.mWiFiNetworks);
                }
            }
        }

        /// <summary>
        /// Duplicates are not rejected: a callback added twice is notified twice per event.
        /// </summary>
        public void registerCallback(IIxveRiaWifiCallback callback)
        {

            lock (callbackLock)
            {
                callbacks.Add(callback);
            }

        }

        /// <summary>
        /// Removes only the first occurrence; a callback that was never added is ignored.
        /// </summary>
        public void unregisterCallback(IIxveRiaWifiCallback callback)
        {

            lock (callbackLock)
            {
                if (callbacks.Contains(callback))
                {
                    callbacks.Remove(callback);
                }
            }
        }

        public String GetBaseSSID()
        {
            return mWifiInfo.BSSID;
        }

        public string GetCurrentSSID()
        {
            return removeSSIDQuotes(mWifiInfo.SSID);
        }

        /// <summary>
        /// Reads the SSID live, exactly as the platform reports it, with no quote removal. Returns
        /// null if the lookup throws.
        /// </summary>
        public String GetConnectedWiFiName()
        {
            try
            {
                return ((WifiManager)mContext.GetSystemService(Context.WifiService)).ConnectionInfo.SSID;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Binds the process to each connected Wi-Fi network in GetAllNetworks order, so when there
        /// is more than one the last binding stands. Any exception ends the loop silently.
        /// </summary>
        public void BindProcessToActiveNetwork()
        {
            try
            {
                ConnectivityManager cm = (ConnectivityManager)this.mContext.GetSystemService(Context.ConnectivityService);
                foreach (Network testNetwork in cm.GetAllNetworks())
                {

                    NetworkInfo ni = cm.GetNetworkInfo(testNetwork);
                    if ((ni.Type == ConnectivityType.Wifi) && (ni.GetState() == NetworkInfo.State.Connected))
                    {
                        global::Android.Util.Log.Info("ixveria", "binding to Network: " + ni.SubtypeName);
                        BindProcessToNetword(testNetwork); // NETWORK_TYPE_WIFI
                        global::Android.Util.Log.Info("ixveria", "finish binding to Network: " + ni.SubtypeName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On API 21 and later, any connected Wi-Fi network among all networks counts; older
        /// versions ask only the legacy Wi-Fi NetworkInfo. Exceptions are logged and give false, as
        /// does finding no connected Wi-Fi network.
        /// </summary>
        public bool isWifiConnected()
        {
            try
            {
                var cm = (ConnectivityManager)mContext.GetSystemService(Context.ConnectivityService);
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    foreach (Network testNetwork in cm.GetAllNetworks())
                    {
                        NetworkInfo ni = cm.GetNetworkInfo(testNetwork);
                        if ((ni.Type == ConnectivityType.Wifi) && (ni.GetState() == NetworkInfo.State.Connected))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (cm != null)
                    {
                        if (cm.GetNetworkInfo(ConnectivityType.Wifi).IsConnected)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                global::Android.Util.Log.Warn("error", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// These labels are matched as substrings of ScanResult.Capabilities; OPEN is the result
        /// when none of them matches.
        /// </summary>
        public const string WPA2 = "WPA2";
        public const string WPA = "WPA";
        public const string WEP = "WEP";
        public const string OPEN = "Open";
        public const string WPA_EAP = "WPA-EAP";
        public const string IEEE8021X = "IEEE8021X";

        /// <summary>
        /// Checks from the end of the list, IEEE8021X first and WEP last, so the longer label wins
        /// when one contains another. For example, "[WPA2-PSK-CCMP][ESS]" contains both "WPA" and
        /// "WPA2" and yields WPA2, "[WPA-EAP-CCMP]" yields WPA-EAP, and "[ESS]" yields Open.
        /// </summary>
        public static string GetScanResultSecurity(ScanResult scanResult)
        {
            var cap = scanResult.Capabilities;
            var securityModes = new List<string> { WEP, WPA, WPA2, WPA_EAP, IEEE8021X };
            for (var i = securityModes.Count - 1; i >= 0; i--)
            {
                if (cap.Contains(securityModes[i]))
                {
                    return securityModes[i];
                }
            }
            return OPEN;
        }

        /// <summary>
        /// Uses the same substring test as GetScanResultSecurity, but any match returns true, so
        /// the order does not matter; "[ESS]" alone gives false.
        /// </summary>
        public static bool IsWifiNetworkEncrypted(ScanResult scanResult)
        {
            var cap = scanResult.Capabilities;
            var securityModes = new List<string> { WEP, WPA, WPA2, WPA_EAP, IEEE8021X };
            for (var i = securityModes.Count - 1; i >= 0; i--)
            {
                if (cap.Contains(securityModes[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the raw live SSID without removing quotes, or null when Wi-Fi is off or no Wi-Fi
        /// network is connected.
        /// </summary>
        public string GetCurrentWiFiSsid()
        {
            if (mWifiManager.IsWifiEnabled && isWifiConnected())
            {
                return mWifiManager.ConnectionInfo.SSID;
            }
            return null;

        }

        /// <summary>
        /// Configured SSIDs are compared exactly as stored, and AddNetworkAndActivate stores them
        /// wrapped in double quotes, so the caller must pass that form. Each match is enabled with
        /// the others disabled and a reconnect is requested, so if several match, the last one
        /// enabled stands.
        /// </summary>
        public void ConnectToExistingNetwork(string ssid)
        {
            foreach (var cfg in this.mWifiManager.ConfiguredNetworks ?? new List<WifiConfiguration>())
            {
                if (cfg.Ssid == ssid)
                {
                    mWifiManager.EnableNetwork(cfg.NetworkId, true);
                    mWifiManager.Reconnect();
                }
            }
        }

        private const int BUILD_VERSION_JELLYBEAN = 17;

        /// <summary>
        /// Written by AddNetworkAndActivate and CancelCheckWifiState, and read by
        /// CheckWifiStateTask on another thread.
        /// </summary>
        private bool IsCheckWifiStateCancelled;

        private WifiManager mWifiManager;

        private Context mContext;

        private List<IIxveRiaWifiCallback> callbacks;

        private object callbackLock;

        /// <summary>
        /// The configuration already stored for the target SSID, kept so UndoNetworkConfiguration
        /// can write it back if the new settings fail.
        /// </summary>
        private WifiConfiguration savedConfiguration;

        /// <summary>
        /// The configuration being applied. AddOrUpdateWifiNetwork sets its NetworkId, which
        /// CheckWifiStateTask enables again later.
        /// </summary>
        private WifiConfiguration newWifiConfiguration;

        private static IxveRiaWifiManager instance;

        /// <summary>
        /// Chosen by AddNetworkAndActivate from the current connection; CheckWifiStateTask reads it
        /// to decide whether to wait for a disconnect first.
        /// </summary>
        private ConnectToNetworkState connectToNetworkState;

        private WifiInfo mWifiInfo;

        private ICollection<ScanResult> mWiFiNetworks;

        private WiFiBroadcastReceiver wifiScanResultsAvailable;

        private static Timer scanWiFiTimeoutTimer;

        /// <summary>
        /// Returns false only when the configuration cannot be added, updated or saved. True means
        /// the attempt has started, and the outcome arrives later through CheckWifiNetworkCallback.
        /// State and the cancel flag are reset first, so a new call replaces an earlier attempt's
        /// data.
        /// </summary>
        public bool AddNetworkAndActivate(ScanResult scanResult, string password)
        {
            savedConfiguration = null;
            newWifiConfiguration = null;
            connectToNetworkState = ConnectToNetworkState.ConnectToNetworkDoNothing;
            IsCheckWifiStateCancelled = false;

            //look for exisiting network configuration; none are listed while WiFi is off
            foreach (WifiConfiguration cfg in mWifiManager.ConfiguredNetworks ?? new List<WifiConfiguration>())
            {
                try
                {
                    // Stored SSIDs carry double quotes, so the scan result's plain SSID is wrapped
                    // before comparing. An exception on one entry skips only that entry.
                    if (cfg.Ssid == ("\"" + scanResult.Ssid + "\""))
                    {
                        savedConfiguration = cfg;
                        break;
                    }
                }
                catch (Exception ex)
                {
                }

            }

            //attempt to connect to the network
            //intialize new network config
            newWifiConfiguration = new WifiConfiguration();
            var security = new belbeNex.Android.Services.WiFi.ConfigurationSecuritiesV8();
            // The security type comes from the scan result's capabilities and is applied together
            // with the password.
            security.setupSecurity(newWifiConfiguration, security.getScanResultSecurity(scanResult), password);
            newWifiConfiguration.Ssid = "\"" + scanResult.Ssid + "\"";

            //turn on wifi if it is not on alreadu
            if (!mWifiManager.IsWifiEnabled)
            {
                mWifiManager.SetWifiEnabled(true);
            }

            if (!AddOrUpdateWifiNetwork())
            {
                UndoNetworkConfiguration();
                return false;
            }

            // Example: connected to "Office" while joining "Device" sets WaitForDisconnect and
            // disconnects. Already connected to "Device" leaves DoNothing. With no connection,
            // WaitForConnect is set and the new network is enabled directly. Quotes are stripped
            // on both sides so quoted and unquoted forms compare equal.
            if (isWifiConnected())
            {
                var ssid = mWifiManager.ConnectionInfo.SSID.Replace("\"", "");
                var newSsid = newWifiConfiguration.Ssid.Replace("\"", "");
                if (ssid != newSsid)
                {
                    connectToNetworkState = ConnectToNetworkState.ConnectToNetworkWaitForDisconnect;
                    mWifiManager.Disconnect();
                }
                else
                {
                    connectToNetworkState = ConnectToNetworkState.ConnectToNetworkDoNothing;
                }
            }
            else
            {
                this.connectToNetworkState = ConnectToNetworkState.ConnectToNetworkWaitForConnect;

                //activate configuration
                mWifiManager.EnableNetwork(newWifiConfiguration.NetworkId, true);

                mWifiManager.Reconnect();
            }

            // The check runs as a separate task, so this method returns before the connection
            // outcome is known.
            Task t = new Task(CheckWifiStateTask);
            t.Start();

            return true;
        }

        /// <summary>
        /// The disconnect wait checks this flag and stops; the connect wait keeps polling, but
        /// notifyNetworkSettingsCallbacks drops its result.
        /// </summary>
        public void CancelCheckWifiState()
        {
            this.IsCheckWifiStateCancelled = true;
        }

        /// <summary>
        /// When needed, waits up to 100 polls of 100 ms (about 10 s) for the old network to drop,
        /// and continues even if it did not. On API 23 it reports failure at once. Otherwise it
        /// enables the new network again and waits 1 s. It then polls up to 350 times at 100 ms
        /// (about 35 s plus call time) for a connection with a matching SSID. A match binds the
        /// process and reports ConnectionOk; a timeout or any exception reports ConnectionFailed.
        /// </summary>
        private void CheckWifiStateTask()
        {
            try
            {

                if (connectToNetworkState == ConnectToNetworkState.ConnectToNetworkWaitForDisconnect)
                {
                    for (int i = 0; i < 100; i++)
                    {
                        if (IsCheckWifiStateCancelled)
                        {
                            return;
                        }

                        if (!isWifiConnected())
                        {
                            connectToNetworkState = ConnectToNetworkState.ConnectToNetworkWaitForConnect;

                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                }

                var buildVersion = global::Android.OS.Build.VERSION.SdkInt;

                if (buildVersion >= BuildVersionCodes.M && buildVersion < BuildVersionCodes.N)
                {
                    notifyNetworkSettingsCallbacks(ConnectToWiFiResult.ConnectionFailed);
                    return;
                }

                mWifiManager.EnableNetwork(newWifiConfiguration.NetworkId, true);

                // give android some time
                System.Threading.Thread.Sleep(1000);

                for (int i = 0; i < 350; i++)
                {
                    if (isWifiConnected())
                    {
                        var ssid = mWifiManager.ConnectionInfo.SSID.Replace("\"", "");
                        var newSsid = newWifiConfiguration.Ssid.Replace("\"", "");
                        global::Android.Util.Log.Info("ixveria", "connected to WiFi: " + ssid);
                        if (ssid == newSsid)
                        {
                            BindProcessToActiveNetwork();
                            notifyNetworkSettingsCallbacks(ConnectToWiFiResult.ConnectionOk);
                            return;
                        }
                    }
                    else
                    {
                        global::Android.Util.Log.Info("ixveria", "Not connected to WiFi");
                    }

                    System.Threading.Thread.Sleep(100);
                }


            }
            catch (Exception ex)
            {

            }

            notifyNetworkSettingsCallbacks(ConnectToWiFiResult.ConnectionFailed);
        }

        /// <summary>
        /// Passing null removes the process binding set by BindProcessToNetword, so sockets follow
        /// the system default network again; exceptions are ignored.
        /// </summary>
        public void ClearNetworkBinding()
        {
            try
            {
                // API 22 and below use the older static call; later versions use
                // BindProcessToNetwork.
                if (global::Android.OS.Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1)
                {
                    global::Android.Net.ConnectivityManager.SetProcessDefaultNetwork(null);
                }
                else
                {
                    ((ConnectivityManager)this.mContext.GetSystemService(Context.ConnectivityService)).BindProcessToNetwork(null);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the same version split as ClearNetworkBinding, and exceptions are ignored here too.
        /// </summary>
        private void BindProcessToNetword(Network network)
        {
            try
            {
                if (global::Android.OS.Build.VERSION.SdkInt <= BuildVersionCodes.LollipopMr1)
                {
                    global::Android.Net.ConnectivityManager.SetProcessDefaultNetwork(network);
                }
                else
                {
                    ((ConnectivityManager)this.mContext.GetSystemService(Context.ConnectivityService)).BindProcessToNetwork(network);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// With no saved configuration, the network is added and receives a new id; otherwise the
        /// saved id is reused and that entry is overwritten. A -1 id from the platform and a false
        /// SaveConfiguration are treated alike: both restore the saved configuration and return
        /// false.
        /// </summary>
        private bool AddOrUpdateWifiNetwork()
        {
            int networkConfigId;

            if (this.savedConfiguration == null)
            {
                networkConfigId = mWifiManager.AddNetwork(newWifiConfiguration);
                newWifiConfiguration.NetworkId = networkConfigId;
            }
            else
            {
                newWifiConfiguration.NetworkId = savedConfiguration.NetworkId;
                networkConfigId = mWifiManager.UpdateNetwork(newWifiConfiguration);
            }

            if (networkConfigId == -1)
            {
                UndoNetworkConfiguration();
                return false;
            }

            if (!mWifiManager.SaveConfiguration())
            {
                UndoNetworkConfiguration();
                return false;
            }
            return true;

        }

        /// <summary>
        /// Writes the previously saved configuration back and saves it only if that update
        /// succeeds. When there was no saved configuration, nothing happens.
        /// </summary>
        private void UndoNetworkConfiguration()
        {
            if (this.savedConfiguration != null)
            {
                if (mWifiManager.UpdateNetwork(savedConfiguration) != -1)
                {
                    mWifiManager.SaveConfiguration();
                }
            }
        }

        /// <summary>
        /// On API 17 and later, a value wrapped in double quotes loses them, so "\"Home\"" becomes
        /// "Home". An unquoted "Home", a lone "\"" and any value on older versions come back
        /// unchanged.
        /// </summary>
        public static string removeSSIDQuotes(string connectedSSID)
        {
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= BUILD_VERSION_JELLYBEAN)
            {
                if (connectedSSID.Length >= 2 && connectedSSID.StartsWith("\"") && connectedSSID.EndsWith("\""))
                {
                    connectedSSID = connectedSSID.Substring(1, connectedSSID.Length - 2);
                }
            }

            return connectedSSID;
        }

    }
}
