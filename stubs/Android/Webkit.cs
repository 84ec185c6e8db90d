// Stand-in for Android.Webkit: the web view fetches pages over HTTP with the cookie manager's
// cookies and calls its clients as Android does; it keeps the page's text and links, and shows
// nothing. Of JavaScript it only knows a timed "location.href" reload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6
    }

    /// <summary>
    /// None of these settings is read: the timed reload in LoadData runs even with
    /// JavaScriptEnabled off.
    /// </summary>
    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool SavePassword { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();

        private readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Cookies are kept per host only.
        /// </summary>
        private static string Host(string url) => url.Contains("://") ? new Uri(url).Host : url;

        public string GetCookie(string url)
        {
            lock (cookies)
            {
                return cookies.TryGetValue(Host(url), out var jar) && jar.Count > 0 ? string.Join("; ", jar.Select(c => c.Key + "=" + c.Value)) : null;
            }
        }

        /// <summary>
        /// Only the first name=value pair is kept; Path, Domain, Expires and other attributes are
        /// ignored, so a cookie reaches every path of its host and never expires, unlike Android's
        /// cookie manager.
        /// </summary>
        public void SetCookie(string url, string value)
        {
            var pair = value.Split(';')[0].Split('=', 2);
            lock (cookies)
            {
                if (!cookies.TryGetValue(Host(url), out var jar))
                {
                    cookies[Host(url)] = jar = new Dictionary<string, string>();
                }
                jar[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : string.Empty;
            }
        }

        public void RemoveAllCookies()
        {
            lock (cookies)
            {
                cookies.Clear();
            }
        }
    }

    public class WebView : View
    {
        private static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(20) };
        private WebViewClient client = new WebViewClient();
        private WebChromeClient chrome = new WebChromeClient();
        private readonly List<string> history = new List<string>();
        private int load;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string PageTitle { get; private set; }
        public string PageText { get; private set; }
        public List<string> Links { get; private set; } = new List<string>();

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void SetWebChromeClient(WebChromeClient client) => chrome = client;

        public void LoadUrl(string url) => Load(url, true);

        public void StopLoading() => load++;

        public bool CanGoBack() => history.Count > 1;

        public void GoBack()
        {
            history.RemoveAt(history.Count - 1);
            Load(history.Last(), false);
        }

        /// <summary>
        /// The user follows a link on the page.
        /// </summary>
        public void FollowLink(string url)
        {
            url = new Uri(new Uri(Url), url).ToString();
            if (!client.ShouldOverrideUrlLoading(this, url))
            {
                LoadUrl(url);
            }
        }

        /// <summary>
        /// The encoding is ignored, so base64 data, which Android decodes, is shown as it stands.
        /// </summary>
        public void LoadData(string data, string mimeType, string encoding)
        {
            var current = ++load;
            Url = "data:" + mimeType;
            Show(data);
            chrome.OnProgressChanged(this, 100);
            var reload = Regex.Match(data, @"setTimeout\(""location.href = '([^']*)';"",(\d+)\)");
            if (reload.Success)
            {
                Phone.PostDelayed(() => { if (load == current) LoadUrl(reload.Groups[1].Value); }, int.Parse(reload.Groups[2].Value));
            }
        }

        private void Load(string url, bool addToHistory)
        {
            var current = ++load;
            client.OnPageStarted(this, url, null);
            if (load != current)
            {
                return;
            }
            Url = url;
            if (addToHistory)
            {
                history.Add(url);
            }
            // Progress is only ever reported as 10 and then 100.
            chrome.OnProgressChanged(this, 10);

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var cookies = CookieManager.Instance.GetCookie(url);
            if (cookies != null)
            {
                request.Headers.Add("Cookie", cookies);
            }
            http.SendAsync(request).ContinueWith(task => Phone.Post(() =>
            {
                if (load != current)
                {
                    return;
                }
                if (task.IsFaulted)
                {
                    // Every failure, a failed host lookup too, is reported as Connect, where
                    // Android gives HostLookup for that.
                    client.OnReceivedError(this, ClientError.Connect, task.Exception.GetBaseException().Message, url);
                    chrome.OnProgressChanged(this, 100);
                    return;
                }
                var response = task.Result;
                if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                {
                    foreach (var setCookie in setCookies)
                    {
                        CookieManager.Instance.SetCookie(url, setCookie);
                    }
                }
                if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                {
                    var target = new Uri(new Uri(url), response.Headers.Location).ToString();
                    history.Remove(url);
                    if (!client.ShouldOverrideUrlLoading(this, target))
                    {
                        Load(target, true);
                    }
                    return;
                }
                Show(response.Content.ReadAsStringAsync().Result);
                chrome.OnProgressChanged(this, 100);
            }));
        }

        private void Show(string html)
        {
            PageTitle = WebUtility.HtmlDecode(Regex.Match(html, "<title>(.*?)</title>").Groups[1].Value);
            PageText = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<title>.*?</title>|<script.*?</script>", ""), "<[^>]+>", " ")).Trim();
            PageText = Regex.Replace(PageText, @"\s+", " ");
            Links = Regex.Matches(html, "href=\"([^\"]*)\"").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }
    }
}
