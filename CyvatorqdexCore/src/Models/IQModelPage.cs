using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Instances of this interface represent a page to be displayed on a UI.
    /// </summary>
    public interface IQModelPage : IQModelGroup, IQScriptScope, IQPage
    {
        /// <summary>
        /// Pass false to activate the page without raising its activation events, for example when
        /// restoring state.
        /// </summary>
        void TriggerActivatedEvents(bool triggerEvents);
    }
}
