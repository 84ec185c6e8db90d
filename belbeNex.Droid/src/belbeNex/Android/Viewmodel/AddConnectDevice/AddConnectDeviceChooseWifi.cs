/*
 * Runs the Wi-Fi step of the add-device flow. The IxveRiaWifiManager scans, its results come back
 * through WifiNetworksAvailable into the list adapter, and a tap records the chosen network in the
 * static IxveRiaWifiConfiguration. Continue then copies that network's SSID and the typed password
 * into SetupIxveRiaDeviceService and opens AddConnectDeviceWaitForDevice. The selection is cleared
 * in every OnCreate, so Continue only goes on after a tap in this screen's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Net.Wifi;
using belbeNex.Services;
using belbeNex.Android.Enumerations;
using belbeNex.Android.Services;
using belbeNex.Android.Services.WiFi;

namespace belbeNex.Android.Viewmodel.AddConnectDevice
{
    /// <summary>
    /// Lists the Wi-Fi networks in range and takes the password of the one the device shall join.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class AddConnectDeviceChooseWifi : BaseActivity, IIxveRiaWifiCallback
    {
        private IxveRiaWifiManager ixveRiaWifiManager;
        private WifiNetworkListviewAdapter wifiNetworkListviewAdapter;
        private TextView selectedWifiTextView;
        private TextView wifiPasswordTextView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddConnectDeviceChooseWifi);

            selectedWifiTextView = FindViewById<TextView>(Resource.Id.selectedWifiText);
            wifiPasswordTextView = FindViewById<TextView>(Resource.Id.wifiPasswordText);
            FindViewById<Button>(Resource.Id.btn_Continue).Click += ContinueButton_Click;

            wifiNetworkListviewAdapter = new WifiNetworkListviewAdapter();
            var wifiListView = FindViewById<ListView>(Resource.Id.wifiListView);
            wifiListView.Adapter = wifiNetworkListviewAdapter;
            wifiListView.ItemClick += WifiListView_ItemClick;

            // A pick from an earlier run of the flow does not count.
            IxveRiaWifiConfiguration.SetSelectedNetwork(null);

            // The callback is registered before ScanNetworks, so the results of this scan reach
            // WifiNetworksAvailable.
            ixveRiaWifiManager = new IxveRiaWifiManager(this);
            ixveRiaWifiManager.registerCallback(this);
            ixveRiaWifiManager.ScanNetworks();

            // Phones are held in portrait; tablets keep rotating.
            if (!Resources.GetBoolean(Resource.Boolean.isTablet))
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }
        }

        private void WifiListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The position is looked up in the adapter's list as it stands at the tap. A rescan
            // that replaced the list changes which network a position means.
            var selectedNetwork = wifiNetworkListviewAdapter.getItemList().ElementAt(e.Position);
            IxveRiaWifiConfiguration.SetSelectedNetwork(selectedNetwork);
            selectedWifiTextView.Text = selectedNetwork.Ssid;
        }

        private void ContinueButton_Click(object sender, EventArgs e)
        {
            var selectedNetwork = IxveRiaWifiConfiguration.GetSelectedNetwork();
            if (selectedNetwork == null)
            {
                ShowErrorMessage(Resources.GetString(Resource.String.ui_Error), Resources.GetString(Resource.String.ui_NoNetworkSelected));
                return;
            }

            // The password is taken as typed, and an empty field is not rejected.
            IxveRiaWifiConfiguration.SetSelectedNetworkPwd(wifiPasswordTextView.Text);
            SetupIxveRiaDeviceService.SSIDToConnect = selectedNetwork.Ssid;
            // This is read back from IxveRiaWifiConfiguration rather than from the text view, so
            // SetupIxveRiaDeviceService holds whatever that store returns.
            SetupIxveRiaDeviceService.WiFiPassword = IxveRiaWifiConfiguration.GetSelectedNetworkPwd();

            StartActivity(new Intent(this, typeof(AddConnectDeviceWaitForDevice)));
        }

        public void WifiNetworksAvailable(ICollection<ScanResult> networks)
        {
            // Scan results may arrive off the UI thread, so the adapter is only touched inside
            // RunOnUiThread. NotifyDataSetChanged makes the ListView redraw from the new list.
            RunOnUiThread(() =>
            {
                wifiNetworkListviewAdapter.setItemList(networks);
                wifiNetworkListviewAdapter.NotifyDataSetChanged();
            });
        }

        public void CheckWifiNetworkCallback(ConnectToWiFiResult isOk)
        {
        }

        protected override void OnDestroy()
        {
            // Unregistering before Dispose keeps further scan results from being handed to this
            // destroyed activity.
            ixveRiaWifiManager.unregisterCallback(this);
            ixveRiaWifiManager.Dispose();
            base.OnDestroy();
        }
    }
}
