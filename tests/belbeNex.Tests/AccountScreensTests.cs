using Android.StandIn;
using Xunit;
using static belbeNex.Tests.AppFixture;

namespace belbeNex.Tests
{
    /// <summary>
    /// The app's account screens on the stand-in phone: start, login, terms, sign-up, password
    /// reset, social sign-in and logout.
    /// </summary>
    public class AccountScreensTests
    {
        /// <summary>
        /// Reads the stored password from the app's private preferences (mode 0 is Android's
        /// MODE_PRIVATE) on the phone's thread; the tests only check that the plain password does
        /// not appear in it.
        /// </summary>
        static string StoredPwd() => Phone.Run(() => Phone.AppContext.GetSharedPreferences("IxveRiaPrivate", 0).GetString("Pwd", null));

        [Fact]
        public void StartOpensTheLoginScreen()
        {
            Start();
            Assert.Equal("Login", Phone.Foreground.GetType().Name);
            // The splash screen keeps no history, so it is gone from the back stack.
            Assert.Single(Phone.Run(() => Phone.Stack.ToList()));
        }

        [Fact]
        public void LoginWithTermsToAccept()
        {
            var (user, pwd) = PortalFixture.NewAccount();
            Start();
            Do("type editText_Login_Username " + user, "type editText_Login_Password " + pwd, "tap button_Login_Login");
            Shows("== Terms");
            Shows("page: Terms and conditions");
            Do("tap button_terms_accept");
            Shows("page: Overview");
            Assert.Equal(user, belbeNex.Android.Viewmodel.Login.LoggedInUser);
            Assert.DoesNotContain(pwd, StoredPwd());
        }

        [Fact]
        public void LoginRefusedOrWithoutConnection()
        {
            var (user, _) = PortalFixture.NewAccount();
            Start();
            Do("type editText_Login_Username " + user, "type editText_Login_Password wrong", "tap button_Login_Login");
            Shows("snackbar: User name or password is wrong.");

            // Points the app at a loopback port where no portal listens, so the same tap now fails
            // on the connection rather than on the credentials.
            Environment.SetEnvironmentVariable("BELBENEX_PORTAL_URL", "http://127.0.0.1:9/");
            try
            {
                Do("tap button_Login_Login");
                Shows("snackbar: There is no connection to the server.");
            }
            finally
            {
                Environment.SetEnvironmentVariable("BELBENEX_PORTAL_URL", PortalFixture.Url);
            }
            Assert.Equal("Login", Phone.Foreground.GetType().Name);
        }

        [Fact]
        public void SignUpFillsInTheLogin()
        {
            Start();
            Do("tap textView_Login_SignUp", "type editText_Signup_Username carla@mail.example", "type editText_Signup_Password secret123", "type editText_Signup_Password2 secret321", "tap button_SignUp_SignUp");
            Shows("snackbar: The passwords do not match.");

            Do("type editText_Signup_Password2 secret123", "tap button_SignUp_SignUp");
            Shows("dialog: Success | Your account was created.");
            Do("dialog OK");
            Shows("editText_Login_Username (EditText): carla@mail.example");
            Shows("editText_Login_Password (EditText): secret123");
            // The password is kept encrypted; the login and the terms screen read it back.
            Assert.DoesNotContain("secret123", StoredPwd());

            Do("tap textView_Login_SignUp", "type editText_Signup_Username carla@mail.example", "type editText_Signup_Password secret123", "type editText_Signup_Password2 secret123", "tap button_SignUp_SignUp");
            Shows("snackbar: Email address is already used");
            Do("tap TOS");
            Shows("opened outside the app: " + PortalFixture.Url + "Terms.aspx?branding=");
        }

        [Fact]
        public void ResetPassword()
        {
            var (user, _) = PortalFixture.NewAccount();
            Start();
            Do("tap textView_Login_ResetPwd", "type editText_ResetPwd_Username nobody@mail.example", "tap button_ResetPwd_Send");
            Shows("snackbar: Error There is no account for this email address.");

            Do("type editText_ResetPwd_Username " + user, "tap button_ResetPwd_Send");
            Shows("dialog: Success | We sent a new password to your email address.");
            Do("dialog OK");
            Shows("== Login");
            // The control route returns the account's mails, newest last. Splitting on commas and
            // trimming quotes and the bracket leaves the last mail, e.g. ["...","Your new
            // password: x"] gives Your new password: x.
            Assert.StartsWith("Your new password: ", PortalFixture.Client().GetStringAsync("control/mail/" + user).Result.Split(',').Last().Trim('"', ']'));
        }

        [Fact]
        public void SocialSignIn()
        {
            Start();
            Do("tap button_Login_Google");
            Shows("== SignInPage \"Sign in at accounts.google.com\"");
            Do("signin bob@gmail.example");
            Shows("page: Overview");
            Assert.Equal("bob@gmail.example", belbeNex.Android.Viewmodel.Login.LoggedInUser);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            LoggedIn();
            // The cookies are taken while the session is still valid, so the check below uses a
            // token the logout then removes.
            var cookies = belbeNex.Android.Helper.CookieHelper.GetCookiesFromWebView();
            Do(Link("Logout.aspx"));
            Shows("== Login");
            // After logout the password field is empty and the stored user name is gone, so the
            // next start cannot log in by itself.
            Shows("editText_Login_Password (EditText): \n");
            Assert.False(Phone.Run(() => Phone.AppContext.GetSharedPreferences("IxveRiaPrivate", 0).Contains("UserName")));

            var service = new belbeNex.Services.SerialNumberService();
            var check = PortalFixture.Wait<belbeNex.Events.ServerCallEventArgs>(done => { service.Callback += (s, e, r) => done(e); service.CheckSerialNumber("9312345", "UTC", cookies); });
            Assert.Equal(belbeNex.Enumerations.ServerCallbackEnum.Unauthorized, check.State);
        }
    }
}
