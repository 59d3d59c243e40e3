// Stands in for Android.Widget.ScrollView of Xamarin's Mono.Android (android.widget.ScrollView): a frame
// that holds one child and scrolls it vertically. It keeps its scroll position; scrolling to a point or
// to bring a child's rectangle into view moves it as Android's does, at once (nothing is animated).
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/ScrollView", DoNotGenerateAcw = true)]
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context)
            : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public bool FillViewport { get; set; }

        /// <summary>
        /// How far the content is scrolled down, in pixels.
        /// </summary>
        internal int ScrollY { get; private set; }

        internal int ScrollX { get; private set; }

        public override void AddView(View child, int index)
        {
            if (ChildCount > 0)
            {
                throw new InvalidOperationException("ScrollView can host only one direct child");
            }
            base.AddView(child, index);
        }

        /// <summary>
        /// Scrolls to the point, kept within the content's height as Android keeps it.
        /// </summary>
        public void SmoothScrollTo(int x, int y)
        {
            View child = GetChildAt(0);
            if (child == null)
            {
                return;
            }
            int range = Math.Max(0, child.Height - (Height - PaddingTop - PaddingBottom));
            ScrollY = Math.Max(0, Math.Min(y, range));
            ScrollX = x;
        }

        /// <summary>
        /// Scrolls the least that shows the rectangle of the child, as Android's ScrollView does.
        /// </summary>
        internal override bool RequestChildRectangleOnScreen(View child, Rect rectangle)
        {
            int top = rectangle.Top + child.Top;
            int bottom = rectangle.Bottom + child.Top;
            int screenTop = ScrollY;
            int screenBottom = ScrollY + Height;
            int delta = 0;
            if (bottom > screenBottom && top > screenTop)
            {
                delta = Math.Min(bottom - screenBottom, top - screenTop);
            }
            else if (top < screenTop && bottom < screenBottom)
            {
                delta = Math.Max(top - screenTop, bottom - screenBottom);
            }
            if (delta == 0)
            {
                return false;
            }
            SmoothScrollTo(ScrollX, ScrollY + delta);
            return true;
        }
    }
}
