using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A page is a view that serves a specific utility.
    /// </summary>
    public interface IQPage : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// A page number. This helps the library maintain a list of pages for for navigation, etc.
        /// </summary>
        int PageNumber { get; }

        /// <summary>
        /// Returns whether this page is currently active.
        /// </summary>
        bool Active { get; }

        /// <summary>
        /// Raised when this page has been selected.
        /// </summary>
        [QBindingEvent("ActiveChanged", QBindingDirection.ViewToModel)]
        event QValueChangedHandler<bool> OnActiveChanged;

        /// <summary>
        /// Executes when this page's active state has changed.
        /// </summary>
        /// <param name="active">the page state</param>
        [QBindingDelegate("ActiveChanged")]
        void ActiveChanged(bool active);
    }
}
