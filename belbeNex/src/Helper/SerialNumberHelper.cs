/*
 * Extracts a serial number from scanned code text and checks whether a numeric serial number falls
 * inside one fixed range.
 */
using System;

namespace belbeNex.Helper
{
    public static class SerialNumberHelper
    {
        public static string GetSerialNumberFromScanResult(string scanResult)
        {
            //new EFR firmware QR code contains the serial number with preceeding "AD"
            if (scanResult.StartsWith("{"))
            {
                // Text that starts with '{' is split on any newline style, and the rest of the
                // first trimmed line that begins with "AD" is returned. For example, "  AD6301900"
                // gives "6301900".
                var rows = scanResult.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                foreach(var row in rows)
                {
                    var line = row.Trim();
                    if (line.StartsWith("AD"))
                    {
                        return line.Substring(2);
                    }
                }
            }

            // Any other text, or '{' text with no AD line, is returned unchanged.
            return scanResult;
        }

        public static bool IsSpecialWebpageInstallationNeeded(long serialNumber)
        {
            //if Serial numbers are between (both included)
            if(serialNumber >= 6301831 && serialNumber <= 6302848)
            {
                return true;
            }

            return false;
        }

        public static bool IsSpecialWebpageInstallationNeeded(string serialNumberString)
        {
            long serialNumber = 0;
            // A string that cannot be parsed leaves 0, which lies outside the range, so the result
            // is false.
            long.TryParse(serialNumberString, out serialNumber);

            return IsSpecialWebpageInstallationNeeded(serialNumber);
        }
    }
}
