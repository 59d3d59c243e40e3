// Stands in for Android.Widget.RadioButton of Xamarin's Mono.Android (android.widget.RadioButton): a
// compound button that a tap checks and never unchecks; its group unchecks the others.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    [Register("android/widget/RadioButton", DoNotGenerateAcw = true)]
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context)
            : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
            {
                base.Toggle();
            }
        }
    }
}
