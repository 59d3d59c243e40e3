// Stands in for Android.Widget.TableLayout and Android.Widget.TableRow of Xamarin's Mono.Android
// (android.widget.TableLayout, TableRow): a column of rows, each a row of cells; they keep their column
// settings and their children's layout parameters (a cell's span), and draw nothing.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/TableLayout", DoNotGenerateAcw = true)]
    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context)
            : this(context, null)
        {
        }

        public TableLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        protected TableLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public bool StretchAllColumns { get; set; }

        public bool ShrinkAllColumns { get; set; }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        }

        internal override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            return new LayoutParams(p);
        }

        [Register("android/widget/TableLayout$LayoutParams", DoNotGenerateAcw = true)]
        public new class LayoutParams : LinearLayout.LayoutParams
        {
            /// <summary>
            /// Keeps w as given, whereas Android's TableLayout.LayoutParams always sets the width
            /// to MatchParent.
            /// </summary>
            public LayoutParams(int w, int h)
                : base(w, h)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams p)
                : base(p)
            {
            }
        }
    }

    [Register("android/widget/TableRow", DoNotGenerateAcw = true)]
    public class TableRow : LinearLayout
    {
        public TableRow(Context context)
            : base(context)
        {
        }

        public TableRow(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected TableRow(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            // The width is WrapContent here, whereas Android's TableRow gives MatchParent width,
            // WrapContent height and a span of one by default.
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        internal override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            return new LayoutParams(p);
        }

        /// <summary>
        /// Unlike Android's TableRow.LayoutParams, these have no Column property.
        /// </summary>
        [Register("android/widget/TableRow$LayoutParams", DoNotGenerateAcw = true)]
        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int w, int h)
                : base(w, h)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams p)
                : base(p)
            {
            }

            /// <summary>
            /// The number of columns the cell spans, 1 by default.
            /// </summary>
            public int Span { get; set; } = 1;
        }
    }
}
