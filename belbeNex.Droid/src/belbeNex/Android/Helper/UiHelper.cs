/*
 * Chooses the next screen of the add-device flow from a serial number and SSID, and hides the soft
 * keyboard.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using System;

namespace belbeNex.Android.Helper
{
    public static class UiHelper
    {
        /// <summary>
        /// A serial starting with "64" or "70" always leads to the connection-type screen, whatever
        /// the SSID. Otherwise a null or empty SSID leads to Wi-Fi selection, and an SSID that is
        /// present leads to waiting for the device. A null serial skips the prefix test.
        /// </summary>
        public static Type GetIntentAfterEnterSerial(string serialNumber, string alreadyEnteredSsid)
        {
            if (serialNumber != null)
            {
                if (serialNumber.StartsWith("64") || serialNumber.StartsWith("70"))
                {
                    return typeof(Viewmodel.AddConnectDevice.AddConnectChooseConnectionType);
                }
            }
            if (string.IsNullOrEmpty(alreadyEnteredSsid))
            {
                return typeof(Viewmodel.AddConnectDevice.AddConnectDeviceChooseWifi);
            }
            return typeof(Viewmodel.AddConnectDevice.AddConnectDeviceWaitForDevice);
        }

        /// <summary>
        /// Works only when mContext is an Activity with a focused view. Any failure, such as no
        /// focus or a context that is not an Activity, is swallowed, so the call never throws.
        /// </summary>
        public static void HideKeyboard(Context mContext)
        {
            try
            {
                InputMethodManager imm = ((InputMethodManager)mContext.GetSystemService(Context.InputMethodService));
                imm.HideSoftInputFromWindow(((Activity)mContext).Window.CurrentFocus.WindowToken, 0);
            }
            catch { }
        }
    }
}
