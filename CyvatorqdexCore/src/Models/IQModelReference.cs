namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Instances of this interface simply points to another IQModel instance.
    /// </summary>
    /// <remarks>
    /// As an example, there is a visual representation of this model with id reference="#qdxX"
    /// that points to another visual representation with reference="#qdxY", and inside <c>qdxY</c>
    /// is the visual content you want to display.
    /// </remarks>
    public interface IQModelReference
    {
        /// <summary>
        /// Model shown in place of this one; it is the target's content that gets displayed.
        /// </summary>
        IQModel Reference { get; set; }
    }
}
