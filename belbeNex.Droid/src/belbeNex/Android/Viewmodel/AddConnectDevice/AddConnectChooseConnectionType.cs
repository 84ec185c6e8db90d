/*
 * Activity in the device setup flow that sends the user on to Wi-Fi or mobile setup. On creation
 * it asks the server for additional device information. Unless the answer says the device is
 * connected over Wi-Fi, it opens the Wi-Fi chooser on its own. Both buttons route by shared setup
 * state: Wi-Fi leads to the chooser or, with an SSID already chosen, to the waiting screen. Mobile
 * picks a screen from the stored registration result.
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
using static Android.Views.View;
using belbeNex.Android.Helper;
using belbeNex.Enumerations;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    /// <summary>
    /// Screen offering WiFi or mobile setup for the device whose serial was already entered; it
    /// reads and writes the shared state on SetupIxveRiaDeviceService.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class AddConnectChooseConnectionType : BaseActivity
    {
        private Spinner chooseConnectionTypeSpinner;
        private GetAdditionalDeviceInformationService getAdditionalDeviceInformationService;
        private ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddConnectDeviceWiFiNewFirmwareLayout);

            // The button with id btndevice_version_no starts the Wi-Fi path and
            // btndevice_version_yes starts the mobile path.
            Button wifiButton = FindViewById<Button>(Resource.Id.btndevice_version_no);
            wifiButton.Click += WiFiButton_Click;

            Button mobileButton = FindViewById<Button>(Resource.Id.btndevice_version_yes);
            mobileButton.Click += MobileButton_Click;

            // The service is built with the web view's cookies so its calls carry the user's
            // session; it asks for the device by the serial's digits before any "-".
            getAdditionalDeviceInformationService = new GetAdditionalDeviceInformationService(CookieHelper.GetCookiesFromWebView());
            getAdditionalDeviceInformationService.AdditionalDeviceInformationallback += GetAdditionalDeviceInformationService_AdditionalDeviceInformationallback;
            // Example: "12345-67" gives 12345. A serial with no "-" is parsed whole, and a part
            // that is not a number makes long.Parse throw a FormatException.
            getAdditionalDeviceInformationService.GetAdditionalDeviceInformation(long.Parse(SetupIxveRiaDeviceService.DeviceSerialNumber.Split('-')[0]));

            // Phones are locked to portrait; tablets, flagged by the isTablet resource, keep any
            // orientation.
            if (!Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }
        }

        /// <summary>
        /// The chooser opens on top of this activity, which stays on the back stack.
        /// </summary>
        private void OpenChooseWifiView()
        {
            Intent nextPage = new Intent(this, typeof(AddConnectDeviceChooseWifi));
            StartActivity(nextPage);
        }

        /// <summary>
        /// A failed request and a successful one with no information both open the chooser. Only a
        /// successful answer reporting a Wi-Fi connection keeps the user here to pick a path.
        /// </summary>
        private void GetAdditionalDeviceInformationService_AdditionalDeviceInformationallback(object sender, GetAdditionalDeviceInformationEventArgs eventArgs)
        {
            if (eventArgs.State == ServerCallbackEnum.Sucessfull)
            {
                if (eventArgs.AdditionalDeviceInformation == null || eventArgs.AdditionalDeviceInformation.IsConnectedOverWiFi() == false)
                {
                    OpenChooseWifiView();
                }
            }
            else
            {
                OpenChooseWifiView();
            }


        }

        private void ChooseConnectionTypeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
        }

        private void WiFiButton_Click(object sender, EventArgs e)
        {
            ContinueWithWiFi();
        }

        private void MobileButton_Click(object sender, EventArgs e)
        {
            ContinueWithMobile();
        }

        /// <summary>
        /// A null or empty SSIDToConnect means no network has been chosen yet, so the chooser
        /// opens; otherwise setup goes straight to waiting for the device.
        /// </summary>
        private void ContinueWithWiFi()
        {
            if (String.IsNullOrEmpty(SetupIxveRiaDeviceService.SSIDToConnect))
            {
                OpenChooseWifiView();
                return;
            }

            Intent nextPage = new Intent(this, typeof(AddConnectDeviceWaitForDevice));
            StartActivity(nextPage);
        }

        private void ContinueWithMobile()
        {
            // No registration result counts the same as DeviceRegistrationStartedWaitForAction: both
            // go to the press-button screen. Any other result goes to the long wait screen.
            if (!SetupIxveRiaDeviceService.StartRegistrationResult.HasValue || SetupIxveRiaDeviceService.StartRegistrationResult.Value == StartRegistrationResult.DeviceRegistrationStartedWaitForAction){
                Intent nextPage = new Intent(this, typeof(AddConnectDeviceMobilePressButton));
                StartActivity(nextPage);

            }
            else
            {
                Intent nextPage = new Intent(this, typeof(AddConnectDeviceWaitLongForDevice));
                StartActivity(nextPage);
            }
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
