/*
 * Drives the login. A password login goes through LoginService and a social one through the
 * Authenticator, and both report to the same OnSetCookies and OnLoginCallback handlers. The
 * _userName and _pwd fields carry which kind it was into LoginCallback. That method stores
 * password credentials in the private preferences, starts the background service and checks the
 * terms. Later screens are opened for a result, and OnActivityResult uses the request codes to
 * decide whether to open the portal, refill the fields, clear the password or close.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using belbeNex.Android.Authentication;
using belbeNex.Android.BackgroundServices;
using belbeNex.Android.Helper;
using belbeNex.Enumerations;
using belbeNex.Events;
using belbeNex.Services;

namespace belbeNex.Android.Viewmodel
{
    /// <summary>
    /// The screen SplashActivity opens: logs in with user name and password or a social account,
    /// has the terms accepted when they are not yet, then opens the portal.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class Login : Activity
    {
        /// <summary>
        /// These request codes let OnActivityResult tell the portal, sign-up and terms screens
        /// apart.
        /// </summary>
        private const int RequestWebView = 1;
        private const int RequestSignUp = 2;
        private const int RequestTerms = 3;

        /// <summary>
        /// The user now logged in; push registration is stored under this name.
        /// </summary>
        public static string LoggedInUser;

        ISharedPreferences _sharedpreferences;
        TextView _userNameTextView;
        TextView _passwordTextView;
        RelativeLayout _rootView;
        ProgressBar _progressBar;
        /// <summary>
        /// Built in OnCreate with this activity's cookie and result handlers; the Facebook and
        /// Google buttons only reach it after that.
        /// </summary>
        Authenticator _authenticator;

        // The credentials of a login with password, stored once the server accepted them, the
        // password encrypted.
        string _userName;
        string _pwd;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_login);

            _rootView = FindViewById<RelativeLayout>(Resource.Id.RP_RootLayout);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar_Login);
            _userNameTextView = FindViewById<TextView>(Resource.Id.editText_Login_Username);
            _passwordTextView = FindViewById<TextView>(Resource.Id.editText_Login_Password);

            FindViewById<Button>(Resource.Id.button_Login_Login).Click += LoginButton_Click;
            FindViewById<TextView>(Resource.Id.textView_Login_SignUp).Click += (sender, e) => StartActivityForResult(new Intent(this, typeof(SignUp)), RequestSignUp);
            FindViewById<TextView>(Resource.Id.textView_Login_ResetPwd).Click += (sender, e) => StartActivity(new Intent(this, typeof(ResetPassword)));
            FindViewById<Button>(Resource.Id.button_Login_Facebook).Click += (sender, e) => SocialSignIn(() => _authenticator.SignInWithFacebook(this));
            FindViewById<Button>(Resource.Id.button_Login_Google).Click += (sender, e) => SocialSignIn(() => _authenticator.SignInWithGoogle(this));

            // Uses the application context, and the same "IxveRiaPrivate" file holds UserName, Pwd
            // and Token.
            _sharedpreferences = global::Android.App.Application.Context.GetSharedPreferences("IxveRiaPrivate", FileCreationMode.Private);
            _authenticator = new Authenticator(OnSetCookies, OnLoginCallback, this);

            FillInStoredCredentials();
        }

        private void FillInStoredCredentials()
        {
            _userNameTextView.Text = _sharedpreferences.GetString("UserName", "");
            // Decrypt returns an empty string for a missing or unreadable value, so the field is
            // then left empty.
            _passwordTextView.Text = PasswordHelper.Decrypt(_sharedpreferences.GetString("Pwd", ""));
        }

        private void LoginButton_Click(object sender, EventArgs e)
        {
            // Kept in fields so LoginCallback stores exactly what was sent, not what the fields
            // hold when the answer comes.
            _userName = _userNameTextView.Text;
            _pwd = _passwordTextView.Text;

            UiHelper.HideKeyboard(this);
            _progressBar.Visibility = ViewStates.Visible;

            // A new service is made on each click, so the handlers of one click are never added
            // twice to the same events.
            var loginService = new LoginService();
            loginService.SetCookiesInWebViewEvent += OnSetCookies;
            loginService.Callback += OnLoginCallback;
            loginService.Login(_userName, _pwd);
        }

        private void SocialSignIn(Action signIn)
        {
            // Null marks a social sign-in for LoginCallback, which then stores no credentials.
            _userName = null;
            _pwd = null;
            signIn();
        }

        private void OnSetCookies(object sender, CookiesSetEventArgs eventArgs)
        {
            // LoginService raises this before its result, so the web view already has the session
            // cookies when LoginCallback goes on to the portal.
            CookieHelper.SetCookiesToWebView(eventArgs.Cookies);
        }

        private void OnLoginCallback(object sender, ServerCallEventArgs eventArgs)
        {
            // The result may come from another thread, so the views are only changed on the UI
            // thread.
            RunOnUiThread(() => LoginCallback(eventArgs));
        }

        private void LoginCallback(ServerCallEventArgs eventArgs)
        {
            _progressBar.Visibility = ViewStates.Gone;

            switch (eventArgs.State)
            {
                case ServerCallbackEnum.Sucessfull:
                    if (_userName != null)
                    {
                        var editor = _sharedpreferences.Edit();
                        editor.PutString("UserName", _userName);
                        // The password is stored encrypted by PasswordHelper. Commit writes
                        // synchronously, so CheckTermsAndConditions below reads the new values.
                        editor.PutString("Pwd", PasswordHelper.Encrypt(_pwd));
                        editor.Commit();
                        LoggedInUser = _userName;
                    }
                    else
                    {
                        // A social sign-in is known by the token the Authenticator stored.
                        LoggedInUser = _sharedpreferences.GetString("Token", "");
                    }

                    // Started on every successful login, whether by password or social account.
                    StartService(new Intent(this, typeof(IxveRiaActionBackgroundService)));
                    CheckTermsAndConditions();
                    break;
                case ServerCallbackEnum.Unauthorized:
                    ShowErrorMessage(Resources.GetString(Resource.String.Login_WrongCredentials));
                    break;
                default:
                    ShowErrorMessage(Resources.GetString(Resource.String.ErrorDialog_No_Connection));
                    break;
            }
        }

        /// <summary>
        /// Opens the terms first when the account has not accepted them; any other answer goes on
        /// to the portal.
        /// </summary>
        private void CheckTermsAndConditions()
        {
            var termsAndConditionsApi = new TermsAndConditionsApi();
            termsAndConditionsApi.Username = _sharedpreferences.GetString("UserName", "");
            // For a social sign-in these come from whatever an earlier password login left in the
            // preferences, or are empty.
            termsAndConditionsApi.Password = PasswordHelper.Decrypt(_sharedpreferences.GetString("Pwd", ""));
            termsAndConditionsApi.GetTermsAndConditionsCallback += (sender, apiEventArgs) => RunOnUiThread(() =>
            {
                if (apiEventArgs.State == ServerCallbackEnum.Sucessfull && !apiEventArgs.Result.IsAccepted)
                {
                    var intent = new Intent(this, typeof(Terms));
                    intent.PutExtra("URL", apiEventArgs.Result.TermsUrl);
                    StartActivityForResult(intent, RequestTerms);
                    return;
                }
                OpenPortal();
            });
            termsAndConditionsApi.GetTermsAndConditionsInfo(BrandingHelper.GetBrandingName());
        }

        private void OpenPortal()
        {
            StartActivityForResult(new Intent(this, typeof(WebViewActivity)), RequestWebView);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A terms screen closed without Ok leaves the user on this screen.
            if (requestCode == RequestTerms && resultCode == Result.Ok)
            {
                OpenPortal();
            }
            else if (requestCode == RequestSignUp && resultCode == Result.Ok)
            {
                // Reads the stored credentials again after a successful sign-up.
                FillInStoredCredentials();
            }
            else if (requestCode == RequestWebView && resultCode == ResultCode.LogoutApp)
            {
                // Only the field is cleared; the stored user name and encrypted password stay in
                // the preferences.
                _passwordTextView.Text = "";
            }
            else if (requestCode == RequestWebView && resultCode == ResultCode.BackButtonClicked)
            {
                // Back on the portal's start pages closes the app rather than showing the login.
                Finish();
            }
        }

        private void ShowErrorMessage(string message)
        {
            // Errors show as a long snackbar on the root layout.
            Snackbar.Make(_rootView, message, Snackbar.LengthLong).Show();
        }
    }
}
