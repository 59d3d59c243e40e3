namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Performs an action with no parameters and no return value.
    /// </summary>
    public delegate void QParameterlessHandler();
}
