/*
 * Registers a new account from a user name and two password fields and, on success, stores the
 * credentials for later screens. A click hides the keyboard and rejects mismatched passwords with
 * a snackbar; otherwise it starts a SignUpService request. That service's Callback is moved to the
 * UI thread by OnLoadingCallback and handled in LoadingCallback. On success the user name and the
 * PasswordHelper.Encrypt result are written to shared preferences, which Terms reads back. The
 * result Ok is set for the calling activity, and the dialog's OK button finishes. A
 * terms-of-service link opens in an external viewer.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using belbeNex.Android.CustomControls;
using belbeNex.Android.Helper;
using belbeNex.Events;
using belbeNex.Services;
using Android.Support.Design.Widget;
using belbeNex.Url;
using System.Runtime;
using Android.Net;

namespace belbeNex.Android.Viewmodel
{
    [Activity(Label = "ixveria")]
	public class SignUp : Activity
	{
		/// <summary>
		/// Opened in OnCreate on the private preferences file from which Terms also reads the
		/// UserName and Pwd keys.
		/// </summary>
		ISharedPreferences _sharedpreferences;

		TextView _userNameTextView;
		TextView _passwordTextView;
		TextView _password2TextView;
		RelativeLayout _rootView;

		ProgressBar _progressBar;

		VideoView _videoBG;

        #region private methods

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_signup);

            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar_ResetPwd);
            _rootView = FindViewById<RelativeLayout>(Resource.Id.RP_RootLayout);

            Title = Resources.GetString(Resource.String.Signup);

            var signupButton = FindViewById<Button>(Resource.Id.button_SignUp_SignUp);
			signupButton.Click += SignUpButton_Click;

			var tosView = FindViewById<TextView>(Resource.Id.TOS);
			tosView.Click += TermsOfService_Click;

			_userNameTextView = FindViewById<TextView>(Resource.Id.editText_Signup_Username);
			_passwordTextView = FindViewById<TextView>(Resource.Id.editText_Signup_Password);
			_password2TextView = FindViewById<TextView>(Resource.Id.editText_Signup_Password2);

			// The file name must match the one used by Terms and by WebViewActivity's logout,
			// which clears the whole file.
			_sharedpreferences = global::Android.App.Application.Context.GetSharedPreferences("IxveRiaPrivate", FileCreationMode.Private);

			_videoBG = FindViewById<VideoView>(Resource.Id.activity_ResetPwd_Video);
			var uri = global::Android.Net.Uri.Parse("android.resource://" + ApplicationContext.PackageName + "/raw/sm");
			_videoBG.SetVideoURI(uri);
			_videoBG.Start();
			_videoBG.SetOnPreparedListener(new VideoLoop());
		}

		private void TermsOfService_Click(object sender, EventArgs e)
		{
			// Open Terms of Service in the browser
			global::Android.Net.Uri uri = global::Android.Net.Uri.Parse(ConnectionsUrls.GetTermsOfServiceUrl(BrandingHelper.GetBrandingName()));
			// ACTION_VIEW lets the system choose an app, normally a browser, to show the branded
			// terms URL.
			Intent intent = new Intent(Intent.ActionView, uri);
			StartActivity(intent);
		}

		/// <summary>
		/// is called when the SignUpButton is clicked, determines if the passwords match
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SignUpButton_Click(object sender, EventArgs e)
		{
			var userName = _userNameTextView.Text;
			var pwd = _passwordTextView.Text;
			var pwd2 = _password2TextView.Text;

			//hide the keyboard when the button is pressed
			UiHelper.HideKeyboard(this);

			// Check if the two entered passwords match
			if (pwd != pwd2)
			{
				// The check is a plain string comparison, so case and spaces count: "abc" and
				// "abC" are rejected, while two empty fields pass and are sent on.
				ShowErrorMessage(Resource.String.RegisterErrorTitle, Resource.String.RegisterPasswordMismatch);
				return;
			}

			// Send Request to Server 
			var signUpService = new SignUpService();
			signUpService.Callback += OnLoadingCallback;
			// Register is called before the bar is shown; the callback hides it again whatever the
			// outcome.
			signUpService.Register(userName, pwd);

			// Display the progress bar which is loading 
			_progressBar.Visibility = ViewStates.Visible;
		}

        private void OnLoadingCallback(object sender, ServerCallEventArgs eventArgs)
        {
            RunOnUiThread(() =>
            {
                LoadingCallback(eventArgs);
            });
        }

        private void LoadingCallback(ServerCallEventArgs eventArgs)
		{
			if(_progressBar != null)
			{
				_progressBar.Visibility = ViewStates.Gone;
			}

			switch (eventArgs.State)
			{
				case belbeNex.Enumerations.ServerCallbackEnum.Sucessfull:
					// The name and password are read again from the fields at callback time rather
					// than kept from the click, so this stores whatever the fields show now.
					var userName = _userNameTextView.Text;
					var pwd = _passwordTextView.Text;

					// store user name and the encrypted pwd in _sharedpreferences
					var editor = _sharedpreferences.Edit();
					editor.PutString("UserName", userName);
					editor.PutString("Pwd", PasswordHelper.Encrypt(pwd));
					// Commit writes synchronously, so the values are saved before the dialog
					// appears.
					editor.Commit();

					// Send Result back to parent activity (Login) 
					var data = new Intent();
					// The result is set before the dialog, so the calling activity receives Ok
					// once SignUpCompleteButtonClick finishes; cancelling the dialog leaves the
					// activity open with that result pending.
					SetResult(Result.Ok, data);

					var alert = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom));
					alert.SetMessage(Resource.String.SignUp_ConfirmNote);
					alert.SetTitle(Resource.String.SuccessDialog_ResetPassword);
					alert.SetCancelable(true);
					alert.SetNeutralButton(Resource.String.Button_Ok, SignUpCompleteButtonClick);
					alert.Show();
					break;
				case belbeNex.Enumerations.ServerCallbackEnum.NoConnection:
					ShowErrorMessage(Resource.String.ErrorDialog_Title, Resource.String.ErrorDialog_No_Connection);
					break;
				case belbeNex.Enumerations.ServerCallbackEnum.Failed:
					// With a non-empty server message only that message is shown, because this
					// ShowErrorMessage prefers the message over the title.
					ShowErrorMessage(Resource.String.ResetPassword_Dialog_Title, eventArgs.Message);
					break;
			}
		}

		private void ShowErrorMessage(int title, int message)
		{
			ShowErrorMessage(Resources.GetString(title), Resources.GetString(message));
		}

		private void ShowErrorMessage(int title, string message)
		{
			ShowErrorMessage(Resources.GetString(title), message);
		}

		private void ShowErrorMessage(string title, string message)
		{
			// Shows one text, not a join of both: title "Error" with message "Name taken" shows
			// "Name taken", and an empty message shows "Error".
			Snackbar.Make(_rootView, string.IsNullOrEmpty(message) ? title : message, Snackbar.LengthLong).Show();
		}

		private void AlertBoxCancelClicked(object sender, DialogClickEventArgs e)
		{
			// nothing to do here
		}

		void SignUpCompleteButtonClick(object sender, DialogClickEventArgs e)
		{

			// on click go to login again
			Finish();
        }

        #endregion    
        
        #region Events

        protected override void OnResume()
        {
            base.OnResume();
            _videoBG.Start();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Pausing here and starting again in OnResume keeps the background video in step with
            // whether the activity is visible.
            _videoBG.Pause();
        }

        #endregion
    }
}
