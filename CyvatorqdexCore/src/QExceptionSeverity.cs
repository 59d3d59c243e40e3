/*
 * Lists exception severities, with Error as 0 and Fatal as 1.
 */
namespace Cyvator.qdex.Core
{
    public enum QExceptionSeverity
    {
        Error,
        Fatal
    }
}
