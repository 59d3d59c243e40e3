// Stands in for Android.Support.Design.Widget.TabLayout of the Xamarin Android design support library
// (android.support.design.widget.TabLayout): a row of tabs. Set up with a ViewPager, it has one tab per
// page of the pager's adapter, selects the tab of the pager's current page, and turns the pager to the
// page of a selected tab. Each tab is a view (holding its custom view) that the host can tap to select
// it; the listeners hear of the selection.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    [Register("android/support/design/widget/TabLayout", DoNotGenerateAcw = true)]
    public class TabLayout : FrameLayout
    {
        readonly List<Tab> tabs = new List<Tab>();
        readonly LinearLayout strip;
        Tab selectedTab;
        IOnTabSelectedListener selectedListener;
        ViewPager viewPager;

        public TabLayout(Context context)
            : base(context)
        {
            strip = new LinearLayout(context);
            AddView(strip);
        }

        public TabLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            strip = new LinearLayout(context);
            AddView(strip);
        }

        public int TabCount
        {
            get { return tabs.Count; }
        }

        /// <summary>
        /// The position of the selected tab, or -1.
        /// </summary>
        public int SelectedTabPosition
        {
            get { return selectedTab != null ? selectedTab.Position : -1; }
        }

        public Tab GetTabAt(int index)
        {
            return index >= 0 && index < tabs.Count ? tabs[index] : null;
        }

        /// <summary>
        /// The listener of tab selections, in place of the one set before.
        /// </summary>
        public void SetOnTabSelectedListener(IOnTabSelectedListener listener)
        {
            selectedListener = listener;
        }

        /// <summary>
        /// Makes one tab per page of the pager's adapter and keeps the tabs and the pager's current
        /// page together.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            this.viewPager = viewPager;
            foreach (Tab tab in tabs)
            {
                strip.RemoveView(tab.TabView);
            }
            tabs.Clear();
            selectedTab = null;
            if (viewPager == null)
            {
                return;
            }
            viewPager.AddOnPageChangeListener(new PageChangeListener(this));
            PagerAdapter adapter = viewPager.Adapter;
            if (adapter == null)
            {
                return;
            }
            for (int position = 0; position < adapter.Count; position++)
            {
                Tab tab = new Tab(this, position);
                tabs.Add(tab);
                strip.AddView(tab.TabView);
            }
            if (tabs.Count > 0)
            {
                SelectTab(tabs[Math.Min(viewPager.CurrentItem, tabs.Count - 1)]);
            }
        }

        void SelectTab(Tab tab)
        {
            if (tab == selectedTab)
            {
                if (tab != null && selectedListener != null)
                {
                    selectedListener.OnTabReselected(tab);
                }
                return;
            }
            Tab previous = selectedTab;
            selectedTab = tab;
            if (previous != null && selectedListener != null)
            {
                selectedListener.OnTabUnselected(previous);
            }
            if (tab != null)
            {
                if (selectedListener != null)
                {
                    selectedListener.OnTabSelected(tab);
                }
                if (viewPager != null)
                {
                    viewPager.CurrentItem = tab.Position;
                }
            }
        }

        sealed class PageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            readonly TabLayout tabLayout;

            public PageChangeListener(TabLayout tabLayout)
            {
                this.tabLayout = tabLayout;
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public void OnPageSelected(int position)
            {
                if (tabLayout.SelectedTabPosition != position && position < tabLayout.TabCount)
                {
                    tabLayout.SelectTab(tabLayout.GetTabAt(position));
                }
            }

            public void OnPageScrollStateChanged(int state)
            {
            }
        }

        /// <summary>
        /// One tab; its view shows the custom view set on it.
        /// </summary>
        [Register("android/support/design/widget/TabLayout$Tab", DoNotGenerateAcw = true)]
        public sealed class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent, int position)
            {
                Position = position;
                TabView = new LinearLayout(parent.Context);
                TabView.Click += (sender, e) => parent.SelectTab(this);
            }

            public int Position { get; }

            internal LinearLayout TabView { get; }

            public Tab SetCustomView(Android.Views.View view)
            {
                TabView.RemoveAllViews();
                if (view != null)
                {
                    TabView.AddView(view);
                }
                return this;
            }
        }

        [Register("android/support/design/widget/TabLayout$OnTabSelectedListener", DoNotGenerateAcw = true)]
        public interface IOnTabSelectedListener : IJavaObject
        {
            void OnTabSelected(Tab tab);

            void OnTabUnselected(Tab tab);

            void OnTabReselected(Tab tab);
        }
    }
}
