/*
 * Requests the list of devices that can serve as virtual meters, sending a Basic header built from
 * the constructor's username and password, and reports the outcome through the Callback event.
 * GetAllMetersAvailableAsVirtualMeters starts an asynchronous GET. GetResponseCallback reads the
 * body as a list of ApiDevice and hands it to OnCallback with Sucessfull, or hands null with
 * Unauthorized or Failed. Each call stands on its own, and Callback is raised on the thread that
 * completes the request.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text;
using belbeNex.Url;
using belbeNex.Enumerations;
using belbeNex.Containers;
using belbeNex.Events;

namespace belbeNex.Services
{
    /// <summary>
    /// Fetches the meters that can be used as virtual meters. Only the GET request uses the
    /// credentials; postString is never set here.
    /// </summary>
    public class VirtualMetersServices
    {
        /// <summary>
        /// The credentials are fixed at construction and sent on every call; there is no way to
        /// change them on an existing instance.
        /// </summary>
        private String username;
        private String password;
        private String postString;
        public event GetMetersDataCallback Callback;

        public VirtualMetersServices(String username, String password)
        {
            this.username = username;
            this.password = password;
        }

        public void GetAllMetersAvailableAsVirtualMeters()
        {
            try
            {
                var request = WebRequest.CreateHttp(new Uri(ConnectionsUrls.GetUrlForGetAllVirtualMeters()));
                request.Method = "GET";
                request.ContentType = "application/json";
                // The header value is "Basic " plus the Base64 of the UTF-8 text
                // "username:password". For example, "user" and "pw" give "dXNlcjpwdw==". A null
                // username or password concatenates as empty text.
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
                // Errors thrown before the request starts are swallowed and raise no Callback.
                request.BeginGetResponse(GetResponseCallback, request);
            }
            catch(Exception)
            {
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // EndGetResponse throws a WebException for HTTP error statuses, so only successful
                // responses reach the deserializer.
                using (StreamReader httpWebStreamReader = new StreamReader(((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult).GetResponseStream()))
                {
                    // A "null" body gives a null list reported as Sucessfull.
                    var devices = JsonConvert.DeserializeObject<List<ApiDevice>>(httpWebStreamReader.ReadToEnd());
                    OnCallback(ServerCallbackEnum.Sucessfull, devices);
                }
            }
            catch (WebException e)
            {
                // Response is null when the request got no HTTP reply; the using then has nothing
                // to dispose.
                using var response = (HttpWebResponse)e.Response;

                // 401 and 403 become Unauthorized; other errors or a missing response become
                // Failed.
                if (response != null && ((response.StatusCode == HttpStatusCode.Unauthorized) || (HttpStatusCode.Forbidden == response.StatusCode)))
                {
                    OnCallback(ServerCallbackEnum.Unauthorized, null);
                    return;
                }

                OnCallback(ServerCallbackEnum.Failed, null);
            }
            catch (Exception)
            {
                // JSON that is malformed or is not an array of devices throws during
                // deserialization and ends here as Failed.
                OnCallback(ServerCallbackEnum.Failed, null);
            }
        }

        /// <summary>
        /// The list is passed on as an ICollection without copying, so handlers receive the
        /// deserialized instance itself.
        /// </summary>
        private void OnCallback(ServerCallbackEnum callbackEnum, ICollection<ApiDevice> devices)
        {
            if (Callback != null)
            {
                Callback(this, new GetMetersDataEventArgs(callbackEnum, devices));
            }
        }

        public delegate void GetMetersDataCallback(object sender, GetMetersDataEventArgs eventArgs);
    }
}
