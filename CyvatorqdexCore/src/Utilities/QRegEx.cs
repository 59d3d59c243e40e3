/*
 * Holds an email-matching pattern with no ^ or $ anchors, so it can match inside longer text.
 */
namespace Cyvator.qdex.Core.Utilities
{
    public static class QRegEx
    {
        public const string Email =
            @"[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";
    }
}
