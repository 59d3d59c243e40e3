/*
 * Keeps static, settable URL settings for the account, group, token, analytics and app-state
 * calls. Each full URL property joins RepoUrl and its relative path by plain string concatenation
 * at every read, so a change to either part shows in the next read. RepoUrl uses an explicitly set
 * value if there is one and otherwise asks QContext.EndpointManager for its current endpoint.
 * Default credentials are exposed read-only.
 */
namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Contains the endpoints to and from the cloud that are known to the client before runtime.
    /// </summary>
    public static class QHttpEndpoints
    {
        /// <summary>
        /// Exposed through DefaultUsername and DefaultPassword, which have no setters, so these
        /// defaults cannot be changed at runtime.
        /// </summary>
        private static readonly string DEFAULT_USERNAME = "Cyvator";
        private static readonly string DEFAULT_PASSWORD = "<default-password>";
        /// <summary>
        /// Each base URL ends with a slash and no relative path starts with one; the concatenating
        /// properties rely on this, since they add no separator.
        /// </summary>
        internal const string REPO_URL_TESTING = "https://manage-controls-testing.repo.example/";
        internal const string REPO_URL_STAGING = "https://manage-controls-staging.repo.example/";
        internal const string REPO_URL_PRODUCTION = "https://manage-controls.repo.example/";

        internal static readonly string REPO_URL_DEFAULT = REPO_URL_PRODUCTION;

        /// <summary>
        /// LogsUrl starts from the production base rather than from RepoUrl, so switching RepoUrl
        /// or the current endpoint does not move it.
        /// </summary>
        private static readonly string LOGS_URL_DEFAULT = REPO_URL_PRODUCTION;
        private static readonly string REGISTRATION_RELATIVE_URL_DEFAULT = "api/v2/account/register";
        private static readonly string AUTHENTICATION_RELATIVE_URL_DEFAULT = "Play/Login";
        private static readonly string API_VIEW_PROFILE_RELATIVE_URL_DEFAULT = "api/v2/account/info";
        private static readonly string API_UPDATE_PROFILE_RELATIVE_URL_DEFAULT = "api/v2/account/update";
        private static readonly string API_CHANGE_PASSWORD_RELATIVE_URL_DEFAULT = "api/v2/account/change_password";
        private static readonly string JOIN_GROUP_RELATIVE_URL_DEFAULT = "api/v2/groups/join";
        private static readonly string LEAVE_GROUP_RELATIVE_URL_DEFAULT = "api/v2/groups/leave";
        private static readonly string API_VIEW_GROUP_MEMBERSHIP_RELATIVE_URL_DEFAULT = "api/v2/groups";
        private static readonly string API_AUTHENTICATION_RELATIVE_URL_DEFAULT = "Token";
        private static readonly string API_RESET_PASSWORD_RELATIVE_URL_DEFAULT = "api/v2/account/forgot_password";
        private static readonly string API_GET_SET_APP_STATE_RELATIVE_URL_DEFAULT = "api/v2/account/ClientAppState";
        private static readonly string ANALYTICS_COLLECT_API = "api/v2/analytics/collect";
        private static readonly string API_LOGOUT_RELATIVE_URL_DEFAULT = "api/v2/Account/Logout";
        /// <summary>
        /// The {0} placeholder survives concatenation, so UpdateConsentUrl and DeleteAccountUrl
        /// must still be passed through string.Format with a value before use.
        /// </summary>
        private static readonly string API_UPDATE_CONSENT_RELATIVE_URL_DEFAULT = "api/v2/Account/{0}/Consent";

        private static readonly string API_DELETE_ACCOUNT_RELATIVE_URL_DEFAULT = "api/v2/Account/{0}";

        /// <summary>
        /// Null means no explicit base; the RepoUrl getter then defers to the endpoint manager.
        /// Assigning null again restores that fallback.
        /// </summary>
        private static string repoUrl = null;

        public static string DefaultUsername => DEFAULT_USERNAME;
        public static string DefaultPassword => DEFAULT_PASSWORD;

        public static string RepoUrl
        {
            // The fallback is not cached: each read with no explicit value calls GetRepoUrl, so a
            // change of current endpoint is seen at once.
            get => repoUrl ?? GetRepoUrl();
            set => repoUrl = value;
        }
        public static string LogsUrl { get; set; } = LOGS_URL_DEFAULT;

        public static string RegistrationRelativeUrl { get; set; } = REGISTRATION_RELATIVE_URL_DEFAULT;
        /// <summary>
        /// For example, with RepoUrl set to the production constant, this yields that URL followed
        /// by api/v2/account/register; changing RegistrationRelativeUrl alone changes only the path
        /// part.
        /// </summary>
        public static string RegistrationUrl => RepoUrl + RegistrationRelativeUrl;

        public static string AuthenticationRelativeUrl { get; set; } = AUTHENTICATION_RELATIVE_URL_DEFAULT;
        public static string AuthenticationUrl => RepoUrl + AuthenticationRelativeUrl;

        public static string ApiAuthenticationRelativeUrl { get; set; } = API_AUTHENTICATION_RELATIVE_URL_DEFAULT;
        public static string ApiAuthenticationUrl => RepoUrl + ApiAuthenticationRelativeUrl;

        public static string ApiResetPasswordRelativeUrl { get; set; } = API_RESET_PASSWORD_RELATIVE_URL_DEFAULT;
        public static string ApiResetPasswordUrl => RepoUrl + ApiResetPasswordRelativeUrl;

        public static string ViewProfileRelativeUrl { get; set; } = API_VIEW_PROFILE_RELATIVE_URL_DEFAULT;
        public static string ViewProfileUrl => RepoUrl + ViewProfileRelativeUrl;

        public static string UpdateProfileRelativeUrl { get; set; } = API_UPDATE_PROFILE_RELATIVE_URL_DEFAULT;
        public static string UpdateProfileUrl => RepoUrl + UpdateProfileRelativeUrl;

        public static string ChangePasswordRelativeUrl { get; set; } = API_CHANGE_PASSWORD_RELATIVE_URL_DEFAULT;
        public static string ChangePasswordUrl => RepoUrl + ChangePasswordRelativeUrl;

        public static string JoinGroupRelativeUrl { get; set; } = JOIN_GROUP_RELATIVE_URL_DEFAULT;
        public static string JoinGroupUrl => RepoUrl + JoinGroupRelativeUrl;

        public static string LeaveGroupRelativeUrl { get; set; } = LEAVE_GROUP_RELATIVE_URL_DEFAULT;
        public static string LeaveGroupUrl => RepoUrl + LeaveGroupRelativeUrl;

        public static string ViewGroupMembershipRelativeUrl { get; set; } = API_VIEW_GROUP_MEMBERSHIP_RELATIVE_URL_DEFAULT;
        public static string ViewGroupMembershipUrl => RepoUrl + ViewGroupMembershipRelativeUrl;

        public static string ClientAppStateRelativeUrl { get; set; } = API_GET_SET_APP_STATE_RELATIVE_URL_DEFAULT;
        public static string ClientAppStateUrl => RepoUrl + ClientAppStateRelativeUrl;

        public static string AnalyticsCollectRelativeUrl { get; set; } = ANALYTICS_COLLECT_API;
        public static string AnalyticsCollectUrl => RepoUrl + AnalyticsCollectRelativeUrl;

        public static string LogoutRelativeUrl { get; set; } = API_LOGOUT_RELATIVE_URL_DEFAULT;
        public static string LogoutUrl => RepoUrl + LogoutRelativeUrl;

        public static string UpdateConsentRelativeUrl { get; set; } = API_UPDATE_CONSENT_RELATIVE_URL_DEFAULT;
        /// <summary>
        /// Yields the base, then api/v2/Account/{0}/Consent, with the placeholder still unfilled.
        /// </summary>
        public static string UpdateConsentUrl => RepoUrl + UpdateConsentRelativeUrl;

        public static string DeleteAccountRelativeUrl { get; set; } = API_DELETE_ACCOUNT_RELATIVE_URL_DEFAULT;
        public static string DeleteAccountUrl => RepoUrl + DeleteAccountRelativeUrl;

        private static string GetRepoUrl()
        {
            // Reads CurrentEndpoint on each call; if this returns null, C# concatenation treats it
            // as empty, so every composed URL becomes just its relative path.
            return QContext.EndpointManager.CurrentEndpoint;
        }
    }
}
