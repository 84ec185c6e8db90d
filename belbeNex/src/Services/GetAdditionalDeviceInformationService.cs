/*
 * Looks up extra information for a device known only by its serial number, using two chained
 * asynchronous GET requests. The public method starts the serial lookup; its callback reads an
 * ApiDevice and passes its Id to the private overload, whose callback reads an
 * AdditionalDeviceInformation and raises AdditionalDeviceInformationallback with Sucessfull.
 * Errors anywhere in the chain raise the same event with null data and either Failed or
 * Unauthorized. Both requests share the cookie collection given to the constructor. Subscribe
 * before calling, because the event can be raised before the public method returns.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using belbeNex.Events;
using belbeNex.Url;
using belbeNex.Enumerations;
using belbeNex.Containers;

namespace belbeNex.Services
{
    /// <summary>
    /// Two-step lookup: serial number to device Id, then Id to additional information. Exactly one
    /// event carries either the final result or the first failure.
    /// </summary>
    public class GetAdditionalDeviceInformationService : LoggedInServiceBase
    {
        /// <summary>
        /// The caller's session cookies are copied into every request this service makes.
        /// </summary>
        ICollection<Cookie> cookies;

        /// <summary>
        /// The collection is stored as given, not copied, so later changes the caller makes to it
        /// show up in requests started afterwards.
        /// </summary>
        public GetAdditionalDeviceInformationService(ICollection<Cookie> cookies)
        {
            this.cookies = cookies;
        }

        public void GetAdditionalDeviceInformation(long serialNumber)
        {
            try
            {
                var request = PortalRequest.Create("GET", ConnectionsUrls.GetUrlForDeviceBySerial(serialNumber), cookies, null);

                // The request is passed as AsyncState so the callback can call EndGetResponse on
                // that same object.
                request.BeginGetResponse(GetDeviceBySerialResponseCallback, request);
            }
            catch (Exception)
            {
                // When building or starting the request throws, the event is raised at once on the
                // caller's thread, before this method returns.
                OnAdditionalDeviceInformationallback(ServerCallbackEnum.Failed, null);
            }
        }

        /// <summary>
        /// Private overload, reached only after the serial lookup returned a device.
        /// </summary>
        private void GetAdditionalDeviceInformation(Guid deviceId)
        {
            try
            {
                var request = PortalRequest.Create("GET", ConnectionsUrls.GetUrlForAdditionalDeviceInformation(deviceId), cookies, null);

                request.BeginGetResponse(GetAdditionalDeviceInformationCallback, request);
            }
            catch (Exception)
            {
                OnAdditionalDeviceInformationallback(ServerCallbackEnum.Failed, null);
            }
        }

        private void GetDeviceBySerialResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // EndGetResponse throws a WebException for HTTP error statuses, so those responses
                // go to the catch blocks below and are never deserialized.
                using (StreamReader httpWebStreamReader = new StreamReader(((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult).GetResponseStream()))
                {
                    // Malformed JSON throws here, and the general catch reports it as Failed.
                    var device = JsonConvert.DeserializeObject<ApiDevice>(httpWebStreamReader.ReadToEnd());

                    // A body that deserializes to null, such as "null" or an empty body, ends the
                    // chain with Failed instead of a second request.
                    if (device == null)
                    {
                        OnAdditionalDeviceInformationallback(ServerCallbackEnum.Failed, null);
                        return;
                    }

                    // The event is raised from the second request's callback, not here.
                    GetAdditionalDeviceInformation(device.Id);
                }
            }
            catch (WebException e)
            {
                // e.Response is null when no HTTP reply arrived, for example after a connection
                // failure. In that case the using has nothing to dispose and the status check
                // below is skipped.
                using var response = (HttpWebResponse)e.Response;

                if (response != null && ((response.StatusCode == HttpStatusCode.Unauthorized) || (HttpStatusCode.Forbidden == response.StatusCode)))
                {
                    OnAdditionalDeviceInformationallback(ServerCallbackEnum.Unauthorized, null);
                    return;
                }

                // Other HTTP error statuses, such as 404 or 500, and errors without a response end
                // as Failed.
                OnAdditionalDeviceInformationallback(ServerCallbackEnum.Failed, null);
            }
            catch (Exception)
            {
                OnAdditionalDeviceInformationallback(ServerCallbackEnum.Failed, null);
            }
        }

        private void GetAdditionalDeviceInformationCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                using (StreamReader httpWebStreamReader = new StreamReader(((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult).GetResponseStream()))
                {
                    var additionalDeviceInformation = JsonConvert.DeserializeObject<AdditionalDeviceInformation>(httpWebStreamReader.ReadToEnd());

                    // Unlike the first step, a body that deserializes to null is still reported as
                    // Sucessfull, with null data.
                    OnAdditionalDeviceInformationallback(ServerCallbackEnum.Sucessfull, additionalDeviceInformation);
                }
            }
            catch (WebException e)
            {
                using var response = (HttpWebResponse)e.Response;

                // Unauthorized is reported for 401 or 403 in either step of the chain.
                if (response != null && ((response.StatusCode == HttpStatusCode.Unauthorized) || (HttpStatusCode.Forbidden == response.StatusCode)))
                {
                    OnAdditionalDeviceInformationallback(ServerCallbackEnum.Unauthorized, null);
                    return;
                }

                OnAdditionalDeviceInformationallback(ServerCallbackEnum.Failed, null);
            }
            catch (Exception)
            {
                OnAdditionalDeviceInformationallback(ServerCallbackEnum.Failed, null);
            }
        }

        /// <summary>
        /// Handlers run on the thread that calls this method. That is the caller's thread for
        /// failures while starting a request, and otherwise the thread that completes the web
        /// request.
        /// </summary>
        private void OnAdditionalDeviceInformationallback(ServerCallbackEnum callbackEnum, AdditionalDeviceInformation additionalDeviceInformation)
        {
            // The null check skips raising when nobody has subscribed, so an unobserved result is
            // simply dropped.
            if (AdditionalDeviceInformationallback != null)
            {
                AdditionalDeviceInformationallback(this, new GetAdditionalDeviceInformationEventArgs(callbackEnum, additionalDeviceInformation));
            }
        }

        public event GetAdditionalDeviceInformationCallbackEvent AdditionalDeviceInformationallback;

        public delegate void GetAdditionalDeviceInformationCallbackEvent(object sender, GetAdditionalDeviceInformationEventArgs eventArgs);
    }
}
