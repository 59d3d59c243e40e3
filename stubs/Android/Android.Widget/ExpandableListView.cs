// Stands in for Android.Widget.ExpandableListView of Xamarin's Mono.Android
// (android.widget.ExpandableListView): a list of groups, each followed by its children while expanded.
// As on Android, the rows are made through the adapter on the next layout pass after the adapter is set
// or a group is expanded (here the next turn of the UI loop), each row reusing the view it had before;
// a tap on a selectable child row raises ChildClick.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/ExpandableListView", DoNotGenerateAcw = true)]
    public class ExpandableListView : ViewGroup
    {
        readonly HashSet<int> expandedGroups = new HashSet<int>();
        readonly Dictionary<long, View> rowViews = new Dictionary<long, View>();
        readonly HashSet<View> childRows = new HashSet<View>();
        IExpandableListAdapter adapter;
        bool layoutPosted;

        public ExpandableListView(Context context)
            : base(context)
        {
        }

        public ExpandableListView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ExpandableListView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<ChildClickEventArgs> ChildClick;

        /// <summary>
        /// The drawable beside a group that shows whether it is expanded; kept only.
        /// </summary>
        internal Drawable GroupIndicator { get; private set; }

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            this.adapter = adapter;
            expandedGroups.Clear();
            rowViews.Clear();
            childRows.Clear();
            RemoveAllViews();
            PostLayout();
        }

        public void SetGroupIndicator(Drawable groupIndicator)
        {
            GroupIndicator = groupIndicator;
        }

        /// <summary>
        /// Expands the group; true when it was collapsed.
        /// </summary>
        public bool ExpandGroup(int groupPosition)
        {
            if (!expandedGroups.Add(groupPosition))
            {
                return false;
            }
            PostLayout();
            return true;
        }

        void PostLayout()
        {
            if (layoutPosted)
            {
                return;
            }
            layoutPosted = true;
            Post(LayoutRows);
        }

        /// <summary>
        /// Makes the rows afresh: each group, and the children of an expanded group.
        /// </summary>
        void LayoutRows()
        {
            layoutPosted = false;
            RemoveAllViews();
            if (adapter == null)
            {
                return;
            }
            Dictionary<long, View> previous = new Dictionary<long, View>(rowViews);
            rowViews.Clear();
            for (int group = 0; group < adapter.GroupCount; group++)
            {
                long groupKey = RowKey(group, -1);
                View groupView;
                previous.TryGetValue(groupKey, out groupView);
                groupView = adapter.GetGroupView(group, expandedGroups.Contains(group), groupView, this);
                AddRow(groupKey, groupView, group, -1);
                if (!expandedGroups.Contains(group))
                {
                    continue;
                }
                int count = adapter.GetChildrenCount(group);
                for (int child = 0; child < count; child++)
                {
                    long childKey = RowKey(group, child);
                    View childView;
                    previous.TryGetValue(childKey, out childView);
                    childView = adapter.GetChildView(group, child, child == count - 1, childView, this);
                    AddRow(childKey, childView, group, child);
                }
            }
        }

        void AddRow(long key, View row, int group, int child)
        {
            if (row == null)
            {
                return;
            }
            if (child >= 0 && childRows.Add(row))
            {
                row.Click += (sender, e) => PerformChildClick(row, group, child);
            }
            rowViews[key] = row;
            if (row.ParentGroup != null)
            {
                row.ParentGroup.RemoveView(row);
            }
            AddView(row);
        }

        static long RowKey(int group, int child)
        {
            return ((long) group << 32) | (uint) (child + 1);
        }

        /// <summary>
        /// A tap on a child row: ChildClick is raised when the adapter says the child can be selected.
        /// </summary>
        bool PerformChildClick(View row, int group, int child)
        {
            if (adapter == null || !adapter.IsChildSelectable(group, child))
            {
                return false;
            }
            ChildClickEventArgs args = new ChildClickEventArgs(false, row, group, child);
            EventHandler<ChildClickEventArgs> handler = ChildClick;
            if (handler != null)
            {
                handler(this, args);
            }
            return args.Handled;
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, View clickedView, int groupPosition, int childPosition)
            {
                Handled = handled;
                ClickedView = clickedView;
                GroupPosition = groupPosition;
                ChildPosition = childPosition;
            }

            public bool Handled { get; set; }

            public View ClickedView { get; }

            public int GroupPosition { get; }

            public int ChildPosition { get; }
        }
    }
}
