using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unity;

namespace Cyvator.qdex.Core.State
{
    /// <summary>
    /// App state manager that keeps the app state on the server account over HTTP. Only the app
    /// state members do real work; library, module, session and anon members return null, false or
    /// true, or do nothing.
    /// </summary>
    public class QCloudStateManager : QStateManagerBase
    {
        private IQHttpClient httpClient;
        private IQAppState currentAppState;
        /// <summary>
        /// Set while a load or save is running; a second load or save that sees it set returns at
        /// once without touching the server.
        /// </summary>
        private bool appStateSyncIsInProgress;
        private bool appStateIsSyncedWithRemote;

        public static QCloudStateManager Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Called when the app state has been deleted
        /// </summary>
        public override event EventHandler OnAppStateDeleted;

        /// <summary>
        /// Gets the current 'app state' for the current user
        /// </summary>
        public override IQAppState CurrentAppState
        {
            // Loads lazily on first read. A failed load leaves the field null, so the next read
            // tries again; so does a sign-out, which clears the synced flag, so the next sign-in
            // reads its own account's copy.
            get
            {
                if (this.currentAppState == null || !this.AppStateIsSyncedWithRemote)
                {
                    this.currentAppState = LoadAppState();
                }
                return this.currentAppState;
            }
        }

        /// <summary>
        /// Gets the current ony anonymous 'anon state' that is not yet associated with a user (should be
        /// migrated or confirmed as deleted upon the method 'PerformMigrations()') being called)
        /// </summary>
        public override IQAnonState CurrentAnonState
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the value indicating if the app is being launched for the first time
        /// </summary>
        public override bool IsApplicationFirstLaunch
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override string FullStateFolderPath
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets value specifying if the app state is synced with the server or not
        /// </summary>
        public override bool AppStateIsSyncedWithRemote
        {
            get { return this.appStateIsSyncedWithRemote; }
            set { this.appStateIsSyncedWithRemote = value; }
        }

        private IQAccountManager AccountManager { get { return accountManager.Value; } }
        private Lazy<IQAccountManager> accountManager = new Lazy<IQAccountManager>(() =>
        {
            return QContext.Container.Resolve<IQAccountManager>();
        });

        private static object appStateSyncIsInProgressLock = new object();

        /// <summary>
        /// Lazy makes the singleton construction thread-safe and defers it until Instance is first
        /// read.
        /// </summary>
        private static Lazy<QCloudStateManager> instance = new Lazy<QCloudStateManager>(() =>
        {
            return new QCloudStateManager();
        });

        protected QCloudStateManager()
        {
            this.httpClient = QContext.Container.Resolve<IQHttpClient>();
            // Bearer authentication is set once on the shared client; every request from this
            // manager depends on it.
            this.httpClient.Authentication = QHttpAuthentication.Bearer;
        }

        public override bool PerformMigrations()
        {
            return false;
        }

        /// <summary>
        /// Retrieves the most recent app state from the cloud.
        /// </summary>
        /// <returns>The app state if available. Null will be returned if the app state can not be ascertained from the cloud.</returns>
        protected override IQAppState LoadAppState()
        {
            IQAppState result = null;
            // The check and the set happen under one lock so only one thread can begin a load.
            // Once synced, later loads return null without a request.
            lock(appStateSyncIsInProgressLock)
            {
                if (this.AppStateIsSyncedWithRemote || this.appStateSyncIsInProgress)
                {
                    return result;
                }
                this.appStateSyncIsInProgress = true;
            }

            try
            {
                if (this.AccountManager != null && this.AccountManager.LoginStatus == QAccountLoginStatus.LoggedIn)
                {
                    // Runs the async load on the thread pool and blocks for up to 60 seconds. On
                    // timeout the wait gives up, result stays null and the flag is cleared even
                    // though the request may still finish later.
                    Task.Run(async () =>
                    {
                        result = await this.LoadAppStateFromPlatform();
                    }).Wait(60000);
                }
            }
            catch (Exception e)
            {
                QLog.LogException(this, e, QLogLevel.Warning);
            }
            finally
            {
                // Cleared outside the lock, so a save that checks the flag without locking may
                // still see it set for a moment.
                this.appStateSyncIsInProgress = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the current app state with the cloud
        /// </summary>
        /// <param name="state">The state to save</param>
        /// <returns>True if the state was successfully saved, false if the state could not be saved due to an error</returns>
        public override bool SaveAppState(IQAppState state)
        {
            bool result = false;
            // This read is not taken under the lock used by LoadAppState, so a load and a save can
            // overlap.
            if (this.appStateSyncIsInProgress)
            {
                return result;
            }

            IQDevice device = QContext.Container.Resolve<IQDevice>();
            if (!device.IsNetworkAvailable)
            {
                QLog.Write(this, "No network connection available, unable to save app state with the server", QLogLevel.Error);
                return result;
            }

            this.appStateSyncIsInProgress = true;
            try
            {
                if (this.AccountManager != null && this.AccountManager.LoginStatus == QAccountLoginStatus.LoggedIn)
                {
                    // The returned task is not awaited, so result is true once the request is
                    // started, not once the server accepts it.
                    SaveAppStateToPlatform(state);
                    result = true;
                }
            }
            finally
            {
                this.appStateSyncIsInProgress = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes the current app state file (all data will be lost!)
        /// </summary>
        public override void DeleteAppState()
        {
            currentAppState = null;
            OnAppStateDeleted?.Invoke(this, EventArgs.Empty);
        }


        protected override IQAnonState LoadAnonState()
        {
            return null;
        }

        public override bool SaveAnonState(IQAnonState state)
        {
            return true;
        }

        public override void DeleteAnonState()
        {
        }

        public override bool SaveLibraryData(QLibraryData libraryData)
        {
            return false;
        }

        public override QLibraryData LoadLibraryData()
        {
            return null;
        }

        public override bool DeleteLibraryData()
        {
            return false;
        }

        public override IQLearningModuleState LoadLearningModuleState(Guid id)
        {
            return null;
        }

        public override bool SaveLearningModuleState(IQLearningModuleState state)
        {
            return false;
        }

        public override void DeleteLearningModuleState(Guid id)
        {
        }

        public override IEnumerable<QLearningModule> LoadLocalModules()
        {
            return null;
        }

        public override bool SaveLocalModules(IEnumerable<QLearningModule> modules)
        {
            return false;
        }

        public override void DeleteLocalModules()
        {            
        }

        public override IEnumerable<QLibraryLearningModuleGroup> LoadLearningModuleGroups()
        {
            return null;
        }

        public override bool SaveLearningModuleGroups(IEnumerable<QLibraryLearningModuleGroup> groups)
        {
            return false;
        }

        public override void DeleteLearningModuleGroups()
        {
        }

        private async Task<IQAppState> LoadAppStateFromPlatform()
        {
            IQDevice device = QContext.Container.Resolve<IQDevice>();
            if (!device.IsNetworkAvailable)
            {
                QLog.Write(this, "No network connection available, unable to retrieve app state from the server", QLogLevel.Warning);
                return null;
            }

            try
            {
                var response = await this.httpClient.GetAsync(QHttpEndpoints.ClientAppStateUrl, System.Threading.CancellationToken.None, false);
                if (response.IsSuccessStatusCode)
                {
                    JObject responseJson = JObject.Parse(await response.Content.ReadAsStringAsync());
                    // The server wraps the state as a JSON string under data.StateObject, which is
                    // parsed a second time into QAppState.
                    QAppState loadedState = JsonConvert.DeserializeObject<QAppState>(responseJson["data"]["StateObject"].ToString());
                    // Marked synced only once the body is parsed; a null StateObject (no copy on
                    // the server yet) still counts as synced. If parsing fails the flag stays
                    // false, later loads try again, and the catch below logs the error.
                    this.AppStateIsSyncedWithRemote = true;
                    return loadedState;
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, "Unable to retrieve app state from the server" + e, QLogLevel.Error);
            }

            return null;
        }

        private async Task<bool> SaveAppStateToPlatform(IQAppState state)
        {
            // Whole seconds keep the state's timestamp and the request's timestamp equal. For
            // example, 10:15:30.742 is sent as 10:15:30.000.
            DateTime currentDateTime = RemoveMilliseconds(DateTime.UtcNow);
            // Written into the caller's state object before serializing, so the stored JSON
            // carries the same timestamp as the request.
            state.DateSynchronized = currentDateTime;

            QSaveAppStateRequest request = new QSaveAppStateRequest()
            {
                DateSynchronized = currentDateTime,
                StateObject = JsonConvert.SerializeObject(state),
            };

            System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(request),
            Encoding.UTF8,
            "application/json");

            try
            {
                var response = await this.httpClient.PostAsync(QHttpEndpoints.ClientAppStateUrl, content);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, "Unable to save app state on the server" + e, QLogLevel.Error);
            }
            return false;
        }

        private DateTime RemoveMilliseconds(DateTime dateTime)
        {
            // Dropping the remainder of ticks past a whole second. The DateTime built from ticks
            // has Kind Unspecified, so the UTC marker from DateTime.UtcNow is lost.
            return new DateTime(dateTime.Ticks - (dateTime.Ticks % TimeSpan.TicksPerSecond));
        }

        public override IEnumerable<QSessionDetails> LoadSessionToModulesData()
        {
            return null;
        }

        public override bool SaveSessionToModulesData(IEnumerable<QSessionDetails> sessions)
        {
            return false;
        }

        public override void DeleteSessionToModulesData()
        {            
        }
    }
}
