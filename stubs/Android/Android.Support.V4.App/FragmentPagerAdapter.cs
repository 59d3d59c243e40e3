// Stands in for Android.Support.V4.App.FragmentPagerAdapter of the Xamarin Android support library
// (android.support.v4.app.FragmentPagerAdapter): a pager adapter whose pages are fragments, one per
// position, kept by the fragment manager under the pager's id and the position. A page out of the
// pager's reach is detached (its view destroyed) and attached again when it comes back.
using System;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;

namespace Android.Support.V4.App
{
    [Register("android/support/v4/app/FragmentPagerAdapter", DoNotGenerateAcw = true)]
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        readonly FragmentManager fragmentManager;
        FragmentTransaction currentTransaction;
        Fragment currentPrimaryItem;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            fragmentManager = fm;
        }

        protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The fragment of the page at a position.
        /// </summary>
        public abstract Fragment GetItem(int position);

        public override void StartUpdate(ViewGroup container)
        {
            if (container.Id == Android.Views.View.NoId)
            {
                throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (currentTransaction == null)
            {
                currentTransaction = fragmentManager.BeginTransaction();
            }
            // The tag is built from the position. The support library builds it from
            // GetItemId(position), which subclasses can override and which this stub does not
            // have, so here a page keeps its fragment only while it stays at the same position.
            string name = "android:switcher:" + container.Id + ":" + position;
            Fragment fragment = fragmentManager.FindFragmentByTag(name);
            if (fragment != null)
            {
                currentTransaction.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                currentTransaction.Add(container.Id, fragment, name);
            }
            if (fragment != currentPrimaryItem)
            {
                fragment.SetMenuVisibility(false);
                fragment.UserVisibleHint = false;
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            if (currentTransaction == null)
            {
                currentTransaction = fragmentManager.BeginTransaction();
            }
            currentTransaction.Detach((Fragment) objectValue);
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            Fragment fragment = (Fragment) objectValue;
            if (fragment != currentPrimaryItem)
            {
                if (currentPrimaryItem != null)
                {
                    currentPrimaryItem.SetMenuVisibility(false);
                    currentPrimaryItem.UserVisibleHint = false;
                }
                if (fragment != null)
                {
                    fragment.SetMenuVisibility(true);
                    fragment.UserVisibleHint = true;
                }
                currentPrimaryItem = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (currentTransaction != null)
            {
                currentTransaction.CommitAllowingStateLoss();
                currentTransaction = null;
                fragmentManager.ExecutePendingTransactions();
            }
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue)
        {
            return ((Fragment) objectValue).View == view;
        }
    }
}
