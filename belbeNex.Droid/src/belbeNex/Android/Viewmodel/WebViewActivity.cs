/*
 * Hosts the app's main web interface in a WebView and connects it to native screens and services.
 * OnCreate configures the WebView, its chrome and page clients and a shared progress dialog. It
 * then loads the overview page, registers with Google Play Services when no registration id is
 * stored, and starts the push-notification check with the WebView's cookies. Navigation helpers
 * load URLs built by ConnectionsUrls, and OnKeyDown picks a Back target from the current page's
 * file name. Logout, and Back on some pages, ends the activity with a result code for the caller.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using System.IO;
using belbeNex.Android.Viewmodel.AddConnectDevice;
using System.Linq;
using ZXing.Mobile;
using belbeNex.Url;
using System.Collections.Generic;
using belbeNex.Android.Helper;
using belbeNex.Services;
using Java.Util;
using belbeNex.Containers;
using belbeNex.Events;
using System.Runtime;
using belbeNex.Android.CustomControls;
using Android.Content.PM;
using Android.Gms.Gcm;
using belbeNex.Android.PushNotifications;
using Android.Gms.Common;
using Android.Views;

namespace belbeNex.Android.Viewmodel
{
    [Activity(Label = "ixveria")]
    public class WebViewActivity : BaseActivity
    {
        /// <summary>
        /// The single WebView that every navigation method in this class loads into.
        /// </summary>
        global::Android.Webkit.WebView webView;
        /// <summary>
        /// Kept so GoToLastDetailsPage can read LastDetailUrl from the chrome client.
        /// </summary>
        MyWebChromeClient webChromClient;
        ProgressDialog progressDialog;
        string SENDER_ID = "YOUR_GCM_SENDER_ID";
        LoginService loginService;
        LogoutService logoutService;
        /// <summary>
        /// Reset to empty in OnCreate; LoadNoConnectionPage treats empty or "about:blank" as no
        /// page and falls back to the overview URL.
        /// </summary>
        public string LastLoadedUrl { get; set; }
        Context context;
        /// <summary>
        /// Holds only the dialogs of the latest non-empty notification batch; each such batch
        /// replaces the list.
        /// </summary>
        List<AlertDialog> notificationAlertDialogs;
        GoogleCloudMessaging gcm;
        string regid;
        PushNotificationService pushNotificationService;

        /// <summary>
        /// Counts calls to LoadNoConnectionPage; the fifth call shows an alert instead of the retry
        /// page and sets the count back to zero.
        /// </summary>
        int noConnectionRetryCounter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.LastLoadedUrl = string.Empty;

            this.pushNotificationService = new PushNotificationService();
            this.pushNotificationService.PushNotificationCallback += OnPushNotificationService_PushNotificationCallback;

            this.logoutService = new LogoutService();
            // The service answers off the UI thread; the dialog and the finish belong on it.
            this.logoutService.Callback += (sender, eventArgs) => RunOnUiThread(() => this.LogoutService_Callback(sender, eventArgs));


            // Window features must be requested before SetContentView adds content, otherwise
            // Android throws.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.webviewLayout);

            webView = FindViewById<global::Android.Webkit.WebView>(Resource.Id.webViewLayout);
            webView.SetBackgroundColor(Color.Black);
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.SavePassword = true;

            webView.Settings.BuiltInZoomControls = false;
            webView.Settings.DomStorageEnabled = true;

            // The same dialog instance is passed to both web clients below, so they share it with
            // this class.
            progressDialog = new ProgressDialog(this);
            progressDialog.SetMessage("loading...");

            webView.ScrollBarStyle = ScrollbarStyles.InsideOverlay;

            webChromClient = new MyWebChromeClient(this, this.progressDialog, webView);

            webView.SetWebChromeClient(webChromClient);
            webView.SetWebViewClient(new SmartWebViewClient(progressDialog, this));

            // No scrollbars in application
            this.webView.ScrollbarFadingEnabled = false;
            this.webView.VerticalScrollBarEnabled = false;
            this.webView.HorizontalScrollBarEnabled = false;

            // Phones are locked to portrait; devices that IsTablet accepts keep the default
            // orientation.
            if (!WebViewActivity.IsTablet(Application.Context))
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
            // LoadUrl returns at once, so the registration and device checks below run while the
            // first page loads.
            GoToFolderPage();

            // #### Register Device at Google Play Server #####
            this.context = global::Android.App.Application.Context;
            // The registration id is only looked up, and the registration service only started,
            // when Play Services report success.
            if (this.IsPlayServicesAvailable())
            {
                // Get Google Play Service - Registrierungs-ID (regid)
                regid = GooglePlayServiceHelper.GetRegistrationId(Login.LoggedInUser);

                // If Device wasn t registered before (regid empty) send device to Google Play Services Server and register it
                if (string.IsNullOrEmpty(regid))         
                {
                    var googlePlayServiceIntent = new Intent(this, typeof(belbeNex.Android.PushNotifications.RegistrationIntentService));
                    StartService(googlePlayServiceIntent);
                }
            }

            // if a new device was installed, navigate to the setupsuccessful screen
            if (SetupIxveRiaDeviceService.IsNewDeviceInstalled)
            {
                // The flag is cleared before navigating, so the success page is shown only once
                // per installation.
                SetupIxveRiaDeviceService.IsNewDeviceInstalled = false;
                GoToSetupDeviceSuccessfulPage(SetupIxveRiaDeviceService.FullDeviceSerialNumber);
            }


            // The cookies are taken from the WebView at this point and handed to the
            // push-notification check.
            this.CheckAndShowAlarms();
        }
        
        /// <summary>
        /// Estimates the screen diagonal in inches from pixels and dpi. For example, 1080 by 1920
        /// pixels at 420 dpi gives 2.57 by 4.57 inches and a diagonal of about 5.2, so a phone; 6
        /// inches or more counts as a tablet. Any exception returns false.
        /// </summary>
        public static bool IsTablet(Context context)
        {
            try
            {
                // Compute screen size
                DisplayMetrics dm = context.Resources.DisplayMetrics;
                float screenWidth = dm.WidthPixels / dm.Xdpi;
                float screenHeight = dm.HeightPixels / dm.Ydpi;
                double size = Math.Sqrt(Math.Pow(screenWidth, 2) + Math.Pow(screenHeight, 2));
                // Tablet devices should have a screen size greater than 6 inches
                return size >= 6;
            }
            catch { }

            return false;
        }



        public void GoToEditPage()
        {
            var url = ConnectionsUrls.GetEditUrl();
            webView.LoadUrl(url);
        }

        public void GoToFolderPage()
        {
            var url = ConnectionsUrls.GetOverviewUrl(Locale.Default.Language);
            webView.LoadUrl(url);
        }

        public void GoToEventActionsPage()
        {
            var url = ConnectionsUrls.GetEventActionsUrl();
            webView.LoadUrl(url);
        }

        public void GoToDetailPage(Guid meterID)
        {
            var url = ConnectionsUrls.GetDetailsPageUrl(meterID);
            webView.LoadUrl(url);
        }

        public void GoToSetupDeviceSuccessfulPage(String serialNumber)
        {
            var url = ConnectionsUrls.GetSetupDeviceSuccessfulUrl(serialNumber);
            webView.LoadUrl(url);
        }

        public void LoadNoConnectionPage()
        {
            try
            {
                string title = Resources.GetString(Resource.String.NoConnection);
                string refreshLink = Resources.GetString(Resource.String.TryAgain);
                string url = this.LastLoadedUrl;
                if (url == string.Empty || url == "about:blank")
                {
                    url = ConnectionsUrls.GetOverviewUrl(Locale.Default.Language);
                }

                // Calls one to four load the retry page. The fifth shows the alert, resets the
                // count and returns without loading anything, so the sixth counts as one again.
                this.noConnectionRetryCounter++;
                if(this.noConnectionRetryCounter >= 5)
                {
                    try
                    {
                        this.ShowNoInternetConnectionAlert();

                        // Reset Counter
                        this.noConnectionRetryCounter = 0;
                    }
                    catch(Exception ex)
                    {
                        Log.Error("error", ex.Message);
                    }
                    return;
                }
                // The script sends the page back to url after 1000 ms, so the retry happens by
                // itself; the link below offers the same target by hand.
                string jsRefreshPage = string.Format("<script type=\"text/JavaScript\">setTimeout(\"location.href = '{0}';\",1000);</script>", url);

                // The placeholders are {0} for the title, {1} for the loading text, {2} for the
                // link target url and {3} for the link text. The script, with url already
                // inserted, is prepended before formatting. The encoding argument is null because
                // the MIME string carries the charset.
                this.webView.LoadData(string.Format (jsRefreshPage + "<html><body bgcolor=\"#0000000\"><center><font size=+2 color='white'>{0}<br>{1}<br></font><br/><a href=\"{2}\"><font color='white'>{3}</font></a></center></body></html>", title, "loading...", url, refreshLink),
                    "text/html; charset=UTF-8", null);
            }
            catch(System.Exception) { }
        }

        public void GoToLastDetailsPage()
        {
            if (this.webChromClient.LastDetailUrl == null)
                return;

            string lastDetailUrl = string.Empty;
            try
            {
                lastDetailUrl = this.webChromClient.LastDetailUrl.Split(new string[] { "?" }, StringSplitOptions.None)[0];
            }
            catch (System.Exception)
            {
                return;
            }
            // A recorded URL that begins with "?" leaves nothing to load.
            if (lastDetailUrl == string.Empty)
                return;

            this.webView.LoadUrl(lastDetailUrl);
        }


    #region Push Notification Services
        private void CheckAndShowAlarms()
        {
            this.pushNotificationService.StartCheckForPushNotifications(CookieHelper.GetCookiesFromWebView());
        }

        private void ShowNotificationAlertDialog(PushNotification notification, int numberOfNotification, int totalNumberOfNotifications)
        {
            // Returns early when IsActive is false, so nothing is shown or tracked.
            if (!IsActive)
            {
                return;
            }

            // The "again" button is only offered when the batch holds more than one notification.
            bool showNegativeButton = totalNumberOfNotifications == 1 ? false : true;

            // The second of three notifications, for example, gets the event_push text followed by
            // " (2/3)".
            var title = Resources.GetString(Resource.String.event_push) + " (" + numberOfNotification.ToString() + "/" +totalNumberOfNotifications.ToString() + ")" ;
            // Date and time use the short formats of the current culture.
            var dateByLocalTime = notification.CreationDate.ToShortDateString() + " " + notification.CreationDate.ToShortTimeString();
            var message = notification.Message + "\n\n(" + dateByLocalTime + ")";

            var builder = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom))
                  .SetMessage(message)
                  .SetTitle(title)
                  .SetCancelable(true);


            builder.SetNeutralButton(
                                Resource.String.device, 
                                (s, args) =>
                                {
                                    // Closing the whole batch before navigating means no dialog
                                    // from it stays over the device page.
                                    this.CloseAllNotificationAlertDialgs();
                                    this.GotoDevice(notification.MeterID);
                                });

            builder.SetPositiveButton(
                                Resource.String.Button_Ok, 
                                (sender, args) =>
                                {
                                });

            if(showNegativeButton)
            {
                builder.SetNegativeButton(
                                Resource.String.ski_timer_again,
                                (s, args) =>
                                {
                                    this.CloseAllNotificationAlertDialgs();
                                });
            }

            AlertDialog alertDialog = builder.Show();

            // Tracked so the device and "again" buttons can dismiss the whole batch at once.
            this.notificationAlertDialogs.Add(alertDialog);
        }

        private void OnPushNotificationService_PushNotificationCallback(object sender, PushNotificationEventArgs eventArgs)
        {
           RunOnUiThread(() =>
           {
               PushNotificationService_PushNotificationCallback(eventArgs);
           });
        }

        private void PushNotificationService_PushNotificationCallback(PushNotificationEventArgs eventArgs)
        {
            // An empty batch returns before the list is replaced, so dialogs from the previous
            // batch stay tracked.
            if (eventArgs.PushNotifications.Count == 0)
            {
                return;
            }

            this.notificationAlertDialogs = new List<AlertDialog>();

            // Numbering starts at 1, so titles run from (1/n) to (n/n).
            int numberOfNotification = 1;
            foreach (var notification in eventArgs.PushNotifications)
            {
                this.ShowNotificationAlertDialog(notification, numberOfNotification, eventArgs.PushNotifications.Count);
                numberOfNotification++;
            }
        }

        private void CloseAllNotificationAlertDialgs()
        {
            foreach (var dialog in this.notificationAlertDialogs)
            {
                dialog.Dismiss();
            }
        }

        private void GotoDevice(Guid meterID)
        {
            var url = ConnectionsUrls.GetDetailsPageUrl(meterID);
            this.webView.LoadUrl(url);
        }
        #endregion
        
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (e.Action == KeyEventActions.Down && keyCode == Keycode.Back)
                {
                    string filename = System.IO.Path.GetFileName(webView.Url).ToLower();

                    if (filename.StartsWith("detailsnew") || filename.StartsWith("addconnectdevice") || filename.StartsWith("detailslight"))
                    {
                        //send login info back to login screen, because if back is pressed in login screen the application will exit
                        Intent data = new Intent();
                        // The caller receives BackButtonClicked instead of the activity simply
                        // closing.
                        SetResult(belbeNex.Android.ResultCode.BackButtonClicked, data);
                        this.Finish();
                    }
                    else if (filename.StartsWith("eventactions"))
                    {
                        this.GoToLastDetailsPage();
                    }
                    else if (filename.StartsWith("editeventaction"))
                    {
                        this.GoToEventActionsPage();
                    }
                    else if (filename.StartsWith("detailsixveriaconnect"))
                    {
                        this.GoToFolderPage();
                    }
                    else if (filename.StartsWith("mbusgateway") || filename.StartsWith("rs485gateway"))
                    {
                        // Gateway pages end the activity with the same result as the detail pages
                        // above.
                        Intent data = new Intent();
                        SetResult(belbeNex.Android.ResultCode.BackButtonClicked, data);
                        this.Finish();
                    }
                    else if (webView.CanGoBack())
                    {
                        // Any other page steps back in WebView history; with no history left, the
                        // activity closes.
                        webView.GoBack();
                    }
                    else
                    {
                        Finish();
                    }
                    // Returning true consumes Back, so the base handler does not also act on it.
                    return true;
                }
            }
            catch { }

            return base.OnKeyDown(keyCode, e);
        }

        public void OpenAddActicity()
        {
            var intent = new Intent(this, typeof(AddConnectDeviceStart));
            StartActivity(intent);
        }

        /// <summary>
        /// Each dictionary entry becomes a string extra under the same key.
        /// </summary>
        public void OpenChartActivity(Dictionary<string, string> parameters)
        {
            var intent = new Intent(this, typeof(Chart));
            foreach (var parameter in parameters)
            {
                intent.PutExtra(parameter.Key, parameter.Value);
            }

            StartActivity(intent);
        }

        public async void OpenBarCodeScanner(string returnUrl, string otherParameters, Context context)
        {
            try
            {
                var scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan(context, MobileBarcodeScanningOptions.Default);
                // A null result leaves the current page unchanged.
                if (result != null)
                {
                    returnUrl = returnUrl + "?barcodevalue=" + Uri.EscapeDataString(result.Text) + otherParameters;

                    this.webView.LoadUrl(returnUrl);
                }
            }
            catch (Exception ex)
            {
                new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom))
                    .SetTitle(Resource.String.ErrorDialog_Title)
                    .SetMessage(ex.Message)
                    .SetNeutralButton(Resource.String.Button_Ok, (sender, args) => { })
                    .Show();
            }
        }
        public void Logout()
        {
            // A new dialog replaces the field, so the web clients keep the one made in OnCreate
            // while this one is shown.
            this.progressDialog = new ProgressDialog(this);
            this.progressDialog.SetMessage("logout...");
            this.progressDialog.Show();

            this.logoutService.Logout(CookieHelper.GetCookiesFromWebView());
        }

        private void LogoutService_Callback(object sender, ServerCallEventArgs eventArgs)
        {
            // This runs on the UI thread through the wrapper set in OnCreate, and it runs for
            // every callback state. A failed logout therefore still clears the credentials and
            // ends the activity.
            this.progressDialog.Hide();
            this.DeleteUserNamePwdData();

            Intent data = new Intent();
            // LogoutApp tells the calling activity that the user logged out rather than pressed
            // Back.
            SetResult(belbeNex.Android.ResultCode.LogoutApp, data);
            this.Finish();
        }

        private void DeleteUserNamePwdData()
        {
            ISharedPreferences sharedpreferences = global::Android.App.Application.Context.GetSharedPreferences("IxveRiaPrivate", FileCreationMode.Private);
            ISharedPreferencesEditor editor = sharedpreferences.Edit();
            // Clear removes every key in the file, not only UserName and Pwd.
            editor.Clear();
            editor.Commit();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // This also runs right after OnCreate, so a recorded detail URL replaces the overview
            // page loaded at startup.
            this.GoToLastDetailsPage();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (this.progressDialog != null)
            {
                // Dismissed here so the dialog does not outlive the activity's window.
                this.progressDialog.Dismiss();
            }
        }
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            // Any code other than Success makes this return false.
            if (resultCode != ConnectionResult.Success)
            {
                GoogleApiAvailability.Instance.IsUserResolvableError(resultCode);
                return false;
            }
            else 
            {
                return true;
            }
        }
        public void ShowNoInternetConnectionAlert()
        {
            if (!IsActive)
            {
                return;
            }

            var builder = new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom))
                   .SetMessage(Resource.String.ErrorDialog_No_Connection)
                   .SetTitle(Resource.String.ErrorDialog_Title)
                   .SetCancelable(true);


            builder.SetNeutralButton(
                                Resource.String.Button_Ok,
                                (sender, args) =>
                                {
                                    // OK returns to the last recorded detail page, or leaves the
                                    // page as it is when none is recorded.
                                    GoToLastDetailsPage();
                                });
            builder.Show();
        }
    }
}
