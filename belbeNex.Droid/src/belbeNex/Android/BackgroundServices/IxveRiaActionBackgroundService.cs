/*
 * Android started service that polls the connected WiFi name every five seconds on a background
 * task. When the name changes, it switches one fixed device on if the name matches a specific
 * network and off otherwise, using the credentials stored in shared preferences. The static fields
 * keep the loop and the last seen name across service instances in the same process. Binding
 * returns a binder that exposes the instance.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using belbeNex.Android.Helper;
using belbeNex.Android.Services;
using belbeNex.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace belbeNex.Android.BackgroundServices
{
    [Service]
    public class IxveRiaActionBackgroundService : Service
    {
        private IBinder binder;
        /// <summary>
        /// Starts as null, so the first poll always counts as a change and switches the device one
        /// way or the other.
        /// </summary>
        private static string lastConnectedWiFiName;
        /// <summary>
        /// The one polling loop of the process; a later start or a sticky restart leaves it be.
        /// </summary>
        private static Task work;

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // The loop never returns, so it runs off the Android start thread, and only once.
            if (work == null)
            {
                work = Task.Factory.StartNew(() => DoWork());
            }

            // Sticky asks Android to restart the service after it is killed; the null check above
            // keeps a restart from starting a second loop.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            binder = new IxveRiaActionBackgroundServiceBinder(this);
            return binder;
        }

        /// <summary>
        /// Checks all 5 seconds if connected to specified WiFi.
        /// </summary>
        public void DoWork()
        {
            IxveRiaWifiManager manager = new IxveRiaWifiManager(Application.Context);
            while (true)
            {
                string name = manager.GetConnectedWiFiName();
                name = name.Trim();

                if (name != lastConnectedWiFiName)
                {
                    // The compared value includes the surrounding double quotes.
                    if (name == "\"hallowelt\"")
                    {
                        SwitchDevice(true);
                    }
                    else
                    {
                        SwitchDevice(false);
                    }
                }

                // Updated after every poll, so the device is switched only on the poll where the
                // name changes, not on later polls with the same name.
                lastConnectedWiFiName = name;

                Thread.Sleep(5000);
            }
        }
        private void SwitchDevice(bool turnOn)
        {
            ISharedPreferences pref = Application.Context.GetSharedPreferences("IxveRiaPrivate", FileCreationMode.Private);

            // Without both a stored user name and password, the switch is skipped, and the next
            // attempt comes only at the next change of network.
            if (pref.Contains("UserName") && pref.Contains("Pwd"))
            {
                string usmername = pref.GetString("UserName", "");
                string pwd = PasswordHelper.Decrypt(pref.GetString("Pwd", ""));

                IxveRiaApi api = new IxveRiaApi(usmername, pwd);
                api.SetSwitchState("3b0e3c28-9888-4e9b-9973-d09d348681f4", turnOn);
            }
        }
    }
}
