using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Cyvator.qdex.Core.Extensions.Net.Http;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Numerics;
using System.Threading;
using Cyvator.qdex.Core.Utilities;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Unity;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// Rest client
    /// </summary>
    public class QRestClient : IQRestClient, IDisposable
    {
        #region Constants and Fields

        // Default timeout for http requests.
        const int DefaultTimeout = 30000;

        // Text media type
        const string MediaTypeTextPlain = @"text/plain";

        // Json media type
        const string MediaTypeApplicationJson = @"application/json";

        // Binary media type
        const string MediaTypeApplicationOctetStream = @"application/octet-stream";

        // Xml media type
        const string MediaTypeApplicationXml = @"application/xml";

        // Xml media type
        const string MediaTypeTextXml = @"text/xml";

        // Application form type
        const string MediaTypeFormUrlEncoded = @"application/x-www-form-urlencoded";

        // Multi-part form content
        const string MediaTypeMultipartFormData = @"multipart/form-data";

        // Multi-part mixed content
        const string MediaTypeMultipartMixed = @"multipart/mixed";

        // Content inline
        const string ContentDispositionInline = @"inline";

        // Content attachment
        const string ContentDispositionAttachment = @"attachment";

        // Content form data
        const string ContentDispositionFormData = @"form-data";

        // The http client
        private IQHttpClient httpClient;

        // Task ids
        readonly List<string> taskIds;

        // Add Callback handles
        private long callbackCounter;

        // Head callbacks
        private Dictionary<long, Action<QRestResponse>> headCallbacks;

        // Get callbacks
        private Dictionary<long, Action<QRestResponse>> getCallbacks;

        // Download callbacks
        private Dictionary<long, Action<QRestResponse>> downloadCallbacks;

        // Post callbacks
        private Dictionary<long, Action<QRestResponse>> postCallbacks;

        // Put callbacks
        private Dictionary<long, Action<QRestResponse>> putCallbacks;

        // Locking object
        static readonly object syncLock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="System.String" /> that represents the Timeout for the client.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        public int Timeout
        {
            get { return httpClient.Timeout; }
            set { httpClient.Timeout = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="QHttpAuthentication" /> that represents the authentication for the client.
        /// </summary>
        /// <value>
        /// The authentication.
        /// </value>
        public string Authentication
        {
            get { return httpClient.Authentication.ToString(); }
            set
            {
                QHttpAuthentication auth = QHttpAuthentication.None;
                // A value that is not a member of the enum leaves auth at None, because TryParse
                // sets its out value to default on failure; None is the default here only if it is
                // the zero member.
                Enum.TryParse(value, out auth);
                httpClient.Authentication = auth;
            }
        }

        /// <summary>
        /// Gets the default request headers.
        /// </summary>
        /// <value>
        /// The default request headers.
        /// </value>
        public HttpRequestHeaders DefaultRequestHeaders
        {
            get { return httpClient.DefaultRequestHeaders; }
        }

        /// <summary>
        /// Gets and set the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public string User
        {
            get { return httpClient.User; }
            set { httpClient.User = value; }
        }

        /// <summary>
        /// Gets and set the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get { return httpClient.Password; }
            set { httpClient.Password = value; }
        }

        /// <summary>
        /// Gets and set the access token. Used with Token authentication
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        public string Token
        {
            get { return httpClient.AccessToken; }
            set { httpClient.AccessToken = value; }
        }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="QRestClient" /> class.
        /// </summary>
        public QRestClient()
        {
            // The client is resolved under the "NoQdexAuthorization" registration, and the
            // authentication set below is applied to that instance.
            httpClient = QContext.Container.Resolve<IQHttpClient>("NoQdexAuthorization");
            taskIds = new List<string>();

            callbackCounter = 0;
            headCallbacks = new Dictionary<long, Action<QRestResponse>>();
            getCallbacks = new Dictionary<long, Action<QRestResponse>>();
            downloadCallbacks = new Dictionary<long, Action<QRestResponse>>();
            postCallbacks = new Dictionary<long, Action<QRestResponse>>();
            putCallbacks = new Dictionary<long, Action<QRestResponse>>();

            // Setting Timeout passes the value straight to the HTTP client, so the default of
            // 30000 is only as meaningful as that client's unit.
            Timeout = DefaultTimeout;
            Authentication = QHttpAuthentication.None.ToString();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="QRestClient" /> class.
        /// </summary>
        ~QRestClient()
        {
            Dispose(false);
        }

        #endregion

        #region Implementation of IDisposable Interface

        /// <summary>
        /// Releases the resources
        /// </summary>
        public void Dispose()
        {
            // calling the internal dispose
            Dispose(true);
        }

        /// <summary>
        /// Releases the unmanaged and if specified the managed resources
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Callbacks are cleared before the tasks are cancelled, so cancelled requests report
            // to no listener.
            ClearAllCallbacks();

            // A copy is iterated because completing or cancelled tasks remove their ids from
            // taskIds.
            foreach (var taskId in taskIds.ToList())
            {
                QContext.TaskService.CancelTask(taskId);
            }

            // The finalizer path cancels tasks but leaves the HTTP client alone, since it may
            // already have been finalized.
            if (disposing && httpClient != null)
            {
                httpClient.Dispose();
                httpClient = null;
            }
        }
        #endregion

        #region Event Declaration

        /// <summary>
        /// (Event : Head Request Complete) complete event for a Head Request
        /// </summary>
        private event Action<QRestResponse> HeadCompleted = null;

        /// <summary>
        /// (Event : Get Request Complete) complete event for a Get Request
        /// </summary>
        private event Action<QRestResponse> GetCompleted = null;

        /// <summary>
        /// (Event : Download Request Complete) complete event for a Download Request
        /// </summary>
        private event Action<QRestResponse> DownloadCompleted = null;

        /// <summary>
        /// (Event : Post Request Complete) complete event for a Post Request
        /// </summary>
        private event Action<QRestResponse> PostCompleted = null;

        /// <summary>
        /// (Event : Put Request Complete) complete event for a Put Request
        /// </summary>
        private event Action<QRestResponse> PutCompleted = null;
        #endregion

        #region Callback Methods

        /// <summary>
        /// Adds a callback for a Head Response Event.
        /// </summary>
        /// <param name="action">The callback Function to add</param>
        /// <returns>Callback Handle</returns>
        public long AddHeadCallback(Action<QRestResponse> action)
        {
            // The action is subscribed before the handle is stored, so it fires for requests that
            // finish even if the handle is never used to remove it.
            HeadCompleted += action;

            // The counter increases outside the lock, so two threads adding at once can get the
            // same handle, and the second Add then throws; the event was already subscribed before
            // that happens.
            var handle = ++callbackCounter;
            lock (syncLock)
            {
                headCallbacks.Add(handle, action);
            }

            return handle;
        }

        /// <summary>
        /// Adds a callback for a Get Response Event.
        /// </summary>
        /// <param name="action">The callback Function to add</param>
        /// <returns>Callback Handle</returns>
        public long AddGetCallback(Action<QRestResponse> action)
        {
            GetCompleted += action;

            var handle = ++callbackCounter;
            lock (syncLock)
            {
                getCallbacks.Add(handle, action);
            }

            return handle;
        }

        /// <summary>
        /// Adds a callback for a Download Response Event.
        /// </summary>
        /// <param name="action">The callback Function to add</param>
        /// <returns>Callback Handle</returns>
        public long AddDownloadCallback(Action<QRestResponse> action)
        {
            DownloadCompleted += action;

            var handle = ++callbackCounter;
            lock (syncLock)
            {
                downloadCallbacks.Add(handle, action);
            }

            return handle;
        }

        /// <summary>
        /// Adds a callback for a Post Response Event.
        /// </summary>
        /// <param name="action">The callback Function to add</param>
        /// <returns>Callback Handle</returns>
        public long AddPostCallback(Action<QRestResponse> action)
        {
            PostCompleted += action;

            var handle = ++callbackCounter;
            lock (syncLock)
            {
                postCallbacks.Add(handle, action);
            }

            return handle;
        }

        /// <summary>
        /// Adds a callback for a Put Response Event.
        /// </summary>
        /// <param name="action">The callback Function to add</param>
        /// <returns>Callback Handle</returns>
        public long AddPutCallback(Action<QRestResponse> action)
        {
            PutCompleted += action;

            var handle = ++callbackCounter;
            lock (syncLock)
            {
                putCallbacks.Add(handle, action);
            }

            return handle;
        }

        /// <summary>
        /// Removes a callback for a Head Response Event.
        /// </summary>
        /// <param name="handle">The callback handle to remove</param>
        public void RemoveHeadCallback(long handle)
        {
            lock (syncLock)
            {
                // An unknown or already removed handle is ignored.
                if (headCallbacks.ContainsKey(handle))
                {
                    // Removing through the stored delegate unsubscribes one occurrence of it, so
                    // an action registered twice stays subscribed until both handles are removed.
                    HeadCompleted -= headCallbacks[handle];
                    headCallbacks.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Removes a callback for a Get Response Event.
        /// </summary>
        /// <param name="handle">The callback handle to remove</param>
        public void RemoveGetCallback(long handle)
        {
            lock (syncLock)
            {
                if (getCallbacks.ContainsKey(handle))
                {
                    GetCompleted -= getCallbacks[handle];
                    getCallbacks.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Removes a callback for a Download Response Event.
        /// </summary>
        /// <param name="handle">The callback handle to remove</param>
        public void RemoveDownloadCallback(long handle)
        {
            lock (syncLock)
            {
                if (downloadCallbacks.ContainsKey(handle))
                {
                    DownloadCompleted -= downloadCallbacks[handle];
                    downloadCallbacks.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Removes a callback for a Post Response Event.
        /// </summary>
        /// <param name="handle">The callback handle to remove</param>
        public void RemovePostCallback(long handle)
        {
            lock (syncLock)
            {
                if (postCallbacks.ContainsKey(handle))
                {
                    PostCompleted -= postCallbacks[handle];
                    postCallbacks.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Removes a callback for a Put Response Event.
        /// </summary>
        /// <param name="handle">The callback handle to remove</param>
        public void RemovePutCallback(long handle)
        {
            lock (syncLock)
            {
                if (putCallbacks.ContainsKey(handle))
                {
                    PutCompleted -= putCallbacks[handle];
                    putCallbacks.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Clears all callbacks for a Post Response Event.
        /// </summary>
        public void ClearPostCallbacks()
        {
            // Only the event is cleared; the handle map keeps its entries, so a later Remove with
            // an old handle finds the entry and unsubscribes nothing.
            PostCompleted = null;
        }

        /// <summary>
        /// Clears all callbacks for a Put Response Event.
        /// </summary>
        public void ClearPutCallbacks()
        {
            PutCompleted = null;
        }

        /// <summary>
        /// Clears all callbacks.
        /// </summary>
        public void ClearAllCallbacks()
        {
            // The maps and events are cleared without taking the lock, so a request finishing at
            // the same moment may still see the old event.
            headCallbacks.Clear();
            getCallbacks.Clear();
            downloadCallbacks.Clear();
            postCallbacks.Clear();
            putCallbacks.Clear();

            HeadCompleted = null;
            GetCompleted = null;
            DownloadCompleted = null;
            PostCompleted = null;
            PutCompleted = null;
        }

        #endregion

        #region GET Interface

        /// <summary>
        /// Performs a HEAD request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri"> The Uri the request is sent to.</param>
        /// <returns>
        /// The task id.
        /// </returns>
        public string Head(string requestUri)
        {
            try
            {
                Object restResponse = null;
                HttpResponseMessage httpResponse = null;

                var taskId = Guid.NewGuid().ToString();
                // The task is registered before its id is added to taskIds, so a task that
                // finishes quickly can try to remove its id before it was added and leave a stale
                // id behind.
                QContext.TaskService.AddTask(taskId,
                    // function
                    () =>
                    {
                        try
                        {
                            // acquire the token that will be used to cancel the progress if cancelled
                            var cts = QContext.TaskService.GetCancellationTokenSource(taskId);

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // issue the head.
                            httpResponse = httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cts.Token).Result;

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // create the rest response
                            restResponse = CreateRestResponse(httpResponse);
                        }
                        catch (OperationCanceledException oce)
                        {
                            QLog.Write(this, oce.Message, QLogLevel.Debug);
                        }
                        catch (Exception ex)
                        {
                            QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                            // Any other failure reports status "error" with the generic error
                            // title; a response that already arrived keeps its HTTP code.
                            restResponse = CreateRestResponse(httpResponse, CoreResources.ErrorTitle, "error");
                        }

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            HeadCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    },
                    // cancelled function
                    () =>
                    {
                        // when cancelled, fire the completed fn (if any)
                        restResponse = CreateRestResponse(httpResponse, CoreResources.HttpRequestCancelled, "error");

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            HeadCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    });

                // add the task id to the list
                taskIds.Add(taskId);

                // return the task id
                return taskId;
            }
            catch (Exception ex)
            {
                QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                // Only exceptions raised while registering the task reach the caller; failures
                // during the request go to listeners instead.
                throw;
            }
        }

        /// <summary>
        /// Performs a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri"> The Uri the request is sent to.</param>
        /// <returns>
        /// The task id.
        /// </returns>
        public string Get(string requestUri)
        {
            try
            {

                Object restResponse = null;
                HttpResponseMessage httpResponse = null;

                var taskId = Guid.NewGuid().ToString();
                QContext.TaskService.AddTask(taskId,
                    // function
                    () =>
                    {
                        try
                        {
                            // acquire the token that will be used to cancel the progress if cancelled
                            var cts = QContext.TaskService.GetCancellationTokenSource(taskId);

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // issue the get.
                            httpResponse = httpClient.GetAsync(requestUri, cts.Token).Result;

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // create the rest response
                            restResponse = HandleResponse(httpResponse, httpResponse?.Content, cts).Result;
                        }
                        catch (OperationCanceledException oce)
                        {
                            QLog.Write(this, oce.Message, QLogLevel.Debug);
                        }
                        catch (Exception ex)
                        {
                            QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                            restResponse = CreateRestResponse(httpResponse, CoreResources.ErrorTitle, "error");
                        }

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            GetCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    },
                    // cancelled function
                    () =>
                    {
                        // when cancelled, fire the completed fn (if any)
                        restResponse = CreateRestResponse(httpResponse, CoreResources.HttpRequestCancelled, "error");

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            GetCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    });

                // add the task id to the list
                taskIds.Add(taskId);

                // return the task id
                return taskId;
            }
            catch (Exception ex)
            {
                QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Performs a .bin/.txt/.json/xxx GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="relativeDownloadPath">The relative path off the current mobile application where content will be downloaded to. 
        /// This path can be a full relative path to a file or an existing directory</param>
        /// <param name="overwrite">Over write existing file(s) </param>
        public string Download(string requestUri, string relativeDownloadPath = "", bool overwrite = false)
        {
            try
            {
                QRestResponse restResponse = null;
                HttpResponseMessage httpResponse = null;

                var taskId = Guid.NewGuid().ToString();
                QContext.TaskService.AddTask(taskId,
                    // function
                    () =>
                    {
                        // create the file and folder objects
                        var file = QContext.Container.Resolve<IQFile>();
                        var folder = QContext.Container.Resolve<IQDirectory>();

                        // keep track of the files
                        List<Tuple<string, string>> tempFilesToCopy = null;

                        try
                        {
                            // acquire the token that will be used to cancel the progress if cancelled
                            var cts = QContext.TaskService.GetCancellationTokenSource(taskId);

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // ensure the temporary directory is there.
                            folder.CreateDirectory(QContext.FileManager.TemporaryDirectory);

                            // issue the get.
                            httpResponse = httpClient.GetAsync(requestUri, cts.Token).Result;

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            if (httpResponse != null && httpResponse.Content != null)
                            {
                                // stand up a rest response object
                                restResponse = CreateRestResponse(httpResponse);

                                var directory = "";
                                bool isShortcut = false;

                                // translate to a full path on the file system.
                                //  This is such that the file / directory object can act implicitly on the filesystem.
                                //  or if the path points to a shortcut, that is a file, override the download filename
                                if (string.IsNullOrWhiteSpace(relativeDownloadPath))
                                {
                                    // An empty or blank path defaults to the documents folder
                                    // under the app root.
                                    relativeDownloadPath = Path.DirectorySeparatorChar + "documents";
                                }
                                // GetFullPath reports through isShortcut whether the path is only a root. Any
                                // other path that is not an existing directory names the file: its parent is
                                // the directory and its name is the file name.
                                directory = QContext.FileManager.GetFullPath(relativeDownloadPath, out isShortcut);
                                string shortcutName = null;
                                if (!isShortcut && !folder.Exists(directory))
                                {
                                    shortcutName = Path.GetFileName(directory);
                                    directory = Path.GetDirectoryName(directory);
                                    relativeDownloadPath = Path.GetDirectoryName(relativeDownloadPath);
                                }
                                // The destination directory is created before any part is written,
                                // so the later moves have a directory to go to.
                                folder.CreateDirectory(directory);

                                tempFilesToCopy = new List<Tuple<string, string>>();

                                // determine if the file is comprised of multi-parts (i.e. many files in a single package)
                                if (httpResponse.Content.IsMimeMultipartContent())
                                {
                                    restResponse.IsMultipart = true;

                                    // we are using temporary directory here for two reasons:
                                    // 1) The result has fewer files, due to concurrent reads/writes (i.e. faster). The result is properly contained, for example ACRI process is in a zip in a zip and results in fewer files. 
                                    // 2) Because any file that is downloaded will trigger android media updates within the ContentProvider 
                                    //      (see: http://github.com/xamarin/Xamarin.Forms/blob/master/Xamarin.Forms.Platform.Android/DependencyServices/MediaServices.cs#L353). 
                                    //      The method does not check for temporary files.
                                    var multipartStreamProvider = new MultipartFileStreamProvider(QContext.FileManager.TemporaryDirectory);
                                    // Parts are streamed to files in the temporary directory, and
                                    // each FileData entry gives the temporary LocalFileName that
                                    // is later moved into place.
                                    multipartStreamProvider = httpResponse.Content.ReadAsMultipartAsync(multipartStreamProvider, cts.Token).Result;

                                    // if cancelled, then will throw Operation Cancelled Exception
                                    cts.ThrowIfCancellationRequested();

                                    // stand up some place holders for the response
                                    IList<QRestResponse> responseParts = new List<QRestResponse>();
                                    foreach (var fileData in multipartStreamProvider.FileData)
                                    {
                                        // Only the file name is used; the extension is worked out
                                        // but ignored here.
                                        string filename, ext = null;
                                        GetFileNameAndExtension(fileData?.Headers, out filename, out ext);

                                        // create the full path for this file.
                                        var fullFilepath = Path.Combine(directory, filename);

                                        // establish the file to move
                                        tempFilesToCopy.Add(new Tuple<string, string>(fileData.LocalFileName, fullFilepath));

                                        // create the response and add it to the list of responses
                                        var part = CreateRestResponse(httpResponse, fileData.Headers);
                                        // The path reported to listeners is relative to the app,
                                        // made from the caller's relative path and the chosen file
                                        // name, and not the full file-system path.
                                        part.LocalFilePath = Path.Combine(relativeDownloadPath, filename);
                                        responseParts.Add(part);

                                        // if cancelled, then will throw Operation Cancelled Exception
                                        cts.ThrowIfCancellationRequested();
                                    }

                                    // update the result data with the list of responses.
                                    restResponse.Result = responseParts;
                                }
                                // not multi-part, will be a single File coming back
                                else
                                {
                                    string filename, ext = null;
                                    GetFileNameAndExtension(httpResponse?.Content?.Headers, out filename, out ext);
                                    if (shortcutName != null)
                                    {
                                        filename = shortcutName;
                                    }

                                    // create the paths
                                    var tempFilepath = Path.Combine(QContext.FileManager.TemporaryDirectory, Path.GetRandomFileName());
                                    var fullFilepath = Path.Combine(directory, filename);

                                    // set the paths
                                    tempFilesToCopy.Add(new Tuple<string, string>(tempFilepath, fullFilepath));

                                    // dump the network response to a file (temp).
                                    // otherwise a dialog prompt box will appear on the user interface requesting "would you like
                                    // to save this response".
                                    using (var networkStream = httpResponse.Content.ReadAsStreamAsync().Result)
                                    using (var tmpStream = file.Open(tempFilepath, QFileMode.Create, QFileAccess.ReadWrite, QFileShare.None))
                                    {
                                        // Waiting with the token lets cancellation stop both the
                                        // copy and the wait; the stream is flushed before it is
                                        // closed so the move sees the whole file.
                                        networkStream.CopyToAsync(tmpStream, 4096, cts.Token).Wait(cts.Token);
                                        tmpStream.Flush();
                                    }

                                    // map this to the rest response
                                    restResponse = CreateRestResponse(httpResponse, httpResponse?.Content?.Headers);
                                    restResponse.LocalFilePath = Path.Combine(relativeDownloadPath, filename);

                                    // if cancelled, then will throw Operation Cancelled Exception
                                    cts.ThrowIfCancellationRequested();
                                }

                                // The move runs only if overwrite is set or none of the
                                // destination files exist yet; one existing file blocks every
                                // part, so a multipart package is either moved whole or not at
                                // all.
                                if (overwrite || tempFilesToCopy.TrueForAll(x => !file.Exists(x.Item2)))
                                {
                                    // if overwrite, remove that file (or files in the case of Multipart)
                                    foreach (var filePair in tempFilesToCopy)
                                    {
                                        // overwrite behaviour. and remove any existing file
                                        if (file.Exists(filePair.Item2))
                                        {
                                            file.Delete(filePair.Item2);
                                        }

                                        // moves file from temporary cache to documents directory.
                                        file.Move(filePair.Item1, filePair.Item2);
                                    }

                                    // Clearing the list after a successful move keeps the finally
                                    // block from deleting files that now live at their
                                    // destination; only the temporary paths are checked there, but
                                    // an empty list skips the loop entirely.
                                    tempFilesToCopy.Clear();
                                }
                                else
                                {
                                    // the file exists and was not overwritten
                                    restResponse.Status = "error";
                                    restResponse.Message = CoreResources.FilesExistConflict;

                                    // clear out the local paths, and the outcome of the operation was a failure.
                                    if (restResponse.IsMultipart)
                                    {
                                        ((IList<QRestResponse>)restResponse.Result).ForEach(x => { x.LocalFilePath = null; });
                                    }
                                    else
                                    {
                                        restResponse.LocalFilePath = null;
                                    }
                                }
                            }
                            else
                            {
                                // With no response or no content, listeners receive only status
                                // information and nothing is written to disk.
                                restResponse = CreateRestResponse(httpResponse);
                            }
                        }
                        catch (OperationCanceledException oce)
                        {
                            QLog.Write(this, oce.Message, QLogLevel.Debug);
                        }
                        catch (Exception ex)
                        {
                            QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                            restResponse = CreateRestResponse(httpResponse, CoreResources.ErrorTitle, "error");
                        }
                        // clean up the temporary files, these files did not make it to documents directory,
                        // as a result of errors, or exceptions being caught
                        finally
                        {
                            // The list is null when the request failed before the response was
                            // examined, and otherwise holds temporary files that were never moved,
                            // on error, on cancellation or on a name conflict.
                            if (tempFilesToCopy != null)
                            {
                                foreach (var filePair in tempFilesToCopy)
                                {
                                    try
                                    {
                                        if (file.Exists(filePair.Item1))
                                        {
                                            file.Delete(filePair.Item1);
                                        }
                                    }
                                    catch (Exception oex)
                                    {
                                        // A failed temporary cleanup is logged at debug level and
                                        // does not change the result reported to listeners.
                                        QLog.Write(this, oex.Message + oex.StackTrace, QLogLevel.Debug);
                                    }
                                }
                            }
                        }

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            DownloadCompleted?.Invoke(restResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    },
                    // cancelled function
                    () =>
                    {
                        // when cancelled, fire the completed fn (if any)
                        restResponse = CreateRestResponse(httpResponse, CoreResources.HttpRequestCancelled, "error");

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            DownloadCompleted?.Invoke(restResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    });

                // add the task id to the list
                taskIds.Add(taskId);

                // return the task id
                return taskId;
            }
            catch (Exception ex)
            {
                QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                throw;
            }
        }

        #endregion

        #region POST Interface
        /// <summary>
        /// Constructs the HttpContent based on the contentType and the objects provided.
        /// Performs the POST as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="objects">The objects for content.</param>
        /// <param name="contentType">Optional content type.</param>
        /// <returns>
        /// The task id.
        /// </returns>
        private string PostInternal(string requestUri, string contentType, params object[] objects)
        {
            try
            {
                Object restResponse = null;
                HttpResponseMessage httpResponse = null;

                var taskId = Guid.NewGuid().ToString();
                QContext.TaskService.AddTask(taskId,
                    // function
                    () =>
                    {
                        try
                        {
                            // acquire the token that will be used to cancel the progress if cancelled
                            var cts = QContext.TaskService.GetCancellationTokenSource(taskId);

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // get the content associated with the POST request
                            var content = GetRequestContent(contentType, objects);

                            // issue the post.
                            httpResponse = httpClient.PostAsync(requestUri, content, cts.Token).Result;

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // create the rest response
                            restResponse = HandleResponse(httpResponse, httpResponse?.Content, cts).Result;
                        }
                        catch (OperationCanceledException oce)
                        {
                            QLog.Write(this, oce.Message, QLogLevel.Debug);
                        }
                        catch (Exception ex)
                        {
                            QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                            restResponse = CreateRestResponse(httpResponse, CoreResources.ErrorTitle, "error");
                        }

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            PostCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    },
                    // cancelled function
                    () =>
                    {
                        // when cancelled, fire the completed fn (if any)
                        restResponse = CreateRestResponse(httpResponse, CoreResources.HttpRequestCancelled, "error");

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            PostCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    });

                // add the task id to the list
                taskIds.Add(taskId);

                // return the task id
                return taskId;
            }
            catch (Exception ex)
            {
                QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Performs a POST request to the specified Uri as an asynchronous operation. 
        /// Uses the http content.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="content">The content to POST</param>
        /// <returns>The task id</returns>
        public string PostContent(string requestUri, QHttpContent content)
        {
            return PostInternal(requestUri, null, content);
        }

        /// <summary>
        /// Performs a POST request to the specified Uri as an asynchronous operation. 
        /// The object is a qdex object instance and will render the data with respect
        /// to the target format of the object
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="obj">object instance</param>
        /// <returns>The task id</returns>
        public string PostObject(string requestUri, IQTabularData obj)
        {
            return PostInternal(requestUri, null, obj);
        }

        /// <summary>
        /// Performs a POST request to the specified Uri as an asynchronous operation.
        /// Generic object content, default is application/octet-stream.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="bytes">The byte array content to POST</param>
        /// <returns>The task id</returns>
        public string PostBytes(string requestUri, byte[] bytes)
        {
            return PostInternal(requestUri, null, bytes);
        }

        /// <summary>
        /// Performs a POST request to the specified Uri as an asynchronous operation.
        /// Generic object content, default is text/plain.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="str">The string content to POST</param>
        /// <returns>The task id</returns>
        public string PostString(string requestUri, string str)
        {
            return PostInternal(requestUri, null, str);
        }

        /// <summary>
        /// Performs a POST request to the specified Uri as an asynchronous operation. No content.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <returns>The task id</returns>
        public string Post(string requestUri)
        {
            return PostInternal(requestUri, null);
        }

        /// <summary>
        /// Performs a POST request to the specified Uri as an asynchronous operation. 
        /// Additional options can be specified for determining if post is in 
        /// multipart and when not, will be encoded as "application/x-www-form-urlencoded"
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="formData">The form data content to POST</param>
        /// <param name="isMultipart">if true, then content is encoded as multipart/form-data, 
        /// false will be encoded as application/x-www-form-urlencoded </param>
        /// <returns>The task id</returns>
        public string PostFormData(string requestUri, IQTabularData formData, bool isMultipart = false)
        {
            var content = GetContentList(formData, isMultipart, out string type);
            // The form content type decides between form-data multipart and url-encoded in
            // GetRequestContent.
            return PostInternal(requestUri, type, content.ToArray());
        }

        private List<object> GetContentList(IQTabularData data, bool isMultipart, out string contentType)
        {
            List<object> content = new List<object>();

            if (isMultipart)
            {
                contentType = MediaTypeMultipartFormData;
                // A null form collection is still added as one null entry; GetRequestContent skips
                // null entries, so the multipart body ends up with no parts.
                if (data == null)
                {
                    content.Add(data);
                }
                else
                {
                    foreach (var element in data)
                    {
                        // Elements that are key/value pairs contribute their value as
                        // the content; any other element is added as it is.
                        if (element is KeyValuePair<object, object> kvp)
                        {
                            content.Add(kvp.Value);
                        }
                        else
                        {
                            content.Add(element);
                        }
                    }
                }
            }
            else
            {
                contentType = MediaTypeFormUrlEncoded;
                // The form-url-encoded path passes the collection as a single object, which
                // becomes one FormUrlEncodedContent once ToObject is applied.
                content.Add(data);
            }

            return content;
        }

        #endregion

        #region PUT Interface

        /// <summary>
        /// Constructs the HttpContent based on the contentType and the objects provided.
        /// Performs the PUT as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to.</param>
        /// <param name="contentType">Optional content type.</param>
        /// <param name="objects">The objects for content.</param>
        /// <returns>The task id</returns>
        private string PutInternal(string requestUri, string contentType, params object[] objects)
        {
            try
            {
                Object restResponse = null;
                HttpResponseMessage httpResponse = null;

                var taskId = Guid.NewGuid().ToString();
                QContext.TaskService.AddTask(taskId,
                    // function
                    () =>
                    {
                        try
                        {
                            // acquire the token that will be used to cancel the progress if cancelled
                            var cts = QContext.TaskService.GetCancellationTokenSource(taskId);

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // get the content associated with the PUT request
                            var content = GetRequestContent(contentType, objects);

                            // issue the put.
                            httpResponse = httpClient.PutAsync(requestUri, content, cts.Token).Result;

                            // if cancelled, then will throw Operation Cancelled Exception
                            cts.ThrowIfCancellationRequested();

                            // create the rest response
                            restResponse = HandleResponse(httpResponse, httpResponse?.Content, cts).Result;
                        }
                        catch (OperationCanceledException oce)
                        {
                            QLog.Write(this, oce.Message, QLogLevel.Debug);
                        }
                        catch (Exception ex)
                        {
                            QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                            restResponse = CreateRestResponse(httpResponse, CoreResources.ErrorTitle, "error");
                        }

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            PutCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    },
                    // cancelled function
                    () =>
                    {
                        // when cancelled, fire the completed fn (if any)
                        restResponse = CreateRestResponse(httpResponse, CoreResources.HttpRequestCancelled, "error");

                        // when complete, fire the completed fn (if any)
                        lock (syncLock)
                        {
                            // when complete, fire the completed fn (if any)
                            PutCompleted?.Invoke(restResponse as QRestResponse);

                            // remove the task id from the list
                            taskIds.Remove(taskId);
                        }
                    });

                // add the task id to the list
                taskIds.Add(taskId);

                // return the task id
                return taskId;
            }
            catch (Exception ex)
            {
                QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// Performs a PUT request to the specified Uri as an asynchronous operation.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="content">The content to PUT</param>
        /// <returns>The task id</returns>
        public string PutContent(string requestUri, QHttpContent content)
        {
            return PutInternal(requestUri, null, content);
        }


        /// <summary>
        /// Performs a PUT request to the specified Uri as an asynchronous operation. 
        /// The object is a qdex object instance and will render the data with respect
        /// to the target format of the object
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="obj">object instance</param>
        /// <returns>The task id</returns>
        public string PutObject(string requestUri, IQTabularData obj)
        {
            return PutInternal(requestUri, null, obj);
        }

        /// <summary>
        /// Performs a PUT request to the specified Uri as an asynchronous operation.
        /// Generic object content, default is application/octet-stream.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="bytes">The byte array content to PUT</param>
        /// <returns>The task id</returns>
        public string PutBytes(string requestUri, byte[] bytes)
        {
            return PutInternal(requestUri, null, bytes);
        }

        /// <summary>
        /// Performs a PUT request to the specified Uri as an asynchronous operation.
        /// Generic object content, default is text/plain.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="str">The string content to PUT</param>
        /// <returns>The task id</returns>
        public string PutString(string requestUri, string str)
        {
            return PutInternal(requestUri, null, str);
        }

        /// <summary>
        /// Performs a PUT request to the specified Uri as an asynchronous operation. No content
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <returns>The task id</returns>
        public string Put(string requestUri)
        {
            return PutInternal(requestUri, null);
        }

        /// <summary>
        /// Performs a PUT request to the specified Uri as an asynchronous operation.
        /// form url encoded or multipart/form-data.
        /// </summary>
        /// <param name="requestUri">The Uri the request is sent to</param>
        /// <param name="formData">The formdata to send</param>
        /// <param name="isMultipart">if true, then content is encoded as multipart/form-data, 
        /// false will be encoded as application/x-www-form-urlencoded </param>
        /// <returns>The task id</returns>
        public string PutFormData(string requestUri, IQTabularData formData, bool isMultipart = false)
        {
            var content = GetContentList(formData, isMultipart, out string type);
            return PutInternal(requestUri, type, content.ToArray());
        }

        #endregion

        /// <summary>
        /// Cancels a request.
        /// </summary>
        /// <param name="requestId">The request id.</param>
        /// <returns>True if cancelled else False</returns>
        public bool CancelRequest(string requestId)
        {
            // Cancelling goes through the task service alone; whether the cancelled callback runs,
            // and the id is removed, depends on that service.
            return QContext.TaskService.CancelTask(requestId);
        }

        #region Helpers

        /// <summary>
        /// Handles the response.
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <param name="content">The http content.</param>
        /// <param name="cts">The cancellation token source</param>
        /// <returns></returns>
        private static async Task<QRestResponse> HandleResponse(HttpResponseMessage httpResponse, HttpContent content, CancellationTokenSource cts)
        {
            QRestResponse restResponse;
            if (httpResponse != null && content != null)
            {
                if (content.IsMimeMultipartContent())
                {
                    // if cancelled, then will throw Operation Cancelled Exception
                    MultipartMemoryStreamProvider streamProvider = await content.ReadAsMultipartAsync(cts.Token);
                    cts.ThrowIfCancellationRequested();

                    restResponse = CreateRestResponse(httpResponse);
                    restResponse.IsMultipart = true;

                    // stand up some place holders for the response
                    IList<QRestResponse> responseParts = new List<QRestResponse>();
                    foreach (var part in streamProvider.Contents)
                    {
                        // Each part of a multipart response is handled recursively with the same
                        // response message, so parts are parsed by their own media type and can
                        // themselves be multipart.
                        QRestResponse item = await HandleResponse(httpResponse, part, cts);
                        responseParts.Add(item);

                        // if cancelled, then will throw Operation Cancelled Exception
                        cts.ThrowIfCancellationRequested();
                    }
                    restResponse.Result = responseParts;
                }
                else
                {
                    restResponse = await ParseHttpContent(httpResponse, content);
                    cts.ThrowIfCancellationRequested();
                }
            }
            else
            {
                // With a null response or null content, the result is only status information and
                // carries no data.
                restResponse = CreateRestResponse(httpResponse);
            }
            return restResponse;
        }

        /// <summary>
        /// Creates qdex Rest response
        /// </summary>
        /// <param name="response">Http response</param>
        /// <param name="result">Data transferred from the request to the response</param>
        /// <returns>QRestResponse instance</returns>
        private static QRestResponse CreateRestResponse(HttpResponseMessage response, object result = null)
        {
            string status = null;
            // The local is always null at this point, so the status is always derived from the
            // response in this overload.
            if (status == null)
            {
                status = DetermineResponseStatus(response);
            }

            if (response == null)
            {
                // A null response is reported as code 500 with status "error" and the
                // request-failed message, whatever message or status the caller passed.
                return new QRestResponse(status, 500, CoreResources.HttpRequestFailed);
            }

            return new QRestResponse(status, (int)response.StatusCode, response.ReasonPhrase,
                response.Headers, response.Content?.Headers, result);
        }

        /// <summary>
        /// Creates the rest response.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="contentHeaders">The content headers.</param>
        /// <param name="result">The result.</param>
        /// <param name="status">The status.</param>
        /// <returns></returns>
        private static QRestResponse CreateRestResponse(HttpResponseMessage response, HttpContentHeaders contentHeaders, object result = null, string status = null)
        {
            if (status == null)
            {
                status = DetermineResponseStatus(response);
            }

            if (response == null)
            {
                return new QRestResponse(status, 500, CoreResources.HttpRequestFailed);
            }

            return new QRestResponse(status, (int)response.StatusCode, response.ReasonPhrase,
                response.Headers, contentHeaders, result);
        }

        /// <summary>
        /// Creates restful response object instance.
        /// </summary>
        /// <param name="response">response object instance</param>
        /// <param name="message">message content</param>
        /// <returns></returns>
        private static QRestResponse CreateRestResponse(HttpResponseMessage response, string message, string status = null)
        {
            if (status == null)
            {
                status = DetermineResponseStatus(response);
            }

            if (response == null)
            {
                return new QRestResponse(status, 500, CoreResources.HttpRequestFailed);
            }

            // In this overload the caller's message replaces the reason phrase, and the result
            // data is left empty.
            return new QRestResponse(status, (int)response.StatusCode, message, 
                response?.Headers, response?.Content?.Headers);
        }

        /// <summary>
        /// Determines the response status.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private static string DetermineResponseStatus(HttpResponseMessage response)
        {
            string status = null;
            if (response == null)
            {
                status = @"error";
            }
            else if ((int)response.StatusCode < 400)
            {
                status = @"success";
            }
            else
            {
                status = @"failure";
            }
            return status;
        }

        /// <summary>
        /// Parse http content
        /// </summary>
        /// <param name="httpResponse">Contains the response</param>
        /// <param name="httpContent">Contains the content to parse</param>
        /// <returns>Rest response instance</returns>
        private static async Task<QRestResponse> ParseHttpContent(HttpResponseMessage httpResponse, HttpContent httpContent)
        {
            QRestResponse response = null;

            // This assumes a Content-Type header is present; a part or response without one makes
            // this line throw, which the calling request reports as an error.
            var mediaType = httpContent.Headers.ContentType.MediaType.ToLower();
            // Text and XML are checked first, so a type containing both "text" and "json" is read
            // as a plain string.
            if (mediaType.Contains(@"text") || mediaType.Contains(@"xml"))
            {
                String content = await httpContent.ReadAsStringAsync();
                response = CreateRestResponse(httpResponse, httpContent?.Headers, content);                
            }
            else if (mediaType.Contains(@"json"))
            {
                var responseJson = await httpContent.ReadAsStringAsync();

                var jsonObject = QJsonDeserializer.Deserialize(responseJson);
                if (jsonObject != null)
                {
                    response = CreateRestResponse(httpResponse, httpContent?.Headers, jsonObject);
                }
                else
                {
                    // Text that cannot be deserialized is reported with status 417 and the raw
                    // HttpContent as the result, while the status word still comes from the HTTP
                    // code.
                    response = CreateRestResponse(httpResponse, httpContent);
                    response.StatusCode = 417;
                    response.Message = CoreResources.InvalidJsonResponse;
                }
            }
            else
            {
                var content = await httpContent.ReadAsByteArrayAsync();
                response = CreateRestResponse(httpResponse, httpContent?.Headers, content);
            }

            // IsMultipart is taken from the content itself, so it is false for a single part read
            // through HandleResponse.
            response.IsMultipart = httpContent != null && httpContent.IsMimeMultipartContent();
            return response;
        }

        /// <summary>
        /// Validate content headers
        /// </summary>
        /// <param name="contentHeaders">Header of content to validate</param>
        /// <param name="name">name of file from header</param>
        /// <param name="extension">extension of file from headers</param>
        private static void GetFileNameAndExtension(HttpContentHeaders contentHeaders, out string name, out string extension)
        {
            name = null;
            extension = null;

            var cd = contentHeaders?.ContentDisposition;
            if (cd != null)
            {
                // note that from .NET docs: FileNameStar retrieves or sets the value for the "filename*" parameter of the Content-Disposition header.
                // http://www.ietf.org/rfc/rfc2231.txt will dictate the encoding of the filename.
                name = cd?.FileNameStar;
                if (name == null)
                {
                    name = cd?.FileName;
                }

                // only the file name part of the header value is used, so the file stays in the download directory
                if (name != null)
                {
                    // Path.GetFileName keeps only the last segment, so a header value with
                    // directory parts cannot place the file outside the download directory; an
                    // empty result, "." or ".." falls back to a generated name.
                    name = Path.GetFileName(name);
                    if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                    {
                        name = null;
                    }
                }
            }

            // if the content disposition was nonexistent use the content type to guess the extension
            // and generate a random guid for the file name
            if (name == null)
            {
                var mediaType = contentHeaders?.ContentType?.MediaType;
                if (mediaType != null)
                {
                    if (mediaType.Contains(@"text") || mediaType.Contains(@"xml"))
                    {
                        extension = @".txt";
                    }
                    else if (mediaType.Contains(@"json"))
                    {
                        extension = @".json";
                    }
                    else
                    {
                        extension = @".bin";
                    }
                }
                else
                {
                    extension = @".bin";
                }

                // A generated name is a new GUID, the extension and a trailing space; with no
                // media type it ends in ".bin ".
                name = Guid.NewGuid() + extension + " ";
            }

            if (extension == null)
            {
                // When the name came from the header, the extension is taken from that name, and
                // it is empty when the name has none.
                extension = Path.GetExtension(name);
            }
        }

        /// <summary>
        /// Gets the appropriate http content based on the contentType and the objects given.
        /// </summary>
        /// <param name="contentType">Optional contentType.</param>
        /// <param name="objects">The objects for content.</param>
        /// <returns>Http Content</returns>
        private HttpContent GetRequestContent(string contentType, object[] objects)
        {
            HttpContent content = null;
            // With no objects the content stays null, so Post and Put with no body send an empty
            // request.
            if (objects != null && objects.Length != 0)
            {
                // Multipart form data is chosen only by the passed content type; each part then
                // gets its own type, because null is passed for it.
                if (contentType == MediaTypeMultipartFormData)
                {
                    var multipartContent = new MultipartFormDataContent();
                    foreach (var obj in objects)
                    {
                        if (obj != null)
                            multipartContent.Add(GetContentForRequestObject(null, obj));
                    }
                    content = multipartContent;
                }
                else if (objects.Length > 1)
                {
                    var multipartContent = new MultipartContent();
                    foreach (var obj in objects)
                    {
                        if (obj != null)
                            multipartContent.Add(GetContentForRequestObject(null, obj));
                    }
                    content = multipartContent;
                }
                else
                {
                    var obj = objects[0];

                    content = GetContentForRequestObject(contentType, obj);
                }
            }
            return content;
        }

        /// <summary>
        /// Creates HttpContent based upon the specified content Type and the object.
        /// </summary>
        /// <param name="contentType">(Optional) Content Type</param>
        /// <param name="obj">The object for content.</param>
        /// <returns>HttpContent</returns>
        /// <exception cref="QException">Invalid content for application/x-www-form-urlencoded</exception>
        private HttpContent GetContentForRequestObject(string contentType, object obj)
        {
            var holder = obj;
            // Tabular data is first turned into a plain object with ToObject and then handled by
            // its runtime type like any other object.
            if (obj is IQTabularData oo)
            {
                holder = oo.ToObject();
            }

            HttpContent content = null;
            if (holder is QHttpContent)
            {
                var qContent = (QHttpContent)holder;
                // QHttpContent is unwrapped recursively, so its own ContentType and Value decide
                // the inner content before the disposition header is added on top.
                content = GetContentForRequestObject(qContent.ContentType, qContent.Value);

                // try to determine the formdata content
                if (qContent.ContentDisposition != null || qContent.Name != null || qContent.FileName != null)
                {
                    System.Net.Http.Headers.ContentDispositionHeaderValue contentDisposition =
                        new ContentDispositionHeaderValue(qContent.ContentDisposition ?? ContentDispositionFormData);
                    contentDisposition.Name = qContent.Name;
                    contentDisposition.FileName = qContent.FileName;
                    // The file name is set in both the plain and the star parameter, so a receiver
                    // that reads either one gets the same name.
                    contentDisposition.FileNameStar = qContent.FileName;
                    content.Headers.ContentDisposition = contentDisposition;
                }
            }
            else if (holder is byte[])
            {
                content = new ByteArrayContent((byte[])holder);
                content.Headers.ContentType = new MediaTypeHeaderValue(contentType ?? MediaTypeApplicationOctetStream);
            }
            else if (holder is string)
            {
                var ct = contentType;
                if (ct == null)
                {
                    var value = ((string)holder).TrimStart();

                    var begin = value.IndexOf('<');
                    var end = value.IndexOf('>');
                    // Only text that starts with '<' after leading whitespace is examined for an
                    // XML declaration, and only when no content type was given.
                    if ((begin == 0) && (end != -1))
                    {
                        // Substring takes 'end' characters from index 0, which here is the text up
                        // to but not including the first '>'.
                        string type = value.Substring(begin, end).ToLower();
                        if (type.Contains("xml"))
                            ct = type.Contains("encoding") ? MediaTypeApplicationXml : MediaTypeTextXml;
                    }
                }

                if (ct == null)
                {
                    ct = MediaTypeTextPlain;
                }

                content = new StringContent((string)holder, Encoding.UTF8, ct);
            }
            else if (holder != null)
            {
                // any other object is serialized and sent as JSON
                var ct = contentType ?? MediaTypeApplicationJson;

                // must form the post variables as a dictionary that contains string values
                if (ct == MediaTypeFormUrlEncoded)
                {
                    var dictionary = holder as Dictionary<string, object>;
                    // Form-url-encoded content needs every value to be a string; a
                    // Dictionary<string, object> with a non-string value falls through to the
                    // Dictionary<object, object> check, which then throws.
                    if (dictionary != null && dictionary.Values.All(x => x is string))
                    {
                        content = new FormUrlEncodedContent(dictionary.ToDictionary(k => k.Key, v => v.Value.ToString()));
                    }
                    else
                    {
                        var dictionary2 = holder as Dictionary<object, object>;
                        // type is Dictionary<object, object> but checked if value is castable to string
                        if (dictionary2 == null || !dictionary2.Values.All(x => x is string))
                        {
                            throw new QException("Invalid content for " + MediaTypeFormUrlEncoded);
                        }

                        // Keys of a Dictionary<object, object> are turned into strings with
                        // ToString, so two keys that render the same text make ToDictionary throw.
                        content = new FormUrlEncodedContent(dictionary2.ToDictionary(k => k.Key.ToString(), v => v.Value.ToString()));
                    }
                }
                else
                {
                    content = new StringContent(JsonConvert.SerializeObject(holder), Encoding.UTF8, ct);
                }
            }

            return content;
        }

        #endregion
    }
}
