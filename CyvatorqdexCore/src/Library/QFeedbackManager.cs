/*
 * Drives an in-app feedback prompt that the library shows as an inline group. It counts opened
 * documents, decides whether the prompt may appear, and steps the user through a two-answer
 * workflow that ends in either the device's native prompt or a feedback form. Counters, timestamps
 * and the completion flag are loaded from the app state at construction and written back through
 * Synchronize after each change. Host UI reacts by subscribing to the events, and each answer
 * calls PositiveWorkflowNext or NegativeWorkflowNext, which move feedbackWorkflowState from
 * Default into one of two branches. Dispose unhooks the handlers that Initialize attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvator.qdex.Core.State;
using Unity;

namespace Cyvator.qdex.Core.Library
{
    /// <summary>
    /// Exposed as a lazily created singleton through Instance, but the public constructors allow
    /// further instances with injected services; each instance subscribes to the library manager,
    /// so each one counts opened documents on its own.
    /// </summary>
    public class QFeedbackManager : IQFeedbackManager, IQInlineGroupManager, IDisposable
    {
        //! Singleton instance
        public static QFeedbackManager Instance => instance.Value;
        //! Minimum amount of time that must pass before subsequent feedback workflows are shown to the user.
        TimeSpan daysRequiredToShowPromptAgain = TimeSpan.FromDays(30);

        #region QFeedbackManagerState
        bool isFeedbackWorkflowComplete = false;
        /// <summary>
        /// Not written by Synchronize or read by Initialize, so it starts as false in every new
        /// instance.
        /// </summary>
        bool isFeedbackWorkflowDismissed = false;
        DateTime feedbackPromptLastDisplayed;
        /// <summary>
        /// Also held only in memory: a new instance begins at Default even if the user had already
        /// answered the first question.
        /// </summary>
        QFeedbackManagerState feedbackWorkflowState = QFeedbackManagerState.Default;
        /// <summary>
        /// Counts opened documents up to the threshold, then holds the sentinel -1 for good; see
        /// LibraryManager_OnDocumentOpened.
        /// </summary>
        int modulesViewed = 0;
        #endregion
        private IQStateManager stateManager;
        private IQDevice device;
        private IQLibraryManager libraryManager;
        private IQNotificationBar notificationBar;
        //! Helper method returns an instance of the IQNotificationBar service.
        private IQNotificationBar NotificationBar
        {
            get
            {
                // Resolved on first use rather than in the constructor, so a bar passed to the
                // injecting constructor is kept and the container is consulted only when none was
                // supplied.
                if (notificationBar == null)
                {
                    notificationBar = QContext.Container.Resolve<IQNotificationBar>();
                }
                return notificationBar;
            }
        }

        /// <summary>
        /// Number of opened documents needed before the prompt qualifies; at five opens the count
        /// test in ShouldDisplayPrompt passes.
        /// </summary>
        const byte moduleViewDisplayThreshold = 5;
        /// <summary>
        /// Sentinel stored in modulesViewed once the count passes the threshold, which stops
        /// further counting.
        /// </summary>
        const sbyte moduleViewDisplayThresholdMaximumReached = -1;
        /// <summary>
        /// Returned by DisplayPromptIndex and Position for the inline group.
        /// </summary>
        const byte feedbackGroupLibraryIndex = 4;
        /// <summary>
        /// Resolves its collaborators from QContext.Container; this is the constructor the
        /// singleton uses, and the notification bar is left for the NotificationBar property to
        /// resolve.
        /// </summary>
        public QFeedbackManager()
        {
            device = QContext.Container.Resolve<IQDevice>();
            stateManager = QContext.Container.Resolve<IQStateManager>();
            libraryManager = QContext.Container.Resolve<IQLibraryManager>();
            // Must follow the assignments above, since Initialize reads app state and subscribes
            // to the library manager.
            Initialize();
        }
        public QFeedbackManager
            (IQDevice device,
            IQStateManager stateManager,
            IQLibraryManager libraryManager,
            IQNotificationBar notificationBar)
        {
            this.device = device;
            this.stateManager = stateManager;
            this.libraryManager = libraryManager;
            this.notificationBar = notificationBar;
            // Same ordering need as the other constructor: services first, then Initialize.
            Initialize();
        }

        //! Triggered if the user clicks the positive button
        public event EventHandler PromptShouldDisplay;
        //! Triggered if the user clicks the negative button, or dismisses the form using someother mechanism IE: a device reset.
        public event EventHandler PromptShouldDismiss;
        //! Triggered when the device's native feedback prompt should be requested.
        public event EventHandler NativePromptShouldDisplay;
        //! Triggered after a successful call to native prompt. This event is triggered on both completion and cancel states of the native feedback prompt.
        public event EventHandler NativePromptWorkflowHasCompleted;
        //! Triggered after the user has positively rejected the native process.
        public event EventHandler FeedbackFormShouldDisplay;
        //! Triggered after self reporting feedback workflow has completed.
        public event EventHandler FeedbackFormWorkflowHasCompleted;

        //! IQInlineGroup Member: Returns the current workflow state the process is in.
        public QFeedbackManagerState CurrentWorkflowState
            => feedbackWorkflowState;
        //! Used to determine if the user has manually dismissed the feedback prompt.
        public bool HasDismissedFeedbackWorkflow
            => isFeedbackWorkflowDismissed;
        /// <summary>
        /// Runs checks in a fixed order and the first match wins: a completed workflow or no
        /// network gives false, an already visible prompt gives true, then come the 30-day
        /// cool-down, the native prompt history and the opened-document count. When
        /// DisplayFeedbackWorkflowMessages is set, each outcome is also reported on the
        /// notification bar, so reading this property has visible side effects.
        /// </summary>
        public bool ShouldDisplayPrompt
        {
            get
            {
                if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                {
                    // Set before any branch so whichever diagnostic message follows stays up
                    // indefinitely.
                    NotificationBar.SetDuration(QNotificationDuration.Indefinite);
                }

                if (HasCompletedFeedbackWorkflow || !device.IsNetworkAvailable)
                {

                    if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                    {
                        if (HasCompletedFeedbackWorkflow)
                        {
                            NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: workflow already completed.");
                        }
                        else if (!device.IsNetworkAvailable)
                        {
                            NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: network not available.");
                        }

                        NotificationBar.Show();
                    }

                    return false;
                }

                // Placed before the time and count checks so a prompt already on screen is not
                // hidden by them.
                if (IsPromptVisible)
                {
                    if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                    {
                        NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: prompt already visible.");
                        NotificationBar.Show();
                    }
                    return true;
                }
                // After a reset the stored time is DateTime.MinValue, so the gap is huge and this
                // test fails; a dismissal 10 days ago gives 10 < 30 and returns false.
                if ((DateTime.Now - FeedbackPromptLastDisplayed) < daysRequiredToShowPromptAgain)
                {
                    if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                    {
                        NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: prompt already displayed in the last month.");
                        NotificationBar.Show();
                    }

                    return false;
                }
                // If the user has seen the prompt 3 times in the last 12 months, we will no longer let the prompts show up.
                if (NativeFeedbackPromptLastDisplayed.Count >= 3)
                {
                    // Sorting by year, month and day descending puts the newest timestamp first,
                    // and the 365-day window is measured from that one entry.
                    var lastDisplayed =
                                    NativeFeedbackPromptLastDisplayed.OrderByDescending(x => x.Year)
                                                                     .ThenByDescending(y => y.Month)
                                                                     .ThenByDescending(z => z.Day)
                                                                     .FirstOrDefault();
                    if (DateTime.Today - lastDisplayed < TimeSpan.FromDays(365))
                    {
                        if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                        {
                            NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: native feedback prompt already displayed 3 times in the last year.");
                            NotificationBar.Show();
                        }

                        return false;
                    }
                }

                // The sentinel means more than five documents were opened; it is tested before the
                // count comparison, which -1 would otherwise fail.
                if (modulesViewed == moduleViewDisplayThresholdMaximumReached)
                {
                    if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                    {
                        NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: prompt should now be visible.");
                        NotificationBar.Show();
                    }
                    return true;
                }
                // Example: with 3 opened documents this returns false, and at 5 it falls through
                // to true.
                if (modulesViewed < ModuleViewDisplayThreshold)
                {
                    if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                    {
                        NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: Viewed: {modulesViewed}, Required: {ModuleViewDisplayThreshold}");
                        NotificationBar.Show();
                    }

                    return false;
                }

                if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                {
                    NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: prompt should now be visible.");
                    NotificationBar.Show();
                }

                return true;
            }
        }

        /// <summary>
        /// Alias of ShouldDisplayPrompt, so reading it has the same notification side effects.
        /// </summary>
        public bool Show => ShouldDisplayPrompt;


        /// <summary>
        /// Dismisses first because DismissPrompt stamps feedbackPromptLastDisplayed with the
        /// current time. The fields are cleared afterwards, so that stamp is replaced by
        /// DateTime.MinValue before the state is saved. The library is then asked to update its
        /// documents.
        /// </summary>
        public void ResetFeedbackState(bool displayMessage = true)
        {
            DismissPrompt();
            IsPromptVisible = false;
            isFeedbackWorkflowComplete = false;
            isFeedbackWorkflowDismissed = false;
            feedbackWorkflowState = QFeedbackManagerState.Default;
            feedbackPromptLastDisplayed = DateTime.MinValue;
            NativeFeedbackPromptLastDisplayed.Clear();
            modulesViewed = 0;
            Synchronize();
            UpdateLibrary();
            if (displayMessage)
            {
                NotificationBar.SetDuration(QNotificationDuration.Indefinite);
                NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: feedback state has been reset.");
                NotificationBar.Show();
            }
        }
        #region IQInlineGroup implementation

        ///<inheritdoc/>
        public bool IsPromptVisible { get; set; }

        ///<inheritdoc/>
        public byte DisplayPromptIndex => feedbackGroupLibraryIndex;

        ///<inheritdoc/>
        public int Position => DisplayPromptIndex;
        #endregion


        public IList<DateTime> NativeFeedbackPromptLastDisplayed { get; set; }

        #region IQFeedbackManager implementation
        ///<inheritdoc/>
        public bool HasCompletedFeedbackWorkflow => isFeedbackWorkflowComplete;

        ///<inheritdoc/>
        public byte ModuleViewDisplayThreshold => moduleViewDisplayThreshold;

        ///<inheritdoc/>
        public DateTime FeedbackPromptLastDisplayed => feedbackPromptLastDisplayed;

        ///<inheritdoc/>
        public Tuple<string, string, string> FeedbackCellValues
        {
            get
            {
                // Returns (title, negative button text, positive button text) for the current
                // step; the enjoying-experience title is formatted with a store name chosen by
                // whether device.OSName is exactly "iOS".
                switch (feedbackWorkflowState)
                {
                    case QFeedbackManagerState.EnjoyingExperience:
                        var storeName = device.OSName == "iOS" ? CoreResources.FeedbackManager_iOSStoreName : CoreResources.FeedbackManager_AndroidStoreName;
                        return new Tuple<string, string, string>(String.Format(CoreResources.FeedbackManager_EnjoyingExperienceWorkflowTitle, storeName),
                                                                 CoreResources.FeedbackManager_EnjoyingExperienceNegativeButtonText,
                                                                 CoreResources.FeedbackManager_EnjoyingExperiencePositiveButtonText);
                    case QFeedbackManagerState.NotEnjoyingExperience:
                        return new Tuple<string, string, string>(CoreResources.FeedbackManager_NotEnjoyingExperienceWorkflowTitle,
                                                                 CoreResources.FeedbackManager_NotEnjoyingExperienceNegativeButtonText,
                                                                 CoreResources.FeedbackManager_NotEnjoyingExperiencePositiveButtonText);
                    default:
                        return new Tuple<string, string, string>(CoreResources.FeedbackManager_DefaultWorkflowTitle,
                                                                 CoreResources.FeedbackManager_DefaultWorkflowNegativeButtonText,
                                                                 CoreResources.FeedbackManager_DefaultWorkflowPositiveButtonText);
                }
            }
        }

        ///<inheritdoc/>
        public virtual void DisplayPrompt()
        {
            // Once the workflow is complete nothing is raised, so hosts get no further request to
            // show the prompt.
            if (!HasCompletedFeedbackWorkflow)
            {
                PromptShouldDisplay?.Invoke(this, EventArgs.Empty);
            }
        }

        ///<inheritdoc/>
        public virtual void DismissPrompt()
        {
            // Does nothing unless the prompt is visible, so repeated calls raise
            // PromptShouldDismiss once per showing; the time recorded here feeds the 30-day
            // cool-down.
            if (IsPromptVisible)
            {
                isFeedbackWorkflowDismissed = true;
                IsPromptVisible = false;
                feedbackPromptLastDisplayed = DateTime.Now;
                Synchronize();
                PromptShouldDismiss?.Invoke(this, EventArgs.Empty);
                if (stateManager.CurrentAppState.DisplayFeedbackWorkflowMessages)
                {
                    NotificationBar.SetDuration(QNotificationDuration.Indefinite);
                    NotificationBar.SetMessage($"{nameof(ShouldDisplayPrompt)}: prompt should be dismissed.");
                    NotificationBar.Show();
                }
            }
        }

        ///<inheritdoc/>
        public DateTime DisplayNativePrompt()
        {
            // Raising the event also runs Handle_NativePromptDisplayed, which Initialize
            // subscribed, recording today's date; NativePromptWorkflowComplete then dismisses the
            // prompt and marks the workflow done. The caller receives today's date.
            NativePromptShouldDisplay?.Invoke(this, EventArgs.Empty);
            NativePromptWorkflowComplete();
            return DateTime.Today;
        }

        ///<inheritdoc/>
        public void DisplayFeedbackForm()
        {
            // Marks the workflow complete right after raising the event, without waiting for the
            // form to finish.
            FeedbackFormShouldDisplay?.Invoke(this, EventArgs.Empty);
            FeedbackFormWorkflowComplete();
        }

        ///<inheritdoc/>
        public void PositiveWorkflowNext()
        {
            // From Default, a positive answer moves to EnjoyingExperience and refreshes the module
            // group locally. A second positive answer there opens the native prompt and appends
            // the returned date to the history. In NotEnjoyingExperience it opens the feedback
            // form.
            if (feedbackWorkflowState == QFeedbackManagerState.Default)
            {
                feedbackWorkflowState = QFeedbackManagerState.EnjoyingExperience;
                libraryManager.UpdateLearningModuleGroupWithoutRemote();
            }
            else if (feedbackWorkflowState == QFeedbackManagerState.EnjoyingExperience)
            {
                NativeFeedbackPromptLastDisplayed.Add(DisplayNativePrompt());
                libraryManager.UpdateLearningModuleGroupWithoutRemote();
            }
            else if (feedbackWorkflowState == QFeedbackManagerState.NotEnjoyingExperience)
            {
                DisplayFeedbackForm();
            }
        }

        ///<inheritdoc/>
        public void NegativeWorkflowNext()
        {
            // Only the first answer changes state; a negative answer in either later branch just
            // dismisses the prompt and leaves the workflow incomplete.
            if (feedbackWorkflowState == QFeedbackManagerState.Default)
            {
                feedbackWorkflowState = QFeedbackManagerState.NotEnjoyingExperience;
                libraryManager.UpdateLearningModuleGroupWithoutRemote();
            }
            else
            {
                DismissPrompt();
            }
        }

        ///<inheritdoc/>
        public void FeedbackFormWorkflowComplete()
        {
            // The dismissal runs before the flags are set, and the final Synchronize saves the
            // completion flag.
            DismissPrompt();
            FeedbackFormWorkflowHasCompleted?.Invoke(this, EventArgs.Empty);
            isFeedbackWorkflowComplete = true;
            isFeedbackWorkflowDismissed = true;
            Synchronize();
        }

        ///<inheritdoc/>
        public void NativePromptWorkflowComplete()
        {
            DismissPrompt();
            NativePromptWorkflowHasCompleted?.Invoke(this, EventArgs.Empty);
            // Handle_NativePromptWorkflowCompleted, raised just above, already set and saved this
            // flag; setting it here still covers the case where Dispose has removed that handler.
            isFeedbackWorkflowComplete = true;
            isFeedbackWorkflowDismissed = true;
            Synchronize();
        }
        #endregion

        /// <summary>
        /// Loads the persisted values and falls back to an empty list when no native timestamps
        /// were saved. It then subscribes to document opens and to this instance's own native
        /// prompt events. The dismissed flag and the workflow state are not loaded.
        /// </summary>
        private void Initialize()
        {
            isFeedbackWorkflowComplete = stateManager.CurrentAppState.IsFeedbackWorkflowComplete;
            NativeFeedbackPromptLastDisplayed = stateManager.CurrentAppState.NativeFeedbackWorkflowDisplayedTimestamp?? new List<DateTime>();
            modulesViewed = stateManager.CurrentAppState.ModulesViewed;
            feedbackPromptLastDisplayed = stateManager.CurrentAppState.FeedbackPromptLastDisplayed;
            libraryManager.OnDocumentOpened += LibraryManager_OnDocumentOpened;
            NativePromptShouldDisplay += Handle_NativePromptDisplayed;
            NativePromptWorkflowHasCompleted += Handle_NativePromptWorkflowCompleted;
        }

        /// <summary>
        /// Copies the persisted fields into the current app state and saves it; call it after every
        /// change that must outlast this instance.
        /// </summary>
        private void Synchronize()
        {
            IQAppState state = stateManager.CurrentAppState;
            state.IsFeedbackWorkflowComplete = HasCompletedFeedbackWorkflow;
            state.NativeFeedbackWorkflowDisplayedTimestamp = NativeFeedbackPromptLastDisplayed;
            state.ModulesViewed = modulesViewed;
            state.FeedbackPromptLastDisplayed = FeedbackPromptLastDisplayed;
            stateManager.SaveAppState(state);
        }

        private void UpdateLibrary()
        {
            libraryManager.UpdateDocumentsAsync();
        }
        private void Handle_NativePromptWorkflowCompleted(object sender, EventArgs e)
        {
            isFeedbackWorkflowComplete = true;
            Synchronize();
        }

        /// <summary>
        /// Appends today's date. Once more than three dates are stored, it sorts them newest first
        /// and drops the last entry, which is the oldest. Example: three earlier dates plus today
        /// make four entries, and the earliest is removed. The property then refers to a new list.
        /// </summary>
        private void Handle_NativePromptDisplayed(object sender, EventArgs e)
        {
            NativeFeedbackPromptLastDisplayed.Add(DateTime.Today);
            if (NativeFeedbackPromptLastDisplayed.Count > 3)
            {
                var newEntries =
                                (NativeFeedbackPromptLastDisplayed.OrderByDescending(x => x.Year)
                                                                 .ThenByDescending(y => y.Month)
                                                                 .ThenByDescending(z => z.Day))
                                                                 .ToList();
                newEntries.RemoveAt(newEntries.Count - 1);
                NativeFeedbackPromptLastDisplayed = newEntries;
            }
            Synchronize();

        }

        /// <summary>
        /// Counts each opened document until the count passes the threshold. Example: the fifth
        /// open sets 5, equal to the threshold, and refreshes the library; the sixth gives 6 &gt;
        /// 5, which becomes -1, and later opens return early. With diagnostic messages on, every
        /// counted open refreshes the library.
        /// </summary>
        void LibraryManager_OnDocumentOpened(object sender, QLibraryEventArgs e)
        {
            if (modulesViewed == moduleViewDisplayThresholdMaximumReached)
            {
                return;
            }
            else
            {
                modulesViewed++;
                if (modulesViewed > moduleViewDisplayThreshold)
                {
                    modulesViewed = moduleViewDisplayThresholdMaximumReached;
                }

                if (modulesViewed == ModuleViewDisplayThreshold || QLocalStateManager.Instance.CurrentAppState.DisplayFeedbackWorkflowMessages)
                {
                    UpdateLibrary();
                }

                Synchronize();
            }

        }

        #region Unmanaged, Managed Resource Release
        private bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Lazy defers building the singleton, and so resolving its services, until Instance is
        /// first read; its default mode creates the instance only once across threads.
        /// </summary>
        static readonly Lazy<QFeedbackManager> instance = new Lazy<QFeedbackManager>(() => new QFeedbackManager());
        /// <summary>
        /// disposedValue makes repeated calls do nothing; only the event subscriptions are
        /// released, and the singleton stays reachable through Instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    libraryManager.OnDocumentOpened -= LibraryManager_OnDocumentOpened;
                    NativePromptShouldDisplay -= Handle_NativePromptDisplayed;
                    NativePromptWorkflowHasCompleted -= Handle_NativePromptWorkflowCompleted;
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
