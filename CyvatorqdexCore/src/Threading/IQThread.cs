/*
 * A thread abstraction that is started with one object argument and awaited through Join.
 */
namespace Cyvator.qdex.Core.Threading
{
    public interface IQThread
    {
        void Start(object parameter);
        void Join();
    }
}
