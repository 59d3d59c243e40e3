/*
 * Declares two contracts: keyed persistence of objects, and an account manager. The storage's Save
 * and Delete return a bool, and Load returns the value stored under a key as a type the caller
 * chooses. The account manager handles login, logout, registration, account details, password,
 * consent, deletion and refreshing of access tokens. It exposes its state through LoginStatus and
 * IsLoggingIn and announces changes through events. CS1591 warnings for missing XML docs are
 * suppressed around both interfaces.
 */
#pragma warning disable 1591

using System;

namespace Cyvator.qdex.Core
{
    public interface IQTokenStorage
    {
        bool Save(object obj, string key);
        T Load<T>(string key);
        bool Delete(string key);
        string StorageFileName { get; set; }
        string StorageFolderPath { get; set; }
        string StorageFileAbsolutePath { get; }
    }
}

namespace Cyvator.qdex.Core.Account
{
    public interface IQAccountManager
    {
        bool IsLoggingIn { get; }

        QAccountLoginStatus LoginStatus { get; }

        QAccessTokenResponseModel TokenEndpointResponse { get; }

        string FullSessionFolderPath { get; }

        bool HasAgreedToGDPRTerms { get; }

        bool HasAgreedToEmail { get; }

        event EventHandler<QAccountRegistrationEventArgs> OnAccountRegistered;
        event EventHandler<QUserLoginEventArgs> OnUserLoggedIn;
        event EventHandler<QUserLogoutEventArgs> OnUserLoggedOut;
        event EventHandler<QAccountDetailsChangedEventArgs> OnAccountDetailsChanged;
        event EventHandler<QAccountPasswordChangedEventArgs> OnAccountPasswordChanged;
        /// <summary>
        /// Refresh outcomes arrive as a QAccountRefreshTokenStatusCode wrapped in
        /// QRefreshTokenStatusEventArgs.
        /// </summary>
        event EventHandler<QRefreshTokenStatusEventArgs> OnRefreshTokenStatusChanged;
        event EventHandler OnUserDeleted;

        void StoreToken(QAccessTokenResponseModel model);
        /// <summary>
        /// Both flags are optional, so a plain Logout(type) call passes true for
        /// displayNotification and false for force.
        /// </summary>
        System.Threading.Tasks.Task Logout(QLogoutOption type, bool displayNotification = true, bool force = false);
        System.Threading.Tasks.Task<bool> Login(QAccessTokenRequestModel model);
        /// <summary>
        /// ResetPassword, UpdateAccountDetails and ChangePassword each take an optional
        /// dismissedAction, null by default, typed like IQAlert's OnDismissed handler.
        /// </summary>
        System.Threading.Tasks.Task<bool> ResetPassword(QForgotPasswordRequestModel model, EventHandler<EventArgs> dismissedAction = null);
        System.Threading.Tasks.Task<bool> RegisterAccount(QRegisterAccountRequestModel account);
        System.Threading.Tasks.Task<QAccountDetailsResponse> GetAccountDetails();
        System.Threading.Tasks.Task<bool> UpdateAccountDetails(QUpdateAccountDetailsRequest model, EventHandler<EventArgs> dismissedAction = null);
        System.Threading.Tasks.Task<bool> ChangePassword(QChangePasswordRequest model, EventHandler<EventArgs> dismissedAction = null);
        System.Threading.Tasks.Task AutomaticLogin();
        System.Threading.Tasks.Task RefreshCurrentAccessToken();
        void StopRefreshTimer();
        void StartRefreshTimer();
        void PerformMigrations();
        System.Threading.Tasks.Task<bool> UpdateConsentStatus(QConsentFlags model);
        System.Threading.Tasks.Task<bool> DeleteAccount();
    }
}

#pragma warning restore 1591
