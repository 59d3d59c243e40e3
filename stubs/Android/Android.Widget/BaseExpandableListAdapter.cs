// Stands in for Android.Widget.BaseExpandableListAdapter and Android.Widget.IExpandableListAdapter of
// Xamarin's Mono.Android (android.widget.BaseExpandableListAdapter, ExpandableListAdapter): the groups of
// an expandable list and their children, each row's view made by the app's GetGroupView and GetChildView
// when the list shows it.
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Android's ExpandableListAdapter also declares IsEmpty, AreAllItemsEnabled, the combined ids,
    /// the group expand and collapse callbacks and observer registration; this interface leaves
    /// them out.
    /// </summary>
    [Register("android/widget/ExpandableListAdapter")]
    public interface IExpandableListAdapter : IJavaObject
    {
        int GroupCount { get; }

        bool HasStableIds { get; }

        int GetChildrenCount(int groupPosition);

        Java.Lang.Object GetGroup(int groupPosition);

        Java.Lang.Object GetChild(int groupPosition, int childPosition);

        long GetGroupId(int groupPosition);

        long GetChildId(int groupPosition, int childPosition);

        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        bool IsChildSelectable(int groupPosition, int childPosition);
    }

    /// <summary>
    /// Android's class also gives NotifyDataSetChanged, data set observers and the combined ids;
    /// this stub holds only the abstract members.
    /// </summary>
    [Register("android/widget/BaseExpandableListAdapter", DoNotGenerateAcw = true)]
    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        protected BaseExpandableListAdapter()
        {
        }

        protected BaseExpandableListAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract int GroupCount { get; }

        public abstract bool HasStableIds { get; }

        public abstract int GetChildrenCount(int groupPosition);

        public abstract Java.Lang.Object GetGroup(int groupPosition);

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

        public abstract long GetGroupId(int groupPosition);

        public abstract long GetChildId(int groupPosition, int childPosition);

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
    }
}
