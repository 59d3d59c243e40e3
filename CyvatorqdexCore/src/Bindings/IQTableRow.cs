namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a row of a <see cref="IQTable"/> layout. Its children are <see cref="IQTableData"/> cells.
    /// </summary>
    public interface IQTableRow : IQBindable, IQStylish, IQConcurrent
    {
    }
}
