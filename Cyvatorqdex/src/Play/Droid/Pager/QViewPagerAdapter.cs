/*
 * Supplies a view pager with one fragment per visible document page, tracking fragments and their
 * saved states by page number instead of pager position, so state follows a page when hidden pages
 * shift positions. InstantiateItem and DestroyItem add and remove fragments in one shared
 * transaction that FinishUpdate commits. A fragment's OnCreateView builds the page view and raises
 * OnPageCreated, which queues that view in activePages and starts a 500 ms one-shot timer. When
 * the timer fires, HandleDeferredLoading runs on the UI thread and loads queued pages the pager
 * reports as active. It then records them as weak references in loadedPages and retries any
 * pending scroll request. Style changes insert or remove pages from the visible list, and
 * SaveState/RestoreState persist fragments and states under prefixed keys.
 */
using System;
using System.Collections.Generic;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.OS;
using Android.Widget;
using Android.Views;
using System.Linq;
using Cyvator.qdex.Play.Droid.Views;
using Cyvator.qdex.Play.Droid.Activities;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Core.Timing;
using Cyvator.qdex.Core.Style;
using System.Collections.ObjectModel;
using Cyvator.qdex.Core.Pager;
using Cyvator.qdex.Core;
using Android.Content.Res;

namespace Cyvator.qdex.Play.Droid.Pager
{
    /// <summary>
    /// The adapter for the pager used to display document pages.
    /// </summary>
    public class QViewPagerAdapter : PagerAdapter
    {
        /// <summary>
        /// Fragment that represents a single page.
        /// </summary>
        public class QPageFragment : Fragment
        {
            /// <summary>
            /// One-based document page number, read back from the fragment arguments in OnCreate;
            /// OnCreateView indexes the document's pages with PageNumber - 1.
            /// </summary>
            public int PageNumber { get; private set; }

            /// <summary>
            /// Set by OnCreateView and cleared in OnDestroyView; it stays null when the page could
            /// not be created, which the adapter relies on when deciding what to queue.
            /// </summary>
            public QViewPage PageView { get; private set; }

            /// <summary>
            /// The method called when a page is going to be destroyed.
            /// </summary>
            public event EventHandler OnPageDisposing;

            /// <summary>
            /// The method called when the page object has been created.
            /// </summary>
            public event EventHandler OnPageCreated;

            /// <summary>
            /// Creates an instance of the fragment to represent the page having the specified page number. 
            /// </summary>
            /// <param name="pageNumber">The page number.</param>
            /// <returns>Instance of the fragment.</returns>
            public static QPageFragment NewInstance(int pageNumber)
            {
                // The page number travels in the arguments Bundle under "PageNumber" so it is
                // still available when Android recreates the fragment and OnCreate reads it back.
                var fragment = new QPageFragment();
                var args = new Bundle();
                args.PutInt("PageNumber", pageNumber);
                fragment.Arguments = args;
                return fragment;
            }

            /// <summary>
            /// Android recreates fragments through a public parameterless constructor, so the page
            /// number must come from the arguments and not from constructor parameters.
            /// </summary>
            public QPageFragment() : base() { }

            /// <summary>
            /// Xamarin uses this JNI handle constructor when it creates a managed peer for an
            /// existing Java fragment object.
            /// </summary>
            public QPageFragment(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // With no arguments the fragment falls back to page 1.
                PageNumber = (Arguments != null) ? Arguments.GetInt("PageNumber") : 1;
            }

            public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                try
                {
                    var timer = new QComputationTime();
                    timer.Tic();
                    // The hosting context is cast to QDocumentReadingActivity; a different host
                    // makes the cast throw, which the catch below absorbs, so the fragment ends up
                    // showing the "failed to load page" text.
                    var pages = ((QDocumentReadingActivity)Context)?.Document?.Pages;
                    // Valid page numbers run from 1 to the document page count; for example, page
                    // 5 of a 4-page document returns an error TextView instead of a page.
                    if (pages == null || PageNumber <= 0 || PageNumber > pages.Count)
                    {
                        return new TextView(this.Activity) { Text = "Error: no page found for page number " + PageNumber.ToString() };
                    }
                    // Indexes the document's full page list by page number, not the adapter's
                    // filtered list of visible pages.
                    PageView = QViewFactory.CreateView<QViewPage>(pages[PageNumber - 1]);
                    timer.Toc();
                    if (PageView == null)
                    {
                        return new TextView(this.Activity) { Text = "Error: unable to create views for page " + PageNumber.ToString() };
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are reported and logged but not rethrown; control falls through
                    // to the check below, which turns a missing view into an error TextView.
                    QException.Alert(e);
                    QLog.DebugException(this, e);
                }
                // Also rejects a page whose native view is not an Android View, because the value
                // returned from OnCreateView must be one.
                if (PageView == null || !(PageView.NativeView is Android.Views.View))
                {
                    return new TextView(this.Activity) { Text = "Error: failed to load page " + PageNumber.ToString() };
                }
                // OnPageCreated is raised only on the success path, so the adapter queues only
                // pages that have a real native view.
                OnPageCreated?.Invoke(this, null);
                return (Android.Views.View)PageView.NativeView;
            }

            public override void OnDestroyView()
            {
                base.OnDestroyView();
                // OnPageDisposing is raised before Unload, so the adapter removes this view from
                // its queue and its loaded-page map before the view is torn down.
                OnPageDisposing?.Invoke(this, null);
                if (PageView != null)
                {
                    var timer = new QComputationTime();
                    timer.Tic();
                    PageView.Unload();
                    timer.Toc();
                    QLog.Write(this, $"-------- Page view {PageNumber} is being destroyed. Unload() took {timer.GetComputationTimeMS()} milliseconds.");
                }
                PageView = null;
                // Dropping the subscribers here means a later reuse of this instance would need
                // the adapter to attach its handlers again, as InstantiateItem and RestoreState
                // do.
                OnPageCreated = null;
                OnPageDisposing = null;
                Dispose();
            }

            public override void OnSaveInstanceState(Bundle outState)
            {
                base.OnSaveInstanceState(outState);
                outState.PutInt("PageNumber", PageNumber);
            }

            public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
            {
                base.OnConfigurationChanged(newConfig);
                if (PageView != null)
                {
                    // Orientation or size changes make the page recompute its children's widths; a
                    // fragment whose page failed to build skips this.
                    PageView.UpdateChildrenWidths();
                }
            }
        }

        private FragmentManager fragmentManager;
        /// <summary>
        /// One transaction is shared by all InstantiateItem and DestroyItem calls in an update pass
        /// and is committed and cleared in FinishUpdate.
        /// </summary>
        private FragmentTransaction currentTransaction;
        /// <summary>
        /// Saved fragment states keyed by page number, written when a fragment is destroyed and
        /// applied when that page number is instantiated again.
        /// </summary>
        private Dictionary<int, Fragment.SavedState> savedStates;
        /// <summary>
        /// Live fragments keyed by page number; InstantiateItem returns an existing entry instead
        /// of creating a second fragment for the same page.
        /// </summary>
        private Dictionary<int, QPageFragment> fragments;
        /// <summary>
        /// The fragment the pager last marked as primary; its menu and user-visible flags are
        /// switched on while all others are off.
        /// </summary>
        private Fragment currentFragment;

        /// <summary>
        /// Pager positions are indexes into this list, and GetPageIndex maps a page number back to
        /// a position.
        /// </summary>
        private QPageList pages; //This list will only include pages that are visible. 

        private Dictionary<int, IQViewPage> activePages; //Collection of pages (and their fragments) which are created and are ready to be loaded. 
                                                         //Pages are added to this list by the tab-fragment/page fragment
                                                         //Pages are removed from this list by "The loadDelayTimer.OnTimerExpired" event handler. 

        private Dictionary<int, WeakReference<IQViewPage>> loadedPages; //This list contains all the pages which are loaded and ready to be used.
                                                      
        /// <summary>
        /// One-shot 500 ms timer that triggers deferred loading; it is started when a page is
        /// created or the pager becomes idle, and stopped while the pager is moving.
        /// </summary>
        private QTimer loadDelayTimer;
        /// <summary>
        /// Position of the active page, or -1 before any page has been made active.
        /// </summary>
        private int activePageIndex;
        /// <summary>
        /// Lock object guarding loadedPages and the setting of scrollToViewAction.
        /// </summary>
        private object sync;

        /// <summary>
        /// Pending scroll request for a page that was not loaded yet; it is retried after each
        /// deferred page load until it returns true.
        /// </summary>
        private Func<bool> scrollToViewAction;
        public const bool DeferredLoading = true;
        /// <summary>
        /// Cached delegate that LoadDelayHandler posts to the UI thread on every timer expiry.
        /// </summary>
        private Action deferredLoadingAction;
        /// <summary>
        /// Event handler raised when the page is active has changed. 
        /// </summary>
        public event EventHandler<QPageChangedEventArgs> OnPageChanged;

        /// <summary>
        /// Loads every queued page the pager reports as active, marks the current one as active and
        /// records it in loadedPages. Each expiry clears the whole queue, including pages that were
        /// skipped.
        /// </summary>
        private void HandleDeferredLoading()
        {
            if (activePages == null)
                return;
            foreach (var pagePair in activePages)
            {
                // Queue keys are page numbers; a negative position means the page is currently
                // hidden, so it is skipped.
                var pageNumber = pages.GetPageIndex(pagePair.Key); 
                if(pageNumber >= 0)
                {
                    if(QContext.ViewPager!=null && QContext.ViewPager.IsPageActive(pageNumber))
                    {
                        try
                        {
                            var page = pagePair.Value;
                            page.Load();
                            // A page that becomes current before it finishes loading is marked
                            // active here, because ChangeActivePage could not find it in
                            // loadedPages at that time.
                            if (pageNumber == activePageIndex)
                                page.Active = true;

                            lock(sync)
                            {
                                // Only a weak reference is kept, so this map does not keep a page
                                // view alive; GetPage removes entries whose target has been
                                // collected.
                                loadedPages[pagePair.Key] = new WeakReference<IQViewPage>(page);
                            }

                            // The pending scroll is dropped once it reports that its page was
                            // found; otherwise it stays for the next loaded page.
                            if(scrollToViewAction != null && scrollToViewAction())
                                scrollToViewAction = null; 
                        }
                        catch (Exception e)
                        {
                            QException.Alert(e);
                            QLog.DebugException(this, e);
                        }
                    }
                }
            }
            activePages.Clear(); 
        }

        /// <summary>
        /// Handler for the style change event of a single page. Adds/removes the page if its
        /// visiblity is changed.
        /// </summary>
        /// <param name="pageNumber"></param>
        private void PageStyleChanged(int pageNumber)
        {
            // The visible-page list is changed and the pager notified on the UI thread.
            QAndroidContext.CurrentContext.RunOnUiThread(
                () =>
                {
                    // The page is looked up by its one-based page number in the current document,
                    // independent of whether it is visible.
                    var page = QContext.CurrentDocument.Pages[pageNumber - 1];
                    bool changed;
                    if (page.Style.GetStyle(QStyleKey.Visibility, QVisibility.Visible) == QVisibility.Visible)
                        changed = pages.InsertPage(page);
                    else
                        changed = pages.RemovePage(page);

                    // The pager is notified only when InsertPage or RemovePage reports a change;
                    // GetItemPosition then returns PositionNone for removed pages so the pager
                    // drops their fragments.
                    if (changed)
                        this.NotifyDataSetChanged();
                });
        }

        /// <summary>
        /// Constructs the adapter with an initial list of pages.
        /// </summary>
        /// <param name="fm">The fragment manager.</param>
        /// <param name="pages">Initial collection of pages.</param>
        public QViewPagerAdapter(FragmentManager fm, IList<IQModelPage> pages) : base()
        {
            fragmentManager = fm;
            savedStates = new Dictionary<int, Fragment.SavedState>();
            fragments = new Dictionary<int, QPageFragment>();
            sync = new object();
            this.pages = new QPageList();
            // Hidden pages are left out of the visible list but still get a style-change
            // subscription, so a page that later becomes visible can be inserted.
            foreach (var page in pages)
            {
                if (page.Style.GetStyle(QStyleKey.Visibility, QVisibility.Visible) == QVisibility.Visible)
                    this.pages.Add(page);
                // The page number is copied into a local so each lambda captures the number of its
                // own page.
                var pageNumber = page.PageNumber;
                page.OnStyleChanged += () => this.PageStyleChanged(pageNumber);
            }
            activePages = new Dictionary<int, IQViewPage>();
            loadedPages = new Dictionary<int, WeakReference<IQViewPage>>();
            // Starting at -1 ensures the first ChangeActivePage call always counts as a change.
            activePageIndex = -1;
            // Pager state changes control the load timer, so loading waits until scrolling stops.
            QContext.ViewPager.OnPagerStateChanged += HandlePagerStateChanged; 
            deferredLoadingAction = new Action(HandleDeferredLoading); 
            // Non-recurring, so each start produces a single load pass 500 ms later.
            loadDelayTimer = new QTimer { Recurring = false, MillisecondsDueTime = 500 };
            loadDelayTimer.OnTimerExpired += LoadDelayHandler; 
        }

        /// <summary>
        /// This JNI constructor initializes only the collections, the lock object and the index; it
        /// sets up no fragment manager, timer or pager subscription.
        /// </summary>
        public QViewPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.pages = new QPageList();
            savedStates = new Dictionary<int, Fragment.SavedState>();
            fragments = new Dictionary<int, QPageFragment>();
            sync = new object();
            activePages = new Dictionary<int, IQViewPage>();
            loadedPages = new Dictionary<int, WeakReference<IQViewPage>>();
            activePageIndex = -1;
        }

        private void LoadDelayHandler()
        {
            // Page loading touches views, so the timer callback posts the work to the UI thread
            // instead of running it on the timer's thread.
            QAndroidContext.CurrentContext.RunOnUiThread(deferredLoadingAction);
        }

        /// <summary>
        /// Method to obtain the <see cref="IQViewPage"/> represented by the page at the specified index. 
        /// </summary>
        /// <param name="index">The index of the page.</param>
        /// <returns>Instance of <see cref="IQViewPage"/> representing the page.</returns>
        public IQViewPage GetPage(int index)
        {
            // Maps the position to a page number and returns the loaded view if its weak reference
            // is still alive. It returns null for out-of-range positions such as the initial -1,
            // for pages not loaded yet and for collected views, and removes collected entries.
            lock (sync)
            {
                if (loadedPages != null && index >= 0 && index < pages.Count)
                {
                    var pageNumber = pages[index].PageNumber;
                    WeakReference<IQViewPage> weakPageView; 
                    if(loadedPages.TryGetValue(pageNumber, out weakPageView))
                    {
                        IQViewPage pageView;
                        if (weakPageView.TryGetTarget(out pageView))
                            return pageView;
                        else loadedPages.Remove(pageNumber);
                    }
                }
            }
            return null;
        }

        public int GetPageIndex(int pageNumber)
        {
            // Callers in this adapter treat a negative result as a page that is not in the visible
            // list.
            return pages.GetPageIndex(pageNumber);
        }

        public void ChangeActivePage(int index)
        {
            // Deactivates the old page, builds the event arguments from the old index, the new
            // index and the document's total page count, then activates the new page. For example,
            // moving from 2 to 3 deactivates position 2 and activates position 3 if it is loaded;
            // otherwise deferred loading activates it later.
            if (index != activePageIndex)
            {
                if (QContext.CurrentDocument != null)
                {
                    var currentPage = GetPage(activePageIndex);
                    if (currentPage != null)
                        currentPage.Active = false;
                    var args = new QPageChangedEventArgs(activePageIndex, index, QContext.CurrentDocument.Pages.Count);
                    activePageIndex = index;
                    currentPage = GetPage(activePageIndex);
                    if (currentPage != null)
                        currentPage.Active = true;
                    OnPageChanged?.Invoke(this, args);
                }
            }
        }

        /// <summary>
        /// Makes the specified model visible if the model is part of the specified page and that method handles
        /// scrolling the element within its container.
        /// </summary>
        /// <param name="page">The page to search for the model.</param>
        /// <param name="model">The model to scroll into view</param>
        private static void ScrollToView(IQViewPage page, IQBindable model)
        {
            // Finds the native view for the model and asks Android to bring it on screen. The
            // requested rectangle is cut to the scroll view's height, so an element 1200 px tall
            // in an 800 px scroller requests 0..800 and shows the element's top.
            var uiModel = page.FindView(model);
            if (uiModel != null)
            {
                var element = (Android.Views.View)uiModel.NativeView;
                if (element != null)
                {
                    var scroller = (Android.Widget.ScrollView)page.NativeView;
                    var screen = new Android.Graphics.Rect(0, 0, element.Width, element.Height);
                    if (screen.Height() > scroller.Height)
                    {
                        screen.Bottom = screen.Top + scroller.Height;
                    }
                    element.RequestRectangleOnScreen(screen);
                }
            }
        }

        /// <summary>
        /// One-shot layout listener that removes itself on the first layout change and only then
        /// scrolls, so the element's size is known when the rectangle is computed.
        /// </summary>
        private class ScrollLayoutListener : Java.Lang.Object, Android.Views.View.IOnLayoutChangeListener
        {
            private IQViewPage page; 
            private IQBindable model;
            public ScrollLayoutListener(IQViewPage page, IQBindable model)
            {
                this.page = page;
                this.model = model;
            }
            public void OnLayoutChange(Android.Views.View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                ((Android.Widget.ScrollView)page.NativeView)
                    .RemoveOnLayoutChangeListener(this);
                QViewPagerAdapter.ScrollToView(page, model); 
            }
            
        }

        /// <summary>
        /// Searches the specified page for the model and scrolls to the model the specified page is set as the primary item. 
        /// </summary>
        /// <param name="pageIndex">The index of the page in the collection.</param>
        /// <param name="model">The model to scroll to.</param>
        /// <returns>True if the page was found, false if it wasn't.</returns>
        private bool ScrollToView(int pageIndex, IQBindable model)
        {
            // Returns true as soon as the page is loaded but scrolls later. A UI update delegate
            // counts ticks, and on the seventh tick it removes itself, attaches a
            // ScrollLayoutListener and requests a layout pass.
            var page = GetPage(pageIndex);
            if (page != null)
            {
                var count = 0; 
                // The delegate variable is declared as null first so the lambda can refer to
                // itself when it unregisters.
                QTimerExpiredHandler scrollToViewUpdate = null;
                scrollToViewUpdate = () =>
                {
                    count++;
                    if (count > 6)
                    {
                        QContext.UIUpdateTimer?.RemoveUIUpdateDelegateForPager(QContext.ViewPager, scrollToViewUpdate);
                        if (page.NativeView is Android.Widget.ScrollView scrollView)
                        {
                            scrollView.AddOnLayoutChangeListener(new ScrollLayoutListener(page, model));
                            scrollView.RequestLayout();
                        }
                    }
                };
                QContext.UIUpdateTimer?.AddUIUpdateDelegateForPager(QContext.ViewPager, scrollToViewUpdate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the specified page and attempts to make the specified model visible. This method does not verify if the
        /// page is within the collection of pages at all.
        /// </summary>
        /// <param name="pageIndex">The index of the page in the collection to search.</param>
        /// <param name="model"></param>
        public void MakeViewVisible(int pageIndex, IQBindable model)
        {
            // Scrolls right away when the page is loaded; otherwise it stores a retry that
            // HandleDeferredLoading runs after loading pages. Only the latest request is kept, and
            // the nested lock taken in GetPage is allowed because C# locks are re-entrant for the
            // same thread.
            if (model != null)
            {
                lock (sync)
                {
                    var page = GetPage(pageIndex);
                    if (page != null)
                        ScrollToView(page, model);
                    else scrollToViewAction = () => ScrollToView(pageIndex, model);
                }
            }
        }


        public override int Count
        {
            // Counts only visible pages, so hidden pages get no pager position.
            get { return pages.Count; }
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue)
        {
            // A fragment owns a pager view when that view is the fragment's root view.
            return view == ((Fragment)objectValue).View;
        }

        public override int GetItemPosition(Java.Lang.Object objectValue)
        {
            var fragment = (QPageFragment)objectValue;
            // Hidden pages return PositionNone so the pager destroys their fragments; visible ones
            // report their current position, which can shift as other pages are shown or hidden.
            var position = pages.GetPageIndex(fragment.PageNumber);
            if (position < 0)
                return PositionNone;
            return position;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // Converts the position to a page number and reuses an existing fragment for that
            // page; a new one is created, given any saved state, subscribed and added to the
            // shared transaction.
            int pageNumber = pages[position].PageNumber;
            if (!fragments.TryGetValue(pageNumber, out QPageFragment fragment))
            {
                if (currentTransaction == null)
                {
                    currentTransaction = fragmentManager.BeginTransaction();
                }
                var page = QPageFragment.NewInstance(pageNumber);
                // The saved state is applied before the fragment is added, because Android rejects
                // SetInitialSavedState on a fragment that has already been added.
                if (savedStates.TryGetValue(pageNumber, out Fragment.SavedState savedstate))
                    page.SetInitialSavedState(savedstate);
                page.OnPageDisposing += HandlePageDisposing;
                page.OnPageCreated += HandlePageCreated;
                // New fragments start with menu and user-visible flags off; SetPrimaryItem turns
                // them on only for the primary fragment.
                page.SetMenuVisibility(false);
                page.UserVisibleHint = false;
                fragments.Add(pageNumber, page);
                currentTransaction.Add(container.Id, page);
                fragment = page;
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            // The fragment's state is saved under its page number before removal, so creating the
            // same page again restores it even if its position has changed.
            var page = (QPageFragment)objectValue;
            if (currentTransaction == null)
                currentTransaction = fragmentManager.BeginTransaction();
            savedStates[page.PageNumber] = fragmentManager.SaveFragmentInstanceState(page); 
            fragments.Remove(page.PageNumber);
            currentTransaction.Remove(page);
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
            var fragment = (Fragment)objectValue;
            // Only a change of primary fragment swaps the visibility flags: the previous fragment
            // is switched off and the new one switched on.
            if (fragment != currentFragment)
            {
                if (currentFragment != null)
                {
                    currentFragment.SetMenuVisibility(false);
                    currentFragment.UserVisibleHint = false;
                }
                if (fragment != null)
                {
                    fragment.SetMenuVisibility(true);
                    fragment.UserVisibleHint = true; 
                }
                currentFragment = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (currentTransaction != null)
            {
                // CommitAllowingStateLoss lets the commit happen even after the activity has saved
                // its state, and ExecutePendingTransactions runs it at once so the fragments'
                // views exist before the pager lays them out.
                currentTransaction.CommitAllowingStateLoss();
                currentTransaction = null;
                fragmentManager.ExecutePendingTransactions();
            }
        }

        public override IParcelable SaveState()
        {
            // Returns null when there is neither saved state nor an added fragment. Otherwise keys
            // are a prefix plus the page number, so page 7 is stored as "s7" for its saved state
            // and "f7" for its fragment reference.
            Bundle bundle = null;
            if (savedStates.Any())
            {
                bundle = new Bundle();
                foreach (var state in savedStates)
                {
                    bundle.PutParcelable("s" + state.Key.ToString(), state.Value);
                }
            }
            foreach(var fragment in fragments.Values)
            {
                if(fragment.IsAdded)
                {
                    if (bundle == null)
                        bundle = new Bundle();
                    fragmentManager.PutFragment(bundle, "f" + fragment.PageNumber.ToString(), fragment);
                }
            }
            return bundle; 
        }

        public override void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
        {
            if (state != null)
            {
                // The class loader is set so the fragment states can be unmarshalled from the
                // bundle.
                var bundle = (Bundle)state;
                bundle.SetClassLoader(loader);
                fragments.Clear(); 
                savedStates.Clear();
                foreach(string key in bundle.KeySet())
                {
                    if(key.StartsWith("f", StringComparison.Ordinal))
                    {
                        // The key suffix after the one-letter prefix is the page number, matching
                        // the keys written by SaveState.
                        var pageNumber = Int32.Parse(key.Substring(1)); 
                        QPageFragment fragment = (QPageFragment)fragmentManager.GetFragment(bundle, key);
                        if(fragment != null)
                        {
                            fragment.SetMenuVisibility(false);
                            fragment.OnPageDisposing += HandlePageDisposing;
                            fragment.OnPageCreated += HandlePageCreated;
                            fragments.Add(pageNumber, fragment); 
                            // A restored fragment that already has a page view is queued directly,
                            // because its OnCreateView has already run.
                            if (fragment.PageView != null)
                                HandlePageCreated(fragment, EventArgs.Empty);
                        }
                    }
                    else if(key.StartsWith("s", StringComparison.Ordinal))
                    {
                        var pageNumber = Int32.Parse(key.Substring(1));
                        Fragment.SavedState savedState = (Fragment.SavedState)bundle.GetParcelable(key);
                        if(savedState != null)
                        {
                            savedStates.Add(pageNumber, savedState);
                        }
                    }
                }
            }
        }

        private void HandlePagerStateChanged(QPagerState state)
        {
            // The load timer runs only while the pager is idle; any other state stops it, so
            // loading happens after scrolling has settled.
            if (state == QPagerState.IDLE)
                loadDelayTimer.Start(); 
            else loadDelayTimer.Stop(); 
        }

        private void HandlePageDisposing(object sender, EventArgs e)
        {
            var page = sender as QPageFragment;
            if (page != null)
            {
                // The queue entry is removed only when it holds this fragment's view, so a newer
                // view queued under the same page number is kept.
                if (activePages != null && activePages.ContainsKey(page.PageNumber) && activePages[page.PageNumber] == page.PageView)
                    activePages.Remove(page.PageNumber);
                lock(sync)
                {
                    if (loadedPages != null)
                        loadedPages.Remove(page.PageNumber);
                }
                page.OnPageDisposing -= HandlePageDisposing;
            }
        }

        private void HandlePageCreated(object sender, EventArgs e)
        {
            var page = sender as QPageFragment;
            if (page != null)
            {
                if (activePages != null)
                {
                    // Dictionary.Add throws if this page number is already queued; the exception
                    // propagates to whoever raised OnPageCreated.
                    activePages.Add(page.PageNumber, page.PageView);
                    loadDelayTimer.Start();
                }
                // Unsubscribing after the first call means each fragment is queued once per
                // subscription.
                page.OnPageCreated -= HandlePageCreated;
            }
        }

        #region Dispose

        /// <summary>
        /// The timer is unhooked before being stopped and disposed, and pages and activePages are
        /// cleared; HandleDeferredLoading and HandlePageCreated check activePages for null and do
        /// nothing afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(loadDelayTimer != null)
                {
                    loadDelayTimer.OnTimerExpired -= LoadDelayHandler; 
                    loadDelayTimer.Stop();
                    loadDelayTimer.Dispose();
                    loadDelayTimer = null; 
                }

                pages = null; 
                activePages = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
