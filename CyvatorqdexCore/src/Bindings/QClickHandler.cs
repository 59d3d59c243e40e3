namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Invoked when a view has been clicked.
    /// </summary>
    public delegate void QClickHandler();
}
