// Stands in for Android.Widget.CheckBox of Xamarin's Mono.Android (android.widget.CheckBox): a compound
// button with a check box, whose drawable resource it keeps.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    [Register("android/widget/CheckBox", DoNotGenerateAcw = true)]
    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context)
            : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The drawable resource of the box, set with SetButtonDrawable, or 0.
        /// </summary>
        internal int ButtonDrawableResource { get; private set; }

        public void SetButtonDrawable(int resId)
        {
            ButtonDrawableResource = resId;
        }
    }
}
