/*
 * Looks up a stream driver by protocol string, in an old, an asynchronous or a synchronous client
 * form.
 */
namespace Cyvator.qdex.Core.Communications
{
    public interface IQStreamDriverFactory
    {
        IQOldStreamDriver GetDriver(string protocol);
        IQAsyncStreamDriver GetAsyncDriver(string protocol);
        IQClientStreamDriver GetClientDriver(string protocol);
    }
}
