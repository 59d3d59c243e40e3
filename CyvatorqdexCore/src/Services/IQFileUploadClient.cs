/*
 * Uploads a local file to a URI asynchronously, with optional authentication.
 */
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Services {

  public interface IQFileUploadClient {

    Task<IQFileUploadClientResponse> UploadFileAsync( string requestUri, string filePath, bool requiresAuthentication = false );
  }

}
