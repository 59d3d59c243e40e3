using System;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Defines the base class for all binding attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public abstract class QBindingAttribute : Attribute
    {
        /// <summary>
        /// Base constructor.
        /// </summary>
        protected QBindingAttribute()
        {
        }
    }
}
