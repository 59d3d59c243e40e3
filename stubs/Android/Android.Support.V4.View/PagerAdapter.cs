// Stands in for Android.Support.V4.View.PagerAdapter of the Xamarin Android support library
// (android.support.v4.view.PagerAdapter): what gives a ViewPager its pages. The pager asks it for the
// pages around the current one (InstantiateItem), gives back those it no longer keeps (DestroyItem) and
// asks again for the positions of its pages when the adapter says its data changed.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.View
{
    [Register("android/support/v4/view/PagerAdapter", DoNotGenerateAcw = true)]
    public abstract class PagerAdapter : Java.Lang.Object
    {
        /// <summary>
        /// GetItemPosition's answer for a page whose position did not change.
        /// </summary>
        public const int PositionUnchanged = -1;

        /// <summary>
        /// GetItemPosition's answer for a page that is no longer in the adapter.
        /// </summary>
        public const int PositionNone = -2;

        readonly List<Action> observers = new List<Action>();

        protected PagerAdapter()
        {
        }

        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            return InstantiateItem((Android.Views.View) container, position);
        }

        public virtual Java.Lang.Object InstantiateItem(Android.Views.View container, int position)
        {
            throw new NotSupportedException("Required method instantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            DestroyItem((Android.Views.View) container, position, objectValue);
        }

        public virtual void DestroyItem(Android.Views.View container, int position, Java.Lang.Object objectValue)
        {
            throw new NotSupportedException("Required method destroyItem was not overridden");
        }

        public virtual void StartUpdate(ViewGroup container)
        {
        }

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        /// <summary>
        /// The page's new position after a data change, PositionUnchanged or PositionNone.
        /// </summary>
        public virtual int GetItemPosition(Java.Lang.Object objectValue)
        {
            return PositionUnchanged;
        }

        public virtual IParcelable SaveState()
        {
            return null;
        }

        public virtual void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
        {
        }

        /// <summary>
        /// Tells the pagers that show this adapter that its pages changed.
        /// </summary>
        public virtual void NotifyDataSetChanged()
        {
            foreach (Action observer in observers.ToArray())
            {
                observer();
            }
        }

        internal void RegisterObserver(Action observer)
        {
            observers.Add(observer);
        }

        internal void UnregisterObserver(Action observer)
        {
            observers.Remove(observer);
        }
    }
}
