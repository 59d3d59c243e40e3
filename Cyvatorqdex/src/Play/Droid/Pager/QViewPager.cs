using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Views;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Pager;
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Play.Droid.Library;
using Unity;
using static Android.Support.V4.View.ViewPager;

namespace Cyvator.qdex.Play.Droid.Pager
{
    /// <summary>
    /// Swipeable page viewer that resolves links to pages or other documents and records navigation
    /// analytics.
    /// </summary>
    public class QViewPager : ViewPager, IQViewPager, IQAnalyticsView
    {
        /// <summary>
        /// Handles when the state of the page changes.
        /// </summary>
        public event PagerStateChangedHandler OnPagerStateChanged = state => { };

        /// <summary>
        /// Handles when the page requests a different page.
        /// </summary>
        public event PageRequestedHandler OnPageRequested = index => null;

        /// <summary>
        /// Handles when a page has been disposed.
        /// </summary>
        public event PageDisposedHandler OnPageDisposed = index => { };

        /// <summary>
        /// Gets the page state.
        /// </summary>
        /// <value>The page state.</value>
        public QPagerState PagingState { get; private set; }

        /// <summary>
        /// Gets the current page number.
        /// </summary>
        /// <value>The current page.</value>
        public int CurrentPage => CurrentItem;

        private readonly IQAnalyticsManager analyticsManager;

        public string ViewName => viewName;
        private string viewName = "Module";

        private const int PAGE_MARGIN = 10;

        public QViewPager(Context activity, QAnalyticsEventEntity entityName) : base(activity)
        {
            PageMargin = PAGE_MARGIN;
            this.Id = Resource.Id.view_pager_id;
            this.OverScrollMode = OverScrollMode.Always;

            PageScrollStateChanged += HandlePageScrollStateChanged;
            // Registers itself as the global pager on construction; a newly built pager replaces
            // the previous one.
            QContext.ViewPager = this;

            // Each selection tells the adapter which page is active; this assumes the adapter is a
            // QViewPagerAdapter.
            PageSelected += (sender, e) =>
            {
                ((QViewPagerAdapter)Adapter).ChangeActivePage(CurrentItem);
            };

            analyticsManager = QContext.Container.Resolve<IQAnalyticsManager>();
            GC.Collect();
        }

        /// <summary>
        /// Event fired when a page has been changed by the user.
        /// </summary>
        public event EventHandler<QPageChangedEventArgs> OnPageChanged;

        /// <summary>
        /// Handles when the page scroll state changes (i.e. dragging).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PageScrollStateChangedEventArgs"/> instance containing the event data.</param>
        private void HandlePageScrollStateChanged(object sender, PageScrollStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case ScrollStateDragging:
                    PagingState = QPagerState.MOVING;
                    break;
                case ScrollStateSettling:
                    PagingState = QPagerState.SETTLING;
                    break;
                case ScrollStateIdle:
                    PagingState = QPagerState.IDLE;
                    // A collection runs each time scrolling settles, to reclaim views released
                    // while paging.
                    GC.Collect();
                    break;
            }

            OnPagerStateChanged?.Invoke(PagingState);
        }

        /// <summary>
        /// Navigates to a URI.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="entityName">Name of the entity.</param>
        public void NavigateTo(string url, string entityName)
        {
            int pageNumber;
            Guid docId;
            string query;
            IQBindable model;

            // "qdex:" URLs may point to another document; any other URL is treated as a reference
            // in the current document.
            if (url.StartsWith("qdex:"))
            {
                if (QUriUtilities.TryParseQdexUrl(new Uri(url), out docId, out query))
                {
                    analyticsManager.Enqueue(new QClientAnalyticsEvent
                    {
                        ModuleId = QContext.CurrentDocument?.LearningModuleId,
                        ViewName = ViewName,
                        Action = QAnalyticsEventAction.LinkNavigation.ToString(),
                        Entity = entityName,
                        Value = docId.ToString(),
                    });

                    // Opening another document hands off to the library activity and ends
                    // navigation here.
                    if (docId != QContext.CurrentDocument.Model.ID)
                    {
                        // Open new document
                        QLibraryActivity.OpenDocument(docId, entityName, query, QContext.CurrentDocument?.LearningModuleId);
                        return;
                    }

                    // This document is referenced; just change pages
                    url = query;
                }
                else
                {
                    // A malformed qdex URL throws rather than being ignored.
                    throw new QException(string.Format(CoreResources.InvalidUriValue_Value, url));
                }
            }

            pageNumber = QContext.CurrentDocument.GetReferencedPage(url, out model);

            // Page numbers start at 1; zero or less means the reference did not resolve.
            if (pageNumber > 0)
            {
                analyticsManager.Enqueue(new QClientAnalyticsEvent
                {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = ViewName,
                    Action = QAnalyticsEventAction.LinkNavigation.ToString(),
                    Entity = string.IsNullOrEmpty(entityName) ? QAnalyticsEventEntity.Page.ToString() : entityName,
                    Value = pageNumber.ToString(),
                });

                GotoPage(pageNumber, entityName, model);
                return;
            }

            // An unresolved reference throws, unlike the model overload, which silently does
            // nothing.
            throw new QException(string.Format(CoreResources.UnableToResolveReference_Name, url));
        }

        public void NavigateTo(IQBindable model, string entityName)
        {
            var pageNumber = QContext.CurrentDocument.GetPageNumber(model);

            // A model that is not on any page is ignored.
            if (pageNumber > 0)
            {
                analyticsManager.Enqueue(new QClientAnalyticsEvent
                {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = ViewName,
                    Action = QAnalyticsEventAction.LinkNavigation.ToString(),
                    Entity = string.IsNullOrEmpty(entityName) ? QAnalyticsEventEntity.Page.ToString() : entityName,
                    Value = pageNumber.ToString(),
                });

                GotoPage(pageNumber, entityName, model);
            }
        }

        /// <summary>
        /// Goto the specified page number.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="model">The model bound to the page.</param>
        public void GotoPage(int pageNumber, string entityName, IQBindable model = null)
        {
            var adapter = (QViewPagerAdapter)Adapter;
            // A negative index means the page exists but is not in the adapter, so it cannot be
            // reached.
            var index = adapter.GetPageIndex(pageNumber);

            if (index < 0)
            {
                throw new QException(string.Format(CoreResources.PageNotAccessible_Number, pageNumber));
            }

            // The adapter and CurrentItem must be changed on the UI thread; the rest of the call
            // can run on any thread.
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                CurrentItem = index;

                if (index == 0)
                {
                    // Setting CurrentItem to 0 won't trigger
                    // the PageSelected event, but we want
                    // to make sure the active page changes
                    adapter.ChangeActivePage(0);
                }

                adapter.MakeViewVisible(index, model);
            });
        }

        /// <summary>
        /// Determines whether a page is active.
        /// </summary>
        /// <returns><c>true</c> if the page is active, <c>false</c> otherwise.</returns>
        /// <param name="index">Index.</param>
        public bool IsPageActive(int index)
        {
            // A page counts as active when it is within OffscreenPageLimit of the current item,
            // which is the range the pager keeps alive.
            if (index >= CurrentItem - OffscreenPageLimit &&
                index <= CurrentItem + OffscreenPageLimit)
            {
                return true;
            }
            return false;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // Reports a size narrowed by the page margin so that pages do not take in the gap.
            base.OnSizeChanged(w - PageMargin, h, oldw - PageMargin, oldh);
        }

        /// <summary>
        /// Releases all resource used by the <see cref="QViewPager"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose()"/> when you are finished using the
        /// <see cref="QViewPager"/>. The <see cref="Dispose()"/> method leaves the
        /// <see cref="QViewPager"/> in an unusable state. After calling
        /// <see cref="Dispose()"/>, you must release all references to the
        /// <see cref="QViewPager"/> so the garbage collector can reclaim
        /// the memory that the <see cref="QViewPager"/> was occupying.</remarks>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnPagerStateChanged = null;
                this.PageScrollStateChanged -= HandlePageScrollStateChanged;
                // Removes the UI update callbacks for this pager so the timer stops referring to
                // it.
                QContext.UIUpdateTimer?.RemoveAllUIUpdateDelegatesForPager(this);
                Adapter?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Must be called after the adapter is set; it does nothing when no QViewPagerAdapter is
        /// attached.
        /// </summary>
        public void SubscribeToAdapterPageChangedEvent()
        {
            var adapter = Adapter as QViewPagerAdapter;

            if (adapter != null)
            {
                adapter.OnPageChanged += ViewPagerAdapter_OnPageChanged;
            }
        }

        /// <summary>
        /// Must run against the same adapter that was subscribed; after an adapter swap the old
        /// subscription remains.
        /// </summary>
        public void UnsubscribeFromAdapterPageChangedEvent()
        {
            var adapter = Adapter as QViewPagerAdapter;

            if (adapter != null)
            {
                adapter.OnPageChanged -= ViewPagerAdapter_OnPageChanged;
            }
        }

        /// <summary>
        /// Handles when the page changed event is fired on adapter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="QPageChangedEventArgs"/> instance containing the event data.</param>
        private void ViewPagerAdapter_OnPageChanged(object sender, QPageChangedEventArgs e)
        {
            OnPageChanged?.Invoke(this, e);
        }
    }
}
