// Stand-in for the Android host (see README): one UI thread, the activity back stack with Android's
// lifecycle order, services, broadcasts, shared preferences, and the record of what is shown
// (dialogs, snackbar, notifications, pages opened outside the app). No rendering.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    public static class Phone
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly Thread uiThread;
        private static int busy;

        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
        public static readonly List<string> OpenedOutside = new List<string>();
        public static readonly Dictionary<string, SharedPreferences> Preferences = new Dictionary<string, SharedPreferences>();
        public static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        public static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        public static string Snackbar { get; set; }

        /// <summary>
        /// The application context that Application.Context hands out.
        /// </summary>
        public static readonly Context AppContext = new Context();

        static Phone()
        {
            uiThread = new Thread(() =>
            {
                // Awaits started on the UI thread continue on it, as on Android's main looper.
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("UI thread: " + e);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref busy);
                    }
                }
            }) { IsBackground = true, Name = "UI thread" };
            uiThread.Start();
        }

        private class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
        }

        public static Activity Foreground => Run(() => Stack.LastOrDefault());

        public static bool IsUiThread => Thread.CurrentThread == uiThread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref busy);
            queue.Add(action);
        }

        public static void PostDelayed(Action action, int milliseconds)
        {
            Task.Delay(milliseconds).ContinueWith(t => Post(action));
        }

        /// <summary>
        /// Runs the function on the UI thread and waits for its result.
        /// </summary>
        public static T Run<T>(Func<T> function)
        {
            if (IsUiThread)
            {
                return function();
            }
            var result = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public static void Run(Action action)
        {
            Run(() => { action(); return true; });
        }

        /// <summary>
        /// Waits until the condition, checked on the UI thread, holds; false when time ran out.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < end)
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to do for a short while.
        /// </summary>
        public static void WaitIdle(int quietMilliseconds = 300)
        {
            var quietSince = DateTime.UtcNow;
            while ((DateTime.UtcNow - quietSince).TotalMilliseconds < quietMilliseconds)
            {
                Thread.Sleep(20);
                if (Volatile.Read(ref busy) > 0)
                {
                    quietSince = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Starts the app the way the launcher does: the activity marked MainLauncher.
        /// </summary>
        public static void Launch(Assembly app)
        {
            var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() => StartActivity(null, new Intent(AppContext, main), -1));
        }

        /// <summary>
        /// Ends every activity and forgets what was shown and stored, as a new install would.
        /// </summary>
        public static void Reset()
        {
            Run(() =>
            {
                foreach (var activity in Stack.ToList())
                {
                    activity.Destroy();
                }
                Stack.Clear();
                Dialogs.Clear();
                Notifications.Clear();
                OpenedOutside.Clear();
                Preferences.Clear();
                Receivers.Clear();
                Snackbar = null;
                Android.Webkit.CookieManager.Instance.RemoveAllCookies();
            });
            WaitIdle();
        }

        internal static void StartActivity(Activity requester, Intent intent, int requestCode)
        {
            // Intents that do not name an activity class are only recorded here and never
            // resolved, so none fails. Android instead looks for an app to handle the intent and
            // throws ActivityNotFoundException when there is none.
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                // A view intent for a URL opens the browser, outside the app.
                OpenedOutside.Add(intent.Data?.ToString() ?? intent.Action);
                return;
            }

            var previous = Stack.LastOrDefault();
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = Stack.LastOrDefault(a => a.GetType() == intent.ComponentType);
                if (existing != null)
                {
                    foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList())
                    {
                        Stack.Remove(above);
                        above.Destroy();
                    }
                    // Without SingleTop Android makes the activity anew; the new one answers the
                    // caller that started the old one.
                    Stack.Remove(existing);
                    existing.Destroy();
                    requester = existing.Requester;
                    requestCode = existing.RequestCode;
                    previous = Stack.LastOrDefault();
                }
            }

            previous?.Pause();
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            activity.Requester = requester;
            activity.RequestCode = requestCode;
            Stack.Add(activity);
            activity.Create();
            if (Stack.LastOrDefault() == activity && !activity.IsFinishing)
            {
                activity.Resume();
            }

            if (previous != null && Stack.Contains(previous))
            {
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    Stack.Remove(previous);
                    previous.Destroy();
                }
                else
                {
                    previous.Stop();
                }
            }
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (!Stack.Contains(activity))
                {
                    return;
                }
                var wasTop = Stack.LastOrDefault() == activity;
                Stack.Remove(activity);
                activity.Destroy();
                if (activity.RequestCode >= 0 && Stack.Contains(activity.Requester))
                {
                    activity.Requester.PendingResults.Add((activity.RequestCode, activity.ResultCode, activity.ResultData));
                }
                if (wasTop && Stack.Count > 0)
                {
                    Stack.Last().Resume();
                }
            });
        }

        internal static void StartService(Intent intent)
        {
            var type = intent.ComponentType;
            Post(() =>
            {
                if (!Services.TryGetValue(type, out var service))
                {
                    Services[type] = service = (Service)Activator.CreateInstance(type);
                    service.CallOnCreate();
                }
                // The start id passed here is the number of services created so far, so repeated
                // starts of one service get the same id. Android gives each start request its own
                // id.
                service.OnStartCommand(intent, StartCommandFlags.None, Services.Count);
            });
        }

        /// <summary>
        /// Makes the service a manifest entry names for the action, as the system does when
        /// something arrives for it.
        /// </summary>
        public static Service ServiceFor(string action)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes())
                .First(t => typeof(Service).IsAssignableFrom(t) && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            return Run(() =>
            {
                if (!Services.TryGetValue(type, out var service))
                {
                    Services[type] = service = (Service)Activator.CreateInstance(type, true);
                    service.CallOnCreate();
                }
                return service;
            });
        }

        public static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                // Only receivers registered at run time are reached, and they are matched on the
                // action alone. Android's filter match also checks categories and data.
                foreach (var (receiver, filter, context) in Receivers.ToList())
                {
                    if (filter.Actions.Contains(intent.Action))
                    {
                        receiver.OnReceive(context, intent);
                    }
                }
            });
        }
    }
}
