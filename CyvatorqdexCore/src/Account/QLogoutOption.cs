/*
 * Lists which sessions a logout should end, with None as the first value.
 */
namespace Cyvator.qdex.Core.Account
{
    public enum QLogoutOption
    {
        None,
        CurrentSession,
        ApplicationSessions,
        AllOtherSessions,
        AllSessions
    }
}
