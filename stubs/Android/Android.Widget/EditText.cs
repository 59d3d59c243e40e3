// Stands in for Android.Widget.EditText of Xamarin's Mono.Android (android.widget.EditText): a TextView
// the host types into.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    [Register("android/widget/EditText", DoNotGenerateAcw = true)]
    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Puts the cursor before the character at the index.
        /// </summary>
        public void SetSelection(int index)
        {
            SetSelectionRange(index, index);
        }
    }
}
