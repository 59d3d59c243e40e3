using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Describes a moment in time
    /// </summary>
    public class QModelDateTime : QModel
    {
        /// <summary>
        /// Holds one moment in time; only this assembly can set it.
        /// </summary>
        public DateTime Value { get; internal set; }

        public QModelDateTime(IQModel parent)
            : base(parent)
        {
        }
    }
}
