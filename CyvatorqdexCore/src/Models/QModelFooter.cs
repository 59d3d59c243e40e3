namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a structured footer section in the QML document
    /// </summary>
    public class QModelFooter : QModelSection, IQModelFooter
    {
        /// <summary>
        /// A footer has no parent and passes a fixed 1 to the section base.
        /// </summary>
        public QModelFooter()
            : base(1)
        {
        }
    }
}
