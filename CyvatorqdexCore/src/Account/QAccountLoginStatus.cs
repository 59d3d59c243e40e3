/*
 * Lists the states an account's login can be in, with Default marked obsolete.
 */
using System;

namespace Cyvator.qdex.Core.Account
{
    public enum QAccountLoginStatus
    {
        [Obsolete]
        Default,
        NotLoggedIn,
        LoggedIn,
        ExpiredRefreshToken,
        AccessTokenNeedsRefreshing
    }
}
