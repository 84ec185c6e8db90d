/*
 * Keeps the screen on and polls for the device's registration with a limit of 4 * 60 * 60. After
 * each Failed result it restarts the poll, until the device registers or the user leaves. A
 * Continue button leads to WebViewActivity at any time, and a successful poll does the same after
 * marking the setup as done. A lost connection shows a dialog whose Try again restarts the same
 * service.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using belbeNex.Android.CustomControls;
using belbeNex.Android.Helper;
using belbeNex.Droid;
using belbeNex.Events;
using belbeNex.Services;
using R = belbeNex.Droid.Resource;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    /// <summary>
    /// This screen sends nothing to the device; its only work is repeating registration checks.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class AddConnectDeviceWaitLongForDevice : BaseActivity
    {
        ImageView imageView;
        IsDeviceRegistredService isDeviceRegistredService;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            SetContentView(R.Layout.addConnectDeviceWaitLongForDevice);

            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            if (!Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }

            // The Continue handler does not stop polling itself. Polling ends in OnDestroy.
            FindViewById<Button>(R.Id.btn_Continue).Click += ContinueButton_Click;
            imageView = FindViewById<ImageView>(R.Id.imageView);

            // It polls for 4 * 60 * 60 = 14400 seconds, against 90 on the shorter wait screen.
            isDeviceRegistredService = new IsDeviceRegistredService(4 * 60 * 60);
            isDeviceRegistredService.Callback += OnRegistrationCallback;
            // Passes the full serial and the web view's cookies, as the shorter wait screen does.
            isDeviceRegistredService.Start(SetupIxveRiaDeviceService.FullDeviceSerialNumber, CookieHelper.GetCookiesFromWebView());
        }

        void ContinueButton_Click(object sender, EventArgs e)
        {
            // ClearTop returns to an existing WebViewActivity and closes the activities above it.
            var intent = new Intent(Application.Context, typeof(WebViewActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        void OnRegistrationCallback(object sender, ServerCallEventArgs eventArgs)
        {
            RunOnUiThread(() => RegistrationCallback(eventArgs));
        }

        void RegistrationCallback(ServerCallEventArgs eventArgs)
        {
            // Failed means not registered yet, so polling starts again with no limit on retries. Any
            // other state is treated as a lost connection.
            if (eventArgs.State == belbeNex.Enumerations.ServerCallbackEnum.Sucessfull)
            {
                SetupIxveRiaDeviceService.AreWiFiSettingsOk = true;
                SetupIxveRiaDeviceService.IsNewDeviceInstalled = true;

                var intent = new Intent(Application.Context, typeof(WebViewActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            }
            else if (eventArgs.State == belbeNex.Enumerations.ServerCallbackEnum.Failed)
            {
                //Keep Trying
                isDeviceRegistredService.Start(
                    SetupIxveRiaDeviceService.FullDeviceSerialNumber,
                    CookieHelper.GetCookiesFromWebView());
            }
            else
            {
                ShowNoInternetConnectionMessageBox();
            }
        }

        /// <summary>
        /// Skipped while IsActive is false. Try again restarts polling with the same service and
        /// callback, and OK closes the screen.
        /// </summary>
        void ShowNoInternetConnectionMessageBox()
        {
            if (!IsActive)
                return;

            new global::Android.App.AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.RoundedAlertDialogStyle))
                .SetMessage(R.String.ui_checkInternetConnection)
                .SetTitle(R.String.ui_noInternetConnectionError)
                .SetCancelable(true)
                .SetPositiveButton(R.String.tryagain, (sender, args) =>
                {
                    isDeviceRegistredService.Start(
                    SetupIxveRiaDeviceService.FullDeviceSerialNumber,
                    CookieHelper.GetCookiesFromWebView());
                })
                .SetNeutralButton(R.String.btOk, (sender, args) => { this.Finish(); }).Show();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Stops the registration poll when the screen is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            isDeviceRegistredService?.Stop();
            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
        {
            if (item.ItemId == R.Id.menu_action_close)
                this.Finish();

            return base.OnOptionsItemSelected(item);
        }
    }
}
