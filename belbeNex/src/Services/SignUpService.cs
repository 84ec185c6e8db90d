using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Enumerations;
using belbeNex.Resources;

namespace belbeNex.Services
{
    /// <summary>
    /// Creates an account. A refused sign-up reports Failed with the message for the server's
    /// reason (EmailAlreadyUsed, InvalidEmailAddress, PasswordTooShort).
    /// </summary>
    public class SignUpService
    {
        public event ServerCallCallback Callback;

        public void Register(string userName, string password)
        {
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForSignUp(), new { Email = userName, Password = password }, null, null, (state, body, cookies) =>
            {
                if (state != ServerCallbackEnum.Failed)
                {
                    Callback?.Invoke(this, new ServerCallEventArgs(state));
                    return;
                }

                // A reason the resources do not know is passed on as the server gave it.
                var reason = PortalRequest.Message(body);
                var message = string.IsNullOrEmpty(reason) ? reason : Resource.ResourceManager.GetString(reason, Resource.Culture) ?? reason;
                Callback?.Invoke(this, new ServerCallEventArgs(state, message));
            });
        }

        public delegate void ServerCallCallback(object sender, ServerCallEventArgs eventArgs);
    }
}
