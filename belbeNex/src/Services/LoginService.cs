/*
 * Posts the user name and password to the login URL without cookies or credentials. Only on
 * success does it raise SetCookiesInWebViewEvent with the response cookies; Callback with the
 * state is raised in every case, after that.
 */
using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Logs in with user name and password. On success the session cookies are raised first, then
    /// the result.
    /// </summary>
    public class LoginService
    {
        public event SetCookiesCallback SetCookiesInWebViewEvent;
        public event ServerCallCallback Callback;

        public void Login(string userName, string password)
        {
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForLogin(), new { UserName = userName, Password = password }, null, null, (state, body, cookies) =>
            {
                if (state == ServerCallbackEnum.Sucessfull)
                {
                    // This is raised before Callback, so a handler that opens the portal on the
                    // result finds the cookies already set.
                    SetCookiesInWebViewEvent?.Invoke(this, new CookiesSetEventArgs(cookies));
                }
                Callback?.Invoke(this, new ServerCallEventArgs(state));
            });
        }

        public delegate void SetCookiesCallback(object sender, CookiesSetEventArgs eventArgs);
        public delegate void ServerCallCallback(object sender, ServerCallEventArgs eventArgs);
    }
}
