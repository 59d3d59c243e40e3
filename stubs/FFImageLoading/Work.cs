// Stand-in for the portable part of the FFImageLoading package (image loading and caching),
// which no package registry here serves. It has only the members the core calls: the handle of a
// queued load and the description of an image to load, whose image is read from a file or over HTTP.
using System;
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
        Url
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
        /// Reads the image's bytes from its file or its URL.
        /// </summary>
        public async Task<byte[]> ReadBytesAsync(CancellationToken cancellationToken)
        {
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
