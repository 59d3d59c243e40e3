using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a link to another location for reference, and document navigational purposes
    /// </summary>
    /// <seealso cref="IQModel"/>
    public class QModelLink : QModel
    {
        /// <summary>
        /// Target of the link; only this assembly can set it.
        /// </summary>
        public Uri Link { get; internal set; }

        public QModelLink(IQModel parent)
            : base(parent)
        {
        }
    }
}
