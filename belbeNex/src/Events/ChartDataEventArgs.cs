/*
 * Passes a server call state and, optionally, chart data to event handlers; the state-only
 * constructor leaves ChartData at its default, null.
 */
using System;
using belbeNex.Enumerations;
using belbeNex.Containers;

namespace belbeNex.Events
{
    public class ChartDataEventArgs:EventArgs
    {
        public ChartDataEventArgs(ServerCallbackEnum state)
        {
            State = state;
        }

        public ChartDataEventArgs(ServerCallbackEnum state, ChartData chartData)
        {
            State = state;
            ChartData = chartData;
        }

        public ServerCallbackEnum State { get; set; }

        public ChartData ChartData { get; set; }
    }
}
