/*
 * Declares one method that returns a base URL as a string.
 */
namespace Cyvator.qdex.Core
{
    public interface IQBaseUrl
    {
        string Get();
    }
}
