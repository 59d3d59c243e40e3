// Stands in for Android.Widget.LinearLayout of Xamarin's Mono.Android (android.widget.LinearLayout): a
// view group that lines its children up in a row or a column; a child in a column fills its width unless
// its layout parameters say otherwise.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/LinearLayout", DoNotGenerateAcw = true)]
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// Unlike Android, defStyleAttr here, and defStyleRes in the next constructor, are ignored:
        /// no default style attributes are applied.
        /// </summary>
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs)
        {
        }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// The vertical part of the gravity that places the children, set with SetVerticalGravity.
        /// </summary>
        internal GravityFlags VerticalGravity { get; private set; }

        /// <summary>
        /// Keeps the value exactly as given and requests no layout, whereas Android keeps only its
        /// vertical bits, merges them into the gravity and lays the children out again.
        /// </summary>
        public void SetVerticalGravity(GravityFlags verticalGravity)
        {
            VerticalGravity = verticalGravity;
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            if (Orientation == Orientation.Vertical)
            {
                return new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            }
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        internal override bool CheckLayoutParams(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
        {
            MarginLayoutParams margins = p as MarginLayoutParams;
            return margins != null ? new LayoutParams(margins) : new LayoutParams(p);
        }

        internal override void ApplyAttributes(XmlAttributeSet attrs, ResourceTable resources)
        {
            base.ApplyAttributes(attrs, resources);
            if (attrs.Get("orientation") == "vertical")
            {
                Orientation = Orientation.Vertical;
            }
        }

        /// <summary>
        /// Unlike Android's LinearLayout.LayoutParams, these have no Weight or Gravity.
        /// </summary>
        [Register("android/widget/LinearLayout$LayoutParams", DoNotGenerateAcw = true)]
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams p)
                : base(p)
            {
            }

            public LayoutParams(MarginLayoutParams source)
                : base(source)
            {
            }
        }
    }
}
