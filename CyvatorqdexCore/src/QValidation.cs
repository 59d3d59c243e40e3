/*
 * Declares the validation event handler delegate and the two validation severities, Warning and
 * Error.
 */
namespace Cyvator.qdex.Core
{
    public delegate void QValidationEventHandler(object sender, QValidationEventArgs args);

    public enum QValidationSeverity
    {
        Warning,
        Error
    }
}
