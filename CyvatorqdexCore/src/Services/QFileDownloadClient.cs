using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Unity;

namespace Cyvator.qdex.Core.Services
{
    /// <summary>
    /// Internal implementation of an <see cref="IQFileDownloadClient"/>.
    /// </summary>
    internal class QFileDownloadClient : IQFileDownloadClient
    {
        /// <summary>
        /// Use this http client to make the HTTP requests that go without the sign-in.
        /// </summary>
        private IQHttpClient httpClient;

        /// <summary>
        /// The http client of the requests that go with the sign-in. The sign-in stays on this client
        /// alone, so concurrent requests don't change each other's and no other host is sent it.
        /// </summary>
        private IQHttpClient signedInHttpClient;

        /// <summary>
        /// A helper object used to make IO file system operations.
        /// </summary>
        private IQFile file;

        /// <summary>
        /// A helper object used to make IO directory operations.
        /// </summary>
        private IQDirectory directory;

        /// <summary>
        /// The constructor.
        /// </summary>
        public QFileDownloadClient()
        {
            // The dependencies are resolved from the container when the object is constructed. The
            // registrations must therefore exist before the first instance is created.
            httpClient = QContext.Container.Resolve<IQHttpClient>();
            signedInHttpClient = QContext.Container.Resolve<IQHttpClient>();
            signedInHttpClient.Authentication = QHttpAuthentication.Bearer;
            file = QContext.Container.Resolve<IQFile>();
            directory = QContext.Container.Resolve<IQDirectory>();
        }

        /// <summary>
        /// Determines if the <see cref="HttpResponseMessage"/> is successful and throws an exception if it is not.
        /// </summary>
        /// <param name="httpResponse">The response message.</param>
        private void VerifyHttpResponseStatusCodeSuccess(HttpResponseMessage httpResponse)
        {
            // Determine from the status code within the repsonse object. If it's not successful, this method will throw an exception.
            httpResponse.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Attempts to download a file from a specificed download URL, which can be auth protected.
        /// </summary>
        /// <param name="requestUri">URL to request the download from.</param>
        /// <param name="requiresAuthentication">Set to true if the HTTP request requires authentication.</param>
        /// <param name="targetRelativePath">Relative folder path where the result download will be stored. Default is the root cache folder.</param>
        ///                                 This sub-folder will be cached within the platform specific cache directory provided by MAUI.
        /// <returns>Returns metadata the completion status of the download.</returns>
        public async Task<IQFileDownloadClientResponse> DownloadFileAsync(string requestUri, bool requiresAuthentication = false, string targetRelativePath = "")
        {
            // Every failure, including a non-success status code, is caught and returned as a
            // failed response. This method never throws to its caller.
            try
            {
                // Setup for calling out to the HTTP client.
                var requestHttpClient = requiresAuthentication ? signedInHttpClient : httpClient;

                // Make the HTTP request and await the response.
                HttpResponseMessage response = await requestHttpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, System.Threading.CancellationToken.None, true);
                // Ensure a successful response from the request. If not, an exception will be thrown.
                VerifyHttpResponseStatusCodeSuccess(response);

                // Attempt to read all the bytes returned from the HTTP request.
                byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                // Create a temporary cache file name randomly.
                string tempCacheFileName = Guid.NewGuid().ToString();

                // Determine the path to the target download folder.
                string targetRelativeFolderPath = Path.Combine(QContext.FileManager.CacheDirectory, targetRelativePath);

                // Ensure the target folder exists.
                directory.CreateDirectory(targetRelativeFolderPath);

                // Determine the full cache path to store the downloaded file, using the folder and the random name.
                string downloadPath = Path.Combine(targetRelativeFolderPath, tempCacheFileName);
                // Write all the bytes to the cache folder.
                using (Stream stream = file.Create(downloadPath, 4096))
                {
                    // The whole body is buffered in memory before it is written, so large
                    // downloads need memory equal to their size. Each call writes to a new random
                    // GUID name and never reuses a file, so repeated downloads of one URL leave
                    // separate files behind.
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }

                // Return an object with successful completion of the request and the path to the downloaded file.
                return new QFileDownloadClientResponse(true, downloadPath);
            }
            catch (Exception e)
            {
                // Log any error.
                QLog.Write(this, string.Format(CoreResources.CannotDownloadFile_Url_Reason, requestUri, e.Message), QLogLevel.Error);
                // Return an object with a failed state and the error.
                return new QFileDownloadClientResponse(false, null, e);
            }
        }
    }
}
