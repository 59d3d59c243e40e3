// Stands in for Android.Graphics.Bitmap of Xamarin's Mono.Android (android.graphics.Bitmap): an image of
// a width, a height and a density. It keeps its pixels (transparent until written) and is drawn nowhere.
using System;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Bitmap", DoNotGenerateAcw = true)]
    public sealed class Bitmap : Java.Lang.Object
    {
        /// <summary>
        /// DisplayMetrics.DENSITY_DEFAULT, the density of a bitmap that names none.
        /// </summary>
        internal const int DensityDefault = 160;

        readonly Config config;
        int[] pixels;

        internal Bitmap(int width, int height, Config config, int density)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            Width = width;
            Height = height;
            this.config = config;
            Density = density;
        }

        public int Width { get; }

        public int Height { get; }

        public int Density { get; set; }

        /// <summary>
        /// The bytes the pixels take: four a pixel in ARGB_8888.
        /// </summary>
        public int ByteCount
        {
            get { return Width * Height * config.BytesPerPixel; }
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height, config, DensityDefault);
        }

        public int GetScaledWidth(int targetDensity)
        {
            return ScaleFromDensity(Width, Density, targetDensity);
        }

        public int GetScaledHeight(int targetDensity)
        {
            return ScaleFromDensity(Height, Density, targetDensity);
        }

        /// <summary>
        /// Copies the packed ARGB pixels of the area (x, y, width, height) into pixels, a row every
        /// stride entries from offset.
        /// </summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            if (pixels == null)
            {
                throw new ArgumentNullException(nameof(pixels));
            }
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > Width || y + height > Height)
            {
                throw new ArgumentException("x, y, width and height must lie within the bitmap");
            }
            if (Math.Abs(stride) < width)
            {
                throw new ArgumentException("abs(stride) must be >= width");
            }
            int[] source = Pixels;
            for (int row = 0; row < height; row++)
            {
                Array.Copy(source, (y + row) * Width + x, pixels, offset + row * stride, width);
            }
        }

        /// <summary>
        /// The pixels, row by row.
        /// </summary>
        internal int[] Pixels
        {
            get
            {
                if (pixels == null)
                {
                    pixels = new int[Width * Height];
                }
                return pixels;
            }
        }

        /// <summary>
        /// A size at one density, as it shows at another (android.graphics.Bitmap.scaleFromDensity).
        /// </summary>
        internal static int ScaleFromDensity(int size, int density, int targetDensity)
        {
            if (density == 0 || targetDensity == 0 || density == targetDensity)
            {
                return size;
            }
            return (size * targetDensity + (density >> 1)) / density;
        }

        [Register("android/graphics/Bitmap$Config", DoNotGenerateAcw = true)]
        public sealed class Config : Java.Lang.Object
        {
            static readonly Config argb8888 = new Config(4);

            Config(int bytesPerPixel)
            {
                BytesPerPixel = bytesPerPixel;
            }

            public static Config Argb8888
            {
                get { return argb8888; }
            }

            internal int BytesPerPixel { get; }
        }
    }
}
