using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Signs in at the portal with a social provider's token. On success the session cookies are
    /// raised first, then the result.
    /// </summary>
    public class SendOauthTokenService
    {
        public event SetCookiesCallback SetCookiesInWebViewEvent;
        public event ServerCallCallback Callback;

        public void SendOauthTokenToServer(string token, string grantType)
        {
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForOauthToken(), new { Token = token, GrantType = grantType }, null, null, (state, body, cookies) =>
            {
                if (state == ServerCallbackEnum.Sucessfull)
                {
                    SetCookiesInWebViewEvent?.Invoke(this, new CookiesSetEventArgs(cookies));
                }
                Callback?.Invoke(this, new ServerCallEventArgs(state));
            });
        }

        public delegate void SetCookiesCallback(object sender, CookiesSetEventArgs eventArgs);
        public delegate void ServerCallCallback(object sender, ServerCallEventArgs eventArgs);
    }
}
