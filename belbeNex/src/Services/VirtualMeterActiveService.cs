/*
 * Lists and activates virtual meters on a server through HttpWebRequest's Begin/End asynchronous
 * pattern, signing each request with Basic credentials given to the constructor. Both operations
 * use the same URL. A GET returns a JSON list of devices, which is raised through
 * GetActiveVirtualMetersCallback. A POST with a serial-number body returns one device, which is
 * raised through ActiveVirtualMeterCallback. The callbacks report Sucessfull with the parsed data,
 * Unauthorized for HTTP 401 or 403, and Failed with null in every other error case; handlers may
 * run on a thread other than the caller's.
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
    public class VirtualMeterActiveService
    {
        /// <summary>
        /// The credentials are fixed at construction and reused in the Authorization header of
        /// every request.
        /// </summary>
        private String username;
        private String password;
        public event GetMeterDataCallback ActiveVirtualMeterCallback;
        public event GetMetersDataCallback GetActiveVirtualMetersCallback;

        public VirtualMeterActiveService(String username, String password)
        {
            this.username = username;
            this.password = password;
        }

        public void GetAllActiveVirtualMeters()
        {
            try
            {
                var request = WebRequest.CreateHttp(new Uri(ConnectionsUrls.GetUrlForVirtualMeterActive()));
                request.Method = "GET";
                request.ContentType = "application/json";
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

                // The request travels as AsyncState so the response callback can cast it back and
                // call EndGetResponse.
                request.BeginGetResponse(GetGetAcitveVirtualMetersResponseCallback, request);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void ActivateVirtualMeter(String originalMeterId)
        {
            try
            {
                // The body is built before the request starts and handed to this request's own
                // stream callback.
                var postString = CreatePostJsonString(originalMeterId);
                var request = WebRequest.CreateHttp(new Uri(ConnectionsUrls.GetUrlForVirtualMeterActive()));
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

                // The lambda captures postString, so the stream callback gets this request's body
                // without any shared field, and concurrent activations each keep their own body.
                request.BeginGetRequestStream(asynchronousResult => ActivateVirtualMeterRequestStreamCallback(asynchronousResult, postString), request);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private String CreatePostJsonString(String originalMeterId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            // The meter id is placed between quotes as it is; for example, "123" yields
            // {"SerialNumber": "123"}.
            sb.Append("\"SerialNumber\": \"" + originalMeterId + "\"");
            sb.Append("}");
            return sb.ToString();
        }

        private void GetGetAcitveVirtualMetersResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                using (StreamReader httpWebStreamReader = new StreamReader(((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult).GetResponseStream()))
                {
                    // An empty JSON array gives an empty list, while a literal null body gives
                    // null together with Sucessfull.
                    var devices = JsonConvert.DeserializeObject<List<ApiDevice>>(httpWebStreamReader.ReadToEnd());
                    OnGetActiveVirtualMetersCallback(ServerCallbackEnum.Sucessfull, devices);
                }
            }
            catch (WebException e)
            {
                // A WebException carries the server's response when there is one. Status 401 or
                // 403 maps to Unauthorized; a missing response or any other status maps to Failed.
                using var response = (HttpWebResponse)e.Response;

                if (response != null && ((response.StatusCode == HttpStatusCode.Unauthorized) || (HttpStatusCode.Forbidden == response.StatusCode)))
                {
                    OnGetActiveVirtualMetersCallback(ServerCallbackEnum.Unauthorized, null);
                    return;
                }

                OnGetActiveVirtualMetersCallback(ServerCallbackEnum.Failed, null);
            }
            catch (Exception)
            {
                OnGetActiveVirtualMetersCallback(ServerCallbackEnum.Failed, null);
            }
        }

        private void ActivateVirtualMeterRequestStreamCallback(IAsyncResult asynchronousResult, String postString)
        {
            try
            {
                byte[] byteArray = Encoding.UTF8.GetBytes(postString);
                var request = (HttpWebRequest)asynchronousResult.AsyncState;

                var postStream = request.EndGetRequestStream(asynchronousResult);

                postStream.Write(byteArray, 0, byteArray.Length);
                // Closing the stream finishes the body before the response is requested from the
                // same request object.
                postStream.Close();

                //And finally request the result
                request.BeginGetResponse(ActivateVirtualMeterResponseCallback, request);
            }
            catch (Exception)
            {
                // Errors while obtaining or writing the stream report Failed with no device, and
                // no response is requested.
                OnActiveVirtualMeterCallback(ServerCallbackEnum.Failed, null);
            }
        }

        private void ActivateVirtualMeterResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                using (StreamReader httpWebStreamReader = new StreamReader(((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult).GetResponseStream()))
                {
                    // The reply is expected to be a single JSON device object, unlike the list
                    // returned by the GET.
                    var device = JsonConvert.DeserializeObject<ApiDevice>(httpWebStreamReader.ReadToEnd());
                    OnActiveVirtualMeterCallback(ServerCallbackEnum.Sucessfull, device);
                }
            }
            catch (WebException e)
            {
                using var response = (HttpWebResponse)e.Response;

                if (response != null && ((response.StatusCode == HttpStatusCode.Unauthorized) || (HttpStatusCode.Forbidden == response.StatusCode)))
                {
                    OnActiveVirtualMeterCallback(ServerCallbackEnum.Unauthorized, null);
                    return;
                }

                OnActiveVirtualMeterCallback(ServerCallbackEnum.Failed, null);
            }
            catch (Exception)
            {
                OnActiveVirtualMeterCallback(ServerCallbackEnum.Failed, null);
            }
        }

        private void OnActiveVirtualMeterCallback(ServerCallbackEnum callbackEnum, ApiDevice device)
        {
            // Raising is skipped when nobody has subscribed; handlers run on the thread that
            // completed the asynchronous call.
            if (ActiveVirtualMeterCallback != null)
            {
                ActiveVirtualMeterCallback(this, new GetMeterDataEventArgs(callbackEnum, device));
            }
        }

        private void OnGetActiveVirtualMetersCallback(ServerCallbackEnum callbackEnum, ICollection<ApiDevice> devices)
        {
            if (GetActiveVirtualMetersCallback != null)
            {
                GetActiveVirtualMetersCallback(this, new GetMetersDataEventArgs(callbackEnum, devices));
            }
        }

        /// <summary>
        /// These are the handler signatures for the two events. They are nested, so subscribers
        /// refer to them through VirtualMeterActiveService.
        /// </summary>
        public delegate void GetMeterDataCallback(object sender, GetMeterDataEventArgs eventArgs);
        public delegate void GetMetersDataCallback(object sender, GetMetersDataEventArgs eventArgs);
    }
}
