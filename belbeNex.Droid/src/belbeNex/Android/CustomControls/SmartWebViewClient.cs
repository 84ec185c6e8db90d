/*
 * Routes WebView navigation to native activity actions based on the page file name of each URL.
 * ShouldOverrideUrlLoading catches detail pages before they load. OnPageStarted stops pages that
 * have already begun loading and calls the matching activity method, such as finishing, logging
 * out, opening a chart or the barcode scanner. Any load error replaces the content with the
 * no-connection page and closes the progress dialog.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using belbeNex.Android.Viewmodel;
using belbeNex.Helper;
using System;
using System.Collections.Generic;

namespace belbeNex.Android.CustomControls
{
    public class SmartWebViewClient : WebViewClient
    {
        private ProgressDialog progressDialog;
        private WebViewActivity webViewActivity;
        public SmartWebViewClient(ProgressDialog progressDialog, WebViewActivity webViewActivity)
        {
            this.progressDialog = progressDialog;
            this.webViewActivity = webViewActivity;
        }

        public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
            webViewActivity.LoadNoConnectionPage();
            progressDialog.Dismiss();
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // GetFileName keeps the text after the last slash, query string included, so
            // ".../Details.aspx?id=5" becomes "details.aspx?id=5" and matches "details." below.
            string fileName = System.IO.Path.GetFileName(url).ToLower();
            // Recorded for every URL, including the ones that go on to load normally.
            webViewActivity.LastLoadedUrl = url;

            // All three detail branches pass Guid.Empty, and returning true keeps the WebView from
            // loading the page.
            if (fileName.StartsWith("folders"))
            {
                webViewActivity.GoToDetailPage(Guid.Empty);
                return true;
            }
            else if (fileName.StartsWith("details."))
            {
                webViewActivity.GoToDetailPage(Guid.Empty);
                return true;
            }
            else if (fileName.StartsWith("detailsixveriaconnect"))
            {
                webViewActivity.GoToDetailPage(Guid.Empty);
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            string fileName = System.IO.Path.GetFileName(url).ToLower();

            if (fileName.StartsWith("login"))
            {
                // OnPageStarted cannot cancel the navigation, so the load that has already begun
                // is stopped explicitly.
                view.StopLoading();
                webViewActivity.Finish();
            }
            else if (fileName.StartsWith("addconnectdevice"))
            {
                view.StopLoading();
                webViewActivity.OpenAddActicity();
            }
            else if (fileName.StartsWith("logout"))
            {
                view.StopLoading();
                webViewActivity.Logout();
            }
            else if (fileName.StartsWith("chart"))
            {
                view.StopLoading();
                webViewActivity.OpenChartActivity(UrlHelper.GetUrlParameters(url));
            }
            else if (fileName.StartsWith("scanbarcode"))
            {
                view.StopLoading();
                Dictionary<string, string> parameters = UrlHelper.GetUrlParameters(url);

                // Without a url parameter, nothing opens, although loading has already been
                // stopped.
                if (parameters.ContainsKey("url"))
                {
                    string returnUrl = UrlHelper.GetUrlPathWithoutPage(url);
                    string extraParameters = string.Empty;

                    foreach (KeyValuePair<string, string> parameter in parameters)
                    {
                        // All parameters except url are carried over, so {url: result.aspx, id: 7}
                        // gives "&id=7".
                        if (parameter.Key != "url")
                        {
                            extraParameters += "&";
                            extraParameters += parameter.Key + "=" + parameter.Value;
                        }
                    }

                    // The scanner's return URL is the current path joined directly with the url
                    // parameter's value.
                    webViewActivity.OpenBarCodeScanner(returnUrl + parameters["url"], extraParameters, view.Context);
                }

            }

            // Runs for every URL, including pages stopped above.
            base.OnPageStarted(view, url, favicon);
        }
    }
}
