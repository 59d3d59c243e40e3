namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Website's sub-section between misc. headings
    /// </summary>
    public class QModelDivision : QModelSection
    {
        /// <summary>
        /// Passes a fixed 1 to the section base constructor.
        /// </summary>
        public QModelDivision(IQModel parent) : base(parent, 1)
        {
        }
    }
}
