// Stands in for the measuring and layout part of Android.Views.View of Xamarin's Mono.Android
// (android.view.View): Measure runs the view's OnMeasure with Android's measure specs, Layout keeps the
// view's frame, runs OnLayout and tells the layout-change listeners, as on Android. Nothing is drawn:
// Invalidate only asks for a redraw that never comes.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Views
{
    public partial class View
    {
        /// <summary>
        /// Android's bits of a measured size: the size itself, and the "too small" state above it.
        /// </summary>
        const int MeasuredSizeMask = 0x00ffffff;
        const int MeasuredStateMask = unchecked((int) 0xff000000);
        const int MeasuredHeightStateShift = 16;
        const int MeasuredStateTooSmall = 0x01000000;

        int measuredWidth;
        int measuredHeight;
        int left;
        int top;
        int right;
        int bottom;
        List<IOnLayoutChangeListener> layoutChangeListeners;

        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        public int Width
        {
            get { return right - left; }
        }

        public int Height
        {
            get { return bottom - top; }
        }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int MeasuredWidth
        {
            get { return measuredWidth & MeasuredSizeMask; }
        }

        public int MeasuredHeight
        {
            get { return measuredHeight & MeasuredSizeMask; }
        }

        public int MeasuredWidthAndState
        {
            get { return measuredWidth; }
        }

        public int MeasuredHeightAndState
        {
            get { return measuredHeight; }
        }

        /// <summary>
        /// The width's state bits, and the height's shifted down beside them.
        /// </summary>
        public int MeasuredState
        {
            get { return (measuredWidth & MeasuredStateMask) | ((measuredHeight >> MeasuredHeightStateShift) & (MeasuredStateMask >> MeasuredHeightStateShift)); }
        }

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Padding by start and end; the stand-in's layout runs left to right, so start is left.
        /// </summary>
        public virtual void SetPaddingRelative(int start, int top, int end, int bottom)
        {
            SetPadding(start, top, end, bottom);
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>
        /// Android's default: the size the spec gives, or nothing when it leaves the size open.
        /// </summary>
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        static int GetDefaultSize(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost:
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(measureSpec);
            }
            return size;
        }

        public static int CombineMeasuredStates(int curState, int newState)
        {
            return curState | newState;
        }

        /// <summary>
        /// The size a view wants, within what the spec allows; with the "too small" state when the
        /// spec's most is less than it wants.
        /// </summary>
        public static int ResolveSizeAndState(int size, int measureSpec, int childMeasuredState)
        {
            int specSize = MeasureSpec.GetSize(measureSpec);
            int result;
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost:
                    result = specSize < size ? specSize | MeasuredStateTooSmall : size;
                    break;
                case MeasureSpecMode.Exactly:
                    result = specSize;
                    break;
                default:
                    result = size;
                    break;
            }
            return result | (childMeasuredState & MeasuredStateMask);
        }

        /// <summary>
        /// Gives the view its frame, relative to its parent; OnLayout runs, and the layout-change
        /// listeners hear of it when the frame moved.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldLeft = left;
            int oldTop = top;
            int oldRight = right;
            int oldBottom = bottom;
            bool changed = SetFrame(l, t, r, b);
            OnLayout(changed, l, t, r, b);
            if (layoutChangeListeners != null)
            {
                foreach (IOnLayoutChangeListener listener in layoutChangeListeners.ToArray())
                {
                    listener.OnLayoutChange(this, l, t, r, b, oldLeft, oldTop, oldRight, oldBottom);
                }
            }
        }

        /// <summary>
        /// Keeps the frame; true when it moved. A change of size goes to OnSizeChanged, as on Android.
        /// </summary>
        protected virtual bool SetFrame(int left, int top, int right, int bottom)
        {
            if (this.left == left && this.top == top && this.right == right && this.bottom == bottom)
            {
                return false;
            }
            int oldWidth = Width;
            int oldHeight = Height;
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
            if (Width != oldWidth || Height != oldHeight)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
            return true;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// Asks for a layout pass of the tree, which the stand-in runs only when the host measures and
        /// lays out a view.
        /// </summary>
        public virtual void RequestLayout()
        {
            if (ParentGroup != null)
            {
                ParentGroup.RequestLayout();
            }
        }

        public virtual void Invalidate()
        {
        }

        public void PostInvalidate()
        {
            Post(Invalidate);
        }

        public virtual float GetX()
        {
            return left;
        }

        /// <summary>
        /// The view's top-left corner in its window: its frame's corner added up through its parents.
        /// </summary>
        public void GetLocationInWindow(int[] location)
        {
            if (location == null || location.Length < 2)
            {
                throw new ArgumentException("outLocation must be an array of two integers");
            }
            int x = 0;
            int y = 0;
            for (View view = this; view != null; view = view.ParentGroup)
            {
                x += view.left;
                y += view.top;
            }
            location[0] = x;
            location[1] = y;
        }

        public void AddOnLayoutChangeListener(IOnLayoutChangeListener listener)
        {
            if (layoutChangeListeners == null)
            {
                layoutChangeListeners = new List<IOnLayoutChangeListener>();
            }
            if (!layoutChangeListeners.Contains(listener))
            {
                layoutChangeListeners.Add(listener);
            }
        }

        public void RemoveOnLayoutChangeListener(IOnLayoutChangeListener listener)
        {
            if (layoutChangeListeners != null)
            {
                layoutChangeListeners.Remove(listener);
            }
        }

        [Register("android/view/View$OnLayoutChangeListener")]
        public interface IOnLayoutChangeListener : IJavaObject
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        /// <summary>
        /// A measure spec packs a size and a mode (MeasureSpecMode) in one int, as on Android.
        /// </summary>
        public static class MeasureSpec
        {
            const int ModeMask = unchecked((int) 0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int) mode & ModeMask);
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode) (measureSpec & ModeMask);
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }
        }
    }
}
