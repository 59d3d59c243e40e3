/*
 * Holds default credentials and the settable repository and log URLs used for HTTP access.
 */
namespace Cyvator.qdex.Core.Communications
{
    public interface IQHttpEndpoints
    {
        string DefaultUsername { get; }
        string DefaultPassword { get; }

        string RepoUrl { get; set; }
        string LogsUrl { get; set; }
    }
}
