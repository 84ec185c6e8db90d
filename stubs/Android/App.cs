// Stand-in for Android's application framework (Android.App, Android.Content, Android.OS,
// Android.Content.PM, Android.Content.Res, Android.Util): what the app calls, run by
// Android.StandIn.Phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static new Context Context => Phone.AppContext;
    }

    public class Activity : Context
    {
        enum State { Created, Resumed, Paused, Stopped, Destroyed }

        private State state;
        internal Activity Requester;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly List<(int, Result, Intent)> PendingResults = new List<(int, Result, Intent)>();

        public Activity()
        {
            Window = new Window();
        }

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public int Progress { get; private set; }
        public bool IsFinishing { get; private set; }
        public Window Window { get; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public MenuInflater MenuInflater => new MenuInflater();
        public View ContentView { get; private set; }
        public Menu OptionsMenu { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void SetContentView(int layoutResId)
        {
            ContentView = Inflater.Inflate(this, layoutResId, null);
        }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public View FindViewById(int id) => ContentView?.FindViewById(id);

        public void SetTitle(int titleId)
        {
            Title = Resources.GetString(titleId);
        }

        public void SetProgress(int progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Always reports success without changing the window, whereas Android returns false for a
        /// feature it cannot apply.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void RunOnUiThread(Action action)
        {
            Phone.Post(action);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Post(() => Phone.StartActivity(this, intent, requestCode));
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            IsFinishing = true;
            Phone.Finish(this);
        }

        internal void Create()
        {
            Title = ResourceTable.Text(GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().FirstOrDefault()?.Label);
            // Always passes a null bundle, so OnCreate never sees saved state. Android passes the
            // saved bundle when an activity is recreated.
            OnCreate(null);
            OnStart();
        }

        internal void Resume()
        {
            if (state == State.Resumed || state == State.Destroyed)
            {
                return;
            }
            if (state == State.Stopped)
            {
                OnStart();
            }
            var results = PendingResults.ToList();
            PendingResults.Clear();
            foreach (var (requestCode, resultCode, data) in results)
            {
                OnActivityResult(requestCode, resultCode, data);
            }
            state = State.Resumed;
            OnResume();
            if (OptionsMenu == null)
            {
                OptionsMenu = new Menu();
                OnCreateOptionsMenu(OptionsMenu);
            }
        }

        internal void Pause()
        {
            if (state == State.Resumed)
            {
                state = State.Paused;
                OnPause();
            }
        }

        internal void Stop()
        {
            Pause();
            if (state == State.Paused || state == State.Created)
            {
                state = State.Stopped;
                OnStop();
            }
        }

        internal void Destroy()
        {
            if (state == State.Destroyed)
            {
                return;
            }
            Stop();
            state = State.Destroyed;
            Phone.Dialogs.RemoveAll(d => d.Owner == this);
            OnDestroy();
        }
    }

    public class Service : Context
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;

        public virtual IBinder OnBind(Intent intent) => null;

        internal void CallOnCreate() => OnCreate();
    }

    /// <summary>
    /// Handles each intent on a worker thread, one at a time.
    /// </summary>
    public abstract class IntentService : Service
    {
        private readonly object worker = new object();

        /// <summary>
        /// The name is ignored here, whereas Android uses it to name the worker thread.
        /// </summary>
        protected IntentService(string name)
        {
        }

        protected abstract void OnHandleIntent(Intent intent);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Each intent gets its own task and only the lock serializes them, so intents can be
            // handled out of arrival order, and the service never stops itself. Android's
            // IntentService handles intents in order on one worker and stops itself when the queue
            // is empty.
            Task.Run(() =>
            {
                lock (worker)
                {
                    OnHandleIntent(intent);
                }
            });
            return StartCommandResult.NotSticky;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal Context Owner;

        public Dialog(Context context)
        {
            Owner = context is ContextThemeWrapper wrapper ? wrapper.BaseContext : context;
        }

        public string Title { get; protected set; }
        public string Message { get; protected set; }
        public bool Cancelable { get; protected set; } = true;
        public List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(string, EventHandler<DialogClickEventArgs>)>();
        public bool IsShowing => Phone.Dialogs.Contains(this);

        public void Show()
        {
            Phone.Run(() =>
            {
                if (!IsShowing)
                {
                    Phone.Dialogs.Add(this);
                }
            });
        }

        public void Dismiss()
        {
            Phone.Run(() => Phone.Dialogs.Remove(this));
        }

        public void Hide()
        {
            // Removes the dialog exactly as Dismiss does, unlike Android, which only hides the
            // window without dismissing the dialog.
            Dismiss();
        }

        /// <summary>
        /// Presses the button, which also closes the dialog.
        /// </summary>
        public void Click(string text)
        {
            var button = Buttons.First(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            Dismiss();
            // The handler gets the button's position in Buttons as Which, unlike Android, which
            // passes -1, -2 or -3 for the positive, negative and neutral buttons.
            button.Handler?.Invoke(this, new DialogClickEventArgs(Buttons.IndexOf(button)));
        }
    }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message)
        {
            Message = message;
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public class Builder
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(ResourceTable.String(messageId));
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(ResourceTable.String(titleId));
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add((text, handler)); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(ResourceTable.String(textId), handler);
            /// <summary>
            /// Positive and negative buttons are appended like neutral ones, in call order, and a
            /// repeated call adds another button. Android keeps one slot per kind and replaces it
            /// instead.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(text, handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(textId, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(text, handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(textId, handler);
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The request code and flags are ignored and each call makes a new object, unlike
            // Android, which can match and reuse an existing pending intent.
            return new PendingIntent { Intent = intent };
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int Icon { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// SetAutoCancel and SetVibrate store nothing here, unlike Android, where they set the
            /// notification's auto-cancel flag and vibration pattern.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSound(Android.Net.Uri sound) { notification.Sound = sound; return this; }
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            Phone.Post(() => Phone.Notifications[id] = notification);
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public Resources Resources => Resources.Instance;
        public Context ApplicationContext => Phone.AppContext;
        /// <summary>
        /// A fixed name, where Android returns the installed app's package name.
        /// </summary>
        public string PackageName => "belbeNex.Droid";
        public PackageManager PackageManager => new PackageManager();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (Phone.Preferences)
            {
                if (!Phone.Preferences.TryGetValue(name, out var preferences))
                {
                    Phone.Preferences[name] = preferences = new SharedPreferences();
                }
                return preferences;
            }
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService: return Android.Net.Wifi.WifiManager.Instance;
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case NotificationService: return new Android.App.NotificationManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
            }
            return null;
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable(id);

        public void StartActivity(Intent intent)
        {
            Phone.Post(() => Phone.StartActivity(this as Android.App.Activity, intent, -1));
        }

        public void StartService(Intent intent)
        {
            Phone.StartService(intent);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Phone.Run(() => Phone.Receivers.Add((receiver, filter, this)));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Phone.Run(() => Phone.Receivers.RemoveAll(r => r.Receiver == receiver));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type ComponentType { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var value) ? value as string : null;
        public Java.Lang.Object GetParcelableExtra(string name) => Extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000
    }

    public class IntentFilter : Java.Lang.Object
    {
        public readonly List<string> Actions = new List<string>();

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        public void AddAction(string action)
        {
            Actions.Add(action);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Clear();
        bool Commit();
    }

    /// <summary>
    /// Shared preferences kept in memory for the life of the stand-in phone.
    /// </summary>
    public class SharedPreferences : ISharedPreferences
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool Contains(string key)
        {
            lock (Values) return Values.ContainsKey(key);
        }

        public string GetString(string key, string defValue)
        {
            lock (Values) return Values.TryGetValue(key, out var value) ? (string)value : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            lock (Values) return Values.TryGetValue(key, out var value) ? (int)value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences preferences;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            public bool Commit()
            {
                lock (preferences.Values)
                {
                    if (clear)
                    {
                        preferences.Values.Clear();
                    }
                    foreach (var change in changes)
                    {
                        preferences.Values[change.Key] = change.Value;
                    }
                }
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public class PackageInfo
    {
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// Always version code 1 for any name, and never throws NameNotFoundException. Android
        /// returns the installed package's version and throws for an unknown package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionCode = 1 };

        public class NameNotFoundException : Exception
        {
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        internal static readonly Resources Instance = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => ResourceTable.String(id);

        public bool GetBoolean(int id) => ResourceTable.Value("Boolean", id) == "true";
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value)
        {
            values[key] = value;
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API level 25 whatever the host, so every SDK check in the app sees 25.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.NMr1;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics
    {
        /// <summary>
        /// The screen is fixed at 1080 by 1920 pixels at 420 dpi, unlike Android, which reports the
        /// real display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Xdpi { get; set; } = 420;
        public float Ydpi { get; set; } = 420;
    }

    public static class Log
    {
        public static int Info(string tag, string message) => Write(tag, message);
        public static int Warn(string tag, string message) => Write(tag, message);
        public static int Error(string tag, string message) => Write(tag, message);

        private static int Write(string tag, string message)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + message);
            // Returns 0 rather than the byte count Android's Log methods return, and writes only
            // to debug output.
            return 0;
        }
    }
}
