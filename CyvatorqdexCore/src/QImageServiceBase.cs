using Cyvator.qdex.Core.Services;
using FFImageLoading.Work;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core
{
    public abstract class QImageServiceBase : IQImageService
    {
        /// <summary>
        /// The position of each name matters: GetStockImageName picks an entry by hash modulo
        /// Count, so adding or reordering entries changes which cover each reference gets.
        /// </summary>
        protected static readonly List<string> stockImages = new List<string>()
        {
            "cover_stock_01.png",
            "cover_stock_02.png",
            "cover_stock_03.png",
            "cover_stock_04.png",
            "cover_stock_05.png",
            "cover_stock_06.png",
            "cover_stock_07.png",
            "cover_stock_08.png",
            "cover_stock_09.png",
            "cover_stock_10.png",
            "cover_stock_11.png",
            "cover_stock_12.png",
            "cover_stock_13.png",
            "cover_stock_14.png",
            "cover_stock_15.png"
        };

        public const string ImageLoadingDefaultImage = "image_loading.png";
        public const string ImagePlaceholderDefaultImage = "Image_placeholder.png";
        /// <summary>
        /// The not-available image is the same file as the loading image.
        /// </summary>
        public const string ImageNotAvailableDefaultImage = "image_loading.png";
        protected const float Epsilon = 0.0001f;

        public QImageServiceBase()
        {
            LoadingImage = ImageLoadingDefaultImage;
            DefaultImage = ImagePlaceholderDefaultImage;
            BrokenImage = ImageNotAvailableDefaultImage;
            // These retry defaults are only stored here; retry behaviour depends on how
            // implementations use them.
            MaxRetries = 3;
            MillisecondsBetweenRetries = 200;
        }

        public abstract Task PreloadImageAsync(string uri, QImageParameters parameters = null);
        public abstract Task PreloadImageFromUrlAsync(string url, QImageParameters parameters = null);
        public abstract Task PreloadImageFromFileAsync(string filePath, QImageParameters parameters = null);
        public abstract Task PreloadImageFromResourceAsync(string resourceName, QImageParameters parameters = null);

        public abstract Task<IQNativeImage> LoadImageAsync(string uri, QImageParameters parameters = null);
        public abstract Task<IQNativeImage> LoadImageFromUrlAsync(string url, QImageParameters parameters = null);
        public abstract Task<IQNativeImage> LoadImageFromFileAsync(string filePath, QImageParameters parameters = null);
        public abstract Task<IQNativeImage> LoadImageFromResourceAsync(string resourceName, QImageParameters parameters = null);

        public abstract bool TryDecodeImageSize(string uri, out QSize<int> size);

        public abstract IScheduledWork LoadIntoImageView(string uri, IDisposable imageView, QImageParameters parameters = null);
        public abstract IScheduledWork LoadUrlIntoImageView(string url, IDisposable imageView, QImageParameters parameters = null);
        public abstract IScheduledWork LoadFileIntoImageView(string filePath, IDisposable imageView, QImageParameters parameters = null);
        public abstract IScheduledWork LoadResourceIntoImageView(string resourceName, IDisposable imageView, QImageParameters parameters = null);

        public abstract Task InvalidateUrlAsync(string url, bool includeTransformations = true);

        public string LoadingImage { get; set; }
        public string DefaultImage { get; set; }
        public string BrokenImage { get; set; }
        public int MaxRetries { get; set; }
        public int MillisecondsBetweenRetries { get; set; }

        public string GetStockImageName(string reference)
        {
            // string.GetHashCode can differ between processes on some runtimes, so the chosen
            // cover may not be stable across launches. Math.Abs throws OverflowException when the
            // hash is int.MinValue.
            return (reference == null) ?
                DefaultImage : stockImages[Math.Abs(reference.GetHashCode()) % stockImages.Count];
        }

        //
        // Resize the image, keeping the aspect ratio, to fit within the given width and height. 
        //
        // Find the closest sample size that is larger or equal to the requested width and height; converges quickly in logarithmic time...
        //
        // See discussion at:
        // http://stackoverflow.com/questions/2659099/extracting-the-original-value-of-decoderheight-decoderwidth-inside-ongraphicsr
        //
        public QResampledImageSize GetResampledImageSize(int actualWidth, int actualHeight, int requestedWidth, int requestedHeight)
        {
            // The sample size is always a power of two and stays 1 when the image already fits in
            // both dimensions.
            int sampleSize = 1;

            if (actualWidth > requestedWidth || actualHeight > requestedHeight)
            {
                int halfWidth = actualWidth / 2;
                int halfHeight = actualHeight / 2;

                // Calculate the largest sample size of a power of 2 that keeps both height and width larger than the requested height and width.
                // Starting with a sample size of one, calculate a corresponding half width and half height corresponding to the sample size.
                // Then double the sample size and the sample's half width and half height accordingly. 
                // Repeat with increasing values for sample size until the half width and half height are less than the requested width and height,
                // and exit the loop.
                int currentHalfWidth = halfWidth;
                int currentHalfHeight = halfHeight;
                // Example: 4000x3000 requested at 500x500 gives half sizes 2000x1500. Sample size
                // 1 passes, 2 passes (1000x750), 4 fails (375 < 500), so the result is 2 and the
                // output is 2000x1500. Each side stays at least as large as requested.
                while ((currentHalfWidth / sampleSize) >= requestedWidth && (currentHalfHeight / sampleSize) >= requestedHeight)
                {
                    sampleSize *= 2;
                }
            }

            // Integer division truncates, so odd sizes lose their last pixel. A requested size of
            // 0 or less would never end the loop until the int overflows, so callers must pass
            // positive sizes.
            return new QResampledImageSize(actualWidth, actualHeight, sampleSize, actualWidth/sampleSize, actualHeight/sampleSize);
        }


        protected abstract TaskParameter HandleParameters(TaskParameter taskParameter, QImageParameters parameters);
    }
}
