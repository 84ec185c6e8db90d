/*
 * Wraps a cookie collection so it can be passed to event handlers.
 */
using System;
using System.Net;

namespace belbeNex.Events
{
    public class CookiesSetEventArgs:EventArgs
    {
        public CookiesSetEventArgs(CookieCollection cookies)
        {
            Cookies = cookies;
        }

        public CookieCollection Cookies { get; set; }
    }
}
