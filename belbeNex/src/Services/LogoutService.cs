/*
 * Posts an empty JSON object with the given cookies to the portal's logout address and raises
 * Callback with only the completion state. The response body and any returned cookies are dropped.
 */
using System.Net;
using System.Collections.Generic;
using belbeNex.Url;
using belbeNex.Events;

namespace belbeNex.Services
{
    /// <summary>
    /// Ends the session of the given cookies on the server.
    /// </summary>
    public class LogoutService
    {
        public event ServerCallCallback Callback;

        public void Logout(ICollection<Cookie> cookies)
        {
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForLogout(), new { }, cookies, null, (state, body, responseCookies) =>
            {
                Callback?.Invoke(this, new ServerCallEventArgs(state));
            });
        }

        public delegate void ServerCallCallback(object sender, ServerCallEventArgs eventArgs);
    }
}
