using System;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Attribute for owner events that are required to implement the binding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event)]
    public class QBindingEventAttribute : QBindingAttribute
    {
        /// <value>Indicates if the event is used to notify the binding from it's owner or if this event is used to notify the owner of changes in the biding.</value>
        public QBindingDirection Direction { get; protected set; }
        /// <summary>
        /// The event name.
        /// </summary>
        public string EventName { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventName">The event naem.</param>
        /// <param name="direction">Indicates if the event is used to notify the binding from it's owner or if this event is used to notify the owner of changes in the biding.</param>
        public QBindingEventAttribute(string eventName, QBindingDirection direction)
        {
            // Direction tells whether the event carries owner changes into the binding or binding
            // changes out to the owner.
            Direction = direction;
            EventName = eventName;
        }
    }
}
