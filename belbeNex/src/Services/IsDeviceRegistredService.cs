/*
 * Polls the portal's is-registered URL for one serial number on a worker task, one request at a
 * time. Each answer either ends the chain with a single Callback or schedules the next Poll after
 * PollIntervalMilliseconds, so the wait between polls is that interval plus the request's own
 * time. A CancellationTokenSource shared by Start and Stop ends a chain: the answer handler
 * returns silently and a pending delay never continues.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Polls until the device is registered to the account (Sucessfull), the given seconds are up
    /// (Failed) or the server cannot be reached (NoConnection). Each Start begins a new window and
    /// ends the one before.
    /// </summary>
    public class IsDeviceRegistredService
    {
        public const int PollIntervalMilliseconds = 2000;

        public event ServerCallCallback Callback;

        private readonly int seconds;
        private CancellationTokenSource cancellation;

        public IsDeviceRegistredService(int seconds)
        {
            this.seconds = seconds;
        }

        public void Start(string serialNumber, ICollection<Cookie> cookies)
        {
            // Cancels any running chain first, so two windows never report through the same
            // service.
            Stop();
            var token = (cancellation = new CancellationTokenSource()).Token;
            // Example: with seconds 60 and 2 s between answers there are at most about 30
            // requests. With seconds 0, the first answer that is not "true" already reports
            // Failed.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            Task.Run(() => Poll(serialNumber, cookies, deadline, token));
        }

        public void Stop()
        {
            cancellation?.Cancel();
        }

        private void Poll(string serialNumber, ICollection<Cookie> cookies, DateTime deadline, CancellationToken token)
        {
            PortalRequest.Send("GET", ConnectionsUrls.GetUrlForIsDeviceRegistered(serialNumber), null, cookies, null, (state, body, responseCookies) =>
            {
                // An answer that arrives after Stop or a newer Start is dropped without a
                // callback.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // Only a body that reads "true" after trimming counts; any other successful body
                // keeps the polling going.
                if (state == ServerCallbackEnum.Sucessfull && body.Trim() == "true")
                {
                    Callback?.Invoke(this, new ServerCallEventArgs(ServerCallbackEnum.Sucessfull));
                }
                else if (state == ServerCallbackEnum.NoConnection || state == ServerCallbackEnum.Unauthorized)
                {
                    Callback?.Invoke(this, new ServerCallEventArgs(state));
                }
                else if (DateTime.UtcNow >= deadline)
                {
                    Callback?.Invoke(this, new ServerCallEventArgs(ServerCallbackEnum.Failed));
                }
                else
                {
                    // OnlyOnRanToCompletion skips the next Poll when the token is cancelled during
                    // the delay.
                    Task.Delay(PollIntervalMilliseconds, token).ContinueWith(t => Poll(serialNumber, cookies, deadline, token), TaskContinuationOptions.OnlyOnRanToCompletion);
                }
            });
        }

        public delegate void ServerCallCallback(object sender, ServerCallEventArgs eventArgs);
    }
}
