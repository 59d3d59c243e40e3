namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Callout showing a single run of unstyled text; the platform registers its implementation.
    /// </summary>
    public interface IQPlainTextCallout : IQCallout
    {
    }
}
