/*
 * Raises ReceiveComplete, with null event args, for every intent received; the intent is never
 * read, so the registration filter alone decides which broadcasts trigger it.
 */
using Android.Content;
using Android.Net.Wifi;
using Android.Util;
using System;

namespace belbeNex.Android.Services
{
    public class WiFiBroadcastReceiver : BroadcastReceiver
    {

        public delegate void ReceiveCallback(object sender, EventArgs eventArgs);

        public event ReceiveCallback ReceiveComplete;

        public override void OnReceive(Context context, Intent intent)
        {
            if (ReceiveComplete != null)
            {
                ReceiveComplete(this, null);
            }
        }

    }
}
