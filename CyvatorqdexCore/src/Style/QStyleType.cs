using System;

namespace Cyvator.qdex.Core.Style
{
    /// <summary>
    /// Attribute to store a type value for an automatic style key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class QStyleType : Attribute
    {
        /// <summary>
        /// Underlying type for the automatic style with this attribute.
        /// </summary>
        public readonly Type Type;

        /// <summary>
        /// Constructor to store the underlying type in the attribute.
        /// </summary>
        /// <param name="dataType">Underlying type of the automatic style.</param>
        public QStyleType(Type dataType)
        {
            // The type is read back by the QStyleSet indexer to choose how to convert values.
            Type = dataType;
        }
    }
}
