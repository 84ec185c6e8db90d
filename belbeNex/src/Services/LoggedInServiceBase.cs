using System.Net;
using System.Collections.Generic;

namespace belbeNex.Services
{
    /// <summary>
    /// Base for services that call the portal with the session cookies of a logged-in user.
    /// </summary>
    public class LoggedInServiceBase
    {
        /// <summary>
        /// Copies the cookies into the request's container for the request's own host; the cookies
        /// read from the web view carry no domain. A null collection adds nothing.
        /// </summary>
        protected internal static void SetCookiesInRequest(HttpWebRequest request, ICollection<Cookie> cookies)
        {
            if (cookies == null)
            {
                return;
            }

            foreach (var cookie in cookies)
            {
                request.CookieContainer.Add(request.RequestUri, new Cookie(cookie.Name, cookie.Value));
            }
        }
    }
}
