// Stands in for Android.Widget.FrameLayout of Xamarin's Mono.Android (android.widget.FrameLayout): a
// view group that stacks its children, each filling it unless its layout parameters say otherwise.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/FrameLayout", DoNotGenerateAcw = true)]
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Whether gone children count when measuring; kept only.
        /// </summary>
        public bool MeasureAllChildren { get; set; }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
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

        /// <summary>
        /// Unlike Android's FrameLayout.LayoutParams, these have no Gravity property.
        /// </summary>
        [Register("android/widget/FrameLayout$LayoutParams", DoNotGenerateAcw = true)]
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source)
                : base(source)
            {
            }

            public LayoutParams(MarginLayoutParams source)
                : base(source)
            {
            }
        }
    }
}
