// Stands in for Android.Widget.ImageView of Xamarin's Mono.Android (android.widget.ImageView): keeps the
// drawable it shows (from a bitmap, a drawable or a resource), its scale type and image matrix; it draws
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
    [Register("android/widget/ImageView", DoNotGenerateAcw = true)]
    public class ImageView : View
    {
        Matrix imageMatrix = new Matrix();

        public ImageView(Context context)
            : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The drawable shown, or null.
        /// </summary>
        public Drawable Drawable { get; private set; }

        /// <summary>
        /// The resource set with SetImageResource, or 0.
        /// </summary>
        internal int ImageResource { get; private set; }

        /// <summary>
        /// How the image fits, FitCenter unless SetScaleType says otherwise.
        /// </summary>
        internal ScaleType ImageScaleType { get; private set; } = ScaleType.FitCenter;

        /// <summary>
        /// The value set with SetAdjustViewBounds.
        /// </summary>
        internal bool AdjustViewBounds { get; private set; }

        /// <summary>
        /// A copy of the matrix given, as Android keeps it.
        /// </summary>
        public Matrix ImageMatrix
        {
            get { return imageMatrix; }
            set
            {
                Matrix copy = new Matrix();
                if (value != null)
                {
                    copy.Set(value);
                }
                imageMatrix = copy;
            }
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            ImageResource = 0;
            Drawable = drawable;
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            SetImageDrawable(bm != null ? new BitmapDrawable(null, bm) : null);
        }

        /// <summary>
        /// Shows the drawable resource; one the app lacks leaves the view empty, as Android does (it
        /// only logs it).
        /// </summary>
        public virtual void SetImageResource(int resId)
        {
            Drawable drawable;
            try
            {
                drawable = Context.Resources.GetDrawable(resId, Context.Theme);
            }
            catch (Resources.NotFoundException)
            {
                drawable = null;
            }
            Drawable = drawable;
            ImageResource = resId;
        }

        public void SetScaleType(ScaleType scaleType)
        {
            if (scaleType == null)
            {
                throw new ArgumentNullException(nameof(scaleType));
            }
            ImageScaleType = scaleType;
        }

        public void SetAdjustViewBounds(bool adjustViewBounds)
        {
            AdjustViewBounds = adjustViewBounds;
        }

        /// <summary>
        /// How the image fits the view (Android's ImageView.ScaleType).
        /// </summary>
        [Register("android/widget/ImageView$ScaleType", DoNotGenerateAcw = true)]
        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType Matrix = new ScaleType("MATRIX");
            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");

            readonly string name;

            ScaleType(string name)
            {
                this.name = name;
            }

            public override string ToString()
            {
                return name;
            }
        }
    }
}
