/*
 * Builds and writes NFC tokens that carry Wi-Fi settings, and routes discovered tags to an
 * activity. GenerateNdefWiFiMessage packs the SSID and password into a type-length-value payload.
 * That payload goes into a single MIME record of NFC_TOKEN_MIME_TYPE. WriteTag writes such a
 * message to an NDEF tag, or formats an unformatted tag with it. GetCardId turns a tag id into a
 * number, and the constants are the field ids and auth types used in the payload.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace belbeNex.Android.Nfc
{
    public static class NfcHelper
    {
        /// <summary>
        /// Each field id is written big-endian as the 2-byte type of one payload entry.
        /// </summary>
        public const short CREDENTIAL_FIELD_ID = 0x100E;
        public const short SSID_FIELD_ID = 0x1045;
        public const short NETWORK_KEY_FIELD_ID = 0x1027;
        public const short AUTH_TYPE_FIELD_ID = 0x1003;
        /// <summary>
        /// Length in bytes of the value in the auth type entry.
        /// </summary>
        public const short AUTH_TYPE_EXPECTED_SIZE = 0x0002;

        /** Authentication type: Open. */
        public const short AUTH_TYPE_OPEN = 0x0001;
        /** Authentication type: WPA-Personal. */
        public const short AUTH_TYPE_WPA_PSK = 0x0002;
        /** Authentication type: WPA-Enterprise. */
        public const short AUTH_TYPE_WPA_EAP = 0x0008;
        /** Authentication type: WPA2-Enterprise. */
        public const short AUTH_TYPE_WPA2_EAP = 0x0010;
        /** Authentication type: WPA2-Personal. */
        public const short AUTH_TYPE_WPA2_PSK = 0x0020;

        /** Max accepted size of an SSID is 32 byte as per IEEE-802.11 spec. */
        public const int MAX_SSID_SIZE_BYTES = 32;
        /** Size of a MAC address 6 bytes. */
        public const int MAX_MAC_ADDRESS_SIZE_BYTES = 6;

        /**
     * The max possible length of the network key: a hexadecimal 64-byte string.
     */
        public const int MAX_NETWORK_KEY_SIZE_BYTES = 64;

        /**
    * The MIME type of Wi-Fi configuration tokens.
    */

        public const String NFC_TOKEN_MIME_TYPE = "application/vnd.wfa.wsc";

        /// <summary>
        /// Builds the number big-endian, shifting the total left 8 bits before adding each byte.
        /// Example: {0x01, 0x02} gives 0x0102, which is 258. Bytes are unsigned, so nothing is
        /// sign-extended. With more than 8 bytes, the leading ones are shifted out, and an empty
        /// array gives 0.
        /// </summary>
        public static long GetCardId(byte[] idArray)
        {
            long cardId = 0;
            for (int i = 0; i < idArray.Count(); i++)
            {
                cardId <<= 8;
                cardId += idArray[i];
            }
            return cardId;
        }

        /// <summary>
        /// Enables foreground dispatch with a PendingIntent that reopens `type` as single top, so
        /// tags go to that activity while it is in front. The filters and tech lists passed are
        /// null, so every discovered tag is delivered. On a device without NFC, GetDefaultAdapter
        /// returns null and this call throws.
        /// </summary>
        public static void StartNfcListenForCards(Activity activity, Context context, Type type)
        {
            String[][] techListsArray = new String[][] {
                new String[] { "android.nfc.tech.IsoDep" },
                new String[] { "android.nfc.tech.NfcA" },
                new String[] { "android.nfc.tech.NfcB" },
                new String[] { "android.nfc.tech.NfcF" },
                new String[] { "android.nfc.tech.NfcV" },
                new String[] { "android.nfc.tech.Ndef" },
                new String[] { "android.nfc.tech.NdefFormatable" },
                new String[] { "android.nfc.tech.MifareClassic" },
                new String[] { "android.nfc.tech.MifareUltralight" }
            ,
                new String[] { "android.nfc.tech.NfcA", "android.nfc.tech.MifareClassic", "android.nfc.tech.NdefFormatable" }};

            IntentFilter tech = new IntentFilter(NfcAdapter.ActionTechDiscovered);
            tech.AddAction(NfcAdapter.ActionTagDiscovered);
            tech.AddAction(NfcAdapter.ActionNdefDiscovered);
            Intent intent = new Intent(context, type);
            intent.AddFlags(ActivityFlags.SingleTop);
            NfcAdapter.GetDefaultAdapter(context).EnableForegroundDispatch(
                activity,
                PendingIntent.GetActivity(context, 0, intent, 0),
                null,
                null
            );
        }

        /// <summary>
        /// The message holds one MIME-media record with an empty id, and its type is the ASCII
        /// bytes of the MIME string.
        /// </summary>
        public static NdefMessage GenerateNdefWiFiMessage(string ssid, string password)
        {
            var wifiPayLoad = GenerateNdefWifiPayload(ssid, password);

            var record = new NdefRecord(NdefRecord.TnfMimeMedia, Encoding.ASCII.GetBytes(NFC_TOKEN_MIME_TYPE), new byte[] { }, wifiPayLoad);
            return new NdefMessage(new NdefRecord[] { record });
        }

        /// <summary>
        /// The layout is a credential header (id and length), then the SSID entry, the auth type
        /// entry and the network key entry. Each entry is a 2-byte id and a 2-byte length followed
        /// by the value. A null ssid or password throws in GetBytes.
        /// </summary>
        static byte[] GenerateNdefWifiPayload(string ssid, string passsword)
        {
            byte[] ssidBytes = Encoding.UTF8.GetBytes(ssid);
            byte[] passwordBytes = Encoding.UTF8.GetBytes(passsword);

            // The auth type is always WPA-Personal, whatever network is given.
            short authType = NfcHelper.AUTH_TYPE_WPA_PSK;

            // The 18 is the fixed header bytes: 4 for the credential, 4 for the SSID, 6 for the
            // auth type (header plus 2-byte value) and 4 for the key. Example: "home" (4 bytes)
            // and "secret12" (8 bytes) give 30, a credential length of 26 and a 30-byte array.
            int payloadSize = 18 + ssidBytes.Length + passwordBytes.Length;

            var list = new List<byte>();

            // HostToNetworkOrder swaps the short on little-endian hosts, so BitConverter emits
            // big-endian bytes on any device.
            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(NfcHelper.CREDENTIAL_FIELD_ID)));
            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)(payloadSize - 4))));

            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(NfcHelper.SSID_FIELD_ID)));
            // Lengths are cast to short, so a value above 32767 bytes wraps.
            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)ssidBytes.Length)));
            list.AddRange(ssidBytes);

            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(NfcHelper.AUTH_TYPE_FIELD_ID)));
            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(NfcHelper.AUTH_TYPE_EXPECTED_SIZE)));
            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(authType)));

            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(NfcHelper.NETWORK_KEY_FIELD_ID)));
            list.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)passwordBytes.Length)));
            list.AddRange(passwordBytes);

            return list.ToArray();
        }

        /// <summary>
        /// A null tag is ignored. A tag with NDEF support is written directly. Otherwise a
        /// formatable tag is formatted with the message, and a tag with neither is left untouched
        /// without error. Each connection is closed in finally, and exceptions reach the caller.
        /// </summary>
        public static void WriteTag(Tag tag, NdefMessage message)
        {
            if (tag != null)
            {
                try
                {
                    Ndef ndefTag = Ndef.Get(tag);
                    if (ndefTag == null)
                    {
                        NdefFormatable ndefFormat = NdefFormatable.Get(tag);
                        if (ndefFormat != null)
                        {
                            ndefFormat.Connect();
                            try
                            {
                                ndefFormat.Format(message);
                            }
                            finally
                            {
                                ndefFormat.Close();
                            }
                        }
                    }
                    else
                    {
                        ndefTag.Connect();
                        try
                        {
                            ndefTag.WriteNdefMessage(message);
                        }
                        finally
                        {
                            ndefTag.Close();
                        }
                    }

                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Unlike WriteTag, this swallows connect and format failures, so the caller cannot tell
        /// whether the write worked. Close still runs, and a tag that is not formatable is skipped.
        /// </summary>
        public static void TryFormatNfcTag(Tag tag, NdefMessage msg)
        {
            NdefFormatable format = NdefFormatable.Get(tag);
            if (format != null)
            {
                try
                {
                    format.Connect();
                    try
                    {
                        format.Format(msg);
                    }
                    catch (Exception e)
                    {
                        // Format tag with the ndef message failed.
                    }
                }
                catch (Exception e)
                {
                    // Connect operation failed.
                }
                finally
                {
                    format.Close();
                }
            }
        }
    }
}
