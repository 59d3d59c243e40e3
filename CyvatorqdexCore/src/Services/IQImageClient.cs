/*
 * Image cache client: results arrive through an event or a per-call completion handler carrying
 * the image source and a response holding a cache path or raw bytes.
 */
using System;

namespace Cyvator.qdex.Core.Services {

  public interface IQImageClient {

    event Action<string, IQImageClientResponse<string>> OnImageSourceDetermined;
    void ClearCacheFolder();

    bool TryGetCache( string imageSource, out string pathToCache );
    void GetImageCacheForImageSource( string imageSource );
    void GetImageCacheForImageSource( string imageSource, Action<string, IQImageClientResponse<string>> completionHandler );
    void GetImageDataForImageSource( string imageSource, Action<string, IQImageClientResponse<byte[]>> completionHandler );

  }

}
