/*
 * Carries the outcome of a refresh-token attempt as a QAccountRefreshTokenStatusCode, passed to
 * the constructor and settable afterwards. The code enum lists success, in-progress and several
 * failure states, and its Default value is marked obsolete.
 */
using System;

namespace Cyvator.qdex.Core.Account
{
    public class QRefreshTokenStatusEventArgs
    {
        public QAccountRefreshTokenStatusCode StatusCode { get; set; }

        public QRefreshTokenStatusEventArgs(QAccountRefreshTokenStatusCode statusCode)
        {
            StatusCode = statusCode;
        }
    }

    public enum QAccountRefreshTokenStatusCode
    {
        [Obsolete]
        Default,
        Success,
        LoginRequired,
        InternetNotAvailable,
        RequestError,
        UnknownError,
        InProgress,
        NoSession
    }
}
