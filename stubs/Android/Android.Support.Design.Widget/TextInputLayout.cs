// Stands in for Android.Support.Design.Widget.TextInputLayout of the Xamarin Android design support
// library (android.support.design.widget.TextInputLayout): the layout that wraps a text field (with its
// floating label, which the stand-in does not draw).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    [Register("android/support/design/widget/TextInputLayout", DoNotGenerateAcw = true)]
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context)
            : this(context, null)
        {
        }

        public TextInputLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
        }

        protected TextInputLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
