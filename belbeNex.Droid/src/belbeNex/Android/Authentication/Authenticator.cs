/*
 * Runs an OAuth2 sign-in with Facebook or Google through the Xamarin.Auth login UI and hands the
 * resulting access token to SendOauthTokenService for a login on the server. Each sign-in method
 * first records the provider in grantType, which AuthComplete reads once the UI finishes. Events
 * from the service are passed on to the caller's cookie and login callbacks. After the server call
 * is started, the token and provider are written to the IxveRiaPrivate shared preferences.
 */
using Android.App;
using Android.Content;
using belbeNex.Events;
using belbeNex.Services;
using System;
using Xamarin.Auth;
using static belbeNex.Android.Authentication.Authenticator;

namespace belbeNex.Android.Authentication
{
    public class Authenticator
    {
        public event SetCookieCallback setCookieCallback;
        public event LoginCallback loginCallback;

        private Context context;
        /// <summary>
        /// Provider name set by whichever method last started a flow; it is used both as the
        /// account store service id and as the grant type sent to the server.
        /// </summary>
        private string grantType;

        public delegate void LoginCallback(object sender, ServerCallEventArgs eventArgs);
        public delegate void SetCookieCallback(object sender, CookiesSetEventArgs eventArgs);

        /// <summary>
        /// The delegates passed in become the first subscribers of the two events; more handlers
        /// can still be added with +=.
        /// </summary>
        public Authenticator(SetCookieCallback setCoockieCallback, LoginCallback loginCallback, Context context)
        {
            this.setCookieCallback = setCoockieCallback;
            this.loginCallback = loginCallback;
            this.context = context;
        }



        public void SignInWithFacebook(Activity acticity)
        {
            this.grantType = "facebook";

            OAuth2Authenticator oauth = new OAuth2Authenticator("YOUR_FACEBOOK_APP_ID", "email", new Uri("https://www.facebook.com/dialog/oauth"), new Uri("https://www.meterportal.example/loginsuccess.aspx"));
            // With AllowCancel off, the login UI offers no cancel action.
            oauth.AllowCancel = false;
            oauth.Completed += AuthComplete;
            // GetUI only builds the intent; the result arrives later through the Completed
            // handler, not from this call.
            Intent intent = oauth.GetUI(acticity);
            acticity.StartActivity(intent);
        }

        public void SignInWithGoogle(Activity acticity)
        {
            this.grantType = "google";

            OAuth2Authenticator oauth = new OAuth2Authenticator("YOUR_GOOGLE_CLIENT_ID",
                                                        "https://www.googleapis.com/auth/userinfo.email",
                                                                    new Uri("https://accounts.google.com/o/oauth2/auth"),
                                                                    new Uri("https://www.meterportal.example/loginsuccess.aspx"));

            oauth.AllowCancel = false;
            oauth.Completed += AuthComplete;
            Intent intent = oauth.GetUI(acticity);
            acticity.StartActivity(intent);
        }

        /// <summary>
        /// Handles a Google token obtained elsewhere, so it skips the login UI and the account
        /// store but stores the token the same way AuthComplete does.
        /// </summary>
        public void LoginWithGoogleAccessTokenOnIxveRiaServer(string token)
        {
            grantType = "google";

            AuthenticationOnIxveRiaServerWithOauthToken(token, grantType);

            // The background service reads stored credentials from this same preferences file,
            // under the keys UserName and Pwd.
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("IxveRiaPrivate", FileCreationMode.Private).Edit();
            editor.PutString("Token", token);
            editor.PutString("Type", grantType);
            editor.Commit();
        }

        private void AuthComplete(object sender, AuthenticatorCompletedEventArgs e)
        {
            // A failed or incomplete sign-in is reported to the login callback as
            // NoConnection.
            if (!e.IsAuthenticated)
            {
                SendOauthTokenService_Callback(this, new ServerCallEventArgs(belbeNex.Enumerations.ServerCallbackEnum.NoConnection));
                return;
            }

            // Properties is a dictionary, so a missing access_token key throws here before
            // anything is saved or sent.
            string token = e.Account.Properties["access_token"];
            // The account is saved under the provider name, so each provider keeps its own entry.
            AccountStore.Create(context).Save(e.Account, grantType);

            AuthenticationOnIxveRiaServerWithOauthToken(token, grantType);

            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("IxveRiaPrivate", FileCreationMode.Private).Edit();
            editor.PutString("Token", token);
            editor.PutString("Type", grantType);
            editor.Commit();
        }

        public void AuthenticationOnIxveRiaServerWithOauthToken(string token, string grantType)
        {
            // Each call creates a new service, and the handlers are attached before
            // SendOauthTokenToServer so that events raised during the send still reach this
            // object.
            SendOauthTokenService service = new SendOauthTokenService();
            service.SetCookiesInWebViewEvent += OnSetCookieCallback;
            service.Callback += SendOauthTokenService_Callback;
            service.SendOauthTokenToServer(token, grantType);
        }

        private void OnSetCookieCallback(object sender, CookiesSetEventArgs eventArgs)
        {
            // The sender is passed through unchanged; nothing is raised when there are no
            // subscribers.
            if (setCookieCallback != null)
            {
                setCookieCallback(sender, eventArgs);
            }
        }
        private void SendOauthTokenService_Callback(object sender, ServerCallEventArgs eventArgs)
        {
            if (loginCallback != null)
            {
                loginCallback(sender, eventArgs);
            }
        }
    }
}
