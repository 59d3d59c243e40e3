/*
 * Declares one method that writes a value of any type as a line.
 */
namespace Cyvator.qdex.Core
{
    public interface IQConsole
    {
        void WriteLine(object value);
    }
}
