/*
 * Activity where the serial number is typed in two parts. Continue joins them, shows a progress
 * dialog and asks SerialNumberService to check the serial, sending the device's time zone and the
 * web view's cookies. The full serial is stored in SetupIxveRiaDeviceService at once. The
 * service's answer is handled on the UI thread: success stores the registration result and opens
 * the page UiHelper picks, while failures show an error dialog.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;

using Android.Views;
using belbeNex;
using belbeNex.Services;
using belbeNex.Events;
using ZXing.Mobile;
using Android.Graphics;
using System.Timers;
using belbeNex.Android.Helper;
using belbeNex.Enumerations;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    [Activity(Label = "ixveria")]
    public class AddConnectEnterSerialManual : BaseActivity
    {
        private TextView serialNumber1TextView;
        private TextView serialNumber2TextView;

        private ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddConnectDeviceManualSerial);

            Button continueButton = FindViewById<Button>(Resource.Id.enterSerialContinueButton);

            continueButton.Click += ContinueButton_Click;

            serialNumber1TextView = FindViewById<TextView>(Resource.Id.serial_number_1_text);
            serialNumber2TextView = FindViewById<TextView>(Resource.Id.serial_number_2_text);

            if (!Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }
        }

        /// <summary>
        /// Example: "12345" and "67" give "12345-67"; an empty second part gives "12345" alone.
        /// </summary>
        private void ContinueButton_Click(object sender, EventArgs e)
        {
            var serialNumber1 = serialNumber1TextView.Text;
            var serialNumber2 = serialNumber2TextView.Text;
            String serialNumber;

            if (serialNumber2.Length == 0)
            {
                serialNumber = serialNumber1;
            }
            else
            {
                serialNumber = serialNumber1 + "-" + serialNumber2;
            }

            // A new dialog is made on each tap; one still open from an earlier tap is closed first.
            progressDialog?.Dismiss();
            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage("check...");
            progressDialog.Show();

            // Each tap creates its own service and subscription, so every request's answer arrives
            // through its own callback.
            var serialNumberService = new SerialNumberService();
            serialNumberService.Callback += OnSerialNumberService_Callback;

            // The time zone is sent as its ID string, such as "Europe/Berlin".
            string timeZone = Java.Util.TimeZone.Default.ID;
            serialNumberService.CheckSerialNumber(serialNumber, timeZone, Helper.CookieHelper.GetCookiesFromWebView());

            // Stored before the server answers, so GoToNextPage reads the serial from the latest
            // tap.
            SetupIxveRiaDeviceService.FullDeviceSerialNumber = serialNumber;

        }

        /// <summary>
        /// Handling is posted to the UI thread because it dismisses a dialog and starts activities.
        /// </summary>
        private void OnSerialNumberService_Callback(object sender, ServerCallEventArgs eventArgs, StartRegistrationResult? result)
        {
            this.RunOnUiThread(() => SerialNumberService_Callback(eventArgs, result));
        }

        /// <summary>
        /// Every answer closes the progress dialog, and states other than the three handled ones do
        /// nothing more. The registration result is stored only on success;
        /// AddConnectChooseConnectionType reads it later to choose between the mobile screens.
        /// </summary>
        private void SerialNumberService_Callback(ServerCallEventArgs eventArgs, StartRegistrationResult? result)
        {

            progressDialog.Dismiss();
            
            switch (eventArgs.State)
            {
                case ServerCallbackEnum.Sucessfull:
                {
                        SetupIxveRiaDeviceService.StartRegistrationResult = result;
                        GoToNextPage();
                        break;
                }
                case ServerCallbackEnum.NoConnection:
                {
                        ShowNoConnectionError();
                        break;
                }
                case ServerCallbackEnum.Failed:
                {
                        ShowSerialNumberError();
                        break;
                }
            }
        }


        /// <summary>
        /// UiHelper chooses the activity type from the full serial and any SSID already selected.
        /// </summary>
        private void GoToNextPage()
        {
            var pageType = UiHelper.GetIntentAfterEnterSerial(SetupIxveRiaDeviceService.FullDeviceSerialNumber, SetupIxveRiaDeviceService.SSIDToConnect);
           
            Intent nextPage = new Intent(this, pageType);
            StartActivity(nextPage);
        }

        /// <summary>
        /// Skips the dialog when the activity is paused or stopped, as tracked by
        /// BaseActivity.IsActive.
        /// </summary>
        public void ShowSerialNumberError()
        {
            if (!IsActive)
            {
                return;
            }

            new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.MyAlertDialogStyle))
                .SetMessage(Resource.String.invaild_serialnumber_message)
                .SetTitle(Resource.String.invaild_serialnumber_title)
                .SetCancelable(true)
                .SetNeutralButton(Resource.String.ok, (sender, args) => { })
                .Show();

        }
        /// <summary>
        /// Same guard as ShowSerialNumberError, used when the server could not be reached.
        /// </summary>
        public void ShowNoConnectionError()
        {
            if (!IsActive)
            {
                return;
            }

            new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.MyAlertDialogStyle))
                .SetMessage(Resource.String.no_connection_message)
                .SetTitle(Resource.String.no_connection_title)
                .SetCancelable(true)
                .SetNeutralButton(Resource.String.ok, (sender, args) => { })
                .Show();

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.top_menu, menu);
            return true;
        }

        /// <summary>
        /// Only the close item finishes this activity, yet every item is reported as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_close)
            {
                this.Finish();
            }

            return true;
        }

    }

}
