/*
 * Moves cookies between the Android WebView cookie store and HTTP clients. Reading works by
 * fetching the cookie string for a host, splitting it on ';' and then on the first '='. The pairs
 * become either System.Net cookies or Apache client cookies. The third method writes a System.Net
 * collection back into the WebView store. When the CookieManager is missing or a step throws, each
 * method returns quietly with an empty list or no change.
 */
using Android.Webkit;
using Org.Apache.Http.Client;
using Org.Apache.Http.Cookies;
using Org.Apache.Http.Impl.Client;
using Org.Apache.Http.Impl.Cookie;
using System;
using System.Collections.Generic;

namespace belbeNex.Android.Helper
{
    public class CookieHelper
    {
        /// <summary>
        /// Reads only the cookies for the portal URL's host. Each result has just a name and value,
        /// with no domain, path or expiry. Example: "a=1; b=x=y" gives a="1" and b="x=y".
        /// </summary>
        public static ICollection<System.Net.Cookie> GetCookiesFromWebView()
        {
            List<System.Net.Cookie> cookieList = new List<System.Net.Cookie>();
            CookieManager cookieManager = CookieManager.Instance;
            if (cookieManager == null)
            {
                return (cookieList);
            }
            try
            {
                Uri url = new Uri(belbeNex.Url.ConnectionsUrls.PortalUrl);
                string cookies = cookieManager.GetCookie(url.Host);
                if (cookies == null)
                {
                    return (cookieList);
                }

                // Cookies after the first carry a leading space after the ';', and the Trim calls
                // below remove it.
                foreach (string cookie in cookies.Split(';'))
                {
                    // Split at the first '=' only, so a value that contains '=' stays whole. A
                    // cookie without '=' keeps its name with a null value.
                    string[] parts = cookie.Split(new[] { '=' }, 2);
                    // When the Cookie constructor rejects a pair, for instance one with an empty
                    // name, that pair is skipped and the remaining pairs are still read.
                    try
                    {
                        System.Net.Cookie newCookie;
                        if (parts.Length == 2)
                        {
                            newCookie = new System.Net.Cookie(parts[0].Trim(), parts[1].Trim());
                        }
                        else
                        {
                            newCookie = new System.Net.Cookie(parts[0].Trim(), null);
                        }
                        cookieList.Add(newCookie);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Returns whatever was collected before any outer failure.
            return (cookieList);
        }

        /// <summary>
        /// Always gives the client a new empty store first, so cookies from earlier calls are
        /// dropped even when nothing is copied. Unlike GetCookiesFromWebView, values are not
        /// trimmed.
        /// </summary>
        public static void SyncCookiesFromAppCookieManager(string url, DefaultHttpClient httpClient)
        {
            BasicCookieStore cookieStore = new BasicCookieStore();
            httpClient.CookieStore = cookieStore;
            CookieManager cookieManager = CookieManager.Instance;
            if (cookieManager == null)
            {
                return;
            }
            string cookies = null;
            try
            {
                // An invalid url throws here and leaves the client with the new empty store.
                Uri uri = new Uri(url);
                cookies = cookieManager.GetCookie(uri.Host);
                if (cookies == null)
                {
                    return;
                }
                BasicClientCookie basicClientCookie;
                List<BasicClientCookie> basicClientCookies = new List<BasicClientCookie>();
                foreach (string cookie in cookies.Split(';'))
                {
                    string[] parts = cookie.Split(new[] { '=' }, 2);
                    if (parts.Length == 2)
                    {
                        basicClientCookie = new BasicClientCookie(parts[0].Trim(), parts[1]);
                    }
                    else
                    {
                        basicClientCookie = new BasicClientCookie(parts[0].Trim(), null);
                    }
                    // Each cookie gets the bare host as its domain and no path.
                    basicClientCookie.SetDomain(uri.Host);
                    basicClientCookies.Add(basicClientCookie);
                }
                // All cookies are added in one batch after every pair is built, so a failure
                // partway through leaves the store empty.
                cookieStore.AddCookies(basicClientCookies.ToArray());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Each cookie is written under its own Domain as a single "name=value" string. Path,
        /// expiry and secure flags are not passed on.
        /// </summary>
        public static void SetCookiesToWebView(System.Net.CookieCollection cookies)
        {
            CookieManager cookieManager = CookieManager.Instance;
            if (cookieManager == null)
            {
                return;
            }
            try
            {
                foreach (System.Net.Cookie cookie in cookies)
                {
                    cookieManager.SetCookie(cookie.Domain, cookie.Name + "=" + cookie.Value);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
