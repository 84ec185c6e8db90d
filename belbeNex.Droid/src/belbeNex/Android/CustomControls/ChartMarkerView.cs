/*
 * Shows a chart marker with two text labels above the touched point. The marker is centred on the
 * point but kept from running past the left edge. Both constructors look up the same two label
 * views in the inflated layout. RefreshContent copies the tooltips into those labels only when the
 * highlighted entry is a CustomChartBarEntry.
 */
using Android.Widget;
using Android.Content;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Highlight;
using Android.Runtime;
using belbeNex.Android.Containers;

namespace belbeNex.Android.CustomControls
{
    public class ChartMarkerView : MarkerView
    {
        private readonly TextView textView1;
        private readonly TextView textView2;

        public ChartMarkerView(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            textView1 = FindViewById<TextView>(Resource.Id.label1TextView);
            textView2 = FindViewById<TextView>(Resource.Id.label2TextView);
        }

        public ChartMarkerView (Context context, int layoutResource) : base (context, layoutResource)
        {
            textView1 = FindViewById<TextView>(Resource.Id.label1TextView);
            textView2 = FindViewById<TextView>(Resource.Id.label2TextView);
        }

        /// <summary>
        /// Moves the marker left by half its width so it is centred on the point. If that would
        /// push it past x=0, it returns 0 and the marker starts at the point instead. Example:
        /// width 200 and xpos 60 gives 60 - 100 &lt; 0, so the result is 0.
        /// </summary>
        public override int GetXOffset(float xpos)
        {
            int width = -(Width / 2);
            if (xpos + width < 0)
                return 0;
            else
                return width;
        }

        /// <summary>
        /// A negative full height puts the marker's bottom edge at the point, so the marker sits
        /// above it.
        /// </summary>
        public override int GetYOffset(float ypos)
        {
            return -Height;
        }

        public override void RefreshContent(Entry e, Highlight highlight)
        {
            // Any other entry type leaves the labels as the previous refresh set them.
            if (e is CustomChartBarEntry customChartBarEntry)
            {
                textView1.Text = customChartBarEntry.Tooltip1;
                textView2.Text = customChartBarEntry.Tooltip2;
            }
        }
    }
}
