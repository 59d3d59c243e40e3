// Stands in for Android.Views.ViewGroup of Xamarin's Mono.Android (android.view.ViewGroup): a view that
// holds child views, the nodes of the view tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    [Register("android/view/ViewGroup", DoNotGenerateAcw = true)]
    public abstract partial class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context)
            : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public int ChildCount
        {
            get { return children.Count; }
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }
            if (child.ParentGroup != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            if (child.LayoutParameters == null)
            {
                child.LayoutParameters = GenerateDefaultLayoutParams();
            }
            else if (!CheckLayoutParams(child.LayoutParameters))
            {
                child.LayoutParameters = GenerateLayoutParams(child.LayoutParameters);
            }
            child.ParentGroup = this;
            // Android throws IndexOutOfBoundsException for an index past the child count; this
            // stub appends the child instead.
            if (index < 0 || index > children.Count)
            {
                children.Add(child);
            }
            else
            {
                children.Insert(index, child);
            }
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child, -1);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.ParentGroup = null;
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (View child in children)
            {
                child.ParentGroup = null;
            }
            children.Clear();
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The layout parameters that a child element's layout_width and layout_height give, of this
        /// group's kind (made by GenerateLayoutParams).
        /// </summary>
        internal LayoutParams GenerateLayoutParams(XmlAttributeSet attrs)
        {
            return GenerateLayoutParams(new LayoutParams(Dimension(attrs.Get("layout_width")), Dimension(attrs.Get("layout_height"))));
        }

        internal static int Dimension(string value)
        {
            // Android's generateLayoutParams throws when layout_width or layout_height is missing;
            // this stub treats a missing value as wrap_content.
            if (value == null || value == "wrap_content")
            {
                return LayoutParams.WrapContent;
            }
            if (value == "match_parent" || value == "fill_parent")
            {
                return LayoutParams.MatchParent;
            }
            // Android converts dp and sp to pixels by screen density and resolves @dimen
            // references. This stub strips the unit letters and truncates, so "16dp" gives 16 and
            // "12.5sp" gives 12. A reference or any other unit fails to parse and gives
            // wrap_content.
            string number = value.TrimEnd('d', 'p', 'i', 's', 'x');
            float size;
            if (float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out size))
            {
                return (int) size;
            }
            return LayoutParams.WrapContent;
        }

        [Register("android/view/ViewGroup$LayoutParams", DoNotGenerateAcw = true)]
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
                : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }
}
