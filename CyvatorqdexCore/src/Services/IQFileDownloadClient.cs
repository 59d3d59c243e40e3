/*
 * Downloads a URI asynchronously, optionally authenticated; targetRelativePath defaults to empty.
 */
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Services {

  public interface IQFileDownloadClient {

    Task<IQFileDownloadClientResponse> DownloadFileAsync( string requestUri, bool requiresAuthentication = false, string targetRelativePath = "" );

  }

}
