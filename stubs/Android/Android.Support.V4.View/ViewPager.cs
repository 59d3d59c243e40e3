// Stands in for Android.Support.V4.View.ViewPager of the Xamarin Android support library
// (android.support.v4.view.ViewPager): a view that pages through what its adapter gives. On its layout
// pass (queued on the UI loop, as a layout request is) it asks the adapter for the current page and the
// pages within OffscreenPageLimit of it, and gives back the others; changing the current page tells the
// page-change listeners and handlers, and a page change made from code settles (Settling, then Idle on
// the next turn of the loop) as a smooth scroll does. The host swipes by setting CurrentItem.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    [Register("android/support/v4/view/ViewPager", DoNotGenerateAcw = true)]
    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        /// <summary>
        /// This stub never sets this state, as it takes no touch input; the support library reports
        /// Dragging while the user drags a page.
        /// </summary>
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        const int DefaultOffscreenPages = 1;

        readonly List<ItemInfo> items = new List<ItemInfo>();
        readonly List<IOnPageChangeListener> pageChangeListeners = new List<IOnPageChangeListener>();
        PagerAdapter adapter;
        int currentItem;
        int offscreenPageLimit = DefaultOffscreenPages;
        int scrollState = ScrollStateIdle;
        bool firstLayout = true;

        public ViewPager(Context context)
            : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        public PagerAdapter Adapter
        {
            get { return adapter; }
            set
            {
                if (adapter != null)
                {
                    adapter.UnregisterObserver(DataSetChanged);
                    adapter.StartUpdate(this);
                    foreach (ItemInfo item in items)
                    {
                        adapter.DestroyItem(this, item.Position, item.Object);
                    }
                    adapter.FinishUpdate(this);
                    items.Clear();
                    RemoveAllViews();
                    currentItem = 0;
                }
                adapter = value;
                if (adapter != null)
                {
                    adapter.RegisterObserver(DataSetChanged);
                    // The support library sets its first-layout flag again when an adapter is set,
                    // and populates at once if a layout had already happened. This stub keeps
                    // firstLayout as it was and always queues the pass, so a CurrentItem set right
                    // after a new adapter scrolls smoothly here.
                    RequestPopulate();
                }
            }
        }

        public int CurrentItem
        {
            get { return currentItem; }
            set { SetCurrentItemInternal(value, !firstLayout, false); }
        }

        /// <summary>
        /// How many pages on each side of the current one the pager keeps; at least one.
        /// </summary>
        public int OffscreenPageLimit
        {
            get { return offscreenPageLimit; }
            set
            {
                int limit = Math.Max(DefaultOffscreenPages, value);
                if (limit != offscreenPageLimit)
                {
                    offscreenPageLimit = limit;
                    RequestPopulate();
                }
            }
        }

        /// <summary>
        /// PageMargin is only stored: nothing in this stub reads it. The support library spaces the
        /// pages by it and adjusts the scroll position when it changes.
        /// </summary>
        public int PageMargin { get; set; }

        /// <summary>
        /// The view of the current page, as the adapter tells it apart, or null.
        /// </summary>
        internal Android.Views.View CurrentPageView
        {
            get
            {
                ItemInfo current = items.FirstOrDefault(item => item.Position == currentItem);
                if (current == null)
                {
                    return null;
                }
                for (int i = 0; i < ChildCount; i++)
                {
                    if (adapter.IsViewFromObject(GetChildAt(i), current.Object))
                    {
                        return GetChildAt(i);
                    }
                }
                return null;
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            pageChangeListeners.Add(listener);
        }

        void SetCurrentItemInternal(int item, bool smoothScroll, bool always)
        {
            if (adapter == null || adapter.Count <= 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            if (!always && currentItem == item && items.Count != 0)
            {
                return;
            }
            bool dispatchSelected = currentItem != item;
            currentItem = item;
            if (firstLayout)
            {
                if (dispatchSelected)
                {
                    DispatchOnPageSelected(item);
                }
                RequestPopulate();
                return;
            }
            Populate();
            if (dispatchSelected)
            {
                DispatchOnPageSelected(item);
            }
            if (smoothScroll)
            {
                SetScrollState(ScrollStateSettling);
                Looper.MainLooper.Enqueue(() => SetScrollState(ScrollStateIdle), 0);
            }
        }

        /// <summary>
        /// Queues a layout pass of the pager on the UI loop.
        /// </summary>
        void RequestPopulate()
        {
            PostLayoutPass(() =>
            {
                firstLayout = false;
                Populate();
            });
        }

        /// <summary>
        /// Makes the pages within reach of the current one and gives back the others, in Android's
        /// order: the current page first, then those before it, then those after it.
        /// </summary>
        void Populate()
        {
            if (adapter == null)
            {
                return;
            }
            // The support library throws IllegalStateException when the adapter's count has
            // changed without NotifyDataSetChanged; this stub takes the new count as it is.
            int count = adapter.Count;
            adapter.StartUpdate(this);
            if (count > 0)
            {
                currentItem = Math.Max(0, Math.Min(currentItem, count - 1));
                int start = Math.Max(0, currentItem - offscreenPageLimit);
                int end = Math.Min(count - 1, currentItem + offscreenPageLimit);
                foreach (ItemInfo item in items.ToArray())
                {
                    if (item.Position < start || item.Position > end)
                    {
                        items.Remove(item);
                        adapter.DestroyItem(this, item.Position, item.Object);
                    }
                }
                AddItem(currentItem);
                for (int position = currentItem - 1; position >= start; position--)
                {
                    AddItem(position);
                }
                for (int position = currentItem + 1; position <= end; position++)
                {
                    AddItem(position);
                }
                items.Sort((a, b) => a.Position.CompareTo(b.Position));
            }
            ItemInfo current = items.FirstOrDefault(item => item.Position == currentItem);
            adapter.SetPrimaryItem(this, currentItem, current != null ? current.Object : null);
            adapter.FinishUpdate(this);
        }

        void AddItem(int position)
        {
            if (items.Any(item => item.Position == position))
            {
                return;
            }
            items.Add(new ItemInfo(adapter.InstantiateItem(this, position), position));
        }

        /// <summary>
        /// The adapter's data changed: pages it no longer has are given back, moved ones take their
        /// new positions, and the pager lays out again.
        /// </summary>
        void DataSetChanged()
        {
            bool needPopulate = items.Count < offscreenPageLimit * 2 + 1 && items.Count < adapter.Count;
            int newCurrentItem = currentItem;
            bool updating = false;
            foreach (ItemInfo item in items.ToArray())
            {
                int newPosition = adapter.GetItemPosition(item.Object);
                if (newPosition == PagerAdapter.PositionUnchanged)
                {
                    continue;
                }
                if (newPosition == PagerAdapter.PositionNone)
                {
                    items.Remove(item);
                    if (!updating)
                    {
                        adapter.StartUpdate(this);
                        updating = true;
                    }
                    adapter.DestroyItem(this, item.Position, item.Object);
                    needPopulate = true;
                    if (currentItem == item.Position)
                    {
                        newCurrentItem = Math.Max(0, Math.Min(currentItem, adapter.Count - 1));
                    }
                    continue;
                }
                if (item.Position != newPosition)
                {
                    if (item.Position == currentItem)
                    {
                        newCurrentItem = newPosition;
                    }
                    item.Position = newPosition;
                    needPopulate = true;
                }
            }
            if (updating)
            {
                adapter.FinishUpdate(this);
            }
            items.Sort((a, b) => a.Position.CompareTo(b.Position));
            if (needPopulate)
            {
                if (firstLayout)
                {
                    currentItem = newCurrentItem;
                    RequestPopulate();
                }
                else
                {
                    SetCurrentItemInternal(newCurrentItem, false, true);
                }
            }
        }

        void DispatchOnPageSelected(int position)
        {
            foreach (IOnPageChangeListener listener in pageChangeListeners.ToArray())
            {
                listener.OnPageSelected(position);
            }
            EventHandler<PageSelectedEventArgs> handler = PageSelected;
            if (handler != null)
            {
                handler(this, new PageSelectedEventArgs(position));
            }
        }

        void SetScrollState(int newState)
        {
            if (scrollState == newState)
            {
                return;
            }
            scrollState = newState;
            foreach (IOnPageChangeListener listener in pageChangeListeners.ToArray())
            {
                listener.OnPageScrollStateChanged(newState);
            }
            EventHandler<PageScrollStateChangedEventArgs> handler = PageScrollStateChanged;
            if (handler != null)
            {
                handler(this, new PageScrollStateChangedEventArgs(newState));
            }
        }

        sealed class ItemInfo
        {
            public ItemInfo(Java.Lang.Object obj, int position)
            {
                Object = obj;
                Position = position;
            }

            public Java.Lang.Object Object { get; }

            public int Position { get; set; }
        }

        [Register("android/support/v4/view/ViewPager$OnPageChangeListener", DoNotGenerateAcw = true)]
        public interface IOnPageChangeListener : IJavaObject
        {
            /// <summary>
            /// This stub never calls OnPageScrolled; the support library calls it as the pages
            /// scroll, including during a smooth scroll.
            /// </summary>
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);

            void OnPageScrollStateChanged(int state);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state)
            {
                State = state;
            }

            public int State { get; }
        }
    }
}
