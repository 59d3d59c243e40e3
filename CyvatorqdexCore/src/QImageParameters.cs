/*
 * Holds the options for one image request: cropping, resizing, rotation, flipping, colour filters,
 * rounded corners, circle border and placeholders. An instance is passed as the optional
 * parameters argument of the image service's load and preload methods.
 */
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core
{
    public class QImageParameters
    {
        public string ReferenceId { get; set; }
        public bool UseLoadingPlaceholder { get; set; }
        public bool UseErrorPlaceholder { get; set; }
        public float BlurRadius { get; set; }
        public bool HasCircleTransform { get; set; }
        public float CircleBorderSize { get; set; }
        public QColor CircleBorderColor { get; set; }
        /// <summary>
        /// Null unless a caller sets it; nothing in this class checks its row or column counts.
        /// </summary>
        public float[][] ColorSpaceRgbawMatrix { get; set; }
        public float CropZoomFactor { get; set; }
        public float CropOffsetX { get; set; }
        public float CropOffsetY { get; set; }
        public float CropWidthRatio { get; set; }
        public float CropHeightRatio { get; set; }
        public bool FlipHorizontal { get; set; }
        public bool FlipVertical { get; set; }
        public bool Greyscale { get; set; }
        public int RequestedWidth { get; set; }
        public int RequestedHeight { get; set; }
        public bool AllowUpscale { get; set; }
        public float RotateDegrees { get; set; }
        public bool RotateCounterClockwise { get; set; }
        public bool ResizeAfterRotation { get; set; }
        public float RoundedCornerRadius { get; set; }
        public bool RoundTopLeftCorner { get; set; }
        public bool RoundTopRightCorner { get; set; }
        public bool RoundBottomLeftCorner { get; set; }
        public bool RoundBottomRightCorner { get; set; }
        public bool Sepia { get; set; }

        /// <summary>
        /// Only three properties get values here: the border colour starts transparent and both
        /// crop ratios start at 1 rather than 0. Every other number stays 0 and every flag stays
        /// false.
        /// </summary>
        public QImageParameters()
        {
            CircleBorderColor = QColor.Transparent;
            CropWidthRatio = 1;
            CropHeightRatio = 1;
        }
    }
}
