namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Stylish binding. Any binding that wants to allow its representation to be changed in a style sheet should implement
    /// this.
    /// </summary>
    public interface IQStylish
    {
        /// <summary>
        /// Raised when the style has changed. This would occur when a style sheet is loaded or when an elements parent style
        /// changes.
        /// </summary>
        [QBindingEvent("StyleChanged", QBindingDirection.ModelToView)]
        event QStyleChangedHandler OnStyleChanged;

        /// <summary>
        /// Executed when the model's style changed.
        /// </summary>
        [QBindingDelegate("StyleChanged")]
        void StyleChanged();
    }
}
