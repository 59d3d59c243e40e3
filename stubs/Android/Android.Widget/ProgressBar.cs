// Stands in for Android.Widget.ProgressBar of Xamarin's Mono.Android (android.widget.ProgressBar): keeps
// its progress within its maximum, whether it is indeterminate, and the drawable it would spin; it draws
// nothing.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/ProgressBar", DoNotGenerateAcw = true)]
    public class ProgressBar : View
    {
        int max = 100;
        int progress;

        public ProgressBar(Context context)
            : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// A progress bar in the style that the theme attribute names (Android.Resource.Attribute
        /// .ProgressBarStyleLarge …), which the stand-in keeps and does not draw.
        /// </summary>
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs)
        {
        }

        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual bool Indeterminate { get; set; }

        /// <summary>
        /// The drawable of the indeterminate animation; the stand-in's is a plain colour that takes
        /// colour filters and draws nothing.
        /// </summary>
        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable(Color.Transparent);

        public virtual int Max
        {
            get { return max; }
            set
            {
                max = Math.Max(0, value);
                if (progress > max)
                {
                    SetProgress(max, false);
                }
            }
        }

        /// <summary>
        /// The progress, kept between 0 and Max; setting it from code is not the user's doing.
        /// </summary>
        public virtual int Progress
        {
            get { return progress; }
            set { SetProgress(value, false); }
        }

        internal virtual void SetProgress(int value, bool fromUser)
        {
            value = Math.Max(0, Math.Min(max, value));
            if (value == progress)
            {
                return;
            }
            progress = value;
            OnProgressRefresh(fromUser);
        }

        /// <summary>
        /// Called when the progress changed; SeekBar tells its listeners.
        /// </summary>
        internal virtual void OnProgressRefresh(bool fromUser)
        {
        }

        internal override void ApplyAttributes(XmlAttributeSet attrs, ResourceTable resources)
        {
            base.ApplyAttributes(attrs, resources);
            if (attrs.Get("max") != null)
            {
                Max = int.Parse(attrs.Get("max"), System.Globalization.CultureInfo.InvariantCulture);
            }
            if (attrs.Get("progress") != null)
            {
                progress = Math.Max(0, Math.Min(max, int.Parse(attrs.Get("progress"), System.Globalization.CultureInfo.InvariantCulture)));
            }
            if (attrs.Get("indeterminate") != null)
            {
                Indeterminate = attrs.Get("indeterminate") == "true";
            }
        }
    }
}
