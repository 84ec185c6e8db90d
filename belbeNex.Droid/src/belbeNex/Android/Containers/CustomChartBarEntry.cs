/*
 * Bar chart entry that carries two tooltip strings next to the base BarEntry data; each
 * constructor only forwards its arguments to the base.
 */
using Android.Runtime;

namespace belbeNex.Android.Containers
{
    public class CustomChartBarEntry : MikePhil.Charting.Data.BarEntry
    {
        /// <summary>
        /// No constructor sets the tooltips, so callers assign them after creating the entry.
        /// </summary>
        public string Tooltip1 { get; set; }
        public string Tooltip2 { get; set; }

        /// <summary>
        /// JNI constructor used by the binding layer when it wraps an existing Java object.
        /// </summary>
        public CustomChartBarEntry(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CustomChartBarEntry(float val, int xIndex, Java.Lang.Object data) : base(val, xIndex, data)
        {
        }

        public CustomChartBarEntry(float[] vals, int xIndex, string label) : base(vals, xIndex, label)
        {
        }

        public CustomChartBarEntry(float val, int xIndex) : base(val, xIndex)
        {
        }

        public CustomChartBarEntry(float[] vals, int xIndex) : base(vals, xIndex)
        {
        }
    }
}
