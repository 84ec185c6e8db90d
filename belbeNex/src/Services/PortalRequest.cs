/*
 * Send builds the request through Create and writes a body only when one is given. Exceptions from
 * creating, writing and reading all go to Fail, so the caller always gets a state rather than an
 * exception. When Create or serialization throws, the completion runs on the caller's thread
 * before Send returns. Otherwise it runs later on the response callback's thread, so handlers
 * cannot assume the UI thread. Message unwraps the error bodies that Fail passes on.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// One JSON request to the portal with Begin/End callbacks, shared by the services below. The
    /// completion gets Sucessfull with the body, Unauthorized for 401 or 403, NoConnection when no
    /// response came at all, and Failed with the body of any other error.
    /// </summary>
    internal static class PortalRequest
    {
        public delegate void Completed(ServerCallbackEnum state, string body, CookieCollection cookies);

        public static void Send(string method, string url, object body, ICollection<Cookie> cookies, string basicAuthentication, Completed completed)
        {
            try
            {
                var request = Create(method, url, cookies, basicAuthentication);
                // A null body, as for GET, skips the request stream and asks for the response at
                // once. An empty object such as new { } is still written, as the two characters
                // {}.
                if (body == null)
                {
                    request.BeginGetResponse(result => ResponseCallback(request, result, completed), null);
                    return;
                }

                // The JSON is serialized before the stream is opened, so a body that cannot be
                // serialized fails synchronously through the outer catch.
                byte[] byteArray = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                request.BeginGetRequestStream(result =>
                {
                    try
                    {
                        using (var postStream = request.EndGetRequestStream(result))
                        {
                            postStream.Write(byteArray, 0, byteArray.Length);
                        }

                        //And finally request the result
                        request.BeginGetResponse(responseResult => ResponseCallback(request, responseResult, completed), null);
                    }
                    catch (Exception e)
                    {
                        // Errors while opening or writing the request stream surface here on the
                        // callback thread and still reach the completion as a state.
                        Fail(e, completed);
                    }
                }, null);
            }
            catch (Exception e)
            {
                Fail(e, completed);
            }
        }

        /// <summary>
        /// A JSON request with the cookies and, when given, basic authentication set.
        /// </summary>
        public static HttpWebRequest Create(string method, string url, ICollection<Cookie> cookies, string basicAuthentication)
        {
            var request = WebRequest.CreateHttp(new Uri(url));
            request.Method = method;
            request.ContentType = "application/json";
            request.CookieContainer = new CookieContainer();
            LoggedInServiceBase.SetCookiesInRequest(request, cookies);
            if (basicAuthentication != null)
            {
                // The whole string is encoded as given, so the caller supplies the user:password
                // form itself. For example, "a:b" becomes "Basic YTpi".
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basicAuthentication));
            }
            return request;
        }

        private static void ResponseCallback(HttpWebRequest request, IAsyncResult asynchronousResult, Completed completed)
        {
            string responseString;
            CookieCollection cookies;
            try
            {
                // EndGetResponse throws a WebException for non-success status codes, which is how
                // 401, 403 and other errors reach Fail with their response attached.
                using (var response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                using (StreamReader httpWebStreamReader = new StreamReader(response.GetResponseStream()))
                {
                    responseString = httpWebStreamReader.ReadToEnd();
                    cookies = response.Cookies;
                }
            }
            catch (Exception e)
            {
                Fail(e, completed);
                return;
            }

            // Called outside the try, so an exception thrown by the caller's handler is not
            // reported back to it as Failed.
            completed(ServerCallbackEnum.Sucessfull, responseString, cookies);
        }

        private static void Fail(Exception exception, Completed completed)
        {
            var response = (exception as WebException)?.Response as HttpWebResponse;
            if (response == null)
            {
                // A WebException without a response means the server was never reached, as with a
                // failed name lookup, a refused connection or a timeout, and gives NoConnection.
                // Any other exception, such as new Uri rejecting the URL, gives Failed with a null
                // body.
                completed(exception is WebException ? ServerCallbackEnum.NoConnection : ServerCallbackEnum.Failed, null, null);
                return;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                completed(ServerCallbackEnum.Unauthorized, null, null);
                return;
            }

            // Only error statuses other than 401 and 403 get their body read. Cookies are passed
            // as null on every failure.
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                completed(ServerCallbackEnum.Failed, reader.ReadToEnd(), null);
            }
        }

        /// <summary>
        /// The server's message from an error body, which may be a JSON string.
        /// </summary>
        public static string Message(string body)
        {
            if (string.IsNullOrEmpty(body))
            {
                return body;
            }

            // A quoted body such as "\"Serial unknown\"" is decoded as a JSON string to Serial
            // unknown, with escapes resolved. Any other body, including a JSON object, is returned
            // unchanged.
            return body.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(body) : body;
        }
    }
}
