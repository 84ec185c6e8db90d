using belbeNex.Url;
using belbeNex.Events;

namespace belbeNex.Services
{
    /// <summary>
    /// Asks the server to send the user a new password; a failure carries the server's message.
    /// </summary>
    public class ResetPwdService
    {
        public event ServerCallCallback Callback;

        public void ResetPwd(string userName)
        {
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForResetPassword(), new { Email = userName }, null, null, (state, body, cookies) =>
            {
                Callback?.Invoke(this, new ServerCallEventArgs(state, PortalRequest.Message(body)));
            });
        }

        public delegate void ServerCallCallback(object sender, ServerCallEventArgs eventArgs);
    }
}
