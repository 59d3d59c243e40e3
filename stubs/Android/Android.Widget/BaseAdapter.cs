// Stands in for Android.Widget.BaseAdapter and Android.Widget.IListAdapter of Xamarin's Mono.Android
// (android.widget.BaseAdapter, ListAdapter): the rows of a list, each view made by the app's GetView when
// the list shows it.
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    [Register("android/widget/ListAdapter")]
    public interface IListAdapter : IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    [Register("android/widget/BaseAdapter", DoNotGenerateAcw = true)]
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }
}
