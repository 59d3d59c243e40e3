using System;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Attribute for all properties that are part of a binding.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class QBindingPropertyAttribute : QBindingAttribute
    {
        /// <summary>
        /// Base constructor.
        /// </summary>
        public QBindingPropertyAttribute()
        {
        }
    }
}
