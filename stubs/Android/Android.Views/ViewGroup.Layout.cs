// Stands in for more of Android.Views.ViewGroup of Xamarin's Mono.Android (android.view.ViewGroup): the
// parent of its children (IViewParent), measuring a child as Android does, finding the focused child,
// the touch and clipping flags it keeps, and the layout passes it queues on the UI loop.
using System;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
    public abstract partial class ViewGroup : IViewParent
    {
        /// <summary>
        /// True while a child has asked its parents not to take its touch events for themselves.
        /// </summary>
        internal bool DisallowInterceptTouchEvent { get; private set; }

        /// <summary>
        /// The value set with SetClipChildren; Android's default is true.
        /// </summary>
        internal bool ClipChildren { get; private set; } = true;

        /// <summary>
        /// True while a layout pass queued with PostLayoutPass has not run yet.
        /// </summary>
        bool layoutPassPosted;

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowInterceptTouchEvent = disallowIntercept;
            if (ParentGroup != null)
            {
                ParentGroup.RequestDisallowInterceptTouchEvent(disallowIntercept);
            }
        }

        /// <summary>
        /// Queues a layout pass on the UI loop, as a layout request is; asking again before it runs
        /// queues nothing more.
        /// </summary>
        internal void PostLayoutPass(Action layoutPass)
        {
            if (layoutPassPosted)
            {
                return;
            }
            layoutPassPosted = true;
            Looper.MainLooper.Enqueue(() =>
            {
                layoutPassPosted = false;
                layoutPass();
            }, 0);
        }

        public void SetClipChildren(bool clipChildren)
        {
            ClipChildren = clipChildren;
        }

        public virtual bool ShouldDelayChildPressedState()
        {
            return true;
        }

        public int IndexOfChild(View child)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) == child)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A child asks to have a rectangle (in its coordinates) seen; a plain group does not scroll.
        /// </summary>
        internal virtual bool RequestChildRectangleOnScreen(View child, Android.Graphics.Rect rectangle)
        {
            return false;
        }

        public override View FindFocus()
        {
            if (IsFocused)
            {
                return this;
            }
            for (int i = 0; i < ChildCount; i++)
            {
                View focused = GetChildAt(i).FindFocus();
                if (focused != null)
                {
                    return focused;
                }
            }
            return null;
        }

        /// <summary>
        /// The layout parameters a child added without any gets: Android's default wraps the content.
        /// </summary>
        internal virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>
        /// Whether a child's layout parameters are of this group's kind; those that are not are
        /// converted with GenerateLayoutParams when the child is added.
        /// </summary>
        internal virtual bool CheckLayoutParams(LayoutParams p)
        {
            return p != null;
        }

        internal virtual LayoutParams GenerateLayoutParams(LayoutParams p)
        {
            return p;
        }

        /// <summary>
        /// Measures a child with the specs that this group's specs, its padding and the child's layout
        /// size give.
        /// </summary>
        protected virtual void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
        {
            LayoutParams lp = child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
                GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
        }

        /// <summary>
        /// Android's rule for the spec of a child: an exact size stays exact, MatchParent takes the
        /// room left, WrapContent takes at most the room left.
        /// </summary>
        static int GetChildMeasureSpec(int spec, int padding, int childDimension)
        {
            MeasureSpecMode specMode = MeasureSpec.GetMode(spec);
            int size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
            if (childDimension >= 0)
            {
                return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
            }
            if (childDimension == LayoutParams.MatchParent)
            {
                return MeasureSpec.MakeMeasureSpec(specMode == MeasureSpecMode.Unspecified ? 0 : size, specMode);
            }
            return MeasureSpec.MakeMeasureSpec(specMode == MeasureSpecMode.Unspecified ? 0 : size, specMode == MeasureSpecMode.Unspecified ? MeasureSpecMode.Unspecified : MeasureSpecMode.AtMost);
        }

        /// <summary>
        /// Layout parameters with margins around the child.
        /// </summary>
        [Register("android/view/ViewGroup$MarginLayoutParams", DoNotGenerateAcw = true)]
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source)
                : base(source)
            {
            }

            public MarginLayoutParams(MarginLayoutParams source)
                : base(source)
            {
                SetMargins(source.LeftMargin, source.TopMargin, source.RightMargin, source.BottomMargin);
            }

            internal int LeftMargin { get; private set; }

            internal int TopMargin { get; private set; }

            internal int RightMargin { get; private set; }

            internal int BottomMargin { get; private set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
