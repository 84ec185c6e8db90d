using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.OS;
using Android.Support.V4.Content;
using Android.Util;

namespace belbeNex.Android.PushNotifications
{
    [Service(Exported = false)]
    public class RegistrationIntentService : IntentService
    {
        private static object locker = new object();
        private const string ServerId = "YOUR_GCM_SENDER_ID";

        public RegistrationIntentService() : base("RegistrationIntentService") { }

        /// <summary>
        /// Fetches the GCM token, hands it to the server registration, and subscribes to the global
        /// topic. The lock makes concurrent intents run one at a time. A failure is logged, and the
        /// web view asks for registration again when it next opens.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                lock (locker)
                {
                    var instanceID = InstanceID.GetInstance(this);
                    var token = instanceID.GetToken(ServerId, global::Android.Gms.Gcm.GoogleCloudMessaging.InstanceIdScope, null);
                    // This only starts a background task, so the topic subscription can finish
                    // before the server has the token.
                    SendRegistrationToAppServer(token);
                    Subscribe(token);

                }
            }
            catch (Exception e)
            {
                Log.Error(Helper.Globals.LogTAG, "Push registration failed: " + e.Message);
            }
        }

        void SendRegistrationToAppServer(string token)
        {
            GooglePlayServiceHelper.RegisterInBackground(token);
        }

        void Subscribe(string token)
        {
            var pubSub = GcmPubSub.GetInstance(this);
            pubSub.Subscribe(token, "/topics/global", null);
        }
    }
}
