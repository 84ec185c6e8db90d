using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Containers;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Stores the phone's push id at the server, and fetches the account's new alarms.
    /// </summary>
    public class PushNotificationService
    {
        public event PushNotificationCallbackEvent PushNotificationCallback;

        /// <summary>
        /// Blocks until the server has stored the id; throws when it did not.
        /// </summary>
        public void SendPushNotificationDeviceIdToServer(string deviceId, ICollection<Cookie> cookies, DeviceTypeEnum deviceType)
        {
            var request = PortalRequest.Create("POST", ConnectionsUrls.GetUrlForPushNotificationDeviceId(), cookies, null);
            byte[] byteArray = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { DeviceId = deviceId, DeviceType = deviceType }));
            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(byteArray, 0, byteArray.Length);
            }

            // GetResponse throws a WebException for any status other than success.
            request.GetResponse().Dispose();
        }

        /// <summary>
        /// Raises PushNotificationCallback with the alarms the account has not seen yet; a failed
        /// call raises nothing.
        /// </summary>
        public void StartCheckForPushNotifications(ICollection<Cookie> cookies)
        {
            PortalRequest.Send("GET", ConnectionsUrls.GetUrlForPushNotifications(), null, cookies, null, (state, body, responseCookies) =>
            {
                if (state == ServerCallbackEnum.Sucessfull)
                {
                    var notifications = JsonConvert.DeserializeObject<List<PushNotification>>(body) ?? new List<PushNotification>();
                    PushNotificationCallback?.Invoke(this, new PushNotificationEventArgs(notifications));
                }
            });
        }

        public delegate void PushNotificationCallbackEvent(object sender, PushNotificationEventArgs eventArgs);
    }
}
