namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// An event raised when a value view has changed.
    /// </summary>
    public delegate void QValueChangedHandler<T>(T value);

    /// <summary>
    /// An event raised when a value view has changed with two arguments
    /// </summary>
    public delegate void QValueChangedHandler<T1, T2>(T1 value1, T2 value2);
}
