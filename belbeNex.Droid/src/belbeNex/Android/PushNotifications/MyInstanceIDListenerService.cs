/*
 * When the instance ID token is refreshed, starts RegistrationIntentService so a new token is
 * fetched and sent to the server.
 */
using Android.App;
using Android.Content;
using Android.Gms.Iid;

namespace belbeNex.Android.PushNotifications
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    class MyInstanceIDListenerService : InstanceIDListenerService
    {
        public override void OnTokenRefresh()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
