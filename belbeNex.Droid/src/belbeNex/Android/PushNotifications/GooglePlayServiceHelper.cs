/*
 * Keeps the bookkeeping for push registration. It checks that Google Play Services is available
 * and sends a token to the server on a background task. After a send that does not throw, it
 * stores the token in private shared preferences together with the app version code and the
 * logged-in user. GetRegistrationId returns the stored id only while both the version and the user
 * still match. Otherwise it returns "", which tells the caller to register again.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using belbeNex.Android.Helper;
using belbeNex.Android.Viewmodel;
using belbeNex.Services;
using System;
using System.Threading.Tasks;

namespace belbeNex.Android.PushNotifications
{
    public static class GooglePlayServiceHelper
    {
        /// <summary>
        /// Request code handed to the Play Services error dialog, so the activity can recognise the
        /// dialog's result.
        /// </summary>
        public const int REQUEST_GOOGLE_PLAY_SERVICES = 1972;
        public const String EXTRA_MESSAGE = "message";
        public const String PROPERTY_REG_ID = "registration_id";
        private const String PROPERTY_APP_VERSION = "appVersion";
        public const string PROPERTY_SERVER_USER_ID = "serverUserID";
        private const string SENDER_ID = "YOUR_GCM_SENDER_ID";
        /// <summary>
        /// Holds only the latest task. A new call replaces the reference without waiting for the
        /// previous task.
        /// </summary>
        private static Task registerTask;

        /// <summary>
        /// Returns true only on success. For a user-resolvable error it shows the Play Services
        /// dialog, when one is returned, but still returns false.
        /// </summary>
        public static bool CheckPlayServices(Context context, Activity acticity)
        {
            GoogleApiAvailability availability = GoogleApiAvailability.Instance;
            int resultCode = availability.IsGooglePlayServicesAvailable(context);
            if (resultCode != ConnectionResult.Success)
            {
                if (availability.IsUserResolvableError(resultCode))
                {
                    availability.GetErrorDialog(acticity, resultCode, REQUEST_GOOGLE_PLAY_SERVICES)?.Show();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Three checks run in order: an id must be stored, the stored version code must equal the
        /// current one, and serverUserId must be non-null and equal the stored user. The
        /// int.MinValue default makes a missing version fail. Example: an id stored for user A,
        /// requested by user B, gives "".
        /// </summary>
        public static string GetRegistrationId(string serverUserId)
        {
            ISharedPreferences prefs = GetGCMPreferences();
            string registrationId = prefs.GetString(PROPERTY_REG_ID, "");
            string preferencesServerUserId = prefs.GetString(PROPERTY_SERVER_USER_ID, "");
            if (String.IsNullOrEmpty(registrationId))
            {
                global::Android.Util.Log.Info(Globals.LogTAG, "Registration not found.");
                return "";
            }
            // Registration Id is stored with a User Email Login. Register ID has to be refreshed, if user is logging back in.
            int registeredVersion = prefs.GetInt(PROPERTY_APP_VERSION, int.MinValue);
            int currentVersion = GetAppVersion(Application.Context);
            if (registeredVersion != currentVersion)
            {
                global::Android.Util.Log.Info(Globals.LogTAG, "App version changed.");
                return "";
            }
            if(serverUserId != null && serverUserId == preferencesServerUserId)
            {
                return registrationId;
            }
            return "";
        }

        public static void RegisterInBackground(string token)
        {
            // The task logs the string returned by RegisterInBackgroundTask. Errors are caught
            // inside and come back as that string.
            registerTask = new Task(() => { global::Android.Util.Log.Info(Globals.LogTAG, RegisterInBackgroundTask(token)); });
            registerTask.Start();
        }

        private static String RegisterInBackgroundTask(string token)
        {
            string msg = "";
            try
            {
                // If sending throws, msg becomes the error text and StoreRegistrationId is
                // skipped. GetRegistrationId then keeps returning "" and registration is retried
                // later.
                msg = "Device registered, registration ID=" + token;
                PushNotificationService pushNotificationService = new PushNotificationService();
                var cookies = CookieHelper.GetCookiesFromWebView();
                pushNotificationService.SendPushNotificationDeviceIdToServer(token, cookies,
                    belbeNex.Enumerations.DeviceTypeEnum.ANDROID);
                StoreRegistrationId(token);
            }
            catch (Exception ex)
            {
                msg = "Error :" + ex.Message;
            }
            return msg;
        }

        static void StoreRegistrationId(string regId)
        {
            ISharedPreferences prefs = GetGCMPreferences();
            int appVersion = GetAppVersion(Application.Context);
            global::Android.Util.Log.Info(Globals.LogTAG, "Saving regId on app version " + appVersion);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(PROPERTY_REG_ID, regId);
            editor.PutInt(PROPERTY_APP_VERSION, appVersion);
            // Stores the current Login.LoggedInUser, which GetRegistrationId later compares with
            // its argument.
            editor.PutString(PROPERTY_SERVER_USER_ID, Login.LoggedInUser);
            // Commit writes synchronously, on the background task's thread.
            editor.Commit();
        }

        private static ISharedPreferences GetGCMPreferences()
        {
            // Every read and write in this class uses this one private preference file.
            return Application.Context.GetSharedPreferences("IxveRiaGcmRegId",
                FileCreationMode.Private);
        }

        /// <summary>
        /// If the package lookup fails, the error is rethrown as a general Exception.
        /// </summary>
        private static int GetAppVersion(Context context)
        {
            try
            {
                PackageInfo packageInfo = context.PackageManager
                        .GetPackageInfo(context.PackageName, 0);
                return packageInfo.VersionCode;
            }
            catch (PackageManager.NameNotFoundException e)
            {
                throw new Exception("Could not get package name: " + e);
            }
        }
    }
}
