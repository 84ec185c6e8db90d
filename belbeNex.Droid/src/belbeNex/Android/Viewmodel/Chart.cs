/*
 * Reads a meter id and a chart type from the intent, asks ChartDataService for the data using the
 * web view's cookies, and draws the answer as a bar chart. The service's callback is moved to the
 * UI thread. ChartDataCallback then either shows an error dialog or passes the data to ShowChart,
 * which builds the entries, labels, marker and axis formatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Data;
using belbeNex.Android.Containers;
using belbeNex.Android.CustomControls;
using belbeNex.Android.CustomControls.Formatters;
using belbeNex.Android.Helper;
using belbeNex.Containers;
using belbeNex.Enumerations;
using belbeNex.Events;
using belbeNex.Services;

namespace belbeNex.Android.Viewmodel
{
    /// <summary>
    /// Shows a meter's chart data as bars; the portal's chart link hands over "meterId" and "type"
    /// as extras.
    /// </summary>
    [Activity(Label = "ixveria")]
    public class Chart : Activity
    {
        BarChart _chart;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_chart);

            _chart = FindViewById<BarChart>(Resource.Id.chart);

            Guid meterId;
            int chartType;
            // A missing or unreadable extra leaves the default value (an empty Guid, chart type
            // 0), and the request is still sent with it.
            Guid.TryParse(Intent.GetStringExtra("meterId"), out meterId);
            int.TryParse(Intent.GetStringExtra("type"), out chartType);

            var chartDataService = new ChartDataService(CookieHelper.GetCookiesFromWebView());
            chartDataService.Callback += (sender, eventArgs) => RunOnUiThread(() => ChartDataCallback(eventArgs));
            chartDataService.GetChartData(meterId, (LoadprofileChartType)chartType);
        }

        private void ChartDataCallback(ChartDataEventArgs eventArgs)
        {
            if (eventArgs.State != ServerCallbackEnum.Sucessfull || eventArgs.ChartData == null)
            {
                // Ok closes the screen. Because the dialog is cancelable, dismissing it another
                // way leaves the empty chart open.
                new AlertDialog.Builder(new ContextThemeWrapper(this, Resource.Style.AlertDialogCustom))
                    .SetMessage(Resource.String.chart_load_failed)
                    .SetTitle(Resource.String.ErrorDialog_Title)
                    .SetCancelable(true)
                    .SetNeutralButton(Resource.String.Button_Ok, (sender, args) => { Finish(); })
                    .Show();
                return;
            }

            ShowChart(eventArgs.ChartData);
        }

        /// <summary>
        /// One bar a time slot with its first consumption; the tooltips give the slot and every
        /// consumption in it, so comparison charts show both periods.
        /// </summary>
        private void ShowChart(ChartData chartData)
        {
            var entries = new List<BarEntry>();
            var labels = new List<string>();
            for (int i = 0; i < chartData.Values.Count; i++)
            {
                var value = chartData.Values[i];
                var first = value.Consumptions.FirstOrDefault();
                // A slot with no consumptions gets a bar of height 0. Example: two slots with
                // consumptions {3.5, 2} and {} give bars 3.5 and 0 at x indexes 0 and 1.
                entries.Add(new CustomChartBarEntry(first == null ? 0 : (float)first.Value, i)
                {
                    Tooltip1 = value.Time.ToString("g"),
                    Tooltip2 = string.Join(" / ", value.Consumptions.Select(c => c.Value.ToString("0.####") + " " + chartData.PowerUnit))
                });
                // Axis labels use the short time pattern "t" and the tooltip uses the general
                // pattern "g", both in the current culture.
                labels.Add(value.Time.ToString("t"));
            }

            var dataColumn = chartData.Columns.FirstOrDefault(c => c.Role == "data");
            // The data set is named after the first column whose role is "data", or left unnamed
            // when there is none.
            _chart.Data = new BarData(labels, new BarDataSet(entries, dataColumn?.Name ?? string.Empty));
            _chart.MarkerView = new ChartMarkerView(this, Resource.Layout.chart_marker);
            _chart.AxisLeft.ValueFormatter = new ChartValueFormatter(chartData.PowerUnit);
            // Invalidate redraws the chart with the new data, marker and formatter.
            _chart.Invalidate();
        }
    }
}
