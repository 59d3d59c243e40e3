namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Marker that starts a new page where it stands.
    /// </summary>
    public interface IQModelPageBreak : IQModel
    {
    }
}
