// Stand-in for the phone's radios (Android.Net, Android.Net.Wifi, Android.Nfc): no real radio.
// The Wi-Fi networks in range come from the BELBENEX_WIFI_NETWORKS setting
// ("SSID:SECURITY:PASSWORD[:FREQUENCY[:LEVEL]];..."), the phone starts on the first of them, and
// BELBENEX_PHONE_NFC=1 gives the phone NFC. A device's NFC tag hands the Wi-Fi settings written
// to it on to the device at BELBENEX_DEVICE_URL, as the device reads its tag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.App;
using Android.Content;
using Android.StandIn;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private string text;

        public static Uri Parse(string uriString) => new Uri { text = uriString };

        public override string ToString() => text;
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class Network : Java.Lang.Object
    {
        internal ConnectivityType Type;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public enum State { Connected, Disconnected }

        private readonly bool connected;

        internal NetworkInfo(ConnectivityType type, bool connected)
        {
            Type = type;
            this.connected = connected;
        }

        public ConnectivityType Type { get; }
        public string SubtypeName => Type.ToString();
        public bool IsConnected => connected;

        public State GetState() => connected ? State.Connected : State.Disconnected;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public static Network BoundNetwork { get; private set; }

        public Network[] GetAllNetworks()
        {
            var networks = new List<Network> { new Network { Type = ConnectivityType.Mobile } };
            if (Wifi.WifiManager.Instance.Connected != null)
            {
                networks.Add(new Network { Type = ConnectivityType.Wifi });
            }
            return networks.ToArray();
        }

        public NetworkInfo GetNetworkInfo(Network network) => GetNetworkInfo(network.Type);

        public NetworkInfo GetNetworkInfo(ConnectivityType type) => new NetworkInfo(type, type == ConnectivityType.Mobile || Wifi.WifiManager.Instance.Connected != null);

        public bool BindProcessToNetwork(Network network)
        {
            // Only records the network. The process's traffic is not routed through it, unlike
            // Android, where the process's sockets then use that network.
            BoundNetwork = network;
            return true;
        }

        public static bool SetProcessDefaultNetwork(Network network)
        {
            BoundNetwork = network;
            return true;
        }
    }
}

namespace Android.Net.Wifi
{
    public enum KeyManagementType { None = 0, WpaPsk = 1, WpaEap = 2, Ieee8021x = 3 }
    public enum AuthAlgorithmType { Open = 0, Shared = 1 }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public string Bssid { get; set; }
        public string Capabilities { get; set; }
        public int Frequency { get; set; }
        public int Level { get; set; }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string SSID { get; set; }
        public string BSSID { get; set; }
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        public string Ssid { get; set; }
        public int NetworkId { get; set; } = -1;
        public string PreSharedKey { get; set; }
        public string[] WepKeys { get; } = new string[4];
        public Java.Util.BitSet AllowedKeyManagement { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedAuthAlgorithms { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedGroupCiphers { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedPairwiseCiphers { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedProtocols { get; } = new Java.Util.BitSet();

        /// <summary>
        /// What the system keeps: Android copies a configuration it is handed, so the caller's
        /// object keeps its own network id.
        /// </summary>
        internal WifiConfiguration Saved(int networkId)
        {
            var saved = (WifiConfiguration)MemberwiseClone();
            saved.NetworkId = networkId;
            return saved;
        }
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        public static WifiManager Instance { get; } = new WifiManager();

        private readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();
        private int lastEnabled = -1;
        private bool enabled = true;

        private WifiManager()
        {
            var first = InRange().FirstOrDefault();
            if (first != null)
            {
                Join(first.Ssid, first.Password);
            }
        }

        private class InRangeNetwork
        {
            public string Ssid, Security, Password;
            public int Frequency, Level;
        }

        private static List<InRangeNetwork> InRange()
        {
            return (Environment.GetEnvironmentVariable("BELBENEX_WIFI_NETWORKS") ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries).Select(entry =>
            {
                var parts = entry.Split(':');
                string Part(int i, string defaultValue) => parts.Length > i && parts[i] != string.Empty ? parts[i] : defaultValue;
                return new InRangeNetwork { Ssid = parts[0], Security = Part(1, "Open"), Password = Part(2, string.Empty), Frequency = int.Parse(Part(3, "2412")), Level = int.Parse(Part(4, "-55")) };
            }).ToList();
        }

        /// <summary>
        /// The SSID the phone is on, or null.
        /// </summary>
        public string Connected { get; private set; }

        public bool IsWifiEnabled => enabled;

        /// <summary>
        /// Switching Wi-Fi off leaves the network; the saved networks are not listed while it is off.
        /// </summary>
        public bool SetWifiEnabled(bool enabled)
        {
            // Always succeeds here. Newer Android releases refuse this for ordinary apps and
            // return false.
            this.enabled = enabled;
            if (!enabled)
            {
                Connected = null;
            }
            return true;
        }

        public WifiInfo ConnectionInfo => new WifiInfo { SSID = Connected == null ? "<unknown ssid>" : "\"" + Connected + "\"", BSSID = Connected == null ? null : Bssid(Connected) };

        public IList<ScanResult> ScanResults => InRange().Select(n => new ScanResult
        {
            Ssid = n.Ssid,
            Bssid = Bssid(n.Ssid),
            Capabilities = n.Security == "Open" ? "[ESS]" : n.Security == "WEP" ? "[WEP][ESS]" : "[" + n.Security + "-PSK-CCMP][ESS]",
            Frequency = n.Frequency,
            Level = n.Level
        }).ToList();

        public IList<WifiConfiguration> ConfiguredNetworks => enabled ? configured.ToList() : null;

        private static string Bssid(string ssid)
        {
            // The BSSID comes from the SSID's string hash, which .NET randomizes per process, so
            // it holds only within one run. A real BSSID is the access point's MAC address.
            var hash = BitConverter.GetBytes(ssid.GetHashCode());
            return "02:00:" + string.Join(":", hash.Select(b => b.ToString("x2")));
        }

        public bool StartScan()
        {
            Phone.PostDelayed(() => Phone.SendBroadcast(new Intent(ScanResultsAvailableAction)), 200);
            return true;
        }

        public int AddNetwork(WifiConfiguration config)
        {
            lock (configured)
            {
                var networkId = configured.Count == 0 ? 1 : configured.Max(c => c.NetworkId) + 1;
                configured.Add(config.Saved(networkId));
                return networkId;
            }
        }

        public int UpdateNetwork(WifiConfiguration config)
        {
            lock (configured)
            {
                var index = configured.FindIndex(c => c.NetworkId == config.NetworkId);
                if (index < 0)
                {
                    return -1;
                }
                configured[index] = config.Saved(config.NetworkId);
                return config.NetworkId;
            }
        }

        public bool SaveConfiguration() => true;

        /// <summary>
        /// disableOthers is ignored, and the join finishes before the call returns. Android
        /// connects in the background and reports the outcome through broadcasts.
        /// </summary>
        public bool EnableNetwork(int networkId, bool disableOthers)
        {
            lastEnabled = networkId;
            var config = configured.FirstOrDefault(c => c.NetworkId == networkId);
            if (config == null)
            {
                return false;
            }
            var key = config.PreSharedKey ?? config.WepKeys[0] ?? string.Empty;
            Join(config.Ssid.Trim('"'), key.Trim('"'));
            return true;
        }

        public bool Disconnect()
        {
            Connected = null;
            return true;
        }

        public bool Reconnect() => lastEnabled >= 0 && EnableNetwork(lastEnabled, true);

        /// <summary>
        /// Joins a network in range when the password fits, as the phone's Wi-Fi settings do
        /// (switching Wi-Fi on), and keeps it among the saved networks.
        /// </summary>
        public bool Join(string ssid, string password)
        {
            var network = InRange().FirstOrDefault(n => n.Ssid == ssid);
            if (network == null || (network.Security != "Open" && network.Password != (password ?? string.Empty)))
            {
                return false;
            }
            enabled = true;
            Connected = ssid;
            if (!configured.Any(c => c.Ssid == "\"" + ssid + "\""))
            {
                AddNetwork(new WifiConfiguration { Ssid = "\"" + ssid + "\"", PreSharedKey = network.Security == "Open" ? null : "\"" + password + "\"" });
            }
            return true;
        }
    }
}

namespace Android.Nfc
{
    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        private static readonly NfcAdapter adapter = new NfcAdapter();
        private Activity dispatchTo;

        public static NfcAdapter GetDefaultAdapter(Context context) => Environment.GetEnvironmentVariable("BELBENEX_PHONE_NFC") == "1" ? adapter : null;

        public bool IsEnabled => true;

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            // Only the activity is kept; the pending intent, filters and tech lists are ignored,
            // so any touched tag goes to it. Android matches tags against the filters and delivers
            // them through the pending intent.
            dispatchTo = activity;
        }

        /// <summary>
        /// A tag comes near the phone: the activity in front that asked for tags gets it through
        /// OnNewIntent. Returns false when no activity takes it.
        /// </summary>
        public static bool Touch(Tag tag)
        {
            return Phone.Run(() =>
            {
                var activity = adapter.dispatchTo;
                if (GetDefaultAdapter(null) == null || activity == null || Phone.Stack.LastOrDefault() != activity)
                {
                    return false;
                }
                var intent = new Intent(NfcAdapter.ActionTagDiscovered).PutExtra(ExtraTag, tag);
                activity.Pause();
                activity.OnNewIntent(intent);
                activity.Resume();
                return true;
            });
        }
    }

    public class NdefRecord : Java.Lang.Object
    {
        public const short TnfMimeMedia = 2;

        private readonly byte[] payload;

        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            // Only the payload is kept; the TNF, type and id are dropped, whereas Android's record
            // stores and validates them.
            this.payload = payload;
        }

        public byte[] GetPayload() => payload;
    }

    public class NdefMessage : Java.Lang.Object
    {
        private readonly NdefRecord[] records;

        public NdefMessage(NdefRecord[] records)
        {
            this.records = records;
        }

        public NdefRecord[] GetRecords() => records;
    }

    /// <summary>
    /// The NFC tag of a device: its first record names the device's serial after "0.0.1:".
    /// </summary>
    public class Tag : Java.Lang.Object
    {
        public Tag(string serialNumber)
        {
            SerialNumber = serialNumber;
            Message = new NdefMessage(new[] { new NdefRecord(NdefRecord.TnfMimeMedia, Encoding.ASCII.GetBytes("text/plain"), new byte[0], Encoding.ASCII.GetBytes("device\n0.0.1:" + serialNumber + "\n")) });
        }

        public string SerialNumber { get; }
        public NdefMessage Message { get; internal set; }

        /// <summary>
        /// The device reads the Wi-Fi credential written to its tag (WSC fields: SSID 0x1045,
        /// network key 0x1027) and sends it to itself as over its access point.
        /// </summary>
        internal void Written(NdefMessage message)
        {
            Message = message;
            var payload = message.GetRecords()[0].GetPayload();
            string ssid = null, key = null;
            for (int i = 4; i + 4 <= payload.Length;)
            {
                var field = payload[i] << 8 | payload[i + 1];
                var length = payload[i + 2] << 8 | payload[i + 3];
                var value = Encoding.UTF8.GetString(payload, i + 4, length);
                if (field == 0x1045) ssid = value;
                if (field == 0x1027) key = value;
                i += 4 + length;
            }
            var body = "{\"Ssid\":" + System.Text.Json.JsonSerializer.Serialize(ssid) + ",\"Password\":" + System.Text.Json.JsonSerializer.Serialize(key) + ",\"SerialNumber\":" + System.Text.Json.JsonSerializer.Serialize(SerialNumber) + "}";
            using (var http = new HttpClient())
            {
                http.PostAsync(Environment.GetEnvironmentVariable("BELBENEX_DEVICE_URL") + "wifi", new StringContent(body, Encoding.UTF8, "application/json")).Wait();
            }
        }
    }
}

namespace Android.Nfc.Tech
{
    public class Ndef : Java.Lang.Object
    {
        private Tag tag;

        /// <summary>
        /// Always gives an Ndef, while Android gives null for a tag without NDEF support.
        /// </summary>
        public static Ndef Get(Tag tag) => new Ndef { tag = tag };

        /// <summary>
        /// Gives the tag's current message, including one written since. Android's cached message
        /// is the one read when the tag was discovered.
        /// </summary>
        public NdefMessage CachedNdefMessage => tag.Message;

        /// <summary>
        /// Connect and Close do nothing, and writing works without Connect, whereas Android throws
        /// when the tag is not connected.
        /// </summary>
        public void Connect() { }

        public void Close() { }

        public void WriteNdefMessage(NdefMessage message) => tag.Written(message);
    }

    public class NdefFormatable : Java.Lang.Object
    {
        /// <summary>
        /// Always null here. Android gives an object for a tag that can be formatted.
        /// </summary>
        public static NdefFormatable Get(Tag tag) => null;

        public void Connect() { }

        public void Close() { }

        public void Format(NdefMessage message) { }
    }
}
