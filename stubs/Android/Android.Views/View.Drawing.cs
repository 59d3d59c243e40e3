// Stands in for the drawing part of Android.Views.View of Xamarin's Mono.Android (android.view.View): the
// background drawable, the layer type and the rectangles a view covers are kept; OnDraw is never called
// by the stand-in, which draws nothing.
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public partial class View
    {
        /// <summary>
        /// The background drawable; SetBackgroundColor makes it a ColorDrawable, as on Android.
        /// </summary>
        public Drawable Background { get; set; }

        public virtual LayerType LayerType { get; private set; }

        /// <summary>
        /// The delegate that takes touches of a larger area for a child view.
        /// </summary>
        public TouchDelegate TouchDelegate { get; set; }

        public virtual void SetLayerType(LayerType layerType, Paint paint)
        {
            LayerType = layerType;
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// The view's frame, in its parent's coordinates.
        /// </summary>
        public void GetHitRect(Rect outRect)
        {
            outRect.Left = Left;
            outRect.Top = Top;
            outRect.Right = Right;
            outRect.Bottom = Bottom;
        }

        /// <summary>
        /// The view's own area, from 0, 0 (the stand-in's views scroll only in a ScrollView, which
        /// moves its child).
        /// </summary>
        public void GetDrawingRect(Rect outRect)
        {
            outRect.Left = 0;
            outRect.Top = 0;
            outRect.Right = Width;
            outRect.Bottom = Height;
        }

        /// <summary>
        /// Asks the parents to scroll so that the rectangle (in this view's coordinates) is seen; true
        /// when one of them scrolled.
        /// </summary>
        public bool RequestRectangleOnScreen(Rect rectangle)
        {
            Rect position = new Rect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            bool scrolled = false;
            View child = this;
            while (child.ParentGroup != null)
            {
                ViewGroup parent = child.ParentGroup;
                scrolled |= parent.RequestChildRectangleOnScreen(child, position);
                position.Offset(child.Left, child.Top);
                child = parent;
            }
            return scrolled;
        }
    }
}
