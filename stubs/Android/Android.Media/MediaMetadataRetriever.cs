// Stands in for Android.Media.MediaMetadataRetriever of Xamarin's Mono.Android
// (android.media.MediaMetadataRetriever): reads what a media file says about itself; here its duration.
using System;
using System.IO;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/MediaMetadataRetriever", DoNotGenerateAcw = true)]
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        MediaSource media;

        public MediaMetadataRetriever()
        {
        }

        /// <summary>
        /// Reads the media at the URI; throws when it can't be read.
        /// </summary>
        public void SetDataSource(Context context, Android.Net.Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            try
            {
                media = MediaSource.Read(uri.ToString());
            }
            catch (IOException e)
            {
                throw new ArgumentException("setDataSource failed: " + e.Message, e);
            }
        }

        /// <summary>
        /// The value of a key as text, or null when the media doesn't tell it.
        /// </summary>
        public string ExtractMetadata(MetadataKey keyCode)
        {
            if (media == null)
            {
                throw new InvalidOperationException("No data source was set.");
            }
            if (keyCode == MetadataKey.Duration && media.DurationMs >= 0)
            {
                return media.DurationMs.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return null;
        }
    }
}
