/*
 * Fetches terms-and-conditions information from a server and posts an acceptance, using
 * HttpWebRequest's Begin/End asynchronous pattern with Basic authentication. Each public method
 * builds a request and returns at once. Completion happens in private callback methods, which may
 * run on another thread; they read the response and raise GetTermsAndConditionsCallback or
 * AcceptTermsAndConditionsCallback with a ServerCallbackEnum state. Username and Password must be
 * set before either call, because they are read when the request is built.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using belbeNex.Url;
using belbeNex.Enumerations;
using belbeNex.Containers;
using belbeNex.Events;

namespace belbeNex.Services
{
    public class TermsAndConditionsApi
    {
        /// <summary>
        /// This is a public delegate field rather than an event, so callers can assign or replace
        /// it directly. It receives the deserialized info on success, or null on failure.
        /// </summary>
        public EventHandler<ApiEventArgs<TermsAndConditionsInfos>> GetTermsAndConditionsCallback;
        /// <summary>
        /// Can be set from outside but not read; it is joined with Password into the Basic
        /// Authorization header of every request.
        /// </summary>
        public string Username { private get; set; }
        public string Password { private get; set; }
        public EventHandler<ApiEventArgs<bool>> AcceptTermsAndConditionsCallback;

        public TermsAndConditionsApi()
        {
            new TermsAndConditionsInfos();
        }

        public void GetTermsAndConditionsInfo(string branding)
        {

            try
            {
                // The URL is built from the current culture's two-letter language code and the
                // branding passed in.
                var request = WebRequest.CreateHttp(new Uri(ConnectionsUrls.GetUrlForTermsAndConditions(TwoLetterLanguageName(), branding)));
                request.Method = "GET";
                request.ContentType = "application/json";
                // The Basic header is the base64 of the UTF-8 text "Username:Password"; null
                // properties join as empty strings.
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));

                // Returns immediately. The request is passed as AsyncState so the response
                // callback can cast it back and end it.
                request.BeginGetResponse(GetTermsAndConditionsResponseCallback, request);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Event which will be triggered after the server responded
        /// </summary>
        private void GetTermsAndConditionsResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // EndGetResponse throws for HTTP error statuses as well as for network errors, so
                // every unsuccessful outcome reaches the catch and reports Failed with null.
                using (StreamReader httpWebStreamReader = new StreamReader(((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult).GetResponseStream()))
                {
                    // The whole body is read and deserialized as JSON into
                    // TermsAndConditionsInfos.
                    var termsAndConditionsInfos = JsonConvert.DeserializeObject<TermsAndConditionsInfos>(httpWebStreamReader.ReadToEnd());

                    OnGetTermsAndConditionsCallback(ServerCallbackEnum.Sucessfull, termsAndConditionsInfos);
                }
            }
            catch (Exception)
            {
                OnGetTermsAndConditionsCallback(ServerCallbackEnum.Failed, null);
            }
        }

        public void AcceptTermsAndConditions()
        {
            try
            {
                var request = WebRequest.CreateHttp(new Uri(ConnectionsUrls.GetUrlForAcceptTermsAndConditions()));
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));

                // Acceptance takes two steps: the request stream is obtained first so a body can
                // be written, and the response is requested only from that stream callback.
                request.BeginGetRequestStream(AcceptTermsAndConditionsRequestStreamCallback, request);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void AcceptTermsAndConditionsRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // The body is an empty JSON object; the result comes only from the server's reply.
                byte[] byteArray = Encoding.UTF8.GetBytes("{}");
                var request = (HttpWebRequest)asynchronousResult.AsyncState;

                var postStream = request.EndGetRequestStream(asynchronousResult);

                postStream.Write(byteArray, 0, byteArray.Length);
                // Closing the stream finishes the body before the response is requested.
                postStream.Close();

                //And finally request the result
                request.BeginGetResponse(AcceptTermsAndConditionsRequestCallback, request);
            }
            catch (Exception)
            {
                // Errors while getting or writing the stream report Failed and false, and no
                // response is requested.
                OnAcceptTermsAndConditionsCallback(ServerCallbackEnum.Failed, false);
            }
        }

        private void AcceptTermsAndConditionsRequestCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                using (StreamReader httpWebStreamReader = new StreamReader(((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult).GetResponseStream()))
                {
                    // bool.Parse accepts "true" or "false" in any case, with surrounding
                    // whitespace. Any other body throws and reports Failed with false.
                    var accepted = bool.Parse(httpWebStreamReader.ReadToEnd());

                    OnAcceptTermsAndConditionsCallback(ServerCallbackEnum.Sucessfull, accepted);
                }
            }
            catch (WebException e)
            {
                // When the server answered, the WebException carries its response. Status 401 or
                // 403 reports Unauthorized; everything else, including no response at all, reports
                // Failed. The using disposes the response either way.
                using var response = (HttpWebResponse)e.Response;

                if (response != null && ((response.StatusCode == HttpStatusCode.Unauthorized) || (HttpStatusCode.Forbidden == response.StatusCode)))
                {
                    OnAcceptTermsAndConditionsCallback(ServerCallbackEnum.Unauthorized, false);
                    return;
                }

                OnAcceptTermsAndConditionsCallback(ServerCallbackEnum.Failed, false);
            }
            catch (Exception)
            {
                OnAcceptTermsAndConditionsCallback(ServerCallbackEnum.Failed, false);
            }
        }

        private void OnGetTermsAndConditionsCallback(ServerCallbackEnum status, TermsAndConditionsInfos data)
        {
            // The null-conditional call skips raising when no handler is assigned. Handlers run on
            // whichever thread completed the request.
            GetTermsAndConditionsCallback?.Invoke(this, new ApiEventArgs<TermsAndConditionsInfos>(status, data));
        }

        private void OnAcceptTermsAndConditionsCallback(ServerCallbackEnum status, bool data)
        {
            AcceptTermsAndConditionsCallback?.Invoke(this, new ApiEventArgs<bool>(status, data));
        }

        /// <summary>
        /// Gives the lower-cased ISO 639-1 code of the current thread's culture, for example "de"
        /// for any German culture.
        /// </summary>
        public static string TwoLetterLanguageName()
        {
            return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
        }
    }
}
