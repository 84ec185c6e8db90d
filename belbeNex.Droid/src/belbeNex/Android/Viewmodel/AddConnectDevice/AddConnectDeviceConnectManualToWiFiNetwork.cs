using System;
using Android.App;
using Android.OS;
using Android.Widget;
using belbeNex.Services;
using belbeNex.Android.Services;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    /// <summary>
    /// Asks the user to join the device's access point in the phone's settings. Continue answers
    /// Ok once the phone is on it; leaving the screen answers Canceled.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class AddConnectDeviceConnectManualToWiFiNetwork : BaseActivity
    {
        private IxveRiaWifiManager ixveRiaWifiManager;
        private string deviceNetwork;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddConnectDeviceConnectManual);

            ixveRiaWifiManager = new IxveRiaWifiManager(this);

            // As the scan looks for it: only the part of the serial before any "-".
            deviceNetwork = "ixveria_" + SetupIxveRiaDeviceService.DeviceSerialNumber.Split('-')[0];
            FindViewById<TextView>(Resource.Id.textView1).Text = string.Format(Resources.GetString(Resource.String.ui_JoinDeviceNetwork), deviceNetwork);
            FindViewById<Button>(Resource.Id.btn_Continue).Click += ContinueButton_Click;
        }

        private void ContinueButton_Click(object sender, EventArgs e)
        {
            var connectedWiFiName = ixveRiaWifiManager.GetConnectedWiFiName();
            if (connectedWiFiName == null || IxveRiaWifiManager.removeSSIDQuotes(connectedWiFiName) != deviceNetwork)
            {
                ShowErrorMessage(Resources.GetString(Resource.String.ui_Error), string.Format(Resources.GetString(Resource.String.ui_NotOnDeviceNetwork), deviceNetwork));
                return;
            }

            SetResult(Result.Ok);
            Finish();
        }

        protected override void OnDestroy()
        {
            ixveRiaWifiManager.Dispose();
            base.OnDestroy();
        }
    }
}
