/*
 * Tracks which management server the application talks to. It offers fixed testing, staging,
 * production and default addresses plus one custom address, and persists the choice in the app
 * state held by IQStateManager. One lazily created instance loads the saved type and custom
 * address on first use. ChangeTo and ChangeToCustom check the request, update the in-memory type,
 * save it through SynchronizeState, and then call ResetApp. ResetApp either raises
 * EndpointHasChanged at once or, when a user is logged in, first logs out on the UI thread and
 * raises it only after the app state has been deleted.
 */
using System;
using System.Collections.Generic;
using Unity;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Communications.Interfaces;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Core.Threading;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Communications.Classes
{
    /// <summary>
    /// Defines a class used to change the endpoints with which the application is communicating with.
    /// This class encapsulates the stateful information required (such as Login/Logout)
    /// </summary>
    public class QHttpEndpointManager : IQHttpEndpointManager
    {
        #region Properties
        
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance once even under concurrent first
        /// access. The constructor resolves IQStateManager from QContext.Container, so Instance
        /// must not be read before that container is set up.
        /// </summary>
        private static readonly Lazy<QHttpEndpointManager> instance = new Lazy<QHttpEndpointManager>(() => new QHttpEndpointManager());

        public static QHttpEndpointManager Instance
        {
            get { return instance.Value; }
        }

        IQStateManager stateManager;
        
        Dictionary<QManageEndpointType, string> endpoints;
        public Dictionary<QManageEndpointType, string> Endpoints
        {
            get { return endpoints; }
        }

        /// <summary>
        /// The constructor overwrites this initial None with the saved type.
        /// </summary>
        QManageEndpointType currentType = QManageEndpointType.None;
        public QManageEndpointType CurrentType
        {
            get
            {
                // None means the type is not yet known: the getter reloads it from app state and
                // caches it, unless the stored type is None as well.
                if (currentType == QManageEndpointType.None)
                {
                    var state = stateManager.CurrentAppState;
                    currentType = state.CurrentManageEndpointType;
                }
                return currentType;
            }
        }

        public string CurrentEndpoint
        {
            get 
            { 
                // This reads the field rather than CurrentType, so None falls through to the
                // default address without consulting app state.
                switch (currentType)
                {
                    case QManageEndpointType.Custom:
                        return customEndpoint;
                    case QManageEndpointType.Testing:
                    case QManageEndpointType.Staging:
                    case QManageEndpointType.Production:
                        return endpoints[currentType];
                    case QManageEndpointType.None:
                    case QManageEndpointType.Default:
                    default:
                        return endpoints[QManageEndpointType.Default];
                }
            }
        }

        public bool CanChange
        {
            get 
            {
                // Nothing is cached: every read and write goes to the current app state, and the
                // setter saves it immediately.
                return stateManager.CurrentAppState.EnableManageEndpointChange;
            }
            set 
            { 
                var state = stateManager.CurrentAppState;
                state.EnableManageEndpointChange = value;
                stateManager.SaveAppState(state);
            }
        }

        string defaultEndpoint = QHttpEndpoints.REPO_URL_DEFAULT;
        public string DefaultEndpoint 
        {
            get { return defaultEndpoint; }
            set 
            {
                // Returns early on an equal value. In the constructor this always happens, because
                // the field already holds REPO_URL_DEFAULT, so the setter never reaches the
                // endpoints dictionary while it is still null.
                if (defaultEndpoint == value) { return; }
                // A malformed URI throws ArgumentException here, leaving both the field and the
                // dictionary unchanged.
                string validated = ValidateUri(value);
                defaultEndpoint = validated;
                endpoints[QManageEndpointType.Default] = validated;
            }

        }

        #endregion

        #region Events

        public event EventHandler EndpointHasChanged;
        public event EventHandler EndpointWillChange;
        public event EventHandler EndpointChangeFailure;

        #endregion

        #region Constructors

        private QHttpEndpointManager()
        {
            DefaultEndpoint = QHttpEndpoints.REPO_URL_DEFAULT;
            endpoints = new Dictionary<QManageEndpointType, string>();
            endpoints.Add(QManageEndpointType.Testing, "https://manage-testing.example/");
            endpoints.Add(QManageEndpointType.Staging, "https://manage-staging.example/");
            endpoints.Add(QManageEndpointType.Production, "https://manage.example/");
            endpoints.Add(QManageEndpointType.Default, QHttpEndpoints.REPO_URL_DEFAULT);
            // customEndpoint is still the empty string from its initializer at this point; it is
            // replaced below once the saved value has been read.
            endpoints.Add(QManageEndpointType.Custom, customEndpoint);

            stateManager = QContext.Container.Resolve<IQStateManager>();
            var state = stateManager.CurrentAppState;
            customEndpoint = state.CurrentManageEndpoint;
            endpoints[QManageEndpointType.Custom] = customEndpoint;
            currentType = state.CurrentManageEndpointType;
        }
        
        #endregion
        
        #region ChangeTo

        string customEndpoint = string.Empty;

        /// <summary>
        /// Changes the endpoints with which the application is communicating with to a predefined type
        /// This function handles Login status - in that if you are currently logged-in, when you change endpoints, you will be logged out.
        /// </summary>
        /// <param name="type">The predefined endpoint to switch to</param>
        /// <returns>Success status of the operation</returns>
        public bool ChangeTo(QManageEndpointType type)
        {

            // A request for the current type raises EndpointHasChanged without EndpointWillChange,
            // so listeners still get the completion event when nothing changed.
            if (type == currentType)
            {
                // Nothing to do, moving on...
                EndpointHasChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }

            EndpointWillChange?.Invoke(this, EventArgs.Empty);
            switch (type)
            {
                // Listeners are told of the failure before NotSupportedException reaches the
                // caller, and no state has been changed.
                case QManageEndpointType.Custom:
                    EndpointChangeFailure?.Invoke(this, EventArgs.Empty);
                    throw new NotSupportedException("When specifying a custom location, an endpoint must be provided. Use ChangeToCustom instead.");
                case QManageEndpointType.Default:
                case QManageEndpointType.Staging:
                case QManageEndpointType.Production:
                case QManageEndpointType.Testing:
                    // The new type is saved before ResetApp runs, and the logout path saves it
                    // once more after the app state is deleted.
                    currentType = type;
                    SynchronizeState();
                    ResetApp();
                    return true;
                case QManageEndpointType.None:
                default:
                    EndpointChangeFailure?.Invoke(this, EventArgs.Empty);
                    throw new NotSupportedException("This value cannot be used when switching environments.");
            }
        }

        /// <summary>
        /// Changes the endpoints with which the application is communicating with to a custom endpoint
        /// This function handles Login status - in that if you are currently logged-in, when you change endpoints, you will be logged out.
        /// </summary>
        /// <param name="endpoint">The endpoint to switch to</param>
        /// <returns>Success status of the operation</returns>
        public bool ChangeToCustom(string endpoint)
        {
            // Validation runs outside the try block, so a malformed address propagates
            // ArgumentException instead of returning false, and a null argument throws from
            // ToLowerInvariant.
            string validated = ValidateUri(endpoint);
            if (validated == customEndpoint && currentType == QManageEndpointType.Custom)
            {
                // Nothing to do, moving on...
                EndpointHasChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            // After normalization, an address equal to one of the predefined ones is switched by
            // type instead, so Custom only ever holds an address outside that set. For example, a
            // predefined address typed in upper case without a final slash normalizes to its
            // stored form and becomes that type.
            if (validated == QHttpEndpoints.REPO_URL_DEFAULT)
            {
                return ChangeTo(QManageEndpointType.Default);
            }
            if (validated == "https://manage-testing.example/")
            {
                return ChangeTo(QManageEndpointType.Testing);
            }
            if (validated == "https://manage-staging.example/")
            {
                return ChangeTo(QManageEndpointType.Staging);
            }
            if (validated == "https://manage.example/")
            {
                return ChangeTo(QManageEndpointType.Production);
            }

            // Any exception from the listeners, the save or the reset makes this return false
            // after raising EndpointChangeFailure. Fields assigned before the failure stay
            // changed.
            try
            {
                EndpointWillChange?.Invoke(this, EventArgs.Empty);
                customEndpoint = validated;
                endpoints[QManageEndpointType.Custom] = customEndpoint;
                currentType = QManageEndpointType.Custom;
                SynchronizeState();
                ResetApp();
            }
            catch (Exception)
            {
                EndpointChangeFailure?.Invoke(this, EventArgs.Empty);
                return false;
            }
            return true;
        }

        static string ValidateUri(string endpoint)
        {
            // Lower-cases and trims the whole string and appends a slash if one is missing. Two
            // spellings that differ only in case, surrounding spaces or the final slash therefore
            // compare equal in ChangeToCustom.
            string temp = endpoint.ToLowerInvariant().Trim();
            temp = temp.EndsWith("/") ? temp : temp + "/";
            if (!Uri.IsWellFormedUriString(temp, UriKind.Absolute))
            {
                // The message quotes the caller's original text, not the normalized one.
                throw new ArgumentException(endpoint + " is not a valid URI");
            }
            return temp;
        }

        void ResetApp()
        {
            IQAccountManager account = QContext.AccountManager;

            // With nobody logged in there is no session to end, so the change is reported at once.
            if (account.LoginStatus == QAccountLoginStatus.LoggedIn)
            {
                var uiThreadExecutor = QContext.Container.Resolve<IQUIThreadExecutor>();
                // The logout runs on the UI thread, and EndpointHasChanged is left to the
                // app-state-deleted handler rather than being raised here.
                uiThreadExecutor.RunOnUIThread(async () => // Do the logging out at the UI level
                {
                    // Subscribing before awaiting Logout means the deletion is not missed if it
                    // happens during the logout call.
                    stateManager.OnAppStateDeleted += StateManager_OnAppStateDeleted;
                    await QContext.AccountManager.Logout(QLogoutOption.CurrentSession, true, true);
                });
            }
            else
            {
                EndpointHasChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void StateManager_OnAppStateDeleted(object sender, EventArgs e)
        {
            // Unsubscribes first so the handler reacts to one deletion only, then saves the
            // endpoint settings again after the deletion before reporting the change.
            stateManager.OnAppStateDeleted -= StateManager_OnAppStateDeleted;
            SynchronizeState();
            EndpointHasChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SynchronizeState()
        {
            // Saves customEndpoint whatever the current type, so the last custom address survives
            // a switch to a predefined type and is reloaded by the constructor. Both flags are set
            // to true on every save.
            var state = stateManager.CurrentAppState;
            state.CurrentManageEndpointType = currentType;
            state.DisplayAlternateAutoLoginSettings = true;
            state.EnableManageEndpointChange = true;
            state.CurrentManageEndpoint = customEndpoint;
            stateManager.SaveAppState(state);
        }

        #endregion
    }
}
