// Stands in for Android.Graphics.BitmapFactory of Xamarin's Mono.Android (android.graphics.BitmapFactory):
// reads an image file (PNG, JPEG, GIF, BMP, WebP) far enough to know its size, and makes a bitmap of that
// size, subsampled and density-scaled as the options ask. The pixels are not decoded.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.Host;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/BitmapFactory", DoNotGenerateAcw = true)]
    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// The bitmap of an image file, or null when it can't be read as an image (or when only its
        /// bounds are asked for, which go into the options).
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(pathName);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            return Decode(data, opts, 0);
        }

        /// <summary>
        /// The bitmap of a drawable resource of the app. A drawable of the plain drawable folder is
        /// of medium density (160), which the options' target density scales from.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            string path = ResourceFile.Find(id);
            if (path == null)
            {
                return null;
            }
            return Decode(File.ReadAllBytes(path), opts, Bitmap.DensityDefault);
        }

        /// <summary>
        /// Decodes the image in data, the way android.graphics.BitmapFactory does with these
        /// options; resourceDensity is the density of the resource folder it came from, or 0.
        /// </summary>
        internal static Bitmap Decode(byte[] data, Options opts, int resourceDensity)
        {
            int width;
            int height;
            if (!ImageHeader.TryReadSize(data, out width, out height))
            {
                if (opts != null)
                {
                    opts.OutWidth = -1;
                    opts.OutHeight = -1;
                }
                return null;
            }
            if (opts == null)
            {
                opts = new Options();
            }
            if (opts.InJustDecodeBounds)
            {
                // Only the bounds: the size of the image itself, before any sampling or scaling.
                opts.OutWidth = width;
                opts.OutHeight = height;
                return null;
            }
            if (opts.InDensity == 0 && resourceDensity != 0)
            {
                opts.InDensity = resourceDensity;
            }

            // The sample size is rounded down to a power of two; each side is divided by it.
            int sampleSize = 1;
            while (sampleSize * 2 <= opts.InSampleSize)
            {
                sampleSize *= 2;
            }
            width = Math.Max(1, width / sampleSize);
            height = Math.Max(1, height / sampleSize);

            int density = opts.InDensity != 0 ? opts.InDensity : Bitmap.DensityDefault;
            if (opts.InScaled && opts.InDensity != 0 && opts.InTargetDensity != 0 && opts.InDensity != opts.InTargetDensity)
            {
                float scale = (float) opts.InTargetDensity / opts.InDensity;
                width = Math.Max(1, (int) (width * scale + 0.5f));
                height = Math.Max(1, (int) (height * scale + 0.5f));
                density = opts.InTargetDensity;
            }
            opts.OutWidth = width;
            opts.OutHeight = height;
            return new Bitmap(width, height, Bitmap.Config.Argb8888, density);
        }

        [Register("android/graphics/BitmapFactory$Options", DoNotGenerateAcw = true)]
        public class Options : Java.Lang.Object
        {
            public Options()
            {
                InScaled = true;
            }

            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public bool InScaled { get; set; }

            public int InDensity { get; set; }

            public int InTargetDensity { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }

    /// <summary>
    /// Reads the width and height from the header of a PNG, JPEG, GIF, BMP or WebP image.
    /// </summary>
    internal static class ImageHeader
    {
        public static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null || data.Length < 10)
            {
                return false;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian32(data, 16);
                height = BigEndian32(data, 20);
            }
            else if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
            {
                width = data[6] | data[7] << 8;
                height = data[8] | data[9] << 8;
            }
            else if (data.Length >= 26 && data[0] == 'B' && data[1] == 'M')
            {
                width = BitConverter.ToInt32(data, 18);
                height = Math.Abs(BitConverter.ToInt32(data, 22));
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                ReadJpegSize(data, out width, out height);
            }
            else if (data.Length >= 30 && Ascii(data, 0, 4) == "RIFF" && Ascii(data, 8, 4) == "WEBP")
            {
                ReadWebpSize(data, out width, out height);
            }
            return width > 0 && height > 0;
        }

        static void ReadJpegSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            int position = 2;
            while (position + 9 < data.Length)
            {
                if (data[position] != 0xFF)
                {
                    return;
                }
                byte marker = data[position + 1];
                if (marker == 0xFF)
                {
                    position++;
                    continue;
                }
                int length = data[position + 2] << 8 | data[position + 3];
                // Start of frame: SOF0 to SOF15, less DHT (C4), JPG (C8) and DAC (CC).
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = data[position + 5] << 8 | data[position + 6];
                    width = data[position + 7] << 8 | data[position + 8];
                    return;
                }
                position += 2 + length;
            }
        }

        static void ReadWebpSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            switch (Ascii(data, 12, 4))
            {
                case "VP8 ":
                    width = (data[26] | data[27] << 8) & 0x3FFF;
                    height = (data[28] | data[29] << 8) & 0x3FFF;
                    break;
                case "VP8L":
                    width = 1 + (data[21] | (data[22] & 0x3F) << 8);
                    height = 1 + (data[22] >> 6 | data[23] << 2 | (data[24] & 0x0F) << 10);
                    break;
                case "VP8X":
                    width = 1 + (data[24] | data[25] << 8 | data[26] << 16);
                    height = 1 + (data[27] | data[28] << 8 | data[29] << 16);
                    break;
            }
        }

        static int BigEndian32(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }

        static string Ascii(byte[] data, int offset, int count)
        {
            return System.Text.Encoding.ASCII.GetString(data, offset, count);
        }
    }

    /// <summary>
    /// Finds the file of one of the app's resources in its Resources folder (drawable/NAME.png,
    /// raw/NAME.wav …), by the id its Resource class gives it or by its name.
    /// </summary>
    internal static class ResourceFile
    {
        public static string Find(int id)
        {
            string name = ResourceTable.For(Application.Context).Name(id);
            return name != null ? Find(name, "drawable", "mipmap", "raw") : null;
        }

        /// <summary>
        /// The file NAME.* in a folder of one of the kinds (a qualified one too, as drawable-hdpi), or
        /// null.
        /// </summary>
        public static string Find(string name, params string[] kinds)
        {
            string resources = Device.ResourcesDirectory;
            if (string.IsNullOrEmpty(name) || !Directory.Exists(resources))
            {
                return null;
            }
            foreach (string kind in kinds)
            {
                foreach (string folder in Directory.GetDirectories(resources).Where(f => IsFolderOf(f, kind)).OrderBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal))
                {
                    string file = Directory.GetFiles(folder, name + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        static bool IsFolderOf(string folder, string kind)
        {
            string name = System.IO.Path.GetFileName(folder);
            return name == kind || name.StartsWith(kind + "-", StringComparison.Ordinal);
        }
    }
}
