// Stands in for Android.Graphics.Movie of Xamarin's Mono.Android (android.graphics.Movie): an animated
// GIF. It reads the GIF's frames far enough to know its duration (the sum of the frame
// delays), keeps the time it is set to, and draws nothing.
using System;
using System.IO;
using Android.Runtime;

namespace Android.Graphics
{
    [Register("android/graphics/Movie", DoNotGenerateAcw = true)]
    public class Movie : Java.Lang.Object
    {
        readonly int duration;
        int time;

        Movie(int duration)
        {
            this.duration = duration;
        }

        /// <summary>
        /// The movie of the GIF in the stream, or null when the stream holds no GIF.
        /// </summary>
        public static Movie DecodeStream(Stream @is)
        {
            if (@is == null)
            {
                return null;
            }
            using (MemoryStream buffer = new MemoryStream())
            {
                @is.CopyTo(buffer);
                byte[] data = buffer.ToArray();
                return DecodeByteArray(data, 0, data.Length);
            }
        }

        public static Movie DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || offset < 0 || length < 13 || offset + length > data.Length)
            {
                return null;
            }
            byte[] gif = new byte[length];
            Array.Copy(data, offset, gif, 0, length);
            if (gif[0] != 'G' || gif[1] != 'I' || gif[2] != 'F')
            {
                return null;
            }
            int duration;
            if (!TryReadDuration(gif, out duration))
            {
                return null;
            }
            return new Movie(duration);
        }

        /// <summary>
        /// The length of the animation in milliseconds.
        /// </summary>
        public int Duration()
        {
            return duration;
        }

        /// <summary>
        /// Sets the time (in milliseconds, within the duration) whose frame Draw shows; true when the
        /// time changed.
        /// </summary>
        public bool SetTime(int relativeMilliseconds)
        {
            int clamped = Math.Max(0, Math.Min(relativeMilliseconds, duration));
            bool changed = clamped != time;
            time = clamped;
            return changed;
        }

        public void Draw(Canvas canvas, float x, float y)
        {
        }

        /// <summary>
        /// Walks the GIF's blocks and adds up the frame delays (in hundredths of a second) that the
        /// graphic control extensions give; false when the data breaks off before the trailer.
        /// </summary>
        static bool TryReadDuration(byte[] gif, out int duration)
        {
            duration = 0;
            int position = 13;
            if ((gif[10] & 0x80) != 0)
            {
                position += 3 * (2 << (gif[10] & 0x07));
            }
            while (position < gif.Length)
            {
                switch (gif[position])
                {
                    case 0x21:
                        if (position + 1 >= gif.Length)
                        {
                            return false;
                        }
                        if (gif[position + 1] == 0xF9 && position + 5 < gif.Length)
                        {
                            duration += (gif[position + 4] | gif[position + 5] << 8) * 10;
                        }
                        position = SkipSubBlocks(gif, position + 2);
                        break;
                    case 0x2C:
                        if (position + 10 >= gif.Length)
                        {
                            return false;
                        }
                        byte packed = gif[position + 9];
                        position += 10;
                        if ((packed & 0x80) != 0)
                        {
                            position += 3 * (2 << (packed & 0x07));
                        }
                        // The LZW minimum code size, then the image data.
                        position = SkipSubBlocks(gif, position + 1);
                        break;
                    case 0x3B:
                        return true;
                    default:
                        return false;
                }
                if (position < 0)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The position after the data sub-blocks that start at position, or -1 when they break off.
        /// </summary>
        static int SkipSubBlocks(byte[] gif, int position)
        {
            while (position < gif.Length)
            {
                int size = gif[position];
                position += 1 + size;
                if (size == 0)
                {
                    return position;
                }
            }
            return -1;
        }
    }
}
