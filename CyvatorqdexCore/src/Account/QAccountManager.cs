/*
 * Manages a signed-in user's session with a remote account service. It keeps the current token
 * response in memory and in token storage, works out a login status from its expiry times, and
 * runs a recurring timer that renews the access token with the refresh token. Password logins,
 * refresh renewals and the login after registration all go through Login, which stores the
 * returned token through StoreToken and copies the consent flags into app state. Logout and
 * account deletion clear the local token and the app state through the state manager. The other
 * account requests post or fetch JSON, raise events with a success flag, and on failure log the
 * error and show an alert instead of throwing. The private constructor resolves its services from
 * QContext.Container, so the container must be ready before Instance is first read.
 */
using Newtonsoft.Json;
using Cyvator.qdex.Core.Account.Models;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Core.Timing;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Unity;

namespace Cyvator.qdex.Core.Account
{
    /// <summary>
    /// Implementation of IQAccountManager.
    /// </summary>
    internal class QAccountManager : IQAccountManager
    {
        /// <summary>
        /// Storage key for the token response: the constructor loads it, StoreToken and
        /// UpdateConsentStatus save it, and DeleteLocalTokens deletes it.
        /// </summary>
        private const string ACCESS_TOKEN_RESPONSE_KEY = "accessTokenResponseKey";
        private const int ACCESS_TOKEN_REFRESH_INTERVAL = 60000; // 1 minute in milliseconds
        private const double ACCESS_TOKEN_EXPIRY_THRESHOLD = 1;

        /// <summary>
        /// Folder in QContext.FileManager.WorkingDirectory where QDev session-specific files reside.
        /// </summary>
        private const string SESSION_FOLDER = @"Session/";

        /// <summary>
        /// File name for the session's AccessTokenResponse.
        /// </summary>
        private const string ACCESS_TOKEN_FILE_NAME = @"access_token.txt";
        
        // singleton implementation
        private static readonly Lazy<QAccountManager> instance = new Lazy<QAccountManager>(() => new QAccountManager());
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory once, even when several threads read
        /// Instance at the same time.
        /// </summary>
        public static QAccountManager Instance => instance.Value;

        /// <summary>
        /// Resolved eagerly, unlike the Lazy fields, because the constructor reads the stored token
        /// straight away.
        /// </summary>
        private IQTokenStorage tokenStorage;
        /// <summary>
        /// The Lazy wrappers defer resolution until first use. For example, the device is only
        /// needed once a refresh reaches its network check.
        /// </summary>
        private Lazy<IQDevice> device;
        /// <summary>
        /// Recurring timer whose expiry starts RefreshCurrentAccessToken on the thread pool.
        /// </summary>
        private IQTimer accessTokenRefreshTimer;
        /// <summary>
        /// Guards the check-and-set of IsLoggingIn in AutomaticLogin, so only one automatic login
        /// passes the gate at a time.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// Combines the working directory with the relative folder that the migration sets in the
        /// constructor.
        /// </summary>
        public string FullSessionFolderPath => System.IO.Path.Combine(QContext.FileManager.WorkingDirectory, relativeSessionFolderPath);
        /// <summary>
        /// The checks run in order. A token whose access part expired five minutes ago but whose
        /// refresh token expires later gives AccessTokenNeedsRefreshing. A missing or expired
        /// refresh token gives ExpiredRefreshToken.
        /// </summary>
        public QAccountLoginStatus LoginStatus
        {
            get
            {
                if (TokenEndpointResponse == null)
                {
                    return QAccountLoginStatus.NotLoggedIn;
                }

                // ExpiresUtc is the absolute time set by StoreToken. A token restored from storage
                // keeps the value it was saved with, so the status stays right across restarts.
                if (TokenEndpointResponse.ExpiresUtc > DateTime.UtcNow)
                {
                    return QAccountLoginStatus.LoggedIn;
                }

                if (TokenEndpointResponse.RefreshToken != null && TokenEndpointResponse.RefreshToken.ExpiresUtc > DateTime.UtcNow)
                {
                    return QAccountLoginStatus.AccessTokenNeedsRefreshing;
                }

                return QAccountLoginStatus.ExpiredRefreshToken;
            }
        }
        /// <summary>
        /// Null when storage held nothing or after DeleteLocalTokens. It is replaced by StoreToken
        /// and changed in place by UpdateConsentStatus.
        /// </summary>
        public QAccessTokenResponseModel TokenEndpointResponse { get; private set; }

        private Lazy<IQStateManager> stateManager;

        /// <summary>
        /// Event raised when an account is being registered with the account service.
        /// </summary>
        public event EventHandler<QAccountRegistrationEventArgs> OnAccountRegistered;
        /// <summary>
        /// Raised by the Notify helpers on the caller's thread, which for a timer-driven refresh is
        /// a thread-pool thread.
        /// </summary>
        public event EventHandler<QUserLoginEventArgs> OnUserLoggedIn;
        public event EventHandler<QUserLogoutEventArgs> OnUserLoggedOut;
        public event EventHandler<QAccountDetailsChangedEventArgs> OnAccountDetailsChanged;
        public event EventHandler<QAccountPasswordChangedEventArgs> OnAccountPasswordChanged;
        public event EventHandler<QRefreshTokenStatusEventArgs> OnRefreshTokenStatusChanged;

        private Lazy<IQDirectory> directory;
        private Lazy<IQFile> file;
        /// <summary>
        /// Relative paths set by ReplaceTextFileTokenStoreWithNativeKeyStoreMigration and combined
        /// with the working directory by the two path properties.
        /// </summary>
        private string relativeSessionFolderPath;
        private string relativeAccessTokenFilePath;
        private int retryCount;


        private string FullAccessTokenFilePath => System.IO.Path.Combine(QContext.FileManager.WorkingDirectory, relativeAccessTokenFilePath);


        private void NotifyAccountRegistered(bool success)
        {
            OnAccountRegistered?.Invoke(this, new QAccountRegistrationEventArgs(success));
        }

        private void NotifyUserLoggedIn(bool success)
        {
            OnUserLoggedIn?.Invoke(this, new QUserLoginEventArgs(success));
        }

        /// <summary>
        /// The event is raised first. The synced flag is cleared only on success and only for
        /// CurrentSession or AllSessions; ApplicationSessions, AllOtherSessions and failed logouts
        /// leave it as it is.
        /// </summary>
        private void NotifyUserLoggedOut(bool success, QLogoutOption type)
        {
            OnUserLoggedOut?.Invoke(this, new QUserLogoutEventArgs(success, type));

            if (success)
            {
                // forget about app content being synced between devices when logged out
                if (type == QLogoutOption.CurrentSession || type == QLogoutOption.AllSessions)
                {
                    stateManager.Value.AppStateIsSyncedWithRemote = false;
                }
            }
        }

        private void NotifyAccountDetailsChanged(bool success)
        {
            OnAccountDetailsChanged?.Invoke(this, new QAccountDetailsChangedEventArgs(success));
        }

        private void NotifyAccountPasswordChanged(bool success)
        {
            OnAccountPasswordChanged?.Invoke(this, new QAccountPasswordChangedEventArgs(success));
        }

        private void NotifyRefreshTokenStatusChanged(QAccountRefreshTokenStatusCode statusCode)
        {
            OnRefreshTokenStatusChanged?.Invoke(this, new QRefreshTokenStatusEventArgs(statusCode));
        }
        /// <summary>
        /// The steps run in this order: the services are resolved, the migration sets the relative
        /// paths before any full path is built, the stored token is restored, and the timer starts.
        /// </summary>
        private QAccountManager() {
          
            file = new Lazy<IQFile>(() => QContext.Container.Resolve<IQFile>());
            directory = new Lazy<IQDirectory>(() => QContext.Container.Resolve<IQDirectory>());
            tokenStorage = QContext.Container.Resolve<IQTokenStorage>();
            device = new Lazy<IQDevice>(() => QContext.Container.Resolve<IQDevice>());
            stateManager = new Lazy<IQStateManager>(() => QContext.Container.Resolve<IQStateManager>());
            // activate legacy file token migration
            ReplaceTextFileTokenStoreWithNativeKeyStoreMigration();
            // restore token from storage
            // will be null if nothing is stored
            TokenEndpointResponse = tokenStorage.Load<QAccessTokenResponseModel>(ACCESS_TOKEN_RESPONSE_KEY);
            // set up timer
            accessTokenRefreshTimer = QContext.Container.Resolve<IQTimer>();
            // Recurring, so the timer keeps firing at the interval; each expiry only acts when
            // LoginStatus says a refresh is needed.
            accessTokenRefreshTimer.Recurring = true;
            accessTokenRefreshTimer.MillisecondsDueTime = ACCESS_TOKEN_REFRESH_INTERVAL;
            accessTokenRefreshTimer.OnTimerExpired += AccessTokenRefreshTimer_OnTimerExpired;
            accessTokenRefreshTimer.Start();
        }

        /// <summary>
        /// Static lock that guards the accessTokenRefreshInProgress flag.
        /// </summary>
        private static readonly object accessTokenRefreshInProgressLock = new object();
        private bool accessTokenRefreshInProgress = false;
        /// <summary>
        /// True only while AutomaticLogin is inside its Login call; other calls to Login do not set
        /// it.
        /// </summary>
        public bool IsLoggingIn { get; private set; } = false;
        /// <summary>
        /// Picks stored credentials by the app state's index, logs in, then updates the library
        /// documents. Login reports failure through its return value instead of throwing, so the
        /// document update runs whether the login worked or not.
        /// </summary>
        public async Task AutomaticLogin()
        {
            try
            {
                lock (sync)
                {
                    if (IsLoggingIn)
                    {
                        // This return goes through the finally below and skips the document
                        // update.
                        return;
                    }
                    IsLoggingIn = true;
                }
                var model = new QAccessTokenRequestModel();
                // An index past the end of the list falls back to 0. With three usernames, index 5
                // uses entry 0 and index 2 uses entry 2.
                var loginIndex = stateManager.Value.CurrentAppState.AutomaticLoginIndex >= QCoreFeatureToggle.AutomaticLoginUsername.Length ? 0 : stateManager.Value.CurrentAppState.AutomaticLoginIndex;
                model.UserName = QCoreFeatureToggle.AutomaticLoginUsername[loginIndex];
                // Uses the same index as the username, so the password list needs at least as many
                // entries as the username list.
                model.Password = QCoreFeatureToggle.AutomaticLoginPassword[loginIndex];
                await Login(model);
            }
            finally
            {
                IsLoggingIn = false;
            }
            // Reached only by a call that got past the IsLoggingIn gate.
            await QContext.LibraryManager.UpdateDocumentsAsync();
        }

        /// <summary>
        /// Updates the expiry and stores it as the current token.
        /// </summary>
        /// <param name="accessTokenModel"></param>
        public void StoreToken(QAccessTokenResponseModel accessTokenModel)
        {
            // ExpiresIn is in seconds, so 3600 received at 12:00 UTC gives 13:00 UTC. It is set
            // before Save, so the stored copy carries the absolute expiry that LoginStatus reads.
            accessTokenModel.ExpiresUtc = DateTime.UtcNow.AddSeconds(accessTokenModel.ExpiresIn); // Note: In seconds
            tokenStorage.Save(accessTokenModel, ACCESS_TOKEN_RESPONSE_KEY);
            TokenEndpointResponse = accessTokenModel;
            // Once a token is stored, the anonymous state is discarded.
            stateManager.Value.DeleteAnonState();
        }

        /// <summary>
        /// Does real work only in the AccessTokenNeedsRefreshing state, and reports the outcome
        /// through OnRefreshTokenStatusChanged.
        /// </summary>
        public async Task RefreshCurrentAccessToken()
        {
            // Only one refresh runs at a time; a call that arrives while one is running is told so
            // and returns.
            lock (accessTokenRefreshInProgressLock)
            {
                if (accessTokenRefreshInProgress)
                {
                    // The event is raised while the lock is held, so handlers run inside it.
                    NotifyRefreshTokenStatusChanged(QAccountRefreshTokenStatusCode.InProgress);
                    return;
                }
                accessTokenRefreshInProgress = true;
            }
            try
            {
                switch (LoginStatus)
                {
                    case QAccountLoginStatus.AccessTokenNeedsRefreshing:
                        break;
                    case QAccountLoginStatus.NotLoggedIn:
                        NotifyRefreshTokenStatusChanged(QAccountRefreshTokenStatusCode.NoSession);
                        return;
                    // Only a new login helps once the refresh token has expired; the token is kept,
                    // so the status stays as LoginStatus computes it.
                    case QAccountLoginStatus.ExpiredRefreshToken:
                        NotifyRefreshTokenStatusChanged(QAccountRefreshTokenStatusCode.LoginRequired);
                        return;
                    // LoggedIn, and any other status, returns without an event, so a timer tick
                    // while the token is still valid is silent.
                    default:
                        return;
                }
                // Checked only after the status, so the offline notice is raised only when a
                // refresh is actually due.
                if (!device.Value.IsNetworkAvailable)
                {
                    NotifyRefreshTokenStatusChanged(QAccountRefreshTokenStatusCode.InternetNotAvailable);
                    return;
                }
                // The answer is stored by Login, the same way as that of a password login.
                var model = new QAccessTokenRequestModel(QAccessTokenGrantType.RefreshToken);
                // RefreshToken is non-null here, because AccessTokenNeedsRefreshing requires it.
                model.RefreshTokenId = TokenEndpointResponse.RefreshToken.Id.ToString();
                // On failure Login has already logged the error and shown an alert; this call adds
                // only the RequestError status.
                var success = await Login(model);
                NotifyRefreshTokenStatusChanged(success ? QAccountRefreshTokenStatusCode.Success : QAccountRefreshTokenStatusCode.RequestError);
            }
            finally
            {
                // Also runs on the early returns inside the switch, so the next timer tick can try
                // again.
                accessTokenRefreshInProgress = false;
            }
        }

        private void AccessTokenRefreshTimer_OnTimerExpired()
        {
            // Queued on the thread pool, so the timer callback does not wait for the network call.
            Task.Run(RefreshCurrentAccessToken);
        }

        public void StopRefreshTimer()
        {
            // The constructor always assigns the timer; the check only guards against an
            // unassigned field.
            if(accessTokenRefreshTimer == null)
            {
                return;
            }    
            accessTokenRefreshTimer.Stop();
        }

        public void StartRefreshTimer()
        {
            if (accessTokenRefreshTimer == null)
            {
                return;
            }
            accessTokenRefreshTimer.Start();
        }

        /// <summary>
        /// Deletes the currently stored tokens and sets it to null.
        /// </summary>
        private void DeleteLocalTokens(bool displayNotification, QLogoutOption type)
        {
            // reset apps state
            DeleteAllStateInformation();
            tokenStorage.Delete(ACCESS_TOKEN_RESPONSE_KEY);
            TokenEndpointResponse = null;
            NotifyUserLoggedOut(true, type);
            if (displayNotification)
            {
                QAlertService.ShowNotification(CoreResources.LogoutSuccessful);
            }
        }

        /// <summary>
        /// Asks the server to revoke the refresh token, then acts locally by option. With force, a
        /// non-OK reply is treated as success. An exception from the request itself still goes to
        /// the catch, where nothing local is deleted.
        /// </summary>
        public async Task Logout(QLogoutOption type, bool displayNotification = true, bool force = false)
        {
            try
            {
                var client = QContext.Container.Resolve<IQHttpClient>();
                // Make a request to the endpoint to add the refresh token to the revoke list
                client.Authentication = QHttpAuthentication.Bearer;
                // Null when there is no token or no refresh token; the request then carries
                // QLogoutOption.None instead of the chosen option.
                var refreshTokenId = TokenEndpointResponse?.RefreshToken?.Id.ToString();
                var stringContent = new StringContent(JsonConvert.SerializeObject(new QLogoutRequestModel(refreshTokenId == null ? QLogoutOption.None : type, refreshTokenId)),
                 Encoding.UTF8,
                 "application/json"
             );
                var response = await client.PostAsync(QHttpEndpoints.LogoutUrl, stringContent, false);
                if (response.StatusCode == HttpStatusCode.OK || force)
                {
                    // Only the three listed options remove the local token. Any other option falls
                    // through and does nothing locally.
                    switch (type)
                    {
                        case QLogoutOption.CurrentSession:
                        case QLogoutOption.ApplicationSessions:
                        case QLogoutOption.AllSessions:
                            DeleteLocalTokens(displayNotification, type);
                            break;
                        // Other sessions are ended on the server; this device keeps its token and
                        // only raises the event and shows a message.
                        case QLogoutOption.AllOtherSessions:
                            NotifyUserLoggedOut(true, type);
                            QAlertService.Show(CoreResources.LogoutOtherSessionsMessage);
                            break;
                    }
                }
                else
                {
                    // The server's error description becomes the exception message that the catch
                    // shows in the alert.
                    var data = response.Content.ReadAsStringAsync().Result;
                    var responseModel = JsonConvert.DeserializeObject<QAuthenticationErrorResponseModel>(data);
                    throw new Exception(responseModel.ErrorDescription);
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.LogoutFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(string.IsNullOrWhiteSpace(e.Message) ? CoreResources.LogoutFailureMessage : e.Message, null, true);
                // A failed logout raises the event with false and leaves the local token and the
                // app state unchanged.
                NotifyUserLoggedOut(false, type);
            }       
        }

        /// <summary>
        /// Wipes all five kinds of state data held by the state manager. Logout and account
        /// deletion reach it through DeleteLocalTokens.
        /// </summary>
        private void DeleteAllStateInformation()
        {
            stateManager.Value.DeleteLearningModuleGroups();
            stateManager.Value.DeleteLocalModules();
            stateManager.Value.DeleteAppState();
            stateManager.Value.DeleteAnonState();
            stateManager.Value.DeleteLibraryData();
        }

        public async Task<bool> Login(QAccessTokenRequestModel model)
        {
            // A JSON round trip turns the model into a flat string dictionary, so each property
            // becomes a form field named as Json.NET serializes it.
            var jsonModel = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(model));
            try
            {
                // The client is disposed when the request and the response handling finish.
                using (var httpClient = QContext.Container.Resolve<IQHttpClient>())
                {
                    var content = httpClient.CreateFormUrlEncodedContent(jsonModel);
                    var response = await httpClient.PostAsync(QHttpEndpoints.ApiAuthenticationUrl, content, false);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var responseModel = JsonConvert.DeserializeObject<QAccessTokenResponseModel>(await response.Content.ReadAsStringAsync());
                        StoreToken(responseModel);

                        // Runs after StoreToken, so the app state takes its consent flags from the
                        // new token response.
                        var appState = stateManager.Value.CurrentAppState;
                        appState.IsDataConsentGiven = responseModel.IsDataConsentGiven;
                        appState.IsEmailConsentGiven = responseModel.IsEmailConsentGiven;
                        stateManager.Value.SaveAppState(appState);

                        // Raised after the token and the app state are saved, so handlers see the
                        // LoggedIn status.
                        NotifyUserLoggedIn(true);
                        return true;
                    }
                    else
                    {
                        // The failure event is raised before the error body is read or parsed.
                        NotifyUserLoggedIn(false);
                        var data = response.Content.ReadAsStringAsync().Result;
                        QAuthenticationErrorResponseModel responseModel = null;
                        try
                        {
                            responseModel = JsonConvert.DeserializeObject<QAuthenticationErrorResponseModel>(data);
                        }
                        catch (Exception deserializeException)
                        {
                            QLog.Write(this, deserializeException.Message, QLogLevel.Information);
                            // A body that is not valid JSON is reported as the server-unavailable
                            // message instead of the parser's error.
                            throw new QException(CoreResources.ServerUnavailableMessage);
                        }
                        // If the body parses but is the JSON literal null, responseModel is null
                        // and this line throws a NullReferenceException, which the catch below
                        // shows as a message.
                        throw new Exception(responseModel.ErrorDescription);
                    }
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.LoginFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(string.IsNullOrWhiteSpace(e.Message) ? CoreResources.LoginFailureMessage : e.Message, null, true);
            }
            // Reached after any caught exception, including one thrown after StoreToken on the
            // success path. In that case the token is stored but the result is false.
            return false;

        }

        /// <summary>
        /// Calls the webservice to requeste a password reset
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ResetPassword(QForgotPasswordRequestModel model, EventHandler<EventArgs> dismissedAction = null)
        {
            var client = QContext.Container.Resolve<IQHttpClient>();
            var content = new StringContent(
                 JsonConvert.SerializeObject(model),
                 Encoding.UTF8,
                 "application/json"
             );
            try
            {
                var response = await client.PostAsync(QHttpEndpoints.ApiResetPasswordUrl, content, false);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    NotifyAccountPasswordChanged(true);
                    QAlertService.Show(CoreResources.ResetPasswordLinkMessage, forceShow: true, dismissedAction: dismissedAction);
                    return true;
                }
                else
                {
                    NotifyAccountPasswordChanged(false);
                    var data = await response.Content.ReadAsStringAsync();
                    var responseModel = JsonConvert.DeserializeObject<QAccountResponseModel>(data);
                    // StateErrorMessage is preferred; ErrorMessage is used only when
                    // StateErrorMessage is null or blank.
                    throw new Exception(
                        string.IsNullOrWhiteSpace(responseModel.StateErrorMessage) ?
                        responseModel.ErrorMessage :
                        responseModel.StateErrorMessage);
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.ResetPasswordFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(
                    string.IsNullOrWhiteSpace(e.Message) ?
                        CoreResources.ResetPasswordFailureMessage :
                        e.Message, null, true);
            }
            return false;
        }

        /// <summary>
        /// Registration is followed by a password login with the same email and password.
        /// </summary>
        public async Task<bool> RegisterAccount(QRegisterAccountRequestModel model)
        {
            var client = QContext.Container.Resolve<IQHttpClient>();
            var content = new StringContent(
                 JsonConvert.SerializeObject(model),
                 Encoding.UTF8,
                 "application/json"
             );
            try
            {
                var response = await client.PostAsync(QHttpEndpoints.RegistrationUrl, content, false);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // must explicitly login
                    var passwordModel = new QAccessTokenRequestModel();
                    passwordModel.UserName = model.Email;
                    passwordModel.Password = model.Password;
                    // The result of this login is not checked. If it fails, Login shows its own
                    // alert, and this method still raises the success event and returns true.
                    await Login(passwordModel);

                    NotifyAccountRegistered(true);
                    return true;
                }
                else
                {
                    NotifyAccountRegistered(false);
                    var data = await response.Content.ReadAsStringAsync();
                    var responseModel = JsonConvert.DeserializeObject<QAccountResponseModel>(data);
                    throw new Exception(
                        string.IsNullOrWhiteSpace(responseModel.StateErrorMessage) ?
                        responseModel.ErrorMessage :
                        responseModel.StateErrorMessage);
                }
            }
            catch(Exception e)
            {
                QLog.Write(this, CoreResources.AccountCreationFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(
                    string.IsNullOrWhiteSpace(e.Message) ?
                        CoreResources.AccountCreationFailureMessage :
                        e.Message, null, true);
            }
            return false;
        }

        /// <summary>
        /// Returns the parsed profile on OK. Any other status returns null with no alert; only an
        /// exception shows one.
        /// </summary>
        public async Task<QAccountDetailsResponse> GetAccountDetails()
        {
            var client = QContext.Container.Resolve<IQHttpClient>();
            client.Authentication = QHttpAuthentication.Bearer;
            try
            {
                var response = await client.GetAsync(QHttpEndpoints.ViewProfileUrl, HttpCompletionOption.ResponseContentRead, true);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var data = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<QAccountDetailsResponse>(data);
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.AccountDetailsViewFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(
                    string.IsNullOrWhiteSpace(e.Message) ?
                        CoreResources.AccountDetailsViewFailureMessage :
                        e.Message, null, true);
            }
            return null;
        }

        /// <summary>
        /// The body is read before the status check, because the success alert, the Forbidden error
        /// and the parsed error all use it.
        /// </summary>
        public async Task<bool> UpdateAccountDetails(QUpdateAccountDetailsRequest model, EventHandler<EventArgs> dismissedAction = null)
        {
            var client = QContext.Container.Resolve<IQHttpClient>();
            client.Authentication = QHttpAuthentication.Bearer;
            var content = new StringContent(
                 JsonConvert.SerializeObject(model),
                 Encoding.UTF8,
                 "application/json"
             );
            try
            {
                var response = await client.PostAsync(QHttpEndpoints.UpdateProfileUrl, content, false);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    NotifyAccountDetailsChanged(true);
                    // The success body is shown as the message with surrounding double quotes
                    // trimmed, so a JSON string body "\"Saved\"" is shown as Saved.
                    QAlertService.Show(responseContent.Trim('"'), forceShow: true, dismissedAction: dismissedAction);
                    return true;
                }
                else
                {
                    // A Forbidden reply is treated as plain text, not as a QAccountResponseModel.
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        NotifyAccountDetailsChanged(false);
                        throw new Exception(responseContent.Trim('"'));
                    }
                    NotifyAccountDetailsChanged(false);
                    var responseModel = JsonConvert.DeserializeObject<QAccountResponseModel>(responseContent);
                    throw new Exception(
                        string.IsNullOrWhiteSpace(responseModel.StateErrorMessage) ?
                        responseModel.ErrorMessage :
                        responseModel.StateErrorMessage);
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.AccountDetailsUpdateFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(
                    string.IsNullOrWhiteSpace(e.Message) ?
                        CoreResources.AccountDetailsUpdateFailureMessage :
                        e.Message, null, true);
            }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as UpdateAccountDetails, but raises OnAccountPasswordChanged,
        /// the same event that ResetPassword uses.
        /// </summary>
        public async Task<bool> ChangePassword(QChangePasswordRequest model, EventHandler<EventArgs> dismissedAction = null)
        {
            var client = QContext.Container.Resolve<IQHttpClient>();
            client.Authentication = QHttpAuthentication.Bearer;
            var content = new StringContent(
                 JsonConvert.SerializeObject(model),
                 Encoding.UTF8,
                 "application/json"
             );
            try
            {
                var response = await client.PostAsync(QHttpEndpoints.ChangePasswordUrl, content, false);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    NotifyAccountPasswordChanged(true);
                    QAlertService.Show(responseContent.Trim('"'), forceShow: true, dismissedAction: dismissedAction);
                    return true;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        NotifyAccountPasswordChanged(false);
                        throw new Exception(responseContent.Trim('"'));
                    }
                    NotifyAccountPasswordChanged(false);
                    var responseModel = JsonConvert.DeserializeObject<QAccountResponseModel>(responseContent);
                    throw new Exception(
                        string.IsNullOrWhiteSpace(responseModel.StateErrorMessage) ?
                        responseModel.ErrorMessage :
                        responseModel.StateErrorMessage);
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.PasswordChangeFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(
                    string.IsNullOrWhiteSpace(e.Message) ?
                        CoreResources.PasswordChangeFailureMessage :
                        e.Message, null, true);
            }
            return false;
        }

        /// <summary>
        /// The app was previously using a file to store the user's tokens.
        /// We've since moved to using the native storage.
        /// This function deletes the legacy token file and the session folder if they are present.
        /// </summary>
        private void ReplaceTextFileTokenStoreWithNativeKeyStoreMigration()
        {
            this.relativeSessionFolderPath = SESSION_FOLDER;
            relativeAccessTokenFilePath = System.IO.Path.Combine(this.relativeSessionFolderPath, ACCESS_TOKEN_FILE_NAME);

            // The token file is removed before the folder that holds it is deleted.
            if(file.Value.Exists(FullAccessTokenFilePath))
            {
                file.Value.Delete(FullAccessTokenFilePath);
            }
            if(directory.Value.Exists(FullSessionFolderPath))
            {
                directory.Value.Delete(FullSessionFolderPath, false);
            }
        }

        /// <summary>
        /// Needs a current token: UserId is read before the try, so with no token the exception
        /// reaches the caller instead of the alert.
        /// </summary>
        public async Task<bool> UpdateConsentStatus(QConsentFlags model)
        {
            var accountId = TokenEndpointResponse.UserId;
            // The account id is placed into the endpoint's format string.
            var updateConsentUrl = String.Format(QHttpEndpoints.UpdateConsentUrl, accountId);
            try
            {
                using (var httpClient = QContext.Container.Resolve<IQHttpClient>())
                {
                    httpClient.Authentication = QHttpAuthentication.Bearer;

                    var stringContent = new StringContent(
                        JsonConvert.SerializeObject(model),
                        Encoding.UTF8,
                        "application/json"
                    );

                    var response = await httpClient.PostAsync(updateConsentUrl, stringContent, false);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Both consent dates get the same timestamp, even when only one of the
                        // flags changed.
                        var timeStamp = DateTime.UtcNow;
                        TokenEndpointResponse.IsDataConsentGiven = model.IsDataConsentGiven;
                        TokenEndpointResponse.DateDataConsentChanged = timeStamp;
                        TokenEndpointResponse.IsEmailConsentGiven = model.IsEmailConsentGiven;
                        TokenEndpointResponse.DateEmailConsentChanged = timeStamp;
                        // Saved again under the same key. ExpiresUtc is left as it was, because
                        // StoreToken is not called.
                        tokenStorage.Save(TokenEndpointResponse, ACCESS_TOKEN_RESPONSE_KEY);
                        return true;
                    }
                    else
                    {
                        var data = response.Content.ReadAsStringAsync().Result;
                        QAuthenticationErrorResponseModel responseModel = null;
                        try
                        {
                            responseModel = JsonConvert.DeserializeObject<QAuthenticationErrorResponseModel>(data);
                        }
                        catch (Exception deserializeException)
                        {
                            QLog.Write(this, deserializeException.Message, QLogLevel.Information);
                            throw new QException(CoreResources.ServerUnavailableMessage);
                        }
                        throw new Exception(responseModel.ErrorDescription);
                    }
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.ErrorUpdatingConsentMessage + e, QLogLevel.Information);
                QAlertService.Show(string.IsNullOrWhiteSpace(e.Message) ? CoreResources.ErrorUpdatingConsentMessage : e.Message, null, true);
            }
            return false;
        }

        /// <summary>
        /// Like UpdateConsentStatus, this needs a current token, since UserId is read before the
        /// try.
        /// </summary>
        public async Task<bool> DeleteAccount()
        {
            var accountId = TokenEndpointResponse.UserId;
            var deleteAccountUrl = String.Format(QHttpEndpoints.DeleteAccountUrl, accountId);
            try
            {
                using (var httpClient = QContext.Container.Resolve<IQHttpClient>())
                {
                    httpClient.Authentication = QHttpAuthentication.Bearer;

                    var content = httpClient.CreateFormUrlEncodedContent(new Dictionary<string, string>());
                    var response = await httpClient.DeleteAsync(deleteAccountUrl, false);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // DeleteLocalTokens also calls DeleteAllStateInformation, so the state is
                        // cleared twice.
                        DeleteAllStateInformation();
                        // Acts as a current-session logout without a notification: the local token
                        // is removed and the logout event fires before OnUserDeleted.
                        DeleteLocalTokens(displayNotification: false, type: QLogoutOption.CurrentSession);
                        OnUserDeleted?.Invoke(this, new EventArgs());
                        return true;
                    }
                    else
                    {
                        var data = response.Content.ReadAsStringAsync().Result;
                        QAuthenticationErrorResponseModel responseModel = null;
                        try
                        {
                            responseModel = JsonConvert.DeserializeObject<QAuthenticationErrorResponseModel>(data);
                        }
                        catch (Exception deserializeException)
                        {
                            QLog.Write(this, deserializeException.Message, QLogLevel.Information);
                            throw new QException(CoreResources.ServerUnavailableMessage);
                        }
                        throw new Exception(responseModel.ErrorDescription);
                    }
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, CoreResources.AccountDeletionFailureMessage + e, QLogLevel.Information);
                QAlertService.Show(string.IsNullOrWhiteSpace(e.Message) ? CoreResources.AccountDeletionFailureMessage : e.Message, null, true);
            }
            return false;
        }

        /// <summary>
        /// Raised only after a successful account deletion, once the local token and state are
        /// gone.
        /// </summary>
        public event EventHandler OnUserDeleted;

        /// <summary>
        /// False when there is no token; otherwise the data-consent flag of the current token
        /// response.
        /// </summary>
        public bool HasAgreedToGDPRTerms => TokenEndpointResponse == null ? false : TokenEndpointResponse.IsDataConsentGiven;

        /// <summary>
        /// False when there is no token; otherwise the email-consent flag of the current token
        /// response.
        /// </summary>
        public bool HasAgreedToEmail => TokenEndpointResponse == null ? false : TokenEndpointResponse.IsEmailConsentGiven;

        public void PerformMigrations()
        {
        }
    }
}
