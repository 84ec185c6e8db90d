/*
 * Y-axis label formatter that appends the Unit text to each value.
 */
namespace belbeNex.Android.CustomControls.Formatters
{
    public class ChartValueFormatter : Java.Lang.Object, MikePhil.Charting.Formatter.IYAxisValueFormatter
    {
        public string Unit { get; set; }

        public ChartValueFormatter(string unit)
        {
            Unit = unit;
        }

        public string GetFormattedValue(float value, MikePhil.Charting.Components.YAxis yAxis)
        {
            // Drops trailing zeros and keeps up to four decimals in the current culture, for
            // example 12.5 with Unit W gives "12.5 W" and 3 gives "3 W".
            return value.ToString("0.####") + " " + Unit;
        }
    }
}
