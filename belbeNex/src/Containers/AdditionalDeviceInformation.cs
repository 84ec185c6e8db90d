/*
 * Data-transfer object for optional device details, serialized to and from JSON by Newtonsoft,
 * where any property left null is omitted. It also reports whether the recorded network connection
 * counts as Wi-Fi.
 */
using System;
using Newtonsoft.Json;

namespace belbeNex.Containers
{
	public class AdditionalDeviceInformation
	{
        public AdditionalDeviceInformation()
        {
        }
        /// <summary>
        /// Ignore makes the serializer omit this property from the JSON output while it is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ID
        {
            get;
            set;
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? HardwareVersion
        {
            get;
            set;
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? FirmwareVersion
        {
            get;
            set;
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalMeterSerialNumber
        {
            get;
            set;
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string NetworkConnection
        {
            get;
            set;
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? NetworkConnectionRSSI
        {
            get;
            set;
        }

        /// <summary>
        /// Case-sensitive check: only the exact strings "wifi" and "meshwifi" return true, so
        /// "WiFi" returns false, and null or empty returns false.
        /// </summary>
        public bool IsConnectedOverWiFi()
        {
            if (string.IsNullOrEmpty(this.NetworkConnection)) return false;
            if (this.NetworkConnection == "wifi" || this.NetworkConnection == "meshwifi") return true;
            return false;
        }

    }
}
