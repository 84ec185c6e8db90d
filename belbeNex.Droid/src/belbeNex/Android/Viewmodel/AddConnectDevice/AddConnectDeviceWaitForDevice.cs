/*
 * Guides the user through putting the device with the scanned serial number onto the home Wi-Fi,
 * then waits for its registration to be reported. OnCreate picks the instruction picture or video
 * from the serial prefix and sets isNfcProvisioning. When that flag stays false, a worker task
 * calls ScanNetworks every 5 seconds. IxveRiaWifiManager reports back through
 * WifiNetworksAvailable and CheckWifiNetworkCallback, and after the device's access point is
 * joined, OnSendSettingsToDevice binds the process to it and sends the credentials.
 * SendSettingsCallback then switches back and starts registration polling. On the NFC path, tags
 * arrive through OnNewIntent and are written on a worker task, and several failure paths open the
 * manual connect screen with request code 1.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Net.Wifi;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using belbeNex.Android.CustomControls;
using belbeNex.Android.Enumerations;
using belbeNex.Android.Helper;
using belbeNex.Android.Nfc;
using belbeNex.Android.Services;
using belbeNex.Droid;
using belbeNex.Events;
using belbeNex.Services;
using R = belbeNex.Droid.Resource;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    /// <summary>
    /// Sends the home Wi-Fi credentials to a device chosen by its serial number. With NFC it writes
    /// them to the device's tag. Otherwise it scans for the device's "ixveria_&lt;serial&gt;"
    /// access point, joins it and sends them there. Both paths end by polling for registration.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class AddConnectDeviceWaitForDevice : BaseActivity, IIxveRiaWifiCallback
    {
        TextView wifiStatusTextView;
        TextView topTextTextView;
        TextView installationWithoutNfcButton;
        ImageView imageView;

        /// <summary>
        /// Its State serves as the progress marker: 1 while starting or after an error, 2 while
        /// writing or sending, 3 when done. OnNewIntent ignores tags once State is 3 or more.
        /// </summary>
        InstallationStatusControl installationStatusControl;
        SendWiFiSettingsToIxveRiaDeviceApModeService sendWifiSettingsTask;
        IsDeviceRegistredService isDeviceRegistredService;
        IxveRiaWifiManager ixveRiaWifiManager;

        /// <summary>
        /// Set on the first matching scan result, so ConnectToIxveRiaNetwork acts only once. Later
        /// matches return early.
        /// </summary>
        bool ixveRiaNetworkFound;
        /// <summary>
        /// Becomes true once sending the settings has started. After that,
        /// CheckWifiNetworkCallbackUi ignores further connection results.
        /// </summary>
        bool isConnectedToIxveRiaWifi;
        int connectToWifiRetryCounter;
        /// <summary>
        /// Limits the could-not-connect dialog to one showing per activity instance.
        /// </summary>
        bool isTimeoutShown;

        /// <summary>
        /// Loop flag for WaitForIxveRiaDeviceNetworkRun. It is cleared when the device's SSID is
        /// seen, which ends the loop and skips the not-found step.
        /// </summary>
        bool searchForIxveRiaDeviceNetwork;
        Task searchForIxveRiaDeviceTask;

        ScanResult ixveRiaNetwortToConnect;

        /// <summary>
        /// True when the instruction screen chose NFC. OnCreate then starts no network search and
        /// waits for a tag instead.
        /// </summary>
        bool isNfcProvisioning;

        CardView imageViewContainer;
        CardView videoViewContainer;
        VideoView installVideo;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create your application here
            ixveRiaNetworkFound = false;
            isConnectedToIxveRiaWifi = false;
            connectToWifiRetryCounter = 1;
            isTimeoutShown = false;
            isNfcProvisioning = false;

            SetContentView(R.Layout.addConnectDeviceWaitForDevice);

            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            if (!Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }

            // Scan and connection results come back to this activity through IIxveRiaWifiCallback,
            // so the callback is registered before any scan is started.
            ixveRiaWifiManager = new IxveRiaWifiManager(this);
            ixveRiaWifiManager.registerCallback(this);

            wifiStatusTextView = FindViewById<TextView>(R.Id.textView_WifiStatus);
            wifiStatusTextView.SetText(R.String.ui_CheckCredentials);

            isDeviceRegistredService = new IsDeviceRegistredService(90);
            topTextTextView = FindViewById<TextView>(R.Id.textView1);

            imageView = FindViewById<ImageView>(R.Id.imageView);
            imageViewContainer = FindViewById<CardView>(R.Id.imageViewContainer);
            videoViewContainer = FindViewById<CardView>(Resource.Id.videoViewContainer);
            installVideo = FindViewById<VideoView>(Resource.Id.install_video);
            installationStatusControl = FindViewById<InstallationStatusControl>(Resource.Id.installationStatusControl1);
            installationWithoutNfcButton = FindViewById<TextView>(Resource.Id.installationWithoutNfc);
            installationWithoutNfcButton.Visibility = ViewStates.Gone;

            // Must run before the check below, because this call is what can set
            // isNfcProvisioning.
            SetDeviceImageToShowForInstallation(true);

            if (!isNfcProvisioning)
            {
                searchForIxveRiaDeviceNetwork = true;
                // The search loop sleeps between scans, so it runs as a started Task rather than
                // on the UI thread.
                searchForIxveRiaDeviceTask = new Task(WaitForIxveRiaDeviceNetworkRun);
                searchForIxveRiaDeviceTask.Start();
            }
        }

        /// <summary>
        /// Chooses the instruction image or video and the top text from the serial prefix, and
        /// decides whether NFC is used. NFC is only chosen for prefixes 6 and 93, and only when
        /// useNfcIfWeCan is true and the adapter exists and is enabled. Prefixes are tested in
        /// order, so 92, 93 and 94 are handled before the catch-all 9. Serials starting with 5 or 6
        /// go through int.Parse, so they must consist of digits only.
        /// </summary>
        void SetDeviceImageToShowForInstallation(bool useNfcIfWeCan)
        {
            Boolean isNfcAvailable = false;
            if (useNfcIfWeCan)
            {
                NfcAdapter nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
                if (nfcAdapter != null && nfcAdapter.IsEnabled)
                {
                    isNfcAvailable = true;
                }
            }

            if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("5"))
            {
                //Meter
                if ((int.Parse(SetupIxveRiaDeviceService.DeviceSerialNumber) >= 5100000 &&
                        int.Parse(SetupIxveRiaDeviceService.DeviceSerialNumber) < 5100400) ||
                    (int.Parse(SetupIxveRiaDeviceService.DeviceSerialNumber) >= 5000000 &&
                        int.Parse(SetupIxveRiaDeviceService.DeviceSerialNumber) < 5000300))
                {
                    // Reached for the two legacy ranges. For example, 5100123 lies in [5100000,
                    // 5100400) and gets jacket_legacy, while 5100400 falls through to jacket.
                    ShowImage(R.Drawable.jacket_legacy);
                    topTextTextView.Text = Resources.GetString(Resource.String.ui_PressMeterButton);
                }
                else
                {
                    ShowImage(R.Drawable.jacket);
                    topTextTextView.Text = Resources.GetString(Resource.String.ui_PressJacketButton);
                }
            } else if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("6"))
            {
                var serialNumber = int.Parse(SetupIxveRiaDeviceService.DeviceSerialNumber);

                // Older serials in a sub-series lose NFC: 6003705 turns it off, while 6003706
                // keeps it. Prefixes 62, 63 and 64 never use NFC.
                if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("60"))
                {
                    if (serialNumber < 6003706)
                    {
                        isNfcAvailable = false;
                    }
                }

                if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("61"))
                {
                    if (serialNumber < 6101336)
                    {
                        isNfcAvailable = false;
                    }
                }

                if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("63"))
                {
                    isNfcAvailable = false;
                }

                if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("64"))
                {
                    isNfcAvailable = false;
                }

                if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("62"))
                {
                    isNfcAvailable = false;
                }

                // Apart from prefix 93, this is the only place isNfcProvisioning is set. The
                // button for switching to the Wi-Fi path is offered only for this series.
                if (isNfcAvailable)
                {
                    isNfcProvisioning = true;
                    topTextTextView.Text = Resources.GetString(Resource.String.ui_INTPressButtonNfc);
                    ShowImage(R.Drawable.install_nfc);
                    installationWithoutNfcButton.Visibility = ViewStates.Visible;
                    // Only reached from OnCreate, since the button's own handler passes false and
                    // so can never get here, which means the handler is attached once.
                    installationWithoutNfcButton.Click += InstallationWithoutNfcButtonOnClick;
                }
                else
                {
                    PlayVideo("threephase_long_press");
                    topTextTextView.Text = Resources.GetString(Resource.String.ui_PressThreePhaseGatewayButton);
                }
            } else if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("92"))
            {
                ShowImage(R.Drawable.connect1);
                topTextTextView.Text = Resources.GetString(Resource.String.ui_PressPlugButton);
            } else if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("93"))
            {
                if (isNfcAvailable)
                {
                    isNfcProvisioning = true;
                    topTextTextView.Text = Resources.GetString(Resource.String.INT_PressGatewayButtonNfcPlug);
                    ShowImage(R.Drawable.gateway1_int);
                }
                else
                {
                    ShowImage(R.Drawable.gateway);
                    topTextTextView.Text = Resources.GetString(Resource.String.ui_PressGatewayButton);
                }
            } else if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("94"))
            {
                //IOT device
                ShowImage(R.Drawable.connect_iot_device);
                topTextTextView.Text = Resources.GetString(Resource.String.ui_PressIotDeviceButton);
            }
            else if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("9"))
            {
                ShowImage(R.Drawable.plug);
                topTextTextView.Text = Resources.GetString(Resource.String.ui_PressMeterButton);
            }
            else
            {
                PlayVideo("plug_long_press");
                topTextTextView.Text = Resources.GetString(Resource.String.ui_ConnectDeviceText);
            }
        }

        /// <summary>
        /// The image and video containers are mutually exclusive: PlayVideo and ShowImage each show
        /// one and hide the other.
        /// </summary>
        void PlayVideo(String name)
        {
            videoViewContainer.Visibility = ViewStates.Visible;
            imageViewContainer.Visibility = ViewStates.Gone;

            var path = "android.resource://" + ApplicationContext.PackageName + "/" + "raw" + "/" + name;
            var uri = global::Android.Net.Uri.Parse(path);
            installVideo.SetVideoURI(uri);
            installVideo.Start();
            installVideo.SetOnPreparedListener(new VideoLoop());
        }

        void ShowImage(int resource)
        {
            videoViewContainer.Visibility = ViewStates.Gone;
            imageViewContainer.Visibility = ViewStates.Visible;

            imageView.SetImageResource(resource);
        }

        /// <summary>
        /// Switches to the access-point path. It redraws the instructions with NFC ruled out and
        /// starts the same scan task that OnCreate would have started.
        /// </summary>
        private void InstallationWithoutNfcButtonOnClick(object sender, EventArgs eventArgs)
        {
            SetDeviceImageToShowForInstallation(false);
            installationWithoutNfcButton.Visibility = ViewStates.Gone;

            searchForIxveRiaDeviceNetwork = true;
            searchForIxveRiaDeviceTask = new Task(WaitForIxveRiaDeviceNetworkRun);
            searchForIxveRiaDeviceTask.Start();
        }

        /// <summary>
        /// Tag listening starts on every resume whenever NFC is enabled, whichever path was chosen,
        /// so a tag can still arrive through OnNewIntent after switching to Wi-Fi.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            //start Nfc pairing
            NfcAdapter nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            if (nfcAdapter != null && nfcAdapter.IsEnabled)
            {
                NfcHelper.StartNfcListenForCards(this, this, GetType());
            }
        }

        /// <summary>
        /// Runs on a worker task. If the tag carries a "0.0.1:" line with a serial other than the
        /// scanned one (its part before any "-"), it reports the mismatch and writes nothing, so the
        /// screen keeps waiting for the right tag. A tag without such a line is written.
        /// </summary>
        private void WriteNfcTagAsync(Tag tag)
        {
            //Read ndef message
            //Check if it is ours
            try
            {
                // Ndef.Get returns null for tags without NDEF support. Such tags skip the serial
                // check and are written directly.
                var ndef = global::Android.Nfc.Tech.Ndef.Get(tag);

                if (ndef != null)
                {
                    // Every line of every record is scanned, and the first line containing the
                    // marker decides the outcome.
                    foreach (var ndefRecord in ndef.CachedNdefMessage.GetRecords())
                    {
                        var payload = ndefRecord.GetPayload();

                        foreach (var line in Encoding.ASCII.GetString(payload).Split('\n'))
                        {
                            if (line.Contains("0.0.1:"))
                            {
                                // The serial is everything after the 6-character marker, so
                                // "0.0.1:9312345" gives "9312345".
                                var serialNumberString = line.Substring(line.IndexOf("0.0.1:") + 6);

                                if (serialNumberString != SetupIxveRiaDeviceService.DeviceSerialNumber.Split('-')[0])
                                {
                                    RunOnUiThread(() =>
                                    {
                                        wifiStatusTextView.SetText("Wrong device! NFC device:" + serialNumberString + " scanned: " + SetupIxveRiaDeviceService.DeviceSerialNumber, TextView.BufferType.Normal);
                                    });
                                    return;
                                }
                                else
                                {
                                    RunOnUiThread(() =>
                                    {
                                        // State 2 marks the write as in progress before the
                                        // blocking write starts.
                                        installationStatusControl.State = 2;
                                        wifiStatusTextView.SetText(Resources.GetString(Resource.String.ui_WritingToDevice), TextView.BufferType.Normal);
                                    });
                                    WriteWiFiDataToNfcCard(tag);
                                    return;
                                }
                            }
                        }
                    }
                }
                WriteWiFiDataToNfcCard(tag);
            }
            catch (Exception)
            {
                // Any failure, including one thrown by the write itself, puts the control back to
                // State 1, so another tap can retry.
                RunOnUiThread(() =>
                {
                    installationStatusControl.State = 1;
                    wifiStatusTextView.SetText(Resources.GetString(Resource.String.ui_ErrorWritingToTag), TextView.BufferType.Normal);
                });
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                // State 3 is set after a successful write, so later taps are ignored.
                if (installationStatusControl.State >= 3)
                    return;

                var tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;

                if (tag == null)
                    return;

                installationStatusControl.State = 1;
                wifiStatusTextView.SetText(Resources.GetString(Resource.String.ui_ConfigureTagConnection), TextView.BufferType.Normal);
                // Tag I/O blocks, so it runs on a worker task. The methods it calls post their UI
                // changes through RunOnUiThread.
                var task = new Task(() =>
                {
                    WriteNfcTagAsync(tag);
                });
                task.Start();
            }
            catch (Exception)
            {
                // Covers failures while reading the intent or starting the task. Errors inside the
                // worker are handled in WriteNfcTagAsync.
                installationStatusControl.State = 1;
                wifiStatusTextView.SetText(Resources.GetString(Resource.String.ui_ErrorWritingToTag), TextView.BufferType.Normal);
            }
        }

        /// <summary>
        /// Writes the home SSID and password as an NDEF Wi-Fi message. An exception from WriteTag
        /// propagates to WriteNfcTagAsync, so the success UI and the polling below run only after a
        /// completed write.
        /// </summary>
        void WriteWiFiDataToNfcCard(Tag tag)
        {
            NdefMessage ndefMessage = NfcHelper.GenerateNdefWiFiMessage(SetupIxveRiaDeviceService.SSIDToConnect, SetupIxveRiaDeviceService.WiFiPassword);
            NfcHelper.WriteTag(tag, ndefMessage);

            RunOnUiThread(() =>
            {
                installationStatusControl.State = 3;

                // Series 5 and 6 get the longer success text and the install_ok picture. All other
                // series get the short text and the success picture.
                if (SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("5") ||
                    SetupIxveRiaDeviceService.DeviceSerialNumber.StartsWith("6"))
                {
                    wifiStatusTextView.SetText(Resources.GetString(Resource.String.ui_WritingToTagSuccessIntLong), TextView.BufferType.Normal);
                    imageView.SetImageResource(R.Drawable.install_ok);
                    topTextTextView.Text = Resources.GetString(Resource.String.ui_WritingToTagSuccessIntLong);
                }
                else
                {
                    wifiStatusTextView.SetText(Resources.GetString(Resource.String.ui_WritingToTagSuccess), TextView.BufferType.Normal);
                    imageView.SetImageResource(R.Drawable.success);
                    topTextTextView.Text = Resources.GetString(Resource.String.ixveria_installed_nfc);
                }
            });

            // A new service is created after each successful write and polls with the full serial
            // and the web view's cookies, just as the access-point path does.
            isDeviceRegistredService = new IsDeviceRegistredService(90);
            isDeviceRegistredService.Callback += OnRegistrationCallback;
            isDeviceRegistredService.Start(SetupIxveRiaDeviceService.FullDeviceSerialNumber, CookieHelper.GetCookiesFromWebView());
        }

        /// <summary>
        /// The network binding is cleared and the callback unregistered before the manager is
        /// disposed. sendWifiSettingsTask stays null unless settings were sent over the access
        /// point, hence the null check.
        /// </summary>
        protected override void OnDestroy()
        {
            ixveRiaWifiManager.ClearNetworkBinding();
            ixveRiaWifiManager.unregisterCallback(this);

            ixveRiaWifiManager.Dispose();

            isDeviceRegistredService?.Stop();
            sendWifiSettingsTask?.Stop();

            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
        {
            if (item.ItemId == R.Id.menu_action_close)
                this.Finish();

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Service callbacks may arrive off the UI thread, so the handling is posted to it.
        /// </summary>
        void OnSendSettingsCallback(object sender, ServerCallEventArgs eventArgs)
        {
            RunOnUiThread(() => SendSettingsCallback(eventArgs));
        }

        /// <summary>
        /// Scans up to 10 times, 5 seconds apart, about 50 seconds in all. Results are not read
        /// here but come back through WifiNetworksAvailable. A scan that throws is ignored, and the
        /// loop waits for the next round.
        /// </summary>
        void WaitForIxveRiaDeviceNetworkRun()
        {
            for (int restartsCount = 0; restartsCount < 10; restartsCount++)
            {
                if (!searchForIxveRiaDeviceNetwork)
                    return;

                try
                {
                    ixveRiaWifiManager.ScanNetworks();
                }
                catch (Exception)
                {
                }

                Thread.Sleep(5000);
            }

            // The flag is checked again, since the network may have been found during the last
            // sleep.
            if (searchForIxveRiaDeviceNetwork)
                RunOnUiThread(() => { ShowIxveRiaDeviceNotFoundMessage(); });
        }

        public void WifiNetworksAvailable(ICollection<ScanResult> networks)
        {
            // Only the part before any "-" goes into the SSID. For example, "9312345-1" gives
            // "ixveria_9312345".
            var serialNumber = SetupIxveRiaDeviceService.DeviceSerialNumber.Split('-')[0];

            var searchForWifi = "ixveria_" + serialNumber;

            foreach (var network in networks)
            {
                // On an exact SSID match the flag is cleared first. That ends the scan loop at its
                // next check and keeps it from opening the manual connect screen.
                if (network.Ssid == searchForWifi)
                {
                    //Found
                    searchForIxveRiaDeviceNetwork = false;
                    ConnectToIxveRiaNetwork(network);
                    break;
                }
            }
        }

        /// <summary>
        /// Relays the manager's connection result to the UI thread.
        /// </summary>
        public void CheckWifiNetworkCallback(ConnectToWiFiResult connectToWiFiResult)
        {
            RunOnUiThread(() => CheckWifiNetworkCallbackUi(connectToWiFiResult));
        }

        public void CheckWifiNetworkCallbackUi(ConnectToWiFiResult connectToWiFiResult)
        {
            // Once sending has started, further connection results from the manager are ignored.
            if (isConnectedToIxveRiaWifi)
                return;

            if (connectToWiFiResult == ConnectToWiFiResult.ConnectionOk)
            {
                OnSendSettingsToDevice();
            }
            else
            {
                //Connect manually
                var intent = new Intent(this, typeof(AddConnectDeviceConnectManualToWiFiNetwork));
                // With request code 1, OnActivityResult sends the settings if the user joins the
                // network by hand.
                StartActivityForResult(intent, 1);
            }
        }

        /// <summary>
        /// Guarded by ixveRiaNetworkFound, so it acts once per activity. If adding and activating
        /// the network succeeds, the next step waits for CheckWifiNetworkCallback. If it fails,
        /// Android 5.1 and later open the manual connect screen, and older versions show the error
        /// dialog.
        /// </summary>
        void ConnectToIxveRiaNetwork(ScanResult selectedNetwork)
        {
            if (ixveRiaNetworkFound)
                return;

            ixveRiaNetwortToConnect = selectedNetwork;

            ixveRiaNetworkFound = true;

            wifiStatusTextView.SetText(R.String.ui_ConnectingToIxveRiaDevice2);
            installationStatusControl.State = 1;

            isConnectedToIxveRiaWifi = false;
            connectToWifiRetryCounter = 2;

            if (!ixveRiaWifiManager.AddNetworkAndActivate(selectedNetwork, ""))
            {

                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.LollipopMr1)
                {
                    //Connect manually
                    var intent = new Intent(this, typeof(AddConnectDeviceConnectManualToWiFiNetwork));
                    StartActivityForResult(intent, 1);
                }
                else
                {
                    ShowCouldNotConnectToWifiErrorFromThread();
                }
            }
        }

        void ShowCouldNotConnectToWifiErrorFromThread()
        {
            RunOnUiThread(() => { ShowCouldNotConnectToWifiError(); });
        }

        void ShowCouldNotConnectToWifiError()
        {
            if (isTimeoutShown)
                return;

            isTimeoutShown = true;

            // The dialog's OK only dismisses it, and the activity stays open.
            new global::Android.App.AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.RoundedAlertDialogStyle))
                .SetMessage(R.String.ui_couldNotConnectTXT)
                .SetTitle(R.String.ui_Error)
                .SetCancelable(true)
                .SetNeutralButton(R.String.btOk, (sender, args) => { return; }).Show();
        }

        /// <summary>
        /// Switches back to the original Wi-Fi and clears the process binding made in
        /// OnSendSettingsToDevice before acting on the result, so later requests are no longer tied
        /// to the device's network. States other than Sucessfull and Failed change nothing further.
        /// </summary>
        void SendSettingsCallback(ServerCallEventArgs eventArgs)
        {
            ConnectToPreviousWifiNetwork();
            ixveRiaWifiManager.ClearNetworkBinding();

            if (eventArgs.State == belbeNex.Enumerations.ServerCallbackEnum.Sucessfull)
            {
                wifiStatusTextView.SetText(R.String.ui_WifiConnectedCheckChange);

                installationStatusControl.State = 3;

                isDeviceRegistredService = new IsDeviceRegistredService(90);
                isDeviceRegistredService.Callback += OnRegistrationCallback;
                isDeviceRegistredService.Start(SetupIxveRiaDeviceService.FullDeviceSerialNumber, CookieHelper.GetCookiesFromWebView());
            }
            else if (eventArgs.State == belbeNex.Enumerations.ServerCallbackEnum.Failed)
            {
                ShowTimeoutErrorMessageBox();
            }
        }

        void OnRegistrationCallback(object sender, ServerCallEventArgs eventArgs)
        {
            RunOnUiThread(() => RegistrationCallback(eventArgs));
        }

        /// <summary>
        /// Success marks the setup as done and returns to WebViewActivity with ClearTop, which
        /// closes the activities above an existing instance. Failed shows the timeout dialog on
        /// either path, and any other state is treated as a lost internet connection.
        /// </summary>
        void RegistrationCallback(ServerCallEventArgs eventArgs)
        {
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
                if (isNfcProvisioning)
                {
                    ShowTimeoutErrorMessageBox();
                }
                else
                {
                    ShowTimeoutErrorMessageBox();
                }
            }
            else
            {
                //No Internet Connection
                ShowNoInternetConnectionMessageBox();
            }
        }

        void ConnectToPreviousWifiNetwork()
        {
            // There is nothing to restore when no original SSID was recorded.
            if (!string.IsNullOrEmpty(SetupIxveRiaDeviceService.OriginalWifiSsid))
            {
                ixveRiaWifiManager.ConnectToExistingNetwork(SetupIxveRiaDeviceService.OriginalWifiSsid);
            }
        }

        void ShowTimeoutErrorMessageBox()
        {
            // Skipped while IsActive is false. The dialog's OK closes this screen.
            if (!IsActive)
                return;

            new global::Android.App.AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.RoundedAlertDialogStyle))
                .SetMessage(R.String.ui_CheckDeviceFlashed)
                .SetTitle(R.String.ui_Error)
                .SetCancelable(true)
                .SetNeutralButton(R.String.btOk, (sender, args) => { this.Finish(); })
                .Show();
        }

        /// <summary>
        /// Opens the manual connect screen rather than showing a message, and does nothing while
        /// IsActive is false.
        /// </summary>
        void ShowIxveRiaDeviceNotFoundMessage()
        {
            if (!IsActive)
                return;

            //Manual connect
            var intent = new Intent(this, typeof(AddConnectDeviceConnectManualToWiFiNetwork));
            StartActivityForResult(intent, 1);
        }

        void ShowNoInternetConnectionMessageBox()
        {
            if (!IsActive)
                return;

            // Try again restarts the current service, which keeps the callback registered earlier.
            // OK closes the screen.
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

        /// <summary>
        /// Binds the process to the active network, by now the device's access point, so the
        /// settings request goes to the device. It then sends the SSID, password and serial, and
        /// sets the flag last so later connection callbacks do nothing.
        /// </summary>
        void OnSendSettingsToDevice()
        {
            wifiStatusTextView.SetText(R.String.settingsSent);
            installationStatusControl.State = 2;

            ixveRiaWifiManager.BindProcessToActiveNetwork();

            sendWifiSettingsTask = new SendWiFiSettingsToIxveRiaDeviceApModeService();
            sendWifiSettingsTask.Callback += OnSendSettingsCallback;

            sendWifiSettingsTask.Start(SetupIxveRiaDeviceService.SSIDToConnect,
                SetupIxveRiaDeviceService.WiFiPassword, SetupIxveRiaDeviceService.DeviceSerialNumber);

            isConnectedToIxveRiaWifi = true;
        }

        /// <summary>
        /// Every manual connect launch uses request code 1. Ok means the user joined the device's
        /// network, so the settings are sent; any other result closes this screen.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == 1)
            {
                if (resultCode == Result.Ok)
                {
                    RunOnUiThread(() =>
                    {
                        OnSendSettingsToDevice();
                    });
                }
                else
                {
                    this.Finish();
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
