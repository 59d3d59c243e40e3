/*
 * Holds an image's original and resampled dimensions together with the sample size, as read-only
 * values set once by the constructor.
 */
namespace Cyvator.qdex.Core.Services
{
    public class QResampledImageSize
    {
        public int InSampleSize { get; private set; }
        public int OriginalWidth { get; private set; }
        public int OriginalHeight { get; private set; }
        public int ResampledWidth { get; private set; }
        public int ResampledHeight { get; private set; }

        /// <summary>
        /// Values are stored as passed, with no checks and nothing derived between them.
        /// </summary>
        public QResampledImageSize(int originalWidth, int originalHeight, int inSampleSize, int resampledWidth, int resampledHeight)
        {
            this.OriginalWidth = originalWidth;
            this.OriginalHeight = originalHeight;
            this.InSampleSize = inSampleSize;
            this.ResampledWidth = resampledWidth;
            this.ResampledHeight = resampledHeight;
        }
    }
}
