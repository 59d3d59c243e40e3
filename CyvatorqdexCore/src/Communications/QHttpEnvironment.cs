/*
 * Holds the header names and values the application adds to its HTTP requests, together with the
 * identity of the running application.
 */
using Cyvator.qdex.Core.Account;
using System;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Holds static values used to identify the application and its session in HTTP requests.
    /// </summary>
    public static class QHttpEnvironment
    {
        /// <summary>
        /// Rebuilt on every read from the account manager's current access token as "Bearer", a
        /// space and the token, so a renewed token is used without reassignment.
        /// </summary>
        public static string HttpHeaderAuthorizationValue => $"{"Bearer"} {QContext.AccountManager.TokenEndpointResponse.AccessToken}";
        public const string HttpHeaderAuthorizationKey = "Authorization";
        public const string HttpHeaderApplicationKey = "X-Cyvator-Application";
        public const string HttpHeaderVersionKey = "X-Cyvator-Version";

        public static class Application
        {
            public const string Create = "qdex Create";
            public const string Play = "qdex Play";
            public const string Repository = "qdex Repository";
            public const string Monitor = "qdex Monitor";
            public const string CyvatorVL = "Cyvator VL";

            /// <summary>
            /// Mutable statics: the name is empty and the version null until the host application
            /// sets them.
            /// </summary>
            public static string ApplicationName = string.Empty;
            public static Version ApplicationVersion;
        }
    }
}
