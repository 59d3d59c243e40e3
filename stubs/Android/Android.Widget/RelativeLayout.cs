// Stands in for Android.Widget.RelativeLayout of Xamarin's Mono.Android (android.widget.RelativeLayout): a
// view group that places each child by the rules of its layout parameters (beside, below, aligned with the
// parent …), with Android's rule numbers (LayoutRules). The rules are kept; nothing is drawn.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/RelativeLayout", DoNotGenerateAcw = true)]
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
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

        [Register("android/widget/RelativeLayout$LayoutParams", DoNotGenerateAcw = true)]
        public new class LayoutParams : MarginLayoutParams
        {
            /// <summary>
            /// Android's RelativeLayout.TRUE, the subject of a rule about the parent.
            /// </summary>
            const int True = -1;

            /// <summary>
            /// Android's number of rules (RelativeLayout.VERB_COUNT).
            /// </summary>
            const int VerbCount = 22;

            readonly int[] rules = new int[VerbCount];

            public LayoutParams(int w, int h)
                : base(w, h)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source)
                : base(source)
            {
            }

            /// <summary>
            /// The subject of each rule (an anchor view's id, True, or 0 for none), by rule number.
            /// </summary>
            internal int[] Rules
            {
                get { return rules; }
            }

            public void AddRule(LayoutRules verb)
            {
                rules[(int) verb] = True;
            }

            public void AddRule(LayoutRules verb, int subject)
            {
                rules[(int) verb] = subject;
            }
        }
    }

    /// <summary>
    /// The rules of RelativeLayout.LayoutParams, with Android's values.
    /// </summary>
    public enum LayoutRules
    {
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }
}
