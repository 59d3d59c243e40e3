/*
 * The shape of a thread body that takes one untyped object argument, the same kind IQThread.Start
 * accepts.
 */
namespace Cyvator.qdex.Core.Threading
{
    public delegate void ThreadRoutine(object parameter);
}
