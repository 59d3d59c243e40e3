namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// An event raised when a view style has changed.
    /// </summary>
    public delegate void QStyleChangedHandler();
}
