using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json;
using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Containers;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Checks a serial at the server and starts the device's registration to the account. An
    /// unknown serial reports Failed; the registration result comes only with Sucessfull.
    /// </summary>
    public class SerialNumberService
    {
        public event SerialNumberCallback Callback;

        public void CheckSerialNumber(string serialNumber, string timeZone, ICollection<Cookie> cookies)
        {
            var post = new IxveRiaConnectDeviceToPost { SerialNumber = serialNumber, TimeZone = timeZone };
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForCheckSerialNumber(), post, cookies, null, (state, body, responseCookies) =>
            {
                StartRegistrationResult? result = null;
                if (state == ServerCallbackEnum.Sucessfull)
                {
                    result = JsonConvert.DeserializeObject<StartRegistrationResult>(body);
                }
                Callback?.Invoke(this, new ServerCallEventArgs(state), result);
            });
        }

        public delegate void SerialNumberCallback(object sender, ServerCallEventArgs eventArgs, StartRegistrationResult? result);
    }
}
