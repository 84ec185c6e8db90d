/*
 * Lets a user ask the server for a password reset by user name while a background video plays.
 * OnCreate wires up the send button and the video. A click starts a ResetPwdService request and
 * shows the progress bar. The service's Callback goes through OnLoadingCallback onto the UI
 * thread, and LoadingCallback then hides the bar and shows either a success dialog or an error
 * snackbar. The success dialog's OK button finishes the activity, and OnResume and OnPause start
 * and pause the video with the activity lifecycle.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Net;
using System.Runtime;
using belbeNex.Android.CustomControls;
using Android.Support.Design.Widget;
using belbeNex.Services;
using belbeNex.Events;
using belbeNex.Url;
using belbeNex.Android.Helper;

namespace belbeNex.Android.Viewmodel
{
	[Activity(Label = "ixveria")]
	public class ResetPassword : Activity
	{
		TextView _userNameTextView;
		RelativeLayout _rootView;
		ProgressBar _progressBar;
		VideoView _videoBG;

		protected override void OnCreate(Bundle savedInstanceState)
		{
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_ResetPwd);

            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar_ResetPwd);
            _rootView = FindViewById<RelativeLayout>(Resource.Id.RP_RootLayout);

            Title = Resources.GetString(Resource.String.Reset_Password_Capital);

            var resetButton = FindViewById<Button>(Resource.Id.button_ResetPwd_Send);
            resetButton.Click += ResetPwdButton_Click;

            _userNameTextView = FindViewById<TextView>(Resource.Id.editText_ResetPwd_Username);

            _videoBG = FindViewById<VideoView>(Resource.Id.activity_ResetPwd_Video);
            // The URI names the raw resource "sm" inside this app's package, so it follows
            // whatever package name the build uses.
            var uri = global::Android.Net.Uri.Parse("android.resource://" + ApplicationContext.PackageName + "/raw/sm");
            _videoBG.SetVideoURI(uri);
            _videoBG.Start();
            // Playback is started before the prepared listener is set; the VideoLoop instance
            // receives the prepared event.
            _videoBG.SetOnPreparedListener(new VideoLoop());

        }

		private void ResetPwdButton_Click(object sender, EventArgs e)
		{
			// The text is sent as it is; an empty user name is not checked here and goes to the
			// server unchanged.
			var userName = _userNameTextView.Text;

            // Send Request to Server 
            var resetPwdService = new ResetPwdService();
			// A new service object is made for each click and this activity subscribes to its
			// Callback, so every click gets its own callback.
			resetPwdService.Callback += OnLoadingCallback;
			resetPwdService.ResetPwd(userName);

            // Display the progress bar which is loading 
            _progressBar.Visibility = ViewStates.Visible;

            //hide the keyboard when the button is pressed
            UiHelper.HideKeyboard(this);
        }     
        private void OnLoadingCallback(object sender, ServerCallEventArgs eventArgs)
        {
            // RunOnUiThread is needed because LoadingCallback changes views, which Android only
            // allows from the UI thread.
            RunOnUiThread(() =>
            {
                LoadingCallback(eventArgs);
            });
        }

        private void LoadingCallback(ServerCallEventArgs eventArgs)
        {
            // The bar is hidden for every state, including any state the switch below does not
            // handle, which then leaves the screen otherwise unchanged.
            if (_progressBar != null)
            {
                _progressBar.Visibility = ViewStates.Gone;
            }

            switch (eventArgs.State)
            {
                case belbeNex.Enumerations.ServerCallbackEnum.Sucessfull:
                    var alert = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom));
                    
                    alert.SetMessage(Resource.String.ResetPassword_Message);
                    alert.SetTitle(Resource.String.SuccessDialog_ResetPassword);
                    // Because the dialog is cancelable, Back or an outside tap closes it without
                    // calling Finish, so the activity stays open.
                    alert.SetCancelable(true);
                    alert.SetNeutralButton(Resource.String.Button_Ok, ResetCompleteButtonClick);
                    alert.Show();
                    break;
                case belbeNex.Enumerations.ServerCallbackEnum.NoConnection:
                    ShowErrorMessage(Resource.String.ErrorDialog_Title, Resource.String.ErrorDialog_No_Connection);
                    break;
                case belbeNex.Enumerations.ServerCallbackEnum.Failed:
                    // The server's message follows the title; when it is null or empty the
                    // snackbar shows the title alone.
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
            // Builds "title message": title "Error" with message "Timeout" gives "Error Timeout",
            // and a null or empty message leaves just "Error".
            var errorMessage = title;

            if (!string.IsNullOrEmpty(message))
            {
                errorMessage += " " + message;
            }

            Snackbar.Make(_rootView, errorMessage, Snackbar.LengthLong).Show();
        }

        private void AlertBoxCancelClicked(object sender, DialogClickEventArgs e)
        {
            // nothing to do here
        }

        void ResetCompleteButtonClick(object sender, DialogClickEventArgs e)
		{
            // on click go to login again
            Finish();
		}

        protected override void OnResume()
        {
            base.OnResume();
            // Restarts the background video each time the activity returns to the foreground,
            // matching the Pause in OnPause.
            _videoBG.Start();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _videoBG.Pause();
        }
    }
}
