namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Invoked when a view has been tapped.
    /// </summary>
    public delegate void QTapHandler();
}
