using System;
using System.Threading;
using System.Threading.Tasks;
using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Sends the home Wi-Fi settings to the device in access-point mode. While the device does
    /// not answer it tries again, for RetrySeconds in all; then, or when the device refuses, it
    /// reports Failed. Stop ends it without a report.
    /// </summary>
    public class SendWiFiSettingsToIxveRiaDeviceApModeService
    {
        public const int RetrySeconds = 30;

        public event ServerCallCallback Callback;

        private CancellationTokenSource cancellation;

        public void Start(string ssid, string password, string serialNumber)
        {
            Stop();
            var token = (cancellation = new CancellationTokenSource()).Token;
            Send(new { Ssid = ssid, Password = password, SerialNumber = serialNumber }, DateTime.UtcNow.AddSeconds(RetrySeconds), token);
        }

        public void Stop()
        {
            cancellation?.Cancel();
        }

        private void Send(object settings, DateTime deadline, CancellationToken token)
        {
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForDeviceWiFiSettings(), settings, null, null, (state, body, cookies) =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (state == ServerCallbackEnum.NoConnection && DateTime.UtcNow < deadline)
                {
                    Task.Delay(1000, token).ContinueWith(t => Send(settings, deadline, token), TaskContinuationOptions.OnlyOnRanToCompletion);
                    return;
                }

                Callback?.Invoke(this, new ServerCallEventArgs(state == ServerCallbackEnum.Sucessfull ? ServerCallbackEnum.Sucessfull : ServerCallbackEnum.Failed));
            });
        }

        public delegate void ServerCallCallback(object sender, ServerCallEventArgs eventArgs);
    }
}
