namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binds to a model which supports multiple lines of text.
    /// </summary>
    public interface IQMultiline
    {
        /// <summary>
        /// Returns if the text can be multiline or not.
        /// </summary>
        bool IsMultiline { get; }
    }

}
