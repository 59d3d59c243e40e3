using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a (web q) web page / app, which can be a local hosted file system or an online app.
    /// </summary>
    public interface IQWeb : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns the URL to display in the web control.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// Raised when the URL has been changed.
        /// </summary>
        [QBindingEvent("UrlChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnUrlChanged;

        /// <summary>
        /// Executed when the model's URL changes.
        /// </summary>
        /// <param name="url">the new URL</param>
        [QBindingDelegate("UrlChanged")]
        void UrlChanged(string url);
    }
}
