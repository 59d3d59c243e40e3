namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// For any binding that wants a clickable interface.
    /// </summary>
    public interface IQClick
    {
        /// <summary>
        /// Event raised when this control is clicked.
        /// </summary>
        [QBindingEvent("Click", QBindingDirection.TwoWay)]
        event QClickHandler OnClick;

        /// <summary>
        /// Invoked when the view is clicked.
        /// </summary>
        [QBindingDelegate("Click")]
        [QScriptable]
        void Click();
    }
}
