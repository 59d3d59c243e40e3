// Stands in for Android.Widget.CompoundButton of Xamarin's Mono.Android (android.widget.CompoundButton):
// a button with a checked state; a click toggles it, and a change raises CheckedChange.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    [Register("android/widget/CompoundButton", DoNotGenerateAcw = true)]
    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context)
            : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                // Android skips the listener when the state changes again from inside a listener
                // call; this stub raises CheckedChange for each nested change too.
                EventHandler<CheckedChangeEventArgs> handler = CheckedChange;
                if (handler != null)
                {
                    handler(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>
        /// Toggles, then calls the click handlers, as Android's does.
        /// </summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override void ApplyAttributes(XmlAttributeSet attrs, ResourceTable resources)
        {
            base.ApplyAttributes(attrs, resources);
            if (attrs.Get("checked") != null)
            {
                isChecked = attrs.Get("checked") == "true";
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }
}
