/*
 * Follows page loads in a WebView. While a page loads it shows a progress dialog and a loading
 * title, and hides the home menu item. At 100 percent it restores the app title, dismisses the
 * dialog and sets menu visibility from the loaded URL. Along the way it records detail-type pages
 * in LastDetailUrl. The options menu is attached later through RegisterMenu, and every menu update
 * is skipped until that call.
 */
using Android.App;
using Android.Webkit;
using Android.Views;
using Android.Util;
using System;

using IO = System.IO;
using belbeNex.Android.Helper;

namespace belbeNex.Android.CustomControls
{
    public class MyWebChromeClient : WebChromeClient
    {
        private Activity activity;
        private ProgressDialog progressDialog;
        /// <summary>
        /// This stays null until RegisterMenu runs, and each use checks for null first.
        /// </summary>
        private IMenu menu;
        private WebView webView;

        public MyWebChromeClient(Activity activity, ProgressDialog progressDialog, WebView webview)
        {
            this.activity = activity;
            this.progressDialog = progressDialog;
            this.webView = webview;
            this.LastDetailUrl = null;
        }

        public void RegisterMenu(IMenu menu)
        {
            this.menu = menu;
        }

        /// <summary>
        /// ShowOrHideMenu sets this when the loaded file name starts with one of the detail
        /// prefixes. Other pages keep the previous value.
        /// </summary>
        public string LastDetailUrl { get; set; }

        /// <summary>
        /// Remembers the last details page for later use and sets which menu items are visible.
        /// Home is always visible here. Refresh appears only on Details.aspx and
        /// DetailsIxveRiaConnect.aspx, and offset balance only on the latter.
        /// </summary>
        private void ShowOrHideMenu(string url)
        {
            bool showHomeMenuItem = true;
            bool showRefreshMenuItem = false;
            bool showOffSetBalanceMenuItem = false;
            // GetFileName keeps everything after the last '/', including any query string. For
            // example, ".../Details.aspx?id=5" gives "Details.aspx?id=5", which still matches the
            // StartsWith checks below. A null URL throws at the StartsWith call, and
            // OnProgressChanged catches it.
            string fileName = IO.Path.GetFileName(url);
            if( fileName.StartsWith("DetailsNew"))
            {
                LastDetailUrl = url;
            }
            else if (fileName.StartsWith("MBusGateway"))
            {
                LastDetailUrl = url;
            }
            else if (fileName.StartsWith("DetailsIxveRiaConnect"))
            {
                LastDetailUrl = url;
            }
            else if (fileName.StartsWith("Details"))
            {
                LastDetailUrl = url;
            }
            // EndsWith tests the whole URL, so a query string after ".aspx" leaves refresh and
            // offset balance hidden.
            if (url.EndsWith("Folders.aspx"))
            {
                showHomeMenuItem = true;
            }
            if (url.EndsWith("Details.aspx"))
            {
                showHomeMenuItem = true;
                showRefreshMenuItem = true;
            }
            if (url.EndsWith("DetailsIxveRiaConnect.aspx"))
            {
                showHomeMenuItem = true;
                showRefreshMenuItem = true;
                showOffSetBalanceMenuItem = true;
            }
            if (menu != null)
            {
                menu.FindItem(Resource.Id.action_home).SetVisible(showHomeMenuItem);
                menu.FindItem(Resource.Id.action_refresh).SetVisible(showRefreshMenuItem);
                menu.FindItem(Resource.Id.action_offset_balance).SetVisible(showOffSetBalanceMenuItem);
            }
        }

        public override void OnProgressChanged(WebView view, int progress)
        {
            try
            {
                activity.SetTitle(Resource.String.msg_site_loading);
                // Activity progress runs from 0 to 10000, so the 0-100 value is multiplied by 100.
                activity.SetProgress(progress * 100);
                // The dialog opens on the first progress callback of a load, and the home item is
                // hidden until the load finishes.
                if (!progressDialog.IsShowing)
                {
                    progressDialog.Show();
                    if (menu != null)
                    {
                        menu.FindItem(Resource.Id.action_home).SetVisible(false);
                    }
                }
                // Only a full load dismisses the dialog and recomputes the menu. The URL comes
                // from the stored webView rather than the view argument.
                if (progress == 100)
                {
                    activity.SetTitle(Resource.String.app_name);
                    progressDialog.Dismiss();
                    ShowOrHideMenu(webView.Url);
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including one from ShowOrHideMenu, is only logged as a
                // warning, so it never reaches the WebView.
                Log.Warn("error", ex.Message);
            }
        }


    }
}
