// Stand-ins for the Xamarin libraries the app calls: Xamarin.Auth (a sign-in page that completes
// with the account typed in), ZXing.Net.Mobile (a camera that returns the text given),
// MPAndroidChart (a chart that holds its entries and formats its labels), Google Play services
// (GCM token and messages) and Android's Apache HTTP cookie classes. No real accounts, camera or
// rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public bool IsAuthenticated { get; set; }
        public Account Account { get; set; }
    }

    public class OAuth2Authenticator
    {
        private readonly System.Uri authorizeUrl;

        /// <summary>
        /// Only the authorize URL is kept, and the client id, scope and redirect URL are ignored,
        /// whereas Xamarin.Auth builds the provider's authorization request from them.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, System.Uri authorizeUrl, System.Uri redirectUrl)
        {
            this.authorizeUrl = authorizeUrl;
        }

        public bool AllowCancel { get; set; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public Intent GetUI(Context context)
        {
            SignInPage.Pending = this;
            return new Intent(context, typeof(SignInPage)).PutExtra("provider", authorizeUrl.Host);
        }

        internal void Complete(string account)
        {
            var args = new AuthenticatorCompletedEventArgs { IsAuthenticated = !string.IsNullOrEmpty(account) };
            if (args.IsAuthenticated)
            {
                args.Account = new Account { Username = account };
                // The stand-in provider's access token is the account itself.
                args.Account.Properties["access_token"] = account;
            }
            Completed?.Invoke(this, args);
        }
    }

    /// <summary>
    /// The provider's sign-in page, shown as an activity of its own.
    /// </summary>
    public class SignInPage : Activity
    {
        internal static OAuth2Authenticator Pending;

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            Title = "Sign in at " + Intent.GetStringExtra("provider");
        }

        /// <summary>
        /// The user signs in with the account on the page in front; false when no page is open.
        /// </summary>
        public static bool SignIn(string account)
        {
            return Phone.Run(() =>
            {
                if (!(Phone.Stack.LastOrDefault() is SignInPage page))
                {
                    return false;
                }
                page.Finish();
                Pending.Complete(account);
                return true;
            });
        }
    }

    public class AccountStore
    {
        public static readonly Dictionary<string, Account> Saved = new Dictionary<string, Account>();

        public static AccountStore Create(Context context) => new AccountStore();

        public void Save(Account account, string serviceId)
        {
            Saved[serviceId] = account;
        }
    }
}

namespace ZXing
{
    public class Result
    {
        public string Text { get; set; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public static MobileBarcodeScanningOptions Default => new MobileBarcodeScanningOptions();
    }

    public class MobileBarcodeScanner
    {
        private static TaskCompletionSource<Result> pending;

        public static bool IsScanning => pending != null;

        /// <summary>
        /// The context and options are ignored and no camera opens; the task waits until ScanText
        /// completes it, and a new call replaces any scan still waiting.
        /// </summary>
        public Task<Result> Scan(Context context, MobileBarcodeScanningOptions options)
        {
            pending = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            return pending.Task;
        }

        /// <summary>
        /// The camera sees the code; false when no scan is open.
        /// </summary>
        public static bool ScanText(string text)
        {
            var scan = pending;
            pending = null;
            return scan != null && scan.TrySetResult(new Result { Text = text });
        }
    }
}

namespace MikePhil.Charting.Data
{
    public class Entry : Java.Lang.Object
    {
        public Entry(float val, int xIndex)
        {
            Val = val;
            XIndex = xIndex;
        }

        public Entry(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public float Val { get; }
        public int XIndex { get; }
    }

    public class BarEntry : Entry
    {
        public BarEntry(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public BarEntry(float val, int xIndex) : base(val, xIndex) { }
        /// <summary>
        /// The data object is dropped here, as is the label in the constructor two lines down,
        /// unlike MPAndroidChart, which keeps them with the entry.
        /// </summary>
        public BarEntry(float val, int xIndex, Java.Lang.Object data) : base(val, xIndex) { }
        public BarEntry(float[] vals, int xIndex) : base(vals.Sum(), xIndex) { Vals = vals; }
        public BarEntry(float[] vals, int xIndex, string label) : this(vals, xIndex) { }

        public float[] Vals { get; }
    }

    public class BarDataSet : Java.Lang.Object
    {
        public BarDataSet(IList<BarEntry> entries, string label)
        {
            Entries = entries;
            Label = label;
        }

        public IList<BarEntry> Entries { get; }
        public string Label { get; }
    }

    public class BarData : Java.Lang.Object
    {
        public BarData(IList<string> xVals, BarDataSet dataSet)
        {
            XVals = xVals;
            DataSet = dataSet;
        }

        public IList<string> XVals { get; }
        public BarDataSet DataSet { get; }
    }
}

namespace MikePhil.Charting.Highlight
{
    public class Highlight : Java.Lang.Object
    {
        /// <summary>
        /// The data-set index is ignored, whereas MPAndroidChart keeps it in the highlight.
        /// </summary>
        public Highlight(int xIndex, int dataSetIndex)
        {
            XIndex = xIndex;
        }

        public int XIndex { get; }
    }
}

namespace MikePhil.Charting.Formatter
{
    public interface IYAxisValueFormatter
    {
        string GetFormattedValue(float value, MikePhil.Charting.Components.YAxis yAxis);
    }
}

namespace MikePhil.Charting.Components
{
    public class YAxis : Java.Lang.Object
    {
        public MikePhil.Charting.Formatter.IYAxisValueFormatter ValueFormatter { get; set; }
    }

    public abstract class MarkerView : Android.Widget.RelativeLayout
    {
        protected MarkerView(IntPtr javaReference, JniHandleOwnership transfer) : base(null) { }

        protected MarkerView(Context context, int layoutResource) : base(context)
        {
            Inflater.Inflate(context, layoutResource, this);
        }

        public abstract int GetXOffset(float xpos);
        public abstract int GetYOffset(float ypos);
        public abstract void RefreshContent(MikePhil.Charting.Data.Entry e, MikePhil.Charting.Highlight.Highlight highlight);
    }
}

namespace MikePhil.Charting.Charts
{
    using MikePhil.Charting.Components;
    using MikePhil.Charting.Data;

    public class BarChart : Android.Views.ViewGroup
    {
        public BarChart(Context context) : base(context) { }
        public BarChart(Context context, IAttributeSet attrs) : base(context) { }

        public BarData Data { get; set; }
        public MarkerView MarkerView { get; set; }
        public YAxis AxisLeft { get; } = new YAxis();

        /// <summary>
        /// The user touches a bar: the marker shows that entry.
        /// </summary>
        public void HighlightValue(int xIndex)
        {
            var entry = Data.DataSet.Entries.First(e => e.XIndex == xIndex);
            MarkerView?.RefreshContent(entry, new MikePhil.Charting.Highlight.Highlight(xIndex, 0));
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Availability always reports success and no error dialog is offered, whereas Google Play
        /// services checks what is installed on the device.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode) => null;
    }
}

namespace Android.Gms.Gcm
{
    public class GoogleCloudMessaging
    {
        public const string InstanceIdScope = "GCM";
    }

    public class GcmListenerService : Service
    {
        public virtual void OnMessageReceived(string from, Bundle data) { }

        /// <summary>
        /// A push message arrives for the app, as GCM delivers it to the service that listens.
        /// </summary>
        public static void Deliver(string message)
        {
            var data = new Bundle();
            data.PutString("message", message);
            ((GcmListenerService)Phone.ServiceFor("com.google.android.c2dm.intent.RECEIVE")).OnMessageReceived("gcm", data);
        }
    }

    public class GcmPubSub
    {
        public static readonly List<string> Topics = new List<string>();

        public static GcmPubSub GetInstance(Context context) => new GcmPubSub();

        /// <summary>
        /// Only the topic is recorded locally; the token and extras are ignored, and nothing
        /// reaches a GCM server.
        /// </summary>
        public void Subscribe(string token, string topic, Bundle extras)
        {
            lock (Topics) Topics.Add(topic);
        }
    }
}

namespace Android.Gms.Iid
{
    public class InstanceID
    {
        /// <summary>
        /// This phone's GCM token, one for the install.
        /// </summary>
        public static readonly string Token = "gcm-" + Guid.NewGuid().ToString("N");

        public static InstanceID GetInstance(Context context) => new InstanceID();

        /// <summary>
        /// The same token comes back whatever the sender and scope, with no call to the GCM
        /// servers.
        /// </summary>
        public string GetToken(string authorizedEntity, string scope, Bundle options) => Token;
    }

    public class InstanceIDListenerService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Org.Apache.Http.Cookies
{
    public interface ICookie
    {
    }
}

namespace Org.Apache.Http.Client
{
    public interface ICookieStore
    {
    }
}

namespace Org.Apache.Http.Impl.Cookie
{
    public class BasicClientCookie : Org.Apache.Http.Cookies.ICookie
    {
        public BasicClientCookie(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; }
        public string Domain { get; private set; }

        public void SetDomain(string domain) => Domain = domain;
    }
}

namespace Org.Apache.Http.Impl.Client
{
    public class BasicCookieStore : Org.Apache.Http.Client.ICookieStore
    {
        public readonly List<Org.Apache.Http.Cookies.ICookie> Cookies = new List<Org.Apache.Http.Cookies.ICookie>();

        public void AddCookies(Org.Apache.Http.Cookies.ICookie[] cookies) => Cookies.AddRange(cookies);
    }

    public class DefaultHttpClient
    {
        public Org.Apache.Http.Client.ICookieStore CookieStore { get; set; }
    }
}
