using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Static state of the add-device flow, shared by its screens for the life of the process.
    /// </summary>
    public static class SetupIxveRiaDeviceService
    {
        public static string SSIDToConnect { get; set; }

        public static string WiFiPassword { get; set; }

        /// <summary>
        /// The serial as entered, with any "-" suffix.
        /// </summary>
        public static string FullDeviceSerialNumber { get; set; }

        /// <summary>
        /// The same serial under its other name; readers split off the "-" suffix themselves.
        /// </summary>
        public static string DeviceSerialNumber
        {
            get { return FullDeviceSerialNumber; }
        }

        public static StartRegistrationResult? StartRegistrationResult { get; set; }

        public static bool AreWiFiSettingsOk { get; set; }

        public static bool IsNewDeviceInstalled { get; set; }

        /// <summary>
        /// The phone's Wi-Fi before the flow joined the device's access point, to return to it.
        /// </summary>
        public static string OriginalWifiSsid { get; set; }
    }
}
