using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core.State
{
    /// <summary>
    /// Combines a local and a cloud state manager. Only the app state goes to both. Everything
    /// else, including anon state, module state, library data, modules, groups and session data, is
    /// read and written through the local manager alone.
    /// </summary>
    public class QMultiStateManager : QStateManagerBase
    {
        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialisation, so concurrent first reads of
        /// Instance still construct exactly one manager.
        /// </summary>
        private static readonly Lazy<QMultiStateManager> instance = new Lazy<QMultiStateManager>(() => new QMultiStateManager());
        
        /// <summary>
        /// Gets the one and only instance of this class.
        /// We could also just make the constructor public but then we wouldn't be able
        /// to make sure that only one objects exists.
        /// </summary>
        public static QMultiStateManager Instance
        {
            get
            {
                return instance.Value;
            }
        }
        #endregion Singleton

        #region Private Members
        private IQStateManager localStateManager;
        private IQStateManager cloudStateManager;
        #endregion Private Members

        #region Public Interface
        public override event EventHandler OnAppStateDeleted;

        /// <summary>
        /// Private so that Instance is the only way to obtain a QMultiStateManager.
        /// </summary>
        private QMultiStateManager()
        {
            // For now, we always use the local state manager for common methods and the
            // cloud state manager only to save the user preferences. In the future,
            // we could store learning module state information in the cloud as well.
            localStateManager = QLocalStateManager.Instance;
            cloudStateManager = QCloudStateManager.Instance;
        }

        /// <summary>
        /// Only the local store is migrated. The cloud manager's PerformMigrations is never called
        /// from here.
        /// </summary>
        public override bool PerformMigrations()
        {
            return localStateManager.PerformMigrations();
        }

        /// <summary>
        /// Not cached. Every read reloads and merges both stores, and may write the cloud copy back
        /// to local storage.
        /// </summary>
        public override IQAppState CurrentAppState
        {
            get
            {
                return LoadAppState();
            }
        }
        
        public override IQAnonState CurrentAnonState
        {
            get
            {
                return localStateManager.CurrentAnonState;
            }
        }
        
        public override bool IsApplicationFirstLaunch
        {
            get
            {
                return localStateManager.IsApplicationFirstLaunch;
            }
        }
        
        public override string FullStateFolderPath
        {
            get
            {
                return localStateManager.FullStateFolderPath;
            }
        }
        
        /// <summary>
        /// The sync flag belongs to the cloud manager alone. This class only forwards it.
        /// </summary>
        public override bool AppStateIsSyncedWithRemote
        {
            get
            {
                return cloudStateManager.AppStateIsSyncedWithRemote;
            }
            set
            {
                cloudStateManager.AppStateIsSyncedWithRemote = value;
            }
        }
        
        /// <summary>
        /// Returns the local state unchanged when the cloud has none. Otherwise it returns
        /// whichever copy has the later DateSynchronized, with the device-only fields below
        /// overwritten from the local copy.
        /// </summary>
        protected override IQAppState LoadAppState()
        {
            // We support loading from one of either the cloud or local files, so obviously we have to resolve
            // any differences encountered.
            IQAppState remoteAppState = FilterLoadRemoteState(cloudStateManager.CurrentAppState);
            IQAppState localAppState = localStateManager.CurrentAppState;

            // Without a remote copy there is nothing to merge. The local copy is returned as is
            // and nothing is saved.
            if (remoteAppState == null)
            {
                return localAppState;
            }

            // Strictly greater, so equal timestamps keep the local copy. For example, remote 10:05
            // against local 10:00 picks remote, while both at 10:00 picks local. localAppState is
            // dereferenced here, so the local manager must not return null.
            bool remoteIsLatest = remoteAppState.DateSynchronized > localAppState.DateSynchronized;
            // mostRecentAppState is the same object as one of the two loaded states, so the
            // assignments below change that object itself.
            IQAppState mostRecentAppState = (remoteIsLatest ? remoteAppState : localAppState);

            // Only ever use the local settings to see if we should load in debug mode or not. This should be set by the install proceedure
            // and should not change when the application updates. It should only ever change via uninstall.
            mostRecentAppState.AutomaticLoginIndex = localAppState.AutomaticLoginIndex;

            // fields related to bug reporting and feedback
            mostRecentAppState.DisplayAlternateAutoLoginSettings = localAppState.DisplayAlternateAutoLoginSettings;
            mostRecentAppState.DisplayExceptionMessagesInAlerts = localAppState.DisplayExceptionMessagesInAlerts;
            mostRecentAppState.IsFeedbackWorkflowComplete = localAppState.IsFeedbackWorkflowComplete;
            mostRecentAppState.NativeFeedbackWorkflowDisplayedTimestamp = localAppState.NativeFeedbackWorkflowDisplayedTimestamp;
            mostRecentAppState.ModulesViewed = localAppState.ModulesViewed;
            mostRecentAppState.FeedbackPromptLastDisplayed = localAppState.FeedbackPromptLastDisplayed;
            mostRecentAppState.DisplayFeedbackWorkflowMessages = localAppState.DisplayFeedbackWorkflowMessages;

            // DEBUG fields
            mostRecentAppState.ModuleFontSizeScaleFactor = localAppState.ModuleFontSizeScaleFactor;
            mostRecentAppState.EnableManageEndpointChange = localAppState.EnableManageEndpointChange;
            mostRecentAppState.CurrentManageEndpoint = localAppState.CurrentManageEndpoint;
            mostRecentAppState.CurrentManageEndpointType = localAppState.CurrentManageEndpointType;
            
            // In our case (cloud + local), resolving by weighted sum isn't particularly useful since only one or the other of
            // cloud / local will ever get updated (i.e. . we resolve conflicts by just preferring the most recently updated state as determined by the DateSynchronized qualifier
            if (remoteIsLatest)
            {
                // This runs after the device-only fields were copied onto remoteAppState, so the
                // local file receives the cloud values plus the unchanged local-only fields. It
                // goes directly to the local manager, which avoids pushing the state back to the
                // cloud.
                localStateManager.SaveAppState(remoteAppState);
            }

            // The save result is ignored. If writing locally fails, the merged state is still
            // returned, and the next load will compare against the old local timestamp.
            return mostRecentAppState;
        }

        /// <summary>
        /// Truth about switches between cloud and local
        /// QCoreFeatureToggle.SyncCurrentLibrarySortTypeFromCloud = false -> app state (Library.QLibrarySortType)
        /// QCoreFeatureToggle.SyncSendAnonymousUsageDataFromCloud = false -> app state (bool SendAnonymousUsageData)
        /// QCoreFeatureToggle.SyncUploadAnalyticsOverMobileConnectionFromCloud = false -> app state (bool UploadAnalyticsOverMobileConnection)
        /// </summary>
        private IQAppState FilterLoadRemoteState(IQAppState remoteAppState)
        {
            // A null cloud state is passed through so that LoadAppState can fall back to the local
            // copy.
            if (remoteAppState == null)
            {
                return null;
            }

            // This reads the local state a second time. LoadAppState then reads it again for its
            // own comparison.
            IQAppState localAppState = localStateManager.CurrentAppState;

            // Only support getting sort type from local library version for now
            if (!QCoreFeatureToggle.SyncCurrentLibrarySortTypeFromCloud)
            {
                // Each toggle that is off replaces the cloud value with the local one, so that
                // setting is taken from the device whichever copy wins the timestamp comparison.
                remoteAppState.CurrentLibrarySortType = localAppState.CurrentLibrarySortType;
            }

            // Only support getting send anon from local app settings for now
            if (!QCoreFeatureToggle.SyncSendAnonymousUsageDataFromCloud)
            {
                remoteAppState.SendAnonymousUsageData = localAppState.SendAnonymousUsageData;
            }

            if (!QCoreFeatureToggle.SyncUploadAnalyticsOverMobileConnectionFromCloud)
            {
                remoteAppState.UploadAnalyticsOverMobileConnection = localAppState.UploadAnalyticsOverMobileConnection;
            }

            // Getting the display alternate autologin settings always fall back to the local state (If they are not do so at the time of unital implmentatio that is BAD!)
            if (!QCoreFeatureToggle.SyncDisplayAlternateAutoLoginSettingsFromCloud)
            {
                remoteAppState.DisplayAlternateAutoLoginSettings = localAppState.DisplayAlternateAutoLoginSettings;
            }

            return remoteAppState;
        }

        /// <summary>
        /// The save-side counterpart of FilterLoadRemoteState. For each toggle that is off, the
        /// value already in the cloud is kept instead of the new one. This changes the object
        /// passed in, which is the same object SaveAppState has just saved locally.
        /// </summary>
        private IQAppState FilterSaveRemoteState(IQAppState appState)
        {
            if (appState == null)
            {
                return null;
            }

            // This reads the cloud copy again on every save.
            IQAppState currentRemoteAppState = cloudStateManager.CurrentAppState; // FYI: Could be null

            // When there is no cloud copy yet, the state is uploaded with every field as given,
            // whatever the toggles say.
            if (currentRemoteAppState == null)
            {
                return appState;
            }

            // Only support saving sort type for local library version for now, i.e. there is no mechanism to sync modules themselves to the remote server yet
            if (!QCoreFeatureToggle.SyncCurrentLibrarySortTypeToCloud)
            {
                // We dont wish to send in the new sort type, so keep the cloud version
                appState.CurrentLibrarySortType = currentRemoteAppState.CurrentLibrarySortType;
            }

            // Only support setting send anon in local app settings Anon data is always IQAnonState now
            if (!QCoreFeatureToggle.SyncSendAnonymousUsageDataToCloud)
            {

                // We dont wish to send in the new  anon state, so keep the cloud version
                appState.SendAnonymousUsageData = currentRemoteAppState.SendAnonymousUsageData;
            }

            if (!QCoreFeatureToggle.SyncUploadAnalyticsOverMobileConnectionToCloud)
            {
                // We dont wish to send in the new upload setting, so keep the cloud version
                appState.UploadAnalyticsOverMobileConnection = currentRemoteAppState.UploadAnalyticsOverMobileConnection;
            }

            if (!QCoreFeatureToggle.SyncDisplayAlternateAutoLoginSettingsToCloud)
            {
                appState.DisplayAlternateAutoLoginSettings = currentRemoteAppState.DisplayAlternateAutoLoginSettings;
            }

            return appState;
        }


        /// <summary>
        /// The local save must come first. FilterSaveRemoteState then changes the same object, and
        /// saving it earlier would store cloud values for the toggled fields on the device.
        /// </summary>
        public override bool SaveAppState(IQAppState state)
        {
            // Always save local as before (record may be appended with local only info not save to cloud)
            bool localResult = localStateManager.SaveAppState(state);

            // Save cloud specific version (may be missing some info such as autologin state etc),
            // filtered on a copy: the local manager keeps the saved object as its current state
            bool cloudResult = cloudStateManager.SaveAppState(FilterSaveRemoteState(JsonConvert.DeserializeObject<QAppState>(JsonConvert.SerializeObject(state))));

            // Both saves always run. A false result does not show which store failed.
            return localResult && cloudResult;
        }

        /// <summary>
        /// Only local state is deleted. The cloud copy remains, so the next load returns it as long
        /// as it exists.
        /// </summary>
        public override void DeleteAppState()
        {
            localStateManager.DeleteAppState();
            OnAppStateDeleted?.Invoke(this, EventArgs.Empty);
        }

        protected override IQAnonState LoadAnonState()
        {
            return localStateManager.CurrentAnonState;
        }
        
        public override bool SaveAnonState(IQAnonState state)
        {
            return localStateManager.SaveAnonState(state);
        }
        
        public override void DeleteAnonState()
        {
            localStateManager.DeleteAnonState();
        }

        public override IQLearningModuleState LoadLearningModuleState(Guid id)
        {
            return localStateManager.LoadLearningModuleState(id);
        }

        public override bool SaveLearningModuleState(IQLearningModuleState state)
        {
            return localStateManager.SaveLearningModuleState(state);
        }

        public override void DeleteLearningModuleState(Guid id)
        {
            localStateManager.DeleteLearningModuleState(id);
        }

        public override bool SaveLibraryData(QLibraryData libraryData)
        {
            return localStateManager.SaveLibraryData(libraryData);
        }

        public override QLibraryData LoadLibraryData()
        {
            return localStateManager.LoadLibraryData();
        }

        public override bool DeleteLibraryData()
        {
            return localStateManager.DeleteLibraryData();
        }

        public override IEnumerable<QLearningModule> LoadLocalModules()
        {
            return localStateManager.LoadLocalModules();
        }

        public override bool SaveLocalModules(IEnumerable<QLearningModule> modules)
        {
            return localStateManager.SaveLocalModules(modules);
        }

        public override void DeleteLocalModules()
        {
            localStateManager.DeleteLocalModules();
        }

        public override IEnumerable<QLibraryLearningModuleGroup> LoadLearningModuleGroups()
        {
            return localStateManager.LoadLearningModuleGroups();
        }

        public override bool SaveLearningModuleGroups(IEnumerable<QLibraryLearningModuleGroup> groups)
        {
            return localStateManager.SaveLearningModuleGroups(groups);
        }

        public override void DeleteLearningModuleGroups()
        {
            localStateManager.DeleteLearningModuleGroups();
        }

        public override IEnumerable<QSessionDetails> LoadSessionToModulesData()
        {
            return localStateManager.LoadSessionToModulesData();
        }

        public override bool SaveSessionToModulesData(IEnumerable<QSessionDetails> sessions)
        {
            return localStateManager.SaveSessionToModulesData(sessions);
        }

        public override void DeleteSessionToModulesData()
        {
            localStateManager.DeleteSessionToModulesData();
        }

        #endregion Public Interface
    }
}
