/*
 * Distinguishes an individual user account from an instructor account.
 */
namespace Cyvator.qdex.Core.Account
{
    public enum QUserType
    {
        Individual,
        Instructor
    }
}
