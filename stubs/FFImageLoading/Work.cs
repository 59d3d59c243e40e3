// Stand-in for the portable part of the FFImageLoading package (image loading and caching),
// which no package registry here serves. It has only the members the core and the Android app call: the
// handle of a queued load and the description of an image to load (where from, placeholders, retries,
// down-sampling, transformations), whose image is read from a file or over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FFImageLoading.Work
{
    /// <summary>
    /// Where an image is read from.
    /// </summary>
    public enum ImageSource
    {
        Filepath,
        Url,
        CompiledResource,
        EmbeddedResource
    }

    /// <summary>
    /// An image as a platform holds it.
    /// </summary>
    public interface IBitmap
    {
    }

    /// <summary>
    /// A change made to a loaded image; its key tells loads with it from loads without it.
    /// </summary>
    public interface ITransformation
    {
        string Key { get; }

        IBitmap Transform(IBitmap bitmap, string path, ImageSource source, bool isPlaceholder, string key);
    }

    /// <summary>
    /// Handle of a queued image load.
    /// </summary>
    public interface IScheduledWork
    {
        /// <summary>
        /// Cancels the load.
        /// </summary>
        void Cancel();
    }

    /// <summary>
    /// Describes an image to load: where it comes from.
    /// </summary>
    public class TaskParameter
    {
        private static readonly HttpClient httpClient = new HttpClient();

        private TaskParameter(ImageSource source, string path)
        {
            Source = source;
            Path = path;
            Transformations = new List<ITransformation>();
        }

        /// <summary>
        /// Where the image is read from.
        /// </summary>
        public ImageSource Source { get; private set; }

        /// <summary>
        /// The file path or the URL of the image.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// An image read from a file.
        /// </summary>
        public static TaskParameter FromFile(string filepath)
        {
            return new TaskParameter(ImageSource.Filepath, filepath);
        }

        /// <summary>
        /// An image read over HTTP.
        /// </summary>
        public static TaskParameter FromUrl(string url)
        {
            return new TaskParameter(ImageSource.Url, url);
        }

        /// <summary>
        /// An image among the app's compiled resources, by name.
        /// </summary>
        public static TaskParameter FromCompiledResource(string resourceName)
        {
            return new TaskParameter(ImageSource.CompiledResource, resourceName);
        }

        /// <summary>
        /// An image embedded in an assembly, by its resource:// address.
        /// </summary>
        public static TaskParameter FromEmbeddedResource(string resourceUri)
        {
            return new TaskParameter(ImageSource.EmbeddedResource, resourceUri);
        }

        /// <summary>
        /// How many more times a failed download is tried, and the wait between tries.
        /// </summary>
        public int RetryCount { get; private set; }

        public int RetryDelayInMs { get; private set; }

        /// <summary>
        /// Whether the image fades in when shown.
        /// </summary>
        public bool FadeAnimationEnabled { get; private set; }

        /// <summary>
        /// The image shown while this one loads, and where it is read from.
        /// </summary>
        public string LoadingPlaceholderPath { get; private set; }

        public ImageSource LoadingPlaceholderSource { get; private set; }

        /// <summary>
        /// The image shown when this one fails to load, and where it is read from.
        /// </summary>
        public string ErrorPlaceholderPath { get; private set; }

        public ImageSource ErrorPlaceholderSource { get; private set; }

        /// <summary>
        /// The size the image is scaled down to (0 for a side that follows the other), or null.
        /// </summary>
        public Tuple<int, int> DownSampleSize { get; private set; }

        public bool AllowUpscale { get; private set; }

        /// <summary>
        /// The changes made to the image once loaded, in order.
        /// </summary>
        public List<ITransformation> Transformations { get; private set; }

        public TaskParameter Retry(int retryCount = 0, int millisecondDelay = 0)
        {
            RetryCount = retryCount;
            RetryDelayInMs = millisecondDelay;
            return this;
        }

        public TaskParameter FadeAnimation(bool enabled, bool? enabledOnCached = null, int? duration = null)
        {
            FadeAnimationEnabled = enabled;
            return this;
        }

        public TaskParameter LoadingPlaceholder(string path, ImageSource source = ImageSource.Filepath)
        {
            LoadingPlaceholderPath = path;
            LoadingPlaceholderSource = source;
            return this;
        }

        public TaskParameter ErrorPlaceholder(string path, ImageSource source = ImageSource.Filepath)
        {
            ErrorPlaceholderPath = path;
            ErrorPlaceholderSource = source;
            return this;
        }

        public TaskParameter DownSample(int width = 0, int height = 0, bool? allowUpscale = null)
        {
            DownSampleSize = Tuple.Create(width, height);
            AllowUpscale = allowUpscale ?? false;
            return this;
        }

        public TaskParameter Transform(ITransformation transformation)
        {
            if (transformation == null)
            {
                throw new ArgumentNullException(nameof(transformation));
            }
            Transformations.Add(transformation);
            return this;
        }

        /// <summary>
        /// Reads the image's bytes from its file or its URL (a platform reads its own resources).
        /// </summary>
        public async Task<byte[]> ReadBytesAsync(CancellationToken cancellationToken)
        {
            if (Source != ImageSource.Url && Source != ImageSource.Filepath)
            {
                throw new NotSupportedException(Source + " images are read by the platform.");
            }
            if (Source == ImageSource.Url)
            {
                using (var response = await httpClient.GetAsync(Path, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
            return await File.ReadAllBytesAsync(Path, cancellationToken);
        }
    }
}
