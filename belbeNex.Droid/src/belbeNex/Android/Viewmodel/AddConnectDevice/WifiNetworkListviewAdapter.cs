/*
 * List adapter for Wi-Fi scan results. Each row shows the SSID, or the BSSID when the SSID is
 * empty. The text is orange for 2.4 GHz, or green with a "(5GHz)" suffix. A signal icon's variant
 * shows whether the network is encrypted.
 */
using System;
using System.Linq;
using belbeNex.Android.Services;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Android.Net.Wifi;
using System.Collections.Generic;

namespace belbeNex.Android.Viewmodel.AddConnectDevice {
	public class WifiNetworkListviewAdapter : BaseAdapter {

        ICollection<ScanResult> listArray;

        public WifiNetworkListviewAdapter() {
            listArray = new List<ScanResult>();
		}

		public override int Count {
			get { return listArray.Count; }
		}

		/// <summary>
		/// ElementAt walks the collection when it is not a list, so a lookup can take time linear
		/// in the position.
		/// </summary>
		public override Java.Lang.Object GetItem(int position) {
			return listArray.ElementAt (position);
		}

		public override long GetItemId (int position) {
			return position;
		}

		public override View GetView (int position, View convertView, ViewGroup parent) {

			// A reused row skips inflation; the text, colour and icon are all set again below, so
			// nothing carries over from the earlier row.
			if(convertView==null) {

				//we need to inflate the custom view this time
				convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.my_listview_wifi_item, parent, false);
		
			}

		    TextView wifiName = (TextView)convertView.FindViewById(Resource.Id.wifiName);
            var scanResult = listArray.ElementAt(position);

            bool is24Ghz = true;

            // Frequency is in MHz: 2437 stays 2.4 GHz, while 5180 is above 3000 and counts as 5
            // GHz.
            if (scanResult.Frequency > 3000)
            {
                is24Ghz = false;
            }

            var wifiString = scanResult.Ssid.ToString();
            if (String.IsNullOrEmpty(wifiString))
            {
                wifiString = scanResult.Bssid.ToString();
            }

            if (!is24Ghz)
            {
                wifiString += " (5GHz)";
            }

            bool isEncrypted = IxveRiaWifiManager.IsWifiNetworkEncrypted(scanResult);

            int signalStrengthImageId = Resource.Drawable.wifi_00;
            // Example: -55 dBm gives wifi_04, -65 gives wifi_03, and -70 or lower gives wifi_02,
            // so the initial wifi_00 is always replaced.
            if (scanResult.Level > -60) {
                signalStrengthImageId = isEncrypted ? Resource.Drawable.wifi_04 : Resource.Drawable.wifi_04_no;
            }
            else if (scanResult.Level > -70) {
                signalStrengthImageId = isEncrypted ? Resource.Drawable.wifi_03 : Resource.Drawable.wifi_03_no;
            }
            else
            {
                signalStrengthImageId = isEncrypted ? Resource.Drawable.wifi_02 : Resource.Drawable.wifi_02_no;
            }

            Color wlanColor = new Color(ContextCompat.GetColor(wifiName.Context, (is24Ghz ? Resource.Color.Orange : Resource.Color.Green)));
            wifiName.SetTextColor(wlanColor);

            wifiName.Text = wifiString;
            wifiName.SetCompoundDrawablesWithIntrinsicBounds(null, null, wifiName.Context.GetDrawable(signalStrengthImageId), null);

		    return convertView;
		}

	    public ICollection<ScanResult> getItemList()
        {
            return listArray;
        }

        /// <summary>
        /// Replaces the collection without notifying the list view, so the caller must call
        /// NotifyDataSetChanged afterwards.
        /// </summary>
        public void setItemList(ICollection<ScanResult> itemList)
        {
            listArray = itemList;
        }

    }
}
