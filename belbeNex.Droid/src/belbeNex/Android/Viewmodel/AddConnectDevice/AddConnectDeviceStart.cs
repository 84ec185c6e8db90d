using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using belbeNex.Services;
using belbeNex.Events;
using belbeNex.Helper;
using ZXing.Mobile;
using belbeNex.Android.Helper;
using belbeNex.Android.Services;
using belbeNex.Enumerations;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    /// <summary>
    /// First screen of the add-device flow, opened by the portal's add-device page: the serial
    /// comes from the device's QR code or is typed in on the next screen.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class AddConnectDeviceStart : BaseActivity
    {
        private ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddConnectDeviceStart);

            // Remembered so the flow can bring the phone back to its own network after it
            // joined the device's access point.
            var ixveRiaWifiManager = new IxveRiaWifiManager(this);
            SetupIxveRiaDeviceService.OriginalWifiSsid = ixveRiaWifiManager.GetCurrentWiFiSsid();
            ixveRiaWifiManager.Dispose();

            FindViewById<Button>(Resource.Id.btn_ScanQrCode).Click += ScanButton_Click;
            FindViewById<Button>(Resource.Id.btn_EnterSerialManual).Click += (sender, e) => StartActivity(new Intent(this, typeof(AddConnectEnterSerialManual)));

            if (!Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }
        }

        private async void ScanButton_Click(object sender, EventArgs e)
        {
            var scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan(this, MobileBarcodeScanningOptions.Default);
            if (result == null)
            {
                return;
            }

            var serialNumber = SerialNumberHelper.GetSerialNumberFromScanResult(result.Text);

            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage("check...");
            progressDialog.Show();

            var serialNumberService = new SerialNumberService();
            serialNumberService.Callback += (s, eventArgs, registrationResult) => RunOnUiThread(() => SerialNumberService_Callback(eventArgs, registrationResult));
            serialNumberService.CheckSerialNumber(serialNumber, Java.Util.TimeZone.Default.ID, CookieHelper.GetCookiesFromWebView());

            SetupIxveRiaDeviceService.FullDeviceSerialNumber = serialNumber;
        }

        /// <summary>
        /// Leads on as the manual entry does: a known serial to the screen that fits it, else a
        /// message.
        /// </summary>
        private void SerialNumberService_Callback(ServerCallEventArgs eventArgs, StartRegistrationResult? result)
        {
            progressDialog.Hide();

            switch (eventArgs.State)
            {
                case ServerCallbackEnum.Sucessfull:
                    SetupIxveRiaDeviceService.StartRegistrationResult = result;
                    StartActivity(new Intent(this, UiHelper.GetIntentAfterEnterSerial(SetupIxveRiaDeviceService.FullDeviceSerialNumber, SetupIxveRiaDeviceService.SSIDToConnect)));
                    break;
                case ServerCallbackEnum.NoConnection:
                    ShowErrorMessage(Resources.GetString(Resource.String.no_connection_title), Resources.GetString(Resource.String.no_connection_message));
                    break;
                default:
                    ShowErrorMessage(Resources.GetString(Resource.String.invaild_serialnumber_title), Resources.GetString(Resource.String.invaild_serialnumber_message));
                    break;
            }
        }
    }
}
