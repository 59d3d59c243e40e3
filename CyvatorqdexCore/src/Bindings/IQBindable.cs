using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Core bindable type. Any type that can be bound to a UI element will implement this interface.
    /// </summary>
    public interface IQBindable : IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns a descendant given a relative path from this binding.
        /// e.g. given relativeReference = "@../../../sibling/child".
        /// </summary>
        IQBindable GetReferencedModel(string relativeReference);
    }
}
