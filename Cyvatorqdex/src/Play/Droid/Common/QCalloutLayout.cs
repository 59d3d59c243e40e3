/*
 * Paints a filled isosceles triangle that spans the layout's own drawing rectangle. The height,
 * gravity and margins the caller gives the layout decide where the triangle sits. The triangle
 * size is fixed once per process from the screen density. Initialize sets the fill color, and the
 * placement flag picks whether the tip points down or up.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Play.Droid.Common
{
    /// <summary>
    /// A LinearLayout that draws a triangle underneath as part of its background.
    /// Requires setting the height, gravity, and margins so that the triangle is
    /// positioned under the layout.
    /// </summary>
    public class QCalloutLayout : LinearLayout
    {
        /// <summary>
        /// Read only by OnDraw. Setting it does not invalidate the view, so a new direction appears
        /// on the next redraw.
        /// </summary>
        public bool CalloutWillFitWithinScreenIfPlacedAboveTarget { private get; set; }

        private const int CalloutTriangleBaseSize = 16;
        public static readonly int CalloutTriangleWidth;
        public static readonly int CalloutTriangleHeight;

        Android.Graphics.Color arrowColor;

        /// <summary>
        /// Converts the 16-unit base size to pixels with rounding: at density 1.33, 16 * 1.33 + 0.5
        /// = 21.78, truncated to 21. This runs once per type, so a later density change is not
        /// reflected.
        /// </summary>
        static QCalloutLayout()
        {
            var density = QContext.Device.ScreenDensity;
            CalloutTriangleWidth = (int)(CalloutTriangleBaseSize * density + 0.5);
            CalloutTriangleHeight = (int)(CalloutTriangleBaseSize * density + 0.5);
        }

        public QCalloutLayout(Context context)
            : base(context)
        {
            // ViewGroups skip OnDraw by default; clearing WillNotDraw makes OnDraw run so the
            // triangle is painted.
            SetWillNotDraw(false);
        }

        public QCalloutLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            SetWillNotDraw(false);
        }

        public QCalloutLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            SetWillNotDraw(false);
        }

        public QCalloutLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetWillNotDraw(false);
        }

        protected QCalloutLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Sets the triangle fill color; call it before the view is drawn.
        /// </summary>
        public void Initialize(QColor arrowColor = QColor.White)
        {
            this.arrowColor = arrowColor.ToColor();
        }

        protected override void OnDraw(Canvas canvas)
        {
            using (var path = new Path())
            using (var bounds = new Rect())
            {
                GetDrawingRect(bounds);

                // Above the target, the apex sits at the bottom center and points down; otherwise
                // it sits at the top center and points up. The base extends CalloutTriangleWidth
                // to each side of center, so it is twice that wide.
                if (CalloutWillFitWithinScreenIfPlacedAboveTarget)
                {
                    path.MoveTo(bounds.CenterX(), bounds.Bottom);
                    path.LineTo(bounds.CenterX() + CalloutTriangleWidth, bounds.Top);
                    path.LineTo(bounds.CenterX() - CalloutTriangleWidth, bounds.Top);
                    path.LineTo(bounds.CenterX(), bounds.Bottom);
                }
                else
                {
                    path.MoveTo(bounds.CenterX(), bounds.Top);
                    path.LineTo(bounds.CenterX() + CalloutTriangleWidth, bounds.Bottom);
                    path.LineTo(bounds.CenterX() - CalloutTriangleWidth, bounds.Bottom);
                    path.LineTo(bounds.CenterX(), bounds.Top);
                }

                path.Close();

                using (var paint = new Paint(PaintFlags.AntiAlias))
                {
                    paint.SetStyle(Paint.Style.Fill);
                    paint.Color = arrowColor;

                    canvas.DrawPath(path, paint);
                }
            }
        }
    }
}
