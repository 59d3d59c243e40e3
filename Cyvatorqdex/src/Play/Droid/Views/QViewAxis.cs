/*
 * Renders one chart axis on Android as two native views: a label strip that draws the values of
 * the major gridlines, and a title. The model's dimension decides the layout. An X axis gets
 * labels centered under their ticks and a horizontal single-line title. A Y axis gets labels
 * right-aligned beside their ticks and a title drawn rotated. Show, Hide and Collapse set the
 * visibility of both views and record it, so UpdateProperties can reapply it when the title text
 * changes. QTextPaint caches a line height and a baseline offset, recomputed on every text size
 * change, and both views use them to measure and center text.
 */
namespace Cyvator.qdex.Play.Droid.Views
{
    using Android.Content;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
    using System;
    using Cyvator.qdex.Core;
    using Cyvator.qdex.Core.Models;
    using Cyvator.qdex.Core.Views;
    using Cyvator.qdex.Play.Droid.Activities;
    using static Android.Views.View;

    /// <summary>
    /// Both native views are held in fields so Dispose can release them and Load can rebuild them.
    /// Only the label strip is published through NativeView; the title is reached through
    /// NativeTitle.
    /// </summary>
    public class QViewAxis : QViewAxisBase
    {
        /// <summary>
        /// The cast holds because both title classes derive from TextView. It yields null when no
        /// title was built or after disposal.
        /// </summary>
        public TextView NativeTitle => (TextView)nativeTitle;
        public QNativeGridLabels NativeAxis => nativeAxis;
        public override string EntityName => "Plot";

        private QNativeGridLabels nativeAxis;
        private IQNativeTitle nativeTitle;

        /// <summary>
        /// Last state chosen by Show, Hide or Collapse. Until one of them runs it holds the enum's
        /// default, Visible.
        /// </summary>
        private ViewStates visibility;

        [Unity.InjectionConstructor]
        public QViewAxis(Cyvator.qdex.Core.Bindings.IQAxis model)
            : base(model)
        {
            Initialize();
        }

        /// <summary>
        /// Runs from the constructor, and again from Load once Dispose has nulled the views,
        /// reading the model's current title each time.
        /// </summary>
        private void Initialize()
        {
            // The strip keeps the model and reads its range, type and gridlines at every draw, not
            // once here.
            nativeAxis = new QNativeGridLabels(QAndroidContext.CurrentContext, model);
            NativeView = nativeAxis;
            // A dimension other than X or Y leaves nativeTitle null, so NativeTitle is null too.
            switch (model.Dimension)
            {
                case QAxisDimension.X:
                    nativeTitle = new QNativeTitle(QAndroidContext.CurrentContext)
                    {
                        Text = model.Title,
                    };
                    NativeTitle.TextAlignment = TextAlignment.Center;
                    NativeTitle.Gravity = GravityFlags.CenterHorizontal;
                    break;
                case QAxisDimension.Y:
                    // The Y title paints its own text turned a quarter turn, so it reads along the
                    // vertical axis.
                    nativeTitle = new QNativeRotatedTitle(QAndroidContext.CurrentContext)
                    {
                        Text = model.Title,
                    };
                    NativeTitle.TextAlignment = TextAlignment.Center;
                    NativeTitle.Gravity = GravityFlags.CenterVertical;
                    break;
            }
        }

        /// <summary>
        /// PostInvalidate queues a redraw of the labels and may be called from a non-UI thread. The
        /// null check covers a disposed axis.
        /// </summary>
        public override void Draw(Object sender, EventArgs e)
        {
            NativeAxis?.PostInvalidate();
        }

        public override void Load()
        {
            base.Load();
            // Only a disposed axis has a null strip, so repeated Loads without Dispose keep the
            // existing views.
            if (nativeAxis == null)
            {
                Initialize();
            }
        }

        protected override void Show(Boolean majorGrid)
        {
            visibility = ViewStates.Visible;
            // Without the major grid the labels are Gone, so they take no layout space rather than
            // leaving a blank band.
            NativeAxis.Visibility = majorGrid ? visibility : ViewStates.Gone;
            // An empty title is removed from layout even when the axis is shown.
            NativeTitle.Visibility = String.IsNullOrEmpty(NativeTitle.Text) ? ViewStates.Gone : visibility;
        }

        protected override void Hide(Boolean majorGrid)
        {
            // Invisible keeps the layout space of both views, so surrounding views do not shift.
            visibility = ViewStates.Invisible;
            NativeAxis.Visibility = majorGrid ? visibility : ViewStates.Gone;
            NativeTitle.Visibility = visibility;
        }

        protected override void Collapse()
        {
            // Gone releases the layout space of both views.
            visibility = ViewStates.Gone;
            NativeAxis.Visibility = visibility;
            NativeTitle.Visibility = visibility;
        }

        protected override void UpdateProperties()
        {
            // Skipped after Dispose has released the title.
            if (nativeTitle != null)
            {
                nativeTitle.Text = model.Title;
                // The text may switch between empty and non-empty, so the Show rule is applied
                // again against the stored state.
                NativeTitle.Visibility = String.IsNullOrEmpty(NativeTitle.Text) ? ViewStates.Gone : visibility;
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            // Native views are released only on an explicit dispose of a live axis; a finalizer
            // pass or a repeated call goes straight to the base.
            if (nativeAxis != null)
            {
                if (disposing)
                {
                    if (nativeTitle != null)
                    {
                        // Nulling each field after disposal is what lets Load detect the released
                        // state and rebuild.
                        NativeTitle.Dispose();
                        nativeTitle = null;
                    }

                    if (nativeAxis != null)
                    {
                        NativeAxis.Dispose();
                        nativeAxis = null;
                    }
                }
            }
            base.Dispose(disposing); 
        }

        /// <summary>
        /// Plain horizontal title used for X axes.
        /// </summary>
        private class QNativeTitle : TextView, IQNativeTitle
        {
            public QNativeTitle(Context context) : base(context)
            {
                // Long titles are kept on one line and cut with a trailing ellipsis by TextView
                // itself.
                SetSingleLine(true);
                Ellipsize = TextUtils.TruncateAt.End;
            }
            /// <summary>
            /// Routes the interface's Text to the TextView text.
            /// </summary>
            String IQNativeTitle.Text { get => base.Text; set => base.Text = value; }
        }

        private class QNativeRotatedTitle : TextView, IQNativeTitle
        {
            /// <summary>
            /// Hides TextView.Text with new, so it runs only through this type or the interface. A
            /// write through a TextView reference skips the Invalidate below.
            /// </summary>
            public new String Text
            {
                get => base.Text;
                set
                {
                    // An unchanged value causes no redraw.
                    if (value != base.Text)
                    {
                        base.Text = value;
                        Invalidate();
                    }
                }
            }

            /// <summary>
            /// Degrees passed to Canvas.Rotate. A negative angle turns counterclockwise, so the
            /// text reads from bottom to top.
            /// </summary>
            public Single RotationAngle { get; set; } = -90f;

            /// <summary>
            /// Copies the TextView's default text color and size when the view is created. Later
            /// changes to the TextView's own size or color do not reach it.
            /// </summary>
            private QTextPaint paint;
            /// <summary>
            /// Ratio kept across draws between the cut position finally found and the first
            /// estimate. It scales the next estimate so the search loops run fewer times.
            /// </summary>
            private Single learningFactor;

            public QNativeRotatedTitle(Context context) : base(context)
            {
                learningFactor = 1.0f;
                paint = new QTextPaint()
                {
                    Color = new Color(TextColors.DefaultColor),
                    TextSize = TextSize,
                };
            }

            /// <summary>
            /// Returns text cut so that it plus "..." fits availWidth, measured with paint. Text
            /// that already fits comes back unchanged.
            /// </summary>
            private String EllipsizeText(String text, TextPaint paint, Single availWidth)
            {
                var original = text;                        //Save the original in the case of resize.
                var measure = paint.MeasureText(text);      //Size of this text for paint settings

                if (availWidth < measure)
                {
                    const String ellipsize = "...";
                    var ellipsizeWidth = paint.MeasureText(ellipsize);
                    // Once availWidth < measure, the second test implies the first. Either way not
                    // even the ellipsis fits, so nothing is drawn.
                    if (availWidth < ellipsizeWidth || measure < ellipsizeWidth)
                    {
                        return String.Empty;        //Text does not fit the size requested so don't draw anything
                    }
                    else if (measure == ellipsizeWidth)
                    {
                        return ellipsize;           //Same size so just return the ellipsize without text
                    }

                    // Estimates the cut in proportion to the width. Example: availWidth 100, a
                    // 20-character text measuring 200 and an ellipsis measuring 20 give 100*20/180
                    // = 11. The earlier returns leave measure above ellipsizeWidth here, so the
                    // divisor is positive.
                    var index = (Int32)((availWidth * text.Length) / (measure - ellipsizeWidth));
                    var fupper = index * learningFactor;

                    var i = (Int32)fupper;
                    // Clamping to Length - 1 keeps Substring in range and always drops at least
                    // one character.
                    if (i >= original.Length)
                    {
                        i = original.Length - 1;            // Check if string can hold indexed portion
                    }

                    var learned = i;
                    // learned records the scaled first guess, so a later comparison shows whether
                    // the loops moved it.
                    text = (text.Substring(0, i) + ellipsize);
                    measure = paint.MeasureText(text);

                    if (availWidth < measure) // Start in the middle and go to 0
                    {
                        // Removes one character at a time until the text fits or i reaches 0. The
                        // decrement happens before the width test, so i can end one below the
                        // length of the kept text.
                        while (((i -= 1) > 0) && availWidth < measure)
                        {
                            text = (original.Substring(0, i) + ellipsize);
                            measure = paint.MeasureText(text);
                        }
                    }
                    else
                    {
                        var previous = text; //Store different text version
                        // Adds characters while the text still fits. previous holds the last
                        // candidate seen before the one that stopped the loop.
                        while (((i += 1) < original.Length) && availWidth > measure)
                        {
                            previous = text; //Update Previous
                            text = (original.Substring(0, i) + ellipsize);
                            measure = paint.MeasureText(text);
                        }
                        text = previous; //Draw the previous
                    }

                    if (i != learned && index != 0) //Only Perform Learning when the length changed && Index is not 0
                    {
                        // Example: a first estimate of 11 that settles at 9 gives about 0.82, so
                        // the next call with similar widths starts near 9. The index check avoids
                        // dividing by zero.
                        learningFactor = (Single)i / (Single)index;
                    }
                }
                return text;
            }

            /// <summary>
            /// The canvas is rotated about its center, so the view's height becomes the width
            /// available to the text.
            /// </summary>
            protected override void OnDraw(Canvas canvas)
            {
                canvas.Save();
                var x = canvas.Width / 2.0f;
                var y = canvas.Height / 2.0f;
                canvas.Rotate(RotationAngle, x, y);
                var title = EllipsizeText(Text, paint, canvas.Height);
                // The paint uses QTextPaint's default center alignment, so x is the text's
                // midpoint. The offset puts the glyphs' middle, not the baseline, on the center
                // line.
                canvas.DrawText(title, x, paint.OffsetVerticalCenterLine(y), paint);
                canvas.Restore();
            }

            /// <summary>
            /// The width is one text line, because the text runs vertically. The height is whatever
            /// the parent offers.
            /// </summary>
            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                int width;

                switch (MeasureSpec.GetMode(widthMeasureSpec))
                {
                    case MeasureSpecMode.AtMost:
                        width = MeasureSpec.GetSize(widthMeasureSpec);
                        // Under an upper bound, the view asks for no more than one line height.
                        if (width > paint.LineHeight)
                        {
                            width = paint.LineHeight;
                        }
                        break;

                    case MeasureSpecMode.Exactly:
                        width = MeasureSpec.GetSize(widthMeasureSpec);
                        break;

                    case MeasureSpecMode.Unspecified:
                    default:
                        width = paint.LineHeight;
                        break;
                }
                var height = MeasureSpec.GetSize(heightMeasureSpec);
                SetMeasuredDimension(width, height);
            }
        }

        /// <summary>
        /// Custom view that draws only the labels of the major gridlines, spaced so that no label
        /// overlaps another or the scale note.
        /// </summary>
        public class QNativeGridLabels : View
        {
            private const String Times10 = "x10";
            private const String Ten = "10";

            public Int32 LineHeight => paint.LineHeight;

            /// <summary>
            /// The binding is cast with as, so a model that does not implement IQModelAxis leaves
            /// this field null.
            /// </summary>
            private Cyvator.qdex.Core.Models.IQModelAxis model;
            private QTextPaint paint;
            private QTextPaint superscriptPaint;
            private Single superscriptOffset;
            /// <summary>
            /// Reused buffers that CopyMajor fills on every draw, with the count returned by ref,
            /// so drawing allocates no arrays.
            /// </summary>
            private Single[] majorGridPositions;
            private Single[] minorGridPositions;
            private Int32 numMajorGridPositions;
            private Int32 numMinorGridPositions;
            /// <summary>
            /// Reused to receive text bounds in OnDraw.
            /// </summary>
            private Rect bounds;

            public QNativeGridLabels(Context context, Cyvator.qdex.Core.Bindings.IQAxis model)
                : base(context)
            {
                this.model = model as Cyvator.qdex.Core.Models.IQModelAxis;
                majorGridPositions = new Single[16];
                minorGridPositions = new Single[64];
                numMajorGridPositions = 0;
                numMinorGridPositions = 0;
                bounds = new Rect();
                paint = new QTextPaint()
                {
                    Color = Color.Black,
                    TextSize = 12.0f * context.Resources.DisplayMetrics.Density
                };
                superscriptPaint = new QTextPaint()
                {
                    Color = Color.Black,
                    TextSize = 0.75f * paint.TextSize,
                    TextAlign = Paint.Align.Left
                };
                // The superscript is drawn 0.4 of its own size above the main baseline.
                superscriptOffset = 0.4f * superscriptPaint.TextSize;
                switch (model.Dimension)
                {
                    case QAxisDimension.X:
                        paint.TextAlign = Paint.Align.Center;
                        break;

                    case QAxisDimension.Y:
                        paint.TextAlign = Paint.Align.Right;
                        break;
                }
            }

            /// <summary>
            /// Computes the scale note and label format from the model's current range and type on
            /// every draw.
            /// </summary>
            protected override void OnDraw(Canvas canvas)
            {
                base.OnDraw(canvas);

                Single x;
                Single y;
                Single v;

                var minValue = model.Min;
                var maxValue = model.Max;
                var minExponent = Math.Floor(Math.Log10(minValue));
                var maxExponent = Math.Ceiling(Math.Log10(maxValue));

                var dimension = model.Dimension;
                model.Gridlines.CopyMajor(majorGridPositions, ref numMajorGridPositions);

                var range = maxValue - minValue;
                // For a linear axis, a nonzero exponent is factored out of every label and shown
                // once as a "x10" note with that exponent as a superscript. A logarithmic axis
                // always shows "10" with a superscript "x", and its labels are exponents.
                var engExp = QViewAxisBase.GetCommonEngineeringExponent(minValue, maxValue);
                var factor = 0.0;
                var nextMinPosition = 0.0f;
                var nextMaxPosition = 0.0f;

                switch (dimension)
                {
                    case QAxisDimension.X:
                        // One baseline for every label, vertically centered in the strip.
                        y = paint.OffsetVerticalCenterLine(canvas.Height / 2.0f);
                        nextMinPosition = Single.MinValue;
                        nextMaxPosition = canvas.Width;

                        // The note is drawn at the right end, exponent first, and the labels must
                        // then end before it (nextMaxPosition).
                        if (engExp != 0 || model.Type == QAxisType.Logarithmic)
                        {
                            var align = paint.TextAlign;
                            paint.TextAlign = Paint.Align.Left;
                            var exp = model.Type == QAxisType.Logarithmic ? "x" : $"{engExp}";
                            var expWidth = superscriptPaint.MeasureText(exp);
                            // The superscript is drawn flush with the right edge first, then "x10"
                            // or "10" to its left, with left alignment set so x is the start of
                            // each string.
                            x = canvas.Width - expWidth;
                            canvas.DrawText(exp, x, (y - superscriptOffset), superscriptPaint);
                            var mul10 = model.Type == QAxisType.Logarithmic ? Ten : Times10;  // But only if non-zero
                            expWidth = paint.MeasureText(mul10);
                            x -= expWidth;
                            canvas.DrawText(mul10, x, y, paint);
                            nextMaxPosition = x;
                            paint.TextAlign = align;
                        }

                        if (model.Type != QAxisType.Logarithmic)
                        {
                            // Example: engExp 3 gives a factor of 0.001, so a gridline at 2500 is
                            // labeled 2.5 beside the "x10" note with superscript 3.
                            factor = Math.Pow(10.0, (-engExp));
                        }

                        for (int i = 0; i < numMajorGridPositions; ++i)
                        {
                            Double position = majorGridPositions[i];
                            if (position >= minValue && position <= maxValue)
                            {
                                if (model.Type == QAxisType.Logarithmic)
                                {
                                    // Example: min 1, max 1000 and a gridline at 10 give x =
                                    // Width/3. The label becomes log10 of the position, here 1.
                                    x = (Single)(canvas.Width * (Math.Log10(position / minValue) / Math.Log10(maxValue / minValue)));
                                    position = Math.Log10(position);
                                }
                                else
                                {
                                    // Example: min 0, max 10 and a 500-pixel strip put a gridline
                                    // at 2.5 at x = 125.
                                    x = (Single)(canvas.Width * ((position - minValue) / range));
                                    // Rounding to three decimals removes floating noise from the
                                    // scaling before the G4 format.
                                    position = Math.Round(position * factor, 3);
                                }
                                var label = position.ToString("G4");
                                var labelWidth = paint.MeasureText(label);
                                var minPosition = (x - labelWidth / 2.0f);
                                var maxPosition = (x + labelWidth / 2.0f);

                                // A label is drawn only if it starts right of the last drawn
                                // label's end and ends left of the note. Otherwise it is skipped,
                                // and later labels are still tested.
                                if (minPosition > nextMinPosition && maxPosition < nextMaxPosition)
                                {
                                    canvas.DrawText(label, x, y, paint);
                                    nextMinPosition = maxPosition;
                                }
                            }
                        }
                        break;

                    case QAxisDimension.Y:
                        // Labels are right-aligned and end the width of one "." short of the
                        // strip's right edge.
                        x = canvas.Width - paint.MeasureText(".");
                        // The vertical axis runs top-down in screen terms. nextMinPosition is
                        // the lowest y still free, and nextMaxPosition is the bottom of the note
                        // at the top.
                        nextMinPosition = Single.MaxValue;
                        nextMaxPosition = Single.MinValue;

                        if (engExp != 0 || model.Type == QAxisType.Logarithmic)
                        {
                            var align = paint.TextAlign;
                            paint.TextAlign = Paint.Align.Left;
                            var mul10 = model.Type == QAxisType.Logarithmic ? Ten : Times10;
                            paint.GetTextBounds(mul10, 0, mul10.Length, bounds);
                            // The note's baseline sits a quarter of the text height below its top,
                            // so it stays inside the strip.
                            y = bounds.Height() * 1.25f;
                            canvas.DrawText(mul10, 0, y, paint);
                            var exp = model.Type == QAxisType.Logarithmic ? "x" : $"{engExp}";
                            // The superscript starts one pixel past the measured width of "10" or
                            // "x10".
                            canvas.DrawText(exp, (1 + bounds.Width()), y - superscriptOffset, superscriptPaint);
                            // Ascent is negative, so this value lies below the note's baseline.
                            nextMaxPosition = y - paint.Ascent();
                            paint.TextAlign = align;
                        }

                        if (model.Type != QAxisType.Logarithmic)
                        {
                            factor = Math.Pow(10.0, (-engExp));
                        }

                        for (int i = 0; i < numMajorGridPositions; ++i)
                        {
                            Double position = majorGridPositions[i];
                            if (position >= minValue && position <= maxValue)
                            {
                                if (model.Type == QAxisType.Logarithmic)
                                {
                                    // The maximum maps to the top, y = 0, and the minimum to the
                                    // bottom, on a log10 scale. The result is offset so the label
                                    // centers on its tick.
                                    y = paint.OffsetVerticalCenterLine((Single)
                                        (canvas.Height * (Math.Log10(maxValue / position) / Math.Log10(maxValue / minValue))));
                                    position = Math.Log10(position);
                                }
                                else
                                {
                                    // Linear counterpart: example, min 0, max 10 and a 400-pixel
                                    // strip put a gridline at 2.5 at y = 300 before the centering
                                    // offset.
                                    y = paint.OffsetVerticalCenterLine((Single)
                                        (canvas.Height * ((maxValue - position) / range)));
                                    position = Math.Round(position * factor, 3);
                                }
                                var label = position.ToString("G4");
                                // A label is drawn only below the note and above the last drawn
                                // label's reserved line.
                                if (y < nextMinPosition && y > nextMaxPosition)
                                {
                                    canvas.DrawText(label, x, y, paint);
                                    // Reserves one line height above the drawn label, so the next
                                    // label needs at least that much space.
                                    nextMinPosition = y - paint.LineHeight;
                                }
                            }
                        }
                        break;
                }
            }

            protected override void OnMeasure(Int32 widthMeasureSpec, Int32 heightMeasureSpec)
            {
                var width = MeasureSpec.GetSize(widthMeasureSpec);
                var height = MeasureSpec.GetSize(heightMeasureSpec);
                switch (model.Dimension)
                {
                    case QAxisDimension.X:
                        height = paint.LineHeight;
                        break;

                    case QAxisDimension.Y:
                        // A Y strip is as wide as the measured text "-0.000."; an X strip is one
                        // line tall. The other dimension keeps the size the parent offered.
                        width = (Int32)Math.Ceiling(paint.MeasureText("-0.000."));   //Widest string (monospace font)
                        break;
                }
                SetMeasuredDimension(width, height);
            }
        }

        /// <summary>
        /// Text paint that keeps LineHeight and the centering offset in step with its text size.
        /// </summary>
        private class QTextPaint : TextPaint
        {
            public override float TextSize
            {
                get { return base.TextSize; }
                set
                {
                    // Every size change, including one in an object initializer, recomputes the
                    // metrics. Before any size is set, both cached values are 0.
                    base.TextSize = value;
                    ComputeFontMetrics();
                }
            }

            public Int32 LineHeight => lineHeight;

            private Int32 lineHeight;
            private Single verticalOffset;

            /// <summary>
            /// Defaults to linear text and anti-aliasing, with center alignment set by the other
            /// constructor.
            /// </summary>
            public QTextPaint() : this(PaintFlags.LinearText | PaintFlags.AntiAlias) { }

            public QTextPaint(PaintFlags flags): base(flags)
            {
                TextAlign = Paint.Align.Center;
            }

            public Single OffsetVerticalCenterLine(Single y)
            {
                // Example: an ascent of -20 gives an offset of -8, so y 50 becomes baseline 58 and
                // the glyphs sit centered on 50.
                return (y - verticalOffset);
            }

            private void ComputeFontMetrics()
            {
                var metrics = GetFontMetrics();
                verticalOffset = 0.4f * metrics.Ascent;
                // Rounded up to whole pixels, so a line from top to bottom is never clipped.
                lineHeight = (Int32)Math.Ceiling(metrics.Bottom - metrics.Top);
            }
        }
    }
}
