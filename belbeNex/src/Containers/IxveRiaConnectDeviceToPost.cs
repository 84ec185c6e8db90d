/*
 * Request object for posting a device connection, holding a serial number, a time zone string and
 * a meter subtype.
 */
using System;
using belbeNex.Enumerations;

namespace belbeNex.Containers
{
    public class IxveRiaConnectDeviceToPost
    {
        public IxveRiaConnectDeviceToPost()
        {
            // Defaults to MeterSubTypeUnknown, so a subtype that is never set is sent as unknown
            // rather than as the enum's zero value.
            MeterSubType = belbeNex.Enumerations.MeterSubType.MeterSubTypeUnknown;
        }
        public String SerialNumber
        {
            get;
            set;
        }
        public String TimeZone
        {
            get;
            set;
        }
        public belbeNex.Enumerations.MeterSubType MeterSubType
        {
            get;
            set;
        }
            
        
    }
}
