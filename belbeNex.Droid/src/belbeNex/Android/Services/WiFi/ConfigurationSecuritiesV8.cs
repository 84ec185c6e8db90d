/*
 * Maps Wi-Fi networks to one of four security levels (none, WEP, PSK, EAP), from either a saved
 * WifiConfiguration or a scan result. Levels are passed around as their decimal strings.
 * setupSecurity parses the same digits that the getters return, and isOpenNetwork compares against
 * "0". setupSecurity also clears and fills a WifiConfiguration for a level and password.
 * getDisplaySecirityString turns a scan result into a short label.
 */
using System;
using System.Text.RegularExpressions;
using Android.Net.Wifi;

namespace belbeNex.Android.Services.WiFi
{
    public class ConfigurationSecuritiesV8 : ConfigurationSecurities
    {
        private const int SECURITY_NONE = 0;
        private const int SECURITY_WEP = 1;
        private const int SECURITY_PSK = 2;
        private const int SECURITY_EAP = 3;
        /// <summary>
        /// Checks run in order, so a PSK bit wins over EAP bits. With neither set, a non-null first
        /// WEP key means WEP and anything else means open.
        /// </summary>
        private static int getSecurity(WifiConfiguration config)
        {
            if (config.AllowedKeyManagement.Get((int)KeyManagementType.WpaPsk))
            {
                return SECURITY_PSK;
            }
            if (config.AllowedKeyManagement.Get((int)KeyManagementType.WpaEap) ||
                config.AllowedKeyManagement.Get((int)KeyManagementType.Ieee8021x))
            {
                return SECURITY_EAP;
            }
            return (config.WepKeys[0] != null) ? SECURITY_WEP : SECURITY_NONE;
        }

        /// <summary>
        /// These are substring tests on the capabilities text, checked in the order WEP, PSK, EAP.
        /// For example, "[WPA2-PSK-CCMP][ESS]" gives PSK, and text containing both PSK and EAP also
        /// gives PSK.
        /// </summary>
        private static int getSecurity(ScanResult result)
        {
            if (result.Capabilities.Contains("WEP"))
            {
                return SECURITY_WEP;
            }
            else if (result.Capabilities.Contains("PSK"))
            {
                return SECURITY_PSK;
            }
            else if (result.Capabilities.Contains("EAP"))
            {
                return SECURITY_EAP;
            }
            return SECURITY_NONE;
        }
        public override string getWifiConfigurationSecurity(WifiConfiguration wifiConfig)
        {
            return getSecurity(wifiConfig).ToString();
        }

        public override string getScanResultSecurity(ScanResult scanResult)
        {
            return getSecurity(scanResult).ToString();
        }

        public override void setupSecurity(
            WifiConfiguration config, String security, String password)
        {
            // Every bit set is cleared first, so no bits from an earlier configuration carry over.
            config.AllowedAuthAlgorithms.Clear();
            config.AllowedGroupCiphers.Clear();
            config.AllowedKeyManagement.Clear();
            config.AllowedPairwiseCiphers.Clear();
            config.AllowedProtocols.Clear();

            // null means open. Text that is not a number throws from int.Parse. A number that is
            // not a known level reaches default and leaves all sets empty.
            int securityType = (security == null) ? SECURITY_NONE : int.Parse(security);

            // First set up the security stuff
            switch (securityType)
            {
                case SECURITY_NONE:
                    {
                        config.AllowedKeyManagement.Set((int)KeyManagementType.None);
                        break;
                    }

                case SECURITY_WEP:
                    {
                        config.AllowedKeyManagement.Set((int)KeyManagementType.None);
                        config.AllowedAuthAlgorithms.Set((int)AuthAlgorithmType.Open);
                        config.AllowedAuthAlgorithms.Set((int)AuthAlgorithmType.Shared);

                        int length = (password == null) ? 0 : password.Length;
                        // A null or empty password leaves WepKeys[0] as it was. Example:
                        // "1A2B3C4D5E" (10 hex characters) is stored raw, while "abcde" is stored
                        // in quotes.
                        if (length != 0)
                        {
                            // WEP-40, WEP-104, and 256-bit WEP (WEP-232?)
                            if ((length == 10 || length == 26 || length == 58) &&
                                Regex.Match(password, "^[0-9A-Fa-f]*$").Success)
                                config.WepKeys[0] = password;	// No quotes around hex string
                            else
                            {
                                config.WepKeys[0] = '\"' + password + '\"';	// ASCII
                            }
                        }
                        break;
                    }
                case SECURITY_PSK:
                    {

                        config.AllowedKeyManagement.Set((int)KeyManagementType.WpaPsk);
                        int length = (password == null) ? 0 : password.Length;
                        if (length != 0)
                        {
                            // Match is not anchored, so it looks for 64 consecutive hex digits
                            // anywhere in the password. Example: a 63-character passphrase is
                            // stored in quotes.
                            if (Regex.Match(password, "[0-9A-Fa-f]{64}").Success)
                                config.PreSharedKey = password;							// 64 hex digits
                            else
                                config.PreSharedKey = '\"' + password + '\"';	// ASCII
                        }

                        break;
                    }
                case SECURITY_EAP:
                    {
                        // Only key management is set for EAP, and no credentials are added.
                        config.AllowedKeyManagement.Set((int)KeyManagementType.WpaEap);
                        config.AllowedKeyManagement.Set((int)KeyManagementType.Ieee8021x);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        private enum PskType
        {
            UNKNOWN,
            WPA,
            WPA2,
            WPA_WPA2
        }

        /// <summary>
        /// "WPA2-PSK" does not contain "WPA-PSK", so the two tests are independent, and both
        /// present gives WPA_WPA2.
        /// </summary>
        private static PskType getPskType(ScanResult result)
        {
            bool wpa = result.Capabilities.Contains("WPA-PSK");
            bool wpa2 = result.Capabilities.Contains("WPA2-PSK");
            if (wpa2 && wpa)
            {
                return PskType.WPA_WPA2;
            }
            else if (wpa2)
            {
                return PskType.WPA2;
            }
            else if (wpa)
            {
                return PskType.WPA;
            }
            return PskType.UNKNOWN;
        }
        /// <summary>
        /// Example: "[WPA-PSK-TKIP][WPA2-PSK-CCMP]" is PSK with both types and shows "WPA2". A PSK
        /// network with neither "WPA-PSK" nor "WPA2-PSK" in its text shows "?".
        /// </summary>
        public override string getDisplaySecirityString(ScanResult scanResult)
        {
            int security = getSecurity(scanResult);
            switch (security)
            {
                case SECURITY_PSK:
                    switch (getPskType(scanResult))
                    {
                        case PskType.WPA:
                            return "WPA";
                        case PskType.WPA_WPA2:
                        case PskType.WPA2:
                            return "WPA2";
                        default:
                            return "?";
                    }
                case SECURITY_NONE:
                    return "OPEN";
                case SECURITY_WEP:
                    return "WEP";
                case SECURITY_EAP:
                    return "EAP";
                default:
                    return "?";
            }
        }

        /// <summary>
        /// Expects the decimal string form, so only "0" counts as open.
        /// </summary>
        public override bool isOpenNetwork(string security)
        {
            return SECURITY_NONE.ToString() == security;
        }
    }
}
