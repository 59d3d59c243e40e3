// Stands in for the FFImageLoading.Transformations package's Android part: the changes FFImageLoading
// makes to a loaded bitmap. Each gives a new bitmap of the size the change makes (a crop or a circle is
// smaller, a blur or a colour change keeps the size); as bitmaps are drawn nowhere, no pixel is changed.
using System;
using System.Globalization;
using Android.Graphics;
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public abstract class TransformationBase : Java.Lang.Object, ITransformation
    {
        public abstract string Key { get; }

        public IBitmap Transform(IBitmap bitmap, string path, ImageSource source, bool isPlaceholder, string key)
        {
            return new BitmapHolder(Transform(((BitmapHolder) bitmap).Bitmap, path, source, isPlaceholder, key));
        }

        /// <summary>
        /// The changed bitmap; a change that keeps the size (a blur, a colour change, a flip, a rotation
        /// within the bitmap) gives a new bitmap of the same size.
        /// </summary>
        protected virtual Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key)
        {
            return Copy(sourceBitmap);
        }

        /// <summary>
        /// A new bitmap of the same size.
        /// </summary>
        internal static Bitmap Copy(Bitmap source)
        {
            Bitmap copy = Bitmap.CreateBitmap(source.Width, source.Height, Bitmap.Config.Argb8888);
            copy.Density = source.Density;
            return copy;
        }

        internal static string Format(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class BlurredTransformation : TransformationBase
    {
        readonly double radius;

        public BlurredTransformation(double radius)
        {
            this.radius = radius;
        }

        public override string Key
        {
            get { return "BlurredTransformation,radius=" + Format(radius); }
        }
    }

    /// <summary>
    /// Crops the bitmap to its centred square and rounds it to a circle, with a border.
    /// </summary>
    public class CircleTransformation : TransformationBase
    {
        readonly double borderSize;
        readonly string borderHexColor;

        public CircleTransformation()
            : this(0d, null)
        {
        }

        public CircleTransformation(double borderSize, string borderHexColor)
        {
            this.borderSize = borderSize;
            this.borderHexColor = borderHexColor;
        }

        public override string Key
        {
            get { return "CircleTransformation,borderSize=" + Format(borderSize) + ",borderHexColor=" + borderHexColor; }
        }

        protected override Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key)
        {
            return RoundedTransformation.ToRounded(sourceBitmap, 1d, 1d);
        }
    }

    /// <summary>
    /// Multiplies each pixel's red, green, blue and alpha (and a constant w) by a 5x5 matrix.
    /// </summary>
    public class ColorSpaceTransformation : TransformationBase
    {
        readonly float[][] rgbawMatrix;

        public ColorSpaceTransformation(float[][] rgbawMatrix)
        {
            if (rgbawMatrix == null || rgbawMatrix.Length != 5)
            {
                throw new ArgumentException("RGBAW Matrix must be 5x5", nameof(rgbawMatrix));
            }
            this.rgbawMatrix = rgbawMatrix;
        }

        public override string Key
        {
            get { return "ColorSpaceTransformation," + string.Join(",", Array.ConvertAll(rgbawMatrix, row => string.Join(",", Array.ConvertAll(row, value => Format(value))))); }
        }
    }

    /// <summary>
    /// Crops the bitmap to an aspect ratio, zoomed in by a factor about a point offset from the centre
    /// (in fractions of the size).
    /// </summary>
    public class CropTransformation : TransformationBase
    {
        readonly double zoomFactor;
        readonly double xOffset;
        readonly double yOffset;
        readonly double cropWidthRatio;
        readonly double cropHeightRatio;

        public CropTransformation(double zoomFactor, double xOffset, double yOffset, double cropWidthRatio, double cropHeightRatio)
        {
            this.zoomFactor = zoomFactor < 1d ? 1d : zoomFactor;
            this.xOffset = xOffset;
            this.yOffset = yOffset;
            this.cropWidthRatio = cropWidthRatio;
            this.cropHeightRatio = cropHeightRatio;
        }

        public override string Key
        {
            get { return "CropTransformation,zoomFactor=" + Format(zoomFactor) + ",xOffset=" + Format(xOffset) + ",yOffset=" + Format(yOffset) + ",cropWidthRatio=" + Format(cropWidthRatio) + ",cropHeightRatio=" + Format(cropHeightRatio); }
        }

        protected override Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key)
        {
            double width;
            double height;
            RoundedTransformation.CropSize(sourceBitmap, cropWidthRatio, cropHeightRatio, out width, out height);
            width /= zoomFactor;
            height /= zoomFactor;
            return Bitmap.CreateBitmap(Math.Max(1, (int) width), Math.Max(1, (int) height), Bitmap.Config.Argb8888);
        }
    }

    public enum FlipType
    {
        Horizontal,
        Vertical
    }

    public class FlipTransformation : TransformationBase
    {
        readonly FlipType flipType;

        public FlipTransformation(FlipType flipType)
        {
            this.flipType = flipType;
        }

        public override string Key
        {
            get { return "FlipTransformation,Type=" + flipType; }
        }
    }

    public class GrayscaleTransformation : TransformationBase
    {
        public GrayscaleTransformation()
        {
        }

        public override string Key
        {
            get { return "GrayscaleTransformation"; }
        }
    }

    /// <summary>
    /// Rotates the bitmap within its own size (scaled down to fit when resize is asked for).
    /// </summary>
    public class RotateTransformation : TransformationBase
    {
        readonly double degrees;
        readonly bool ccw;
        readonly bool resize;

        public RotateTransformation(double degrees, bool ccw, bool resize)
        {
            this.degrees = degrees;
            this.ccw = ccw;
            this.resize = resize;
        }

        public override string Key
        {
            get { return "RotateTransformation,degrees=" + Format(degrees) + ",ccw=" + ccw + ",resize=" + resize; }
        }
    }

    public class SepiaTransformation : TransformationBase
    {
        public SepiaTransformation()
        {
        }

        public override string Key
        {
            get { return "SepiaTransformation"; }
        }
    }

    /// <summary>
    /// Crops the bitmap to an aspect ratio about its centre and rounds its corners (a radius of 0 makes
    /// a circle or a pill), with a border.
    /// </summary>
    public class RoundedTransformation : TransformationBase
    {
        public RoundedTransformation(double radius)
            : this(radius, 1d, 1d)
        {
        }

        public RoundedTransformation(double radius, double cropWidthRatio, double cropHeightRatio)
            : this(radius, cropWidthRatio, cropHeightRatio, 0d, null)
        {
        }

        public RoundedTransformation(double radius, double cropWidthRatio, double cropHeightRatio, double borderSize, string borderHexColor)
        {
            Radius = radius;
            CropWidthRatio = cropWidthRatio;
            CropHeightRatio = cropHeightRatio;
            BorderSize = borderSize;
            BorderHexColor = borderHexColor;
        }

        public double Radius { get; set; }

        public double CropWidthRatio { get; set; }

        public double CropHeightRatio { get; set; }

        public double BorderSize { get; set; }

        public string BorderHexColor { get; set; }

        public override string Key
        {
            get { return "RoundedTransformation,radius=" + Format(Radius) + ",cropWidthRatio=" + Format(CropWidthRatio) + ",cropHeightRatio=" + Format(CropHeightRatio) + ",borderSize=" + Format(BorderSize) + ",borderHexColor=" + BorderHexColor; }
        }

        protected override Bitmap Transform(Bitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key)
        {
            return ToRounded(sourceBitmap, CropWidthRatio, CropHeightRatio);
        }

        /// <summary>
        /// A bitmap of the source's centred crop to the aspect ratio.
        /// </summary>
        internal static Bitmap ToRounded(Bitmap source, double cropWidthRatio, double cropHeightRatio)
        {
            double width;
            double height;
            CropSize(source, cropWidthRatio, cropHeightRatio, out width, out height);
            return Bitmap.CreateBitmap(Math.Max(1, (int) width), Math.Max(1, (int) height), Bitmap.Config.Argb8888);
        }

        /// <summary>
        /// The largest size of the aspect ratio that fits in the source.
        /// </summary>
        internal static void CropSize(Bitmap source, double cropWidthRatio, double cropHeightRatio, out double width, out double height)
        {
            width = source.Width;
            height = source.Height;
            double desiredRatio = cropWidthRatio / cropHeightRatio;
            double currentRatio = width / height;
            if (currentRatio > desiredRatio)
            {
                width = cropWidthRatio * source.Height / cropHeightRatio;
            }
            else if (currentRatio < desiredRatio)
            {
                height = cropHeightRatio * source.Width / cropWidthRatio;
            }
        }
    }

    /// <summary>
    /// Reads the colours that transformations are given as text.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour of "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (the '#' may be left out); no text
        /// gives transparent.
        /// </summary>
        public static Color ToColor(this string hexColor)
        {
            if (string.IsNullOrWhiteSpace(hexColor))
            {
                return Color.Transparent;
            }
            string hex = hexColor.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
            {
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), digit => new string(digit, 2)));
            }
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                throw new ArgumentException("Not a hex colour: " + hexColor, nameof(hexColor));
            }
            if (hex.Length == 6)
            {
                value |= 0xFF000000;
            }
            return new Color(unchecked((int) value));
        }
    }
}
