/*
 * Each method appends a fixed portal path, and at most a few arguments, to PortalUrl. PortalUrl
 * rereads the environment on every access, so changing BELBENEX_PORTAL_URL affects the next URL
 * built. Only branding and the serial in GetUrlForIsDeviceRegistered are escaped with
 * Uri.EscapeDataString. Language, string meter ids and the setup page's serial are appended as
 * given, while Guid, long and int arguments use their default ToString formats. The device Wi-Fi
 * URL is the only one not built on PortalUrl.
 */
using System;

namespace belbeNex.Url
{
    /// <summary>
    /// Every portal URL the services and screens ask for, built from the BELBENEX_PORTAL_URL
    /// setting; without it the portal's own host is used.
    /// </summary>
    public static class ConnectionsUrls
    {
        public const string DefaultPortalUrl = "https://www.meterportal.example/";

        /// <summary>
        /// The portal base URL, always ending in '/'.
        /// </summary>
        public static string PortalUrl
        {
            get
            {
                // Read on each access rather than cached. An empty value counts as unset.
                var url = Environment.GetEnvironmentVariable("BELBENEX_PORTAL_URL");
                if (string.IsNullOrEmpty(url))
                {
                    url = DefaultPortalUrl;
                }
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        public static string GetUrlForTermsAndConditions(string language, string branding)
        {
            // A null branding becomes an empty query value, giving "?branding=". Language "de"
            // with branding "a b" gives api/termsandconditions/de?branding=a%20b.
            return PortalUrl + "api/termsandconditions/" + language + "?branding=" + Uri.EscapeDataString(branding ?? string.Empty);
        }

        public static string GetUrlForAcceptTermsAndConditions()
        {
            return PortalUrl + "api/termsandconditions/accept";
        }

        public static string GetTermsOfServiceUrl(string branding)
        {
            return PortalUrl + "Terms.aspx?branding=" + Uri.EscapeDataString(branding ?? string.Empty);
        }

        public static string GetUrlForDeviceBySerial(long serialNumber)
        {
            // The long serial is written in decimal without padding, so 42 gives
            // api/devices/serial/42.
            return PortalUrl + "api/devices/serial/" + serialNumber;
        }

        public static string GetUrlForAdditionalDeviceInformation(Guid deviceId)
        {
            // The Guid is written as 32 lowercase hex digits in hyphen-separated groups, without
            // braces.
            return PortalUrl + "api/devices/" + deviceId + "/additionalinformation";
        }

        public static string GetUrlForVirtualMeterActive()
        {
            return PortalUrl + "api/virtualmeters/active";
        }

        public static string GetUrlForGetAllVirtualMeters()
        {
            return PortalUrl + "api/virtualmeters";
        }

        public static string GetOverviewUrl(string language)
        {
            return PortalUrl + "app/Overview.aspx?lang=" + language;
        }

        public static string GetDetailsPageUrl(Guid meterId)
        {
            return PortalUrl + "app/DetailsNew.aspx?id=" + meterId;
        }

        public static string GetEditUrl()
        {
            return PortalUrl + "app/Edit.aspx";
        }

        public static string GetEventActionsUrl()
        {
            return PortalUrl + "app/EventActions.aspx";
        }

        public static string GetSetupDeviceSuccessfulUrl(string serialNumber)
        {
            // The serial goes into the query unescaped, so it reaches the server as typed only
            // when it holds URL-safe characters such as digits and '-'.
            return PortalUrl + "app/SetupSuccessful.aspx?serial=" + serialNumber;
        }

        public static string GetUrlForLogin()
        {
            return PortalUrl + "api/account/login";
        }

        public static string GetUrlForLogout()
        {
            return PortalUrl + "api/account/logout";
        }

        public static string GetUrlForSignUp()
        {
            return PortalUrl + "api/account/register";
        }

        public static string GetUrlForResetPassword()
        {
            return PortalUrl + "api/account/resetpassword";
        }

        public static string GetUrlForOauthToken()
        {
            return PortalUrl + "api/account/oauth";
        }

        public static string GetUrlForSwitchState(string meterId)
        {
            // The meter id string is placed in the path as given, with no escaping.
            return PortalUrl + "api/devices/" + meterId + "/switch";
        }

        public static string GetUrlForPushNotificationDeviceId()
        {
            return PortalUrl + "api/push/devices";
        }

        public static string GetUrlForPushNotifications()
        {
            return PortalUrl + "api/push/notifications";
        }

        public static string GetUrlForCheckSerialNumber()
        {
            return PortalUrl + "api/registration";
        }

        public static string GetUrlForIsDeviceRegistered(string serialNumber)
        {
            // Escaped, so a serial with a "-" suffix stays one path segment. The '-' passes
            // through unchanged, while a '/' would become %2F.
            return PortalUrl + "api/registration/" + Uri.EscapeDataString(serialNumber);
        }

        public static string GetUrlForChartData(Guid meterId, int chartType)
        {
            // chartType is written as its decimal number, so 2 gives ?type=2.
            return PortalUrl + "api/chart/" + meterId + "?type=" + chartType;
        }

        /// <summary>
        /// The device in access-point mode answers at the BELBENEX_DEVICE_URL setting; without it
        /// there is no URL and the request fails.
        /// </summary>
        public static string GetUrlForDeviceWiFiSettings()
        {
            return Environment.GetEnvironmentVariable("BELBENEX_DEVICE_URL") + "wifi";
        }
    }
}
