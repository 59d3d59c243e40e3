/*
 * Talks to the document repository's REST API at QHttpEndpoints.RepoUrl. It lists documents and
 * learning-module groups, fetches one document record, downloads a document bundle to a temporary
 * zip file and deletes documents. Each call goes through the container-resolved IQHttpClient with
 * bearer authentication and checks for a success status. JSON replies are unwrapped from the
 * payload under the "data" key. Failures inside each request are logged and returned in a
 * QRepositoryClientResponse. A cancelled download is rethrown instead, after its partial file is
 * deleted. Downloads can be cancelled through QTaskService, using the document id string as the
 * task key.
 */
using Newtonsoft.Json;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace Cyvator.qdex.Core.Services
{
    internal class QRepositoryClient : IQRepositoryClient
    {
        /// <summary>
        /// Each JSON reply is an envelope object. The payload sits under this key and is
        /// deserialized a second time into the target type.
        /// </summary>
        private static readonly string REPOSITORY_RESPONSE_KEY_DATA = "data";
        private static readonly string ALL_DOCUMENTS_RESTFUL_WEB_API = @"api/v2/documents";
        private static readonly string DOWNLOAD_DOCUMENT_RESTFUL_WEB_API = @"api/v2/documents/download/{0}";
        private static readonly string SINGLE_DOCUMENT_RESTFUL_WEB_API = @"api/v2/documents/{0}";
        /// <summary>
        /// Formatted once when the type is initialized, so the query always carries clientType=0.
        /// </summary>
        private static readonly string ContentListEndpoint = String.Format("api/v2/content/list?clientType={0}", 0);
        /// <summary>
        /// Stripped from a bundle URL to turn a download address into the matching document address
        /// for DELETE.
        /// </summary>
        private static readonly string PATH_DOWNLOAD_STRING_WEB_API = @"download/";

        private IQHttpClient httpClient;
        private IQFile file;

        public QRepositoryClient()
        {
            // The client comes from the shared container, and its authentication and timeout are
            // then set on the resolved instance.
            this.httpClient = QContext.Container.Resolve<IQHttpClient>();
            // https://docs.microsoft.com/en-us/aspnet/core/security/authentication/identity-api-authorization?view=aspnetcore-3.1
            this.httpClient.Authentication = QHttpAuthentication.Bearer;
            this.httpClient.Timeout = 30000;
            this.file = QContext.Container.Resolve<IQFile>();
        }

        private void VerifyHttpResponseStatusCodeSuccess(HttpResponseMessage httpResponse)
        {
            // EnsureSuccessStatusCode throws HttpRequestException for non-2xx statuses, and each
            // caller's catch turns that into an error response.
            httpResponse.EnsureSuccessStatusCode();
        }

        public async Task<IQRepositoryClientResponse<IEnumerable<QDocumentRecord>>> GetAllDocumentsAsync()
        {
            string url = System.IO.Path.Combine(QHttpEndpoints.RepoUrl, ALL_DOCUMENTS_RESTFUL_WEB_API);
            try
            {
                HttpResponseMessage httpResponse = await this.httpClient.GetAsync(url, CancellationToken.None, true);
                this.VerifyHttpResponseStatusCodeSuccess(httpResponse);
                // The reply is read as a dictionary first. The data value is then turned back into
                // JSON text with ToString and parsed as the record list. A reply without a data
                // key throws KeyNotFoundException, which the catch below handles.
                Dictionary<string, object> jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(await httpResponse.Content.ReadAsStringAsync());
                IEnumerable<QDocumentRecord> documentRecords = JsonConvert.DeserializeObject<IEnumerable<QDocumentRecord>>(jsonDictionary[REPOSITORY_RESPONSE_KEY_DATA].ToString());
                return new QRepositoryClientResponse<IEnumerable<QDocumentRecord>>(documentRecords);
            }
            catch (Exception e)
            {
                QLog.Write(this, String.Format(CoreResources.CannotGetAllDocumentsFromRepository_Url_Reason, url, e.Message), QLogLevel.Error);
                // Errors are returned rather than thrown: Value is null and Error holds the
                // exception.
                return new QRepositoryClientResponse<IEnumerable<QDocumentRecord>>(null, e);
            }
        }

        public async Task<IQRepositoryClientResponse<QLearningModuleGroupsResponse>> GetLearningModuleGroupsResponseAsync()
        {
            string url = System.IO.Path.Combine(QHttpEndpoints.RepoUrl, ContentListEndpoint);
            try
            {
                HttpResponseMessage httpResponse = await this.httpClient.GetAsync(url, CancellationToken.None, true);
                this.VerifyHttpResponseStatusCodeSuccess(httpResponse);
                Dictionary<string, object> jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(await httpResponse.Content.ReadAsStringAsync());
                // Uses the same envelope handling as the document list, but the payload is parsed
                // as a single groups response object.
                QLearningModuleGroupsResponse response = JsonConvert.DeserializeObject<QLearningModuleGroupsResponse>(jsonDictionary[REPOSITORY_RESPONSE_KEY_DATA].ToString());
                return new QRepositoryClientResponse<QLearningModuleGroupsResponse>(response);
            }
            catch (Exception e)
            {
                QLog.Write(this, String.Format(CoreResources.CannotGetAllDocumentsFromRepository_Url_Reason, url, e.Message), QLogLevel.Error);
                return new QRepositoryClientResponse<QLearningModuleGroupsResponse>(null, e);
            }
        }

        public async Task<IQRepositoryClientResponse<QDocumentRecord>> GetDocumentAsync(Guid id)
        {
            // An empty Guid is rejected before any request is made, and the ArgumentException is
            // returned rather than thrown.
            if (id == Guid.Empty)
            {
                ArgumentException exception = new ArgumentException("id");
                QLog.DebugException(this, exception, QLogLevel.Error);
                return new QRepositoryClientResponse<QDocumentRecord>(null, exception);
            }

            string url = System.IO.Path.Combine(QHttpEndpoints.RepoUrl, String.Format(SINGLE_DOCUMENT_RESTFUL_WEB_API, id));
            try
            {
                // Headers-only completion is requested, yet the whole body is still read as a
                // string below.
                HttpResponseMessage httpResponse = await this.httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, CancellationToken.None, true);
                this.VerifyHttpResponseStatusCodeSuccess(httpResponse);
                Dictionary<string, object> jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(await httpResponse.Content.ReadAsStringAsync());
                QDocumentRecord documentRecord = JsonConvert.DeserializeObject<QDocumentRecord>(jsonDictionary[REPOSITORY_RESPONSE_KEY_DATA].ToString());
                return new QRepositoryClientResponse<QDocumentRecord>(documentRecord);
            }
            catch (Exception e)
            {
                QLog.Write(this, String.Format(CoreResources.CannotGetDocumentFromRepository_Url_Reason, url, e.Message), QLogLevel.Error);
                return new QRepositoryClientResponse<QDocumentRecord>(null, e);
            }
        }

        public async Task<IQRepositoryClientResponse<string>> DownloadDocumentAsync(Guid id)
        {
            if (id == Guid.Empty)
            {
                ArgumentException exception = new ArgumentException("id");
                QLog.DebugException(this, exception, QLogLevel.Error);
                return new QRepositoryClientResponse<string>(null, exception);
            }

            string url = System.IO.Path.Combine(QHttpEndpoints.RepoUrl, String.Format(DOWNLOAD_DOCUMENT_RESTFUL_WEB_API, id));
            // The bundle is saved in the temporary directory as the upper-case id plus .zip, so
            // repeated downloads of the same id target the same path.
            string localDestination = System.IO.Path.Combine(QContext.FileManager.TemporaryDirectory, id.ToString().ToUpper() + ".zip");
            try
            {
                // The cancellation source is looked up under the id's default string form. A task
                // started with QTaskService.AddTask under that key can therefore cancel this
                // download. With no such task the source is null, and CancellationToken.None is
                // used.
                var cts = QContext.TaskService.GetCancellationTokenSource(id.ToString());
                // Cancellation is checked before the request and again after the headers arrive,
                // so a cancel that lands between steps stops the download early.
                cts.ThrowAndCleanUpIfCancellationRequested(id.ToString());
                HttpResponseMessage httpResponse = await this.httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts == null ? CancellationToken.None : cts.Token, true);
                cts.ThrowAndCleanUpIfCancellationRequested(id.ToString());
                this.VerifyHttpResponseStatusCodeSuccess(httpResponse);
                using (Stream fileStream = file.Create(localDestination, 4096))
                using (var httpStream = await httpResponse.Content.ReadAsStreamAsync())
                {
                    // The body is copied synchronously into the file; only the flush observes the
                    // cancellation token.
                    httpStream.CopyTo(fileStream);
                    await fileStream.FlushAsync(cts == null ? CancellationToken.None : cts.Token);
                }
                return new QRepositoryClientResponse<string>(localDestination);
            }
            catch (TaskCanceledException)
            {
                // A cancelled download leaves a partial file, which is deleted before the
                // cancellation is rethrown. Unlike other failures, it is not wrapped in a
                // response.
                this.file.Delete(localDestination);
                throw;
            }
            catch (Exception e)
            {
                QLog.Write(this, String.Format(CoreResources.CannotDownloadDocumentFromRepository_Url_Reason, url, e.Message), QLogLevel.Error);
                return new QRepositoryClientResponse<string>(null, e);
            }
        }

        public async Task<IQRepositoryClientResponse<string>> DownloadDocumentAsync(QDocumentRecord documentRecord)
        {
            if (documentRecord == null)
            {
                ArgumentNullException exception = new ArgumentNullException("documentRecord");
                QLog.DebugException(this, exception, QLogLevel.Error);
                return new QRepositoryClientResponse<string>(null, exception);
            }

            // Only the record's ID is used; any BundleUrl it carries is ignored.
            return await this.DownloadDocumentAsync(documentRecord.ID);
        }

        public async Task<IQRepositoryClientResponse<bool>> DeleteDocumentAsync(Guid id)
        {
            if (id == Guid.Empty)
            {
                ArgumentException exception = new ArgumentException("id");
                QLog.DebugException(this, exception, QLogLevel.Error);
                return new QRepositoryClientResponse<bool>(false, exception);
            }

            // A stub record is built so the record overload can be reused. Its BundleUrl follows
            // the single-document pattern, which has no download segment for the replace below to
            // strip.
            QDocumentRecord documentRecord = new QDocumentRecord();
            documentRecord.ID = id;
            documentRecord.BundleUrl = System.IO.Path.Combine(QHttpEndpoints.RepoUrl, String.Format(SINGLE_DOCUMENT_RESTFUL_WEB_API, id));
            return await this.DeleteDocumentAsync(documentRecord);
        }

        public async Task<IQRepositoryClientResponse<bool>> DeleteDocumentAsync(QDocumentRecord documentRecord)
        {
            if (documentRecord == null)
            {
                ArgumentNullException exception = new ArgumentNullException("documentRecord");
                QLog.DebugException(this, exception, QLogLevel.Error);
                return new QRepositoryClientResponse<bool>(false, exception);
            }

            // Starts empty so the log line below still has a value if the BundleUrl check throws
            // first.
            string url = string.Empty;
            try
            {
                if (documentRecord.BundleUrl == null || String.IsNullOrEmpty(documentRecord.BundleUrl))
                {
                    throw new QException(String.Format(CoreResources.MissingDocumentRecordPackageUrl_Id, documentRecord.ID));
                }

                // Removes every download/ segment, so a bundle URL ending in
                // api/v2/documents/download/{id} becomes api/v2/documents/{id}, and the DELETE is
                // sent there.
                url = documentRecord.BundleUrl.Replace(PATH_DOWNLOAD_STRING_WEB_API, "");
                HttpResponseMessage httpResponse = await this.httpClient.DeleteAsync(url, CancellationToken.None, true);
                this.VerifyHttpResponseStatusCodeSuccess(httpResponse);
                return new QRepositoryClientResponse<bool>(true);
            }
            catch (Exception e)
            {
                QLog.Write(this, String.Format(CoreResources.CannotDeleteDocumentFromRepository_Url_Reason, url, e.Message), QLogLevel.Error);
                return new QRepositoryClientResponse<bool>(false, e);
            }
        }

    }

    /// <summary>
    /// Carries either a value or a failure. In the calls above, a failure has Value null or false
    /// with Error set, and a success has Error null.
    /// </summary>
    public class QRepositoryClientResponse<T> : IQRepositoryClientResponse<T>
    {
        public T Value { get; private set; }
        public Exception Error { get; private set; }

        public QRepositoryClientResponse(T value, Exception error = null)
        {
            this.Value = value;
            this.Error = error;
        }
    }
}
