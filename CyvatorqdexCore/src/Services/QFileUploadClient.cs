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
    /// Internal implementation of an <see cref="IQFileUploadClient"/>.
    /// </summary>
    internal class QFileUploadClient : IQFileUploadClient
    {
        /// <summary>
        /// Use this http client to make the HTTP requests.
        /// </summary>
        private IQHttpClient httpClient;

        /// <summary>
        /// A helper object used to make IO file system operations.
        /// </summary>
        private IQFile file;

        /// <summary>
        /// The constructor.
        /// </summary>
        public QFileUploadClient()
        {
            // The dependencies are resolved from the container once, when the object is
            // constructed.
            httpClient = QContext.Container.Resolve<IQHttpClient>();
            file = QContext.Container.Resolve<IQFile>();
        }

        /// <summary>
        /// This lock is used to read files in a thread safe manner.
        /// </summary>
        private static readonly object fileLock = new object();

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
        /// Attempts to upload a local file to a specificed URL, which can be auth protected. Note that the upload workflow uses a
        /// multipart form-data POST implementation to upload sample data to the service.
        /// </summary>
        /// <param name="requestUri">URL to request the download from.</param>
        /// <param name="filePath">Local file path to be uploaded to the server.</param>
        /// <param name="requiresAuthentication">Set to true if the HTTP request requires authentication.</param>
        /// <returns>Returns metadata the completion status of the download.</returns>
        public async Task<IQFileUploadClientResponse> UploadFileAsync(string requestUri, string filePath, bool requiresAuthentication = false)
        {            
            // Every failure, including a read error, is caught and returned as a failed response.
            // This method never throws to its caller.
            try
            {
                // From the set of bytes from a local file path.
                byte[] imageData;
                // Lock the read into thread safe manner.
                lock (fileLock)
                {
                    // Read all the bytes from the file.
                    imageData = file.ReadAllBytes(filePath);
                }

                // Determine the filename.
                string filename = Path.GetFileName(filePath);

                // Create multi-part form data type for the POST.
                var formData = new MultipartFormDataContent();

                // Set the file and file name.
                var ByteArrayContent = new ByteArrayContent(imageData);
                // The server receives the file under the form field name "attachment", with the
                // local file name as the part's file name.
                formData.Add(ByteArrayContent, "attachment", filename);

                // Setup for calling out to the HTTP client.
                httpClient.Authentication = requiresAuthentication ? QHttpAuthentication.Bearer : QHttpAuthentication.None;

                // Make the HTTP request and await the response.
                var response = await httpClient.PostAsync(requestUri, formData, true);

                // If the request was successful
                if (response.StatusCode == System.Net.HttpStatusCode.Created)
                {
                    // Return a successful completion object.
                    return new QFileUploadClientResponse(true);
                }
                else
                {
                    // Return a failure with the exception.
                    return new QFileUploadClientResponse(false, new Exception(string.Format(CoreResources.CannotUploadFile_Url_FileName_Reason, requestUri, filePath, response.ReasonPhrase)));
                }
            }
            catch (Exception e)
            {
                // Log and return the exception error.
                QLog.Write(this, string.Format(CoreResources.CannotUploadFile_Url_FileName_Reason, requestUri, filePath, e.Message), QLogLevel.Error);
                // Only a 201 Created status counts as success. Any other status, including 200 OK,
                // gives a failed response whose error carries the reason phrase.
                return new QFileUploadClientResponse(false, e);
            }
        }
    }
}
