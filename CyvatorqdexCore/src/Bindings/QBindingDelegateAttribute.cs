using System;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Attribute for owner delegate that is required to be known by the binding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class QBindingDelegateAttribute : QBindingAttribute
    {
        /// <summary>
        /// The delegate name.
        /// </summary>
        public string EventName { get; private set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventName">The delegate name.</param>
        public QBindingDelegateAttribute(string eventName)
        {
            // Holds the delegate name despite the property being called EventName.
            EventName = eventName;
        }
    }
}
