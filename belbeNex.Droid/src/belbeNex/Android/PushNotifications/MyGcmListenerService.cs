/*
 * Receives GCM push messages and shows each one's "message" extra as a notification that opens
 * WebViewActivity. The service is not exported.
 */
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.OS;
using Android.Util;
using System;
using belbeNex.Android.Viewmodel;

namespace belbeNex.Android.PushNotifications
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        public override void OnMessageReceived(string from, Bundle data)
        {
            // A message without this key gives null content text.
            var message = data.GetString(GooglePlayServiceHelper.EXTRA_MESSAGE);
            SendNotification(message);
        }

        public void SendNotification(string message)
        {
            try
            {
                Intent intent = new Intent(this, typeof(WebViewActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                // ClearTop brings an existing WebViewActivity forward and closes the activities
                // above it. OneShot lets the pending intent fire only once.
                PendingIntent pendingIntent =
                      PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

                // The sound is the app's raw "bell" resource, addressed with an android.resource
                // URI.
                global::Android.Net.Uri soundUri = global::Android.Net.Uri.Parse("android.resource://" +
                    ApplicationContext.PackageName + "/raw/bell");

                Notification.Builder notificationBuilder = new Notification.Builder(this)
                      .SetSmallIcon(Resource.Drawable.ic_launcher)
                      .SetContentTitle("ixveria Alarm")
                      .SetContentText(message)
                      .SetAutoCancel(true)
                      .SetSound(soundUri)
                      .SetVibrate(new long[] { 100, 200, 300 })
                      .SetContentIntent(pendingIntent);

                NotificationManager notificationManager =
                  (NotificationManager)GetSystemService(Context.NotificationService);
                // The notification id is fixed at 0, so each new message replaces the previous
                // notification instead of adding another.
                notificationManager.Notify(0, notificationBuilder.Build());
            }
            catch (Exception ex)
            {
                // On a failure the error is logged and the message is not shown.
                Log.Error("Push Notification Error", ex.Message);
            }
        }
    }
}
