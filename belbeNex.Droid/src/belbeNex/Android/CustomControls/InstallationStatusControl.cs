/*
 * Draws NumberOfCircles numbered circles spread across the view's width, with connecting lines
 * between them. Circles with an index below State use okPaint and the rest use notOkPaint. Setting
 * State invalidates the view, so the change is redrawn. The radius, vertical centre, text size and
 * text position are all fractions of the view's height, taken through ConvertToPixel. The
 * control's height therefore sets the scale of the whole drawing.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Util;
using Android.Graphics;

namespace belbeNex.Android.CustomControls
{
    public class InstallationStatusControl : View
    {
        private int state;
        /// <summary>
        /// The setter calls Invalidate so each new value triggers OnDraw. For example, State 2
        /// draws circles 1 and 2 with okPaint and circles 3 and 4 with notOkPaint.
        /// </summary>
        public int State
        {
            get { return state; }
            set
            {
                state = value;
                Invalidate();
            }
        }

        public const int NumberOfCircles = 4;
        private Paint okPaint;
        private Paint notOkPaint;
        private Paint textPaint;
        public InstallationStatusControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        public InstallationStatusControl(Context context) : base(context)
        {
            Init();
        }

        public InstallationStatusControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public InstallationStatusControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public InstallationStatusControl(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// Every constructor calls this, including the JNI one, so the paints exist before the
        /// first draw. Assigning State here goes through the setter and also invalidates the view.
        /// </summary>
        private void Init()
        {
            okPaint = new Paint();
            okPaint.Color = new global::Android.Graphics.Color(30, 113, 69);

            notOkPaint = new Paint();
            notOkPaint.Color = new global::Android.Graphics.Color(217, 83, 79);

            textPaint = new Paint();
            textPaint.Color = global::Android.Graphics.Color.White;

            State = 0;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            int circleRadius = ConvertToPixel(0.25);
            int circleCenterY = ConvertToPixel(0.5);
            textPaint.TextSize = ConvertToPixel(0.35);
            int lastCircleXPos = 0;

            for (int i = 0; i < NumberOfCircles; i++)
            {
                Paint paint;
                if (State > i)
                {
                    paint = okPaint;
                }
                else
                {
                    paint = notOkPaint;
                }
                // This is the width of one horizontal slot, and circle i is centred in slot i.
                // Example: width 400 with no padding gives slots of 100 and centres at 50, 150,
                // 250 and 350.
                int distFromEachOther = (Width - PaddingLeft - PaddingRight) / NumberOfCircles;
                int circleCenterX = distFromEachOther / 2 + distFromEachOther * i;
                canvas.DrawCircle(circleCenterX, circleCenterY, circleRadius, paint);

                String text = ( i + 1 ).ToString();
                // Only the first character of the label string is drawn. It is shifted left by 0.1
                // of the height, and its baseline sits at 0.6 of the height.
                canvas.DrawText(text, 0, 1, circleCenterX - ConvertToPixel(0.1),  ConvertToPixel(0.6), textPaint);

                // The line is skipped for the first circle while lastCircleXPos is still 0. Each
                // line runs from the previous circle's right edge to the current centre, in the
                // current circle's paint.
                if (lastCircleXPos != 0)
                {
                    canvas.DrawLine(lastCircleXPos, circleCenterY, circleCenterX, circleCenterY, paint);
                }
                lastCircleXPos = circleCenterX + circleRadius;
            }
        }

        /// <summary>
        /// Scales a fraction of the view's height and truncates it to an int. For example, height
        /// 80 and 0.25 give a radius of 20.
        /// </summary>
        private int ConvertToPixel(double pixelValue)
        {
            return (int)(pixelValue * Height);
        }
    }
}
