/*
 * Shows the terms page named in the "URL" intent extra in a WebView and lets the user accept it
 * through TermsAndConditionsApi. Credentials stored at sign-up are read from shared preferences,
 * decrypted and set on the API before the accept callback is wired. A click shows a progress
 * dialog and calls AcceptTermsAndConditions. The callback runs on the UI thread: on a true result
 * it sets Ok and finishes, and otherwise it shows an alert.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using belbeNex.Android.Helper;
using belbeNex.Services;
using System.Runtime;
using Android.Webkit;
using belbeNex.Events;

namespace belbeNex.Android.Viewmodel
{
    [Activity(Label = "@string/TermsAndConditions")]
    public class Terms : Activity
    {
        TermsAndConditionsApi _termsAndConditionsApi;
        ProgressDialog _progressDialog;
        string _url;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_terms);

            var acceptbutton = FindViewById<Button>(Resource.Id.button_terms_accept);
            acceptbutton.Click += AcceptButton_Click;

            _termsAndConditionsApi = new TermsAndConditionsApi();

            // reuse the username and pwd from earlier stored creditials           
            ISharedPreferences sharedpreferences = global::Android.App.Application.Context.GetSharedPreferences("IxveRiaPrivate", FileCreationMode.Private);
            // Both keys must exist; if either is missing, the API keeps whatever Username and
            // Password it has by default.
            if (sharedpreferences.Contains("UserName") && sharedpreferences.Contains("Pwd"))
            {
                var userName = sharedpreferences.GetString("UserName", "");
                // Reverses the PasswordHelper.Encrypt applied when SignUp stored the value.
                var pwd = PasswordHelper.Decrypt(sharedpreferences.GetString("Pwd", ""));

                _termsAndConditionsApi.Username = userName;
                _termsAndConditionsApi.Password = pwd;
            }

            _termsAndConditionsApi.AcceptTermsAndConditionsCallback += AcceptTermsAndConditionsCallback;

            _url = Intent.GetStringExtra("URL");

            // if url is empty button can't be clicked
            if (string.IsNullOrEmpty(_url))
            {
                // Without a URL the button is disabled and the WebView is never loaded, so the
                // page stays empty.
                acceptbutton.Enabled = false;
                return;
            }

            var webView = FindViewById<WebView>(Resource.Id.terms_activity_WebView);
            webView.Settings.JavaScriptEnabled = true;
            webView.LoadUrl(_url);
        }

        private void AcceptButton_Click(object sender, EventArgs e)
        {
            // Dismisses any dialog left from an earlier click, so repeated taps do not stack
            // progress dialogs.
            _progressDialog?.Dismiss();
            _progressDialog = new ProgressDialog(this);
            _progressDialog.SetMessage("Loading...");
            _progressDialog.Show();

            _termsAndConditionsApi.AcceptTermsAndConditions();
        }

        private void AcceptTermsAndConditionsCallback(object sender, ApiEventArgs<bool> apiEventArgs)
        {
            RunOnUiThread(() =>
            {
                // Dismissed first for every state; a Failed state shows nothing else and leaves
                // the activity open.
                _progressDialog.Dismiss();

                if (apiEventArgs.State == belbeNex.Enumerations.ServerCallbackEnum.Sucessfull)
                {
                    if (apiEventArgs.Result == true)
                    {
                        var data = new Intent();
                        SetResult(Result.Ok, data);
                        Finish();
                    }
                    else
                    {
                        // A successful call with a false result is reported with the same
                        // no-connection text as a NoConnection state.
                        ShowErrorMessage(Resources.GetString(Resource.String.ErrorDialog_Title), Resources.GetString(Resource.String.ErrorDialog_No_Connection));
                    }
                }
                else if (apiEventArgs.State == belbeNex.Enumerations.ServerCallbackEnum.NoConnection)
                {
                    ShowErrorMessage(Resources.GetString(Resource.String.ErrorDialog_Title), Resources.GetString(Resource.String.ErrorDialog_No_Connection));
                }
            });
        }

        private void ShowErrorMessage(string title, string message)
        {
            // Skips the dialog once Finish has been called, since the activity is already closing.
            if (IsFinishing == true)
            {
                return;
            }

            var alert = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom));

            alert.SetMessage(message);
            alert.SetTitle(title);
            alert.SetCancelable(true);
            alert.SetNeutralButton(Resource.String.Button_Ok, AlertBoxCancelClicked);
            alert.Show();
        }
        private void AlertBoxCancelClicked(object sender, DialogClickEventArgs e)
        {
        }

    }
}
