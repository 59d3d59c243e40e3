/*
 * Start and Stop contract for the in-app HTTP API server.
 */
namespace Cyvator.qdex.Play.Core.Services.Interfaces
{
    public interface IQApiServer
    {
        void Start();

        void Stop();
    }
}
