using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Utilities;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Unity;

namespace Cyvator.qdex.Core.Services
{
    /// <summary>
    /// Internal implementation of an <see cref="IQImageClient"/>.
    /// </summary>
    internal class QImageClient : IQImageClient
    {
        /// <summary>
        /// The name of the disk cache image folder.
        /// </summary>
        private static readonly string IMAGE_CACHE_FOLDER = "Images";

        /// <summary>
        /// The lazy concurrent cache collection of image source to image path pairs.
        /// </summary>
        private static ConcurrentDictionary<string /*source*/, string /*path to cache*/> imageSourceToImageCacheMap;

        /// <summary>
        /// The lazy concurrent cache collection of image source to image path pairs.
        /// </summary>
        private static ConcurrentDictionary<string /*source*/, string /*path to cache*/> ImageSourceToImageCacheMap
        {
            // This lazy creation is not synchronized. Two threads that arrive first at the same
            // time can each create a map, and entries added to the map that loses are dropped.
            get
            {
                if (imageSourceToImageCacheMap == null)
                {
                    imageSourceToImageCacheMap = new ConcurrentDictionary<string, string>();
                }
                return imageSourceToImageCacheMap;
            }
        }

        /// <summary>
        /// Indicates that the image client has determined the idntity of an image source.
        /// </summary>
        public event Action<string, IQImageClientResponse<string>> OnImageSourceDetermined;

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
        /// A helper object used to make file downloads.
        /// </summary>
        private IQFileDownloadClient fileDownloadClient;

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
        public QImageClient() : base()
        {
            // All four dependencies are resolved from the container when the object is
            // constructed.
            file = QContext.Container.Resolve<IQFile>();
            directory = QContext.Container.Resolve<IQDirectory>();

            fileDownloadClient = QContext.Container.Resolve<IQFileDownloadClient>();
            httpClient = QContext.Container.Resolve<IQHttpClient>();
            signedInHttpClient = QContext.Container.Resolve<IQHttpClient>();
            signedInHttpClient.Authentication = QHttpAuthentication.Bearer;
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
        /// Clears the disk cache of all cached images.
        /// </summary>
        public void ClearCacheFolder()
        {
            // The cache folder sits under the platform cache directory and matches the subfolder
            // that downloads are written to.
            string targetCacheFolder = Path.Combine(QContext.FileManager.CacheDirectory, IMAGE_CACHE_FOLDER);

            if (directory.Exists(targetCacheFolder))
            {
                // The in-memory map is cleared only when the folder exists. If the folder was
                // deleted elsewhere, stale entries stay until TryGetCache finds that their files
                // are gone.
                directory.Delete(targetCacheFolder, true);

                // Clear our in-memory cache.
                ImageSourceToImageCacheMap.Clear();
            }
        }

        /// <summary>
        /// Gets the local file path if present for a specific image source. If the cache is present, this path should yield a valid image.
        /// Otherwise, the requested image is not cached and can be retrieved through the <see cref="GetImageCacheForImageSource(string, Action{string, IQImageClientResponse{string}})"/>
        /// endpoint provided by the image client.
        /// </summary>
        /// <param name="imageSource">The image source in HTTP/HTTPS format.</param>
        /// <param name="pathToCache">Outputs a local file path if there is local cache of the image source. Null if not cached or does not exist.</param>
        /// <returns>True if the image source has a local file path. False otherwise.</returns>
        public bool TryGetCache(string imageSource, out string pathToCache)
        {
            // By definition, no image source, cannot have a local image cached. Return false.
            if (imageSource == null)
            {
                // A null source always misses the cache, and the out value is set to null.
                pathToCache = null;
                return false;
            }

            // By definition, the image source must be HTTP or HTTPS scheme.
            if (!QUriUtilities.IsHttpBasedUri(imageSource))
            {
                // A source that is not HTTP or HTTPS always misses the cache, and the out value is
                // set to null.
                pathToCache = null;
                return false;
            }

            // Determine if the image path is cached at all.
            bool cached = false;
            // A map entry alone is not enough for a hit. The file it points to must still exist on
            // disk.
            bool containsKey = ImageSourceToImageCacheMap.TryGetValue(imageSource, out pathToCache);

            // Determine if the file path that we get back exists on the file system.
            cached = containsKey && file.Exists(pathToCache);

            // If the cache file we currently map to no longer exists, remove it from the cache.
            if (containsKey && !cached)
            {
                // The ContainsKey check is redundant, because TryRemove already does nothing when
                // the key is absent.
                if (ImageSourceToImageCacheMap.ContainsKey(imageSource))
                {
                    string _;
                    ImageSourceToImageCacheMap.TryRemove(imageSource, out _);
                }
            }

            // When a stale entry was found and removed, pathToCache still holds the old path even
            // though the method returns false.
            return cached;
        }

        /// <summary>
        /// Gets the cached image local file system path for a specific image source if it exists. Will download the file if the 
        /// source is has not been cached.
        /// 
        /// If the source if downloaded successfully, the <see cref="OnImageSourceDetermined"/> will be invoked on the returned value.
        /// 
        /// Otherwise, the <see cref="OnImageSourceDetermined"/> will be invoked on an error. Note that a null value is passed to the
        /// <see cref="OnImageSourceDetermined"/> action when the image client is currently unable to determine the image source. Otherwise,
        /// the <see cref="OnImageSourceDetermined"/> action will invoke an error.
        /// </summary>
        /// <param name="imageSource">The image source in HTTP/HTTPS format.</param>
        public void GetImageCacheForImageSource(string imageSource)
        {
            // Determine if we have a valid image source.
            if (imageSource == null)
            {
                // Input errors are reported through the event on the calling thread, and the
                // method returns at once. The download paths report later on a thread-pool thread.
                var imageSourceError = new ArgumentNullException("imageSource");
                var imageClientResponse = new QImageClientResponse<string>(value: null, error: imageSourceError);
                OnImageSourceDetermined?.Invoke(imageSource, imageClientResponse);
                return;
            }

            // By definition, this method should not be called for non HTTP/HTTPS schemes.
            if (!QUriUtilities.IsHttpBasedUri(imageSource))
            {
                var imageSourceError = new QException(this, "GetImageCacheForImageSource should only be called for web-based image sources.");
                var imageClientResponse = new QImageClientResponse<string>(value: null, error: imageSourceError);
                OnImageSourceDetermined?.Invoke(imageSource, imageClientResponse);
                return;
            }

            // The method returns straight away, and the event is raised from a thread-pool thread.
            // Subscribers must marshal to the UI thread themselves.
            Task.Run(async () =>
            {
                QImageClientResponse<string> imageClientResponse = null;

                try
                {
                    string pathToCache;
                    if (TryGetCache(imageSource, out pathToCache))
                    {
                        imageClientResponse = new QImageClientResponse<string>(value: pathToCache, error: null);
                    }
                    else
                    {
                        // Sign-in is used only when the source contains the repository URL, so
                        // this is a substring match on the source.
                        bool requiresAuthentication = imageSource.Contains(QHttpEndpoints.RepoUrl);

                        // We do it this way instead of using ImageLoadingTask.AddToDiskCache to avoid stream issues - file is not guaranteed
                        // to have downloaded fully before reading it with this method.
                        var result = await fileDownloadClient.DownloadFileAsync(imageSource, requiresAuthentication, IMAGE_CACHE_FOLDER);

                        // If the file download was successful
                        if (result.Success)
                        {
                            // Add the image to our runtime cache. Even though we check for existence before we download for speed, this method is lazy.
                            ImageSourceToImageCacheMap.TryAdd(imageSource, result.DownloadPath);

                            pathToCache = result.DownloadPath;
                            // Construct a successful response.
                            imageClientResponse = new QImageClientResponse<string>(value: pathToCache, error: null);
                        }
                        else
                        {
                            // Construct an error response.
                            QLog.Write(this, string.Format("Failed to download image for image source {0}. {1}", imageSource, result.Error.Message), QLogLevel.Error);
                            // On a failed download pathToCache is null or holds a stale path left
                            // by TryGetCache, so Value is unreliable. Callers must check Error.
                            imageClientResponse = new QImageClientResponse<string>(value: pathToCache, error: result.Error);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Construct a failed response with the proper error.
                    QLog.Write(this, string.Format("Failed to get image cache for image source {0}. {1}", imageSource, e.Message), QLogLevel.Error);
                    imageClientResponse = new QImageClientResponse<string>(value: null, error: e);
                }

                // This runs after every outcome, so exactly one event is raised for each valid
                // call.
                OnImageSourceDetermined?.Invoke(imageSource, imageClientResponse);
            });
        }

        /// <summary>
        /// Gets the cached image local file system path for a specific image source if it exists. Will download the file if the 
        /// source is has not been cached.
        /// 
        /// If the source if downloaded successfully, the <see cref="OnImageSourceDetermined"/> will be invoked on the returned value.
        /// 
        /// Otherwise, the <see cref="OnImageSourceDetermined"/> will be invoked on an error. Note that a null value is passed to the
        /// <see cref="OnImageSourceDetermined"/> action when the image client is currently unable to determine the image source. Otherwise,
        /// the <see cref="OnImageSourceDetermined"/> action will invoke an error.
        /// </summary>
        /// <param name="imageSource">The image source in HTTP/HTTPS format.</param>
        /// <param name="completionHandler">The completion callback where the path to the cached image is sent back to the caller.</param>
        public void GetImageCacheForImageSource(string imageSource, Action<string, IQImageClientResponse<string>> completionHandler)
        {
            // Determine if we have a valid image source.
            if (imageSource == null)
            {
                var imageSourceError = new ArgumentNullException("imageSource");
                var imageClientResponse = new QImageClientResponse<string>(value: null, error: imageSourceError);
                // The handler is invoked without a null check, so a null handler throws
                // NullReferenceException here in the caller's thread.
                completionHandler.Invoke(imageSource, imageClientResponse);
                return;
            }
            
            // By definition, this method should not be called for non HTTP/HTTPS schemes.
            if (!QUriUtilities.IsHttpBasedUri(imageSource))
            {
                var imageSourceError = new QException(this, "GetImageCacheForImageSource should only be called for web-based image sources.");
                var imageClientResponse = new QImageClientResponse<string>(value: null, error: imageSourceError);
                completionHandler.Invoke(imageSource, imageClientResponse);
                return;
            }

            // This is the same flow as the event-based overload, but the result goes only to the
            // given handler and the event is not raised.
            Task.Run(async () =>
            {
                QImageClientResponse<string> imageClientResponse = null;

                try
                {
                    string pathToCache;
                    if (TryGetCache(imageSource, out pathToCache))
                    {
                        imageClientResponse = new QImageClientResponse<string>(value: pathToCache, error: null);
                    }
                    else
                    {
                        // TryAdd keeps the first mapping it sees. If two concurrent requests for
                        // one source both miss the cache, both download, and the second file stays
                        // on disk without a map entry.
                        bool requiresAuthentication = imageSource.Contains(QHttpEndpoints.RepoUrl);

                        // We do it this way instead of using ImageLoadingTask.AddToDiskCache to avoid stream issues - file is not guaranteed
                        // to have downloaded fully before reading it with this method.
                        var result = await fileDownloadClient.DownloadFileAsync(imageSource, requiresAuthentication, IMAGE_CACHE_FOLDER);

                        // If the file download was successful
                        if (result.Success)
                        {
                            // Add the image to our runtime cache. Even though we check for existence before we download for speed, this method is lazy.
                            ImageSourceToImageCacheMap.TryAdd(imageSource, result.DownloadPath);

                            pathToCache = result.DownloadPath;
                            // Construct a successful response.
                            imageClientResponse = new QImageClientResponse<string>(value: pathToCache, error: null);
                        }
                        else
                        {
                            // Construct an error response.
                            QLog.Write(this, string.Format("Failed to download image for image source {0}. {1}", imageSource, result.Error.Message), QLogLevel.Error);
                            imageClientResponse = new QImageClientResponse<string>(value: pathToCache, error: result.Error);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Construct a failed response with the proper error.
                    QLog.Write(this, string.Format("Failed to get image cache for image source {0}. {1}", imageSource, e.Message), QLogLevel.Error);
                    imageClientResponse = new QImageClientResponse<string>(value: null, error: e);
                }

                // An exception thrown by the handler is not caught inside the task, so it goes
                // unobserved.
                completionHandler.Invoke(imageSource, imageClientResponse);
            });
        }

        /// <summary>
        /// Downloads the image data from the specified image source if it exists.
        /// </summary>
        /// <param name="imageSource">The image source data in HTTP/HTTPS format.</param>
        /// <param name="completionHandler">The completion callback where the image data is sent back to the caller.</param>
        public void GetImageDataForImageSource(string imageSource, Action<string, IQImageClientResponse<byte[]>> completionHandler)
        {
            // Determine if we have a valid image source.
            if (imageSource == null)
            {
                // The handler is invoked without a null check, so a null handler throws
                // NullReferenceException in the caller's thread.
                var imageSourceError = new ArgumentNullException("imageSource");
                var imageClientResponse = new QImageClientResponse<byte[]>(value: null, error: imageSourceError);
                completionHandler.Invoke(imageSource, imageClientResponse);
                return;
            }

            // By definition, this method should not be called for non HTTP/HTTPS schemes.
            if (!QUriUtilities.IsHttpBasedUri(imageSource))
            {
                var imageSourceError = new QException(this, "GetImageDataForImageSource should only be called for web-based image sources.");
                var imageClientResponse = new QImageClientResponse<byte[]>(value: null, error: imageSourceError);
                completionHandler.Invoke(imageSource, imageClientResponse);
                return;
            }

            // This path fetches the image bytes directly every time. It never reads or fills the
            // disk cache.
            Task.Run(async () =>
            {
                QImageClientResponse<byte[]> imageClientResponse = null;

                try
                {
                    // Only requests to the repository go with the sign-in.
                    var requestHttpClient = imageSource.Contains(QHttpEndpoints.RepoUrl) ? signedInHttpClient : httpClient;

                    // Make the HTTP request and await the response.
                    HttpResponseMessage response = await requestHttpClient.GetAsync(imageSource, HttpCompletionOption.ResponseHeadersRead, System.Threading.CancellationToken.None, true);
                    // Ensure a successful response from the request. If not, an exception will be thrown.
                    VerifyHttpResponseStatusCodeSuccess(response);

                    // Construct a successful response with the data.
                    imageClientResponse = new QImageClientResponse<byte[]>(value: await response.Content.ReadAsByteArrayAsync(), error: null);
                }
                catch (Exception e)
                {
                    // Construct a failed response with the proper error.
                    QLog.Write(this, string.Format("Failed to get image data for image source {0}. {1}", imageSource, e.Message), QLogLevel.Error);
                    imageClientResponse = new QImageClientResponse<byte[]>(value: null, error: e);
                }

                // Exactly one callback is made for each valid call, on a thread-pool thread.
                completionHandler.Invoke(imageSource, imageClientResponse);
            });
        }
    }
}
