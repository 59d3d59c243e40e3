using FFImageLoading.Work;
using System;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Services
{
  public interface IQImageService
  {

    /// <summary>
    /// Image references used while loading, when no image is given, and when loading fails.
    /// </summary>
    string    LoadingImage { get; set; }
    string    DefaultImage { get; set; }
    string    BrokenImage { get; set; }
    /// <summary>
    /// Retry count and the pause between attempts in milliseconds.
    /// </summary>
    int       MaxRetries { get; set; }
    int       MillisecondsBetweenRetries { get; set; }

    string GetStockImageName( string reference );

    /// <summary>
    /// Preloads return a plain Task, so completion is all that comes back.
    /// </summary>
    Task PreloadImageAsync( string uri, QImageParameters parameters = null );
    Task PreloadImageFromUrlAsync( string url, QImageParameters parameters = null );
    Task PreloadImageFromFileAsync( string filePath, QImageParameters parameters = null );
    Task PreloadImageFromResourceAsync( string resourceName, QImageParameters parameters = null );

    /// <summary>
    /// Try pattern: a false result means size was not read and should not be used.
    /// </summary>
    bool TryDecodeImageSize( string uri, out QSize<int> size );

    /// <summary>
    /// Takes the actual and requested sizes and returns the size to resample to.
    /// </summary>
    QResampledImageSize GetResampledImageSize( int actualWidth, int actualHeight, int requestedWidth, int requestedHeight );

    /// <summary>
    /// The generic uri overload sits beside Url, File and Resource variants that name the source
    /// kind.
    /// </summary>
    Task<IQNativeImage> LoadImageAsync( string uri, QImageParameters parameters = null );
    Task<IQNativeImage> LoadImageFromUrlAsync( string url, QImageParameters parameters = null );
    Task<IQNativeImage> LoadImageFromFileAsync( string filePath, QImageParameters parameters = null );
    Task<IQNativeImage> LoadImageFromResourceAsync( string resourceName, QImageParameters parameters = null );

    /// <summary>
    /// The view is typed only as IDisposable; the returned IScheduledWork is FFImageLoading's
    /// handle for the queued load, which can be cancelled.
    /// </summary>
    IScheduledWork LoadIntoImageView( string uri, IDisposable imageView, QImageParameters parameters = null );
    IScheduledWork LoadUrlIntoImageView( string url, IDisposable imageView, QImageParameters parameters = null );
    IScheduledWork LoadFileIntoImageView( string filePath, IDisposable imageView, QImageParameters parameters = null );
    IScheduledWork LoadResourceIntoImageView( string resourceId, IDisposable imageView, QImageParameters parameters = null );

    /// <summary>
    /// Invalidates the cache to view responses located at the specified url.
    /// </summary>
    /// <param name="url">
    /// The url that identifies a cached response.
    /// </param>
    /// <param name="includeTransformations">
    /// Indicates whether to invalidate also cached responses that are derived from the specified url,
    /// with additional transformations applied e.g. cropping, resizing, compressing</param>
    /// <returns>
    /// If the specified url is found in the cache, the corresponding response is deleted from the cache and a view is returned.
    /// If the specified url is not found in the cache, a null value will be returned.
    /// </returns>
    Task InvalidateUrlAsync( string url, bool includeTransformations = true );

  }

}
