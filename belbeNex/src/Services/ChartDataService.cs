/*
 * Sends one GET for a meter's chart data with the caller's cookies and raises Callback once with
 * the outcome. On failure it passes only the state; on success it passes the state with the JSON
 * body deserialized into ChartData. Callback is raised from PortalRequest's completion handler, so
 * UI callers move it to their own thread, as Chart does.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json;
using belbeNex.Url;
using belbeNex.Events;
using belbeNex.Containers;
using belbeNex.Enumerations;

namespace belbeNex.Services
{
    /// <summary>
    /// Loads a meter's chart data for one chart type; ChartData stays null unless the call
    /// succeeded.
    /// </summary>
    public class ChartDataService
    {
        public event ChartDataCallback Callback;

        private ICollection<Cookie> cookies;

        public ChartDataService(ICollection<Cookie> cookies)
        {
            this.cookies = cookies;
        }

        public void GetChartData(Guid meterId, LoadprofileChartType chartType)
        {
            // The chart type enum travels as its integer value in the URL.
            PortalRequest.Send("GET", ConnectionsUrls.GetUrlForChartData(meterId, (int)chartType), null, cookies, null, (state, body, responseCookies) =>
            {
                if (state != ServerCallbackEnum.Sucessfull)
                {
                    Callback?.Invoke(this, new ChartDataEventArgs(state));
                    return;
                }
                Callback?.Invoke(this, new ChartDataEventArgs(state, JsonConvert.DeserializeObject<ChartData>(body)));
            });
        }

        public delegate void ChartDataCallback(object sender, ChartDataEventArgs eventArgs);
    }
}
