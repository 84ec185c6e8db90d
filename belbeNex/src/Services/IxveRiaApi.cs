using System;
using belbeNex.Url;

namespace belbeNex.Services
{
    /// <summary>
    /// Calls made with the stored credentials, outside of a web view session.
    /// </summary>
    public class IxveRiaApi
    {
        private String username;
        private String password;

        public IxveRiaApi(String username, String password)
        {
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Turns the meter's switch on or off; the outcome is not reported.
        /// </summary>
        public void SetSwitchState(string meterId, bool switchOn)
        {
            PortalRequest.Send("POST", ConnectionsUrls.GetUrlForSwitchState(meterId), new { SwitchOn = switchOn }, null, username + ":" + password, (state, body, cookies) => { });
        }
    }
}
