// Stands in for Android.Widget.LinearLayout of Xamarin's Mono.Android (android.widget.LinearLayout): a
// view group that lines its children up in a row or a column.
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

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Orientation Orientation { get; set; }

        internal override void ApplyAttributes(XmlAttributeSet attrs, ResourceTable resources)
        {
            base.ApplyAttributes(attrs, resources);
            if (attrs.Get("orientation") == "vertical")
            {
                Orientation = Orientation.Vertical;
            }
        }
    }
}
