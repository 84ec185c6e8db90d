/*
 * Pins the shared helpers to fixed inputs and outputs: Base58, Unix time stamps, serial extraction
 * and range checks, URL parsing, web view cookies and Wi-Fi detection.
 */
using belbeNex.Containers;
using belbeNex.Helper;
using Xunit;

namespace belbeNex.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Base58KeepsLeadingZeroBytes()
        {
            // Each leading zero byte becomes a "1". So {0x00, 0x01} gives "12", while {0x01, 0x00}
            // is 256 = 4·58 + 24 and encodes to "5R".
            Assert.Equal("5R", Base58.Encode(new byte[] { 0x01, 0x00 }));
            Assert.Equal("12", Base58.Encode(new byte[] { 0x00, 0x01 }));
            Assert.Equal("", Base58.Encode(new byte[0]));
        }

        [Fact]
        public void TimeStamps()
        {
            // 86400 is the number of seconds in the first day after the epoch.
            Assert.Equal(86400u, DateTimeHelper.DateTimeToTimeStamp(new DateTime(1970, 1, 2)));
            var local = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Local);
            // The local overload must give the same stamp as converting to UTC first.
            Assert.Equal(DateTimeHelper.DateTimeToTimeStamp(local.ToUniversalTime()), DateTimeHelper.LocalDateTimeToUTCTimeStamp(local));
        }

        [Fact]
        public void SerialNumberFromScanResult()
        {
            // In a braced block the result is the digits after "AD" on the first such line, even
            // though "AD1" also matches. A block without such a line, or a plain string, comes
            // back unchanged. Null throws.
            Assert.Equal("6301900", SerialNumberHelper.GetSerialNumberFromScanResult("{\r\n  XY12\r\n  AD6301900\r\n  AD1\r\n}"));
            Assert.Equal("{\nXY12\n}", SerialNumberHelper.GetSerialNumberFromScanResult("{\nXY12\n}"));
            Assert.Equal("AD6301900", SerialNumberHelper.GetSerialNumberFromScanResult("AD6301900"));
            Assert.Throws<NullReferenceException>(() => SerialNumberHelper.GetSerialNumberFromScanResult(null));
        }

        [Fact]
        public void SpecialWebpageInstallationRange()
        {
            // The range is inclusive at 6301831 and 6302848. The string overload returns false for
            // text that is not a number.
            Assert.True(SerialNumberHelper.IsSpecialWebpageInstallationNeeded(6301831));
            Assert.True(SerialNumberHelper.IsSpecialWebpageInstallationNeeded("6302848"));
            Assert.False(SerialNumberHelper.IsSpecialWebpageInstallationNeeded(6301830));
            Assert.False(SerialNumberHelper.IsSpecialWebpageInstallationNeeded(6302849));
            Assert.False(SerialNumberHelper.IsSpecialWebpageInstallationNeeded("63018x"));
        }

        [Fact]
        public void UrlParametersAndPath()
        {
            // A repeated key keeps its first value. A part without "=" and a part with two "=" are
            // both dropped.
            var parameters = UrlHelper.GetUrlParameters("https://host/app/scan.aspx?url=r.aspx&id=5&id=6&bad&x=a=b");
            Assert.Equal(new Dictionary<string, string> { { "url", "r.aspx" }, { "id", "5" } }, parameters);
            Assert.Equal("https://host/app/", UrlHelper.GetUrlPathWithoutPage("https://host/app/scan.aspx?url=r.aspx"));
            Assert.Equal("https://host/app/", UrlHelper.GetUrlPathWithoutPage("https://host/app/"));
            // The result is cut after the last "/" before the query, even when the page name
            // repeats the folder's name.
            Assert.Equal("https://host/scan/", UrlHelper.GetUrlPathWithoutPage("https://host/scan/scan?url=r.aspx"));
        }

        [Fact]
        public void WebViewCookieValuesKeepTheirEqualsSigns()
        {
            var cookies = global::Android.Webkit.CookieManager.Instance;
            cookies.SetCookie(belbeNex.Url.ConnectionsUrls.PortalUrl, "session=YWJjZA==");
            try
            {
                // The trailing "=" of a base64 value must survive reading the cookie back.
                // Clearing in finally leaves an empty store for other tests.
                Assert.Equal("YWJjZA==", belbeNex.Android.Helper.CookieHelper.GetCookiesFromWebView().Single(c => c.Name == "session").Value);
            }
            finally
            {
                cookies.RemoveAllCookies();
            }
        }

        [Fact]
        public void OnlyLowercaseWifiNamesCountAsWifi()
        {
            // The match is case-sensitive and finds a substring: "meshwifi" counts, "WiFi" does
            // not. An unset NetworkConnection gives false.
            Assert.True(new AdditionalDeviceInformation { NetworkConnection = "wifi" }.IsConnectedOverWiFi());
            Assert.True(new AdditionalDeviceInformation { NetworkConnection = "meshwifi" }.IsConnectedOverWiFi());
            Assert.False(new AdditionalDeviceInformation { NetworkConnection = "WiFi" }.IsConnectedOverWiFi());
            Assert.False(new AdditionalDeviceInformation().IsConnectedOverWiFi());
        }
    }
}
