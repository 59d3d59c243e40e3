namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Callout showing formatted or structured module content; the platform registers its implementation.
    /// </summary>
    public interface IQModuleCallout : IQCallout
    {
    }
}
