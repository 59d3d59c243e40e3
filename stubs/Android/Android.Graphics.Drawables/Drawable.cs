// Stands in for Android.Graphics.Drawables.Drawable of Xamarin's Mono.Android
// (android.graphics.drawable.Drawable): something that can be drawn, with its bounds, its natural size and
// a colour filter. It keeps them; nothing is drawn.
using Android.Graphics;
using Android.Runtime;

namespace Android.Graphics.Drawables
{
    [Register("android/graphics/drawable/Drawable", DoNotGenerateAcw = true)]
    public abstract class Drawable : Java.Lang.Object
    {
        Color? colorFilter;
        PorterDuff.Mode colorFilterMode;

        protected Drawable()
        {
            Bounds = new Rect();
        }

        /// <summary>
        /// Where the drawable is drawn, in its view's coordinates.
        /// </summary>
        public Rect Bounds { get; private set; }

        /// <summary>
        /// The drawable's natural width, or -1 when it has none (a colour fills any size).
        /// </summary>
        public virtual int IntrinsicWidth
        {
            get { return -1; }
        }

        public virtual int IntrinsicHeight
        {
            get { return -1; }
        }

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds = new Rect(left, top, right, bottom);
        }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            colorFilter = color;
            colorFilterMode = mode;
        }

        /// <summary>
        /// The state that drawables made from this one share, or null (Android's default).
        /// </summary>
        public virtual ConstantState GetConstantState()
        {
            return null;
        }

        [Register("android/graphics/drawable/Drawable$ConstantState", DoNotGenerateAcw = true)]
        public abstract class ConstantState : Java.Lang.Object
        {
        }
    }
}
