// Part of the Android stand-in (no counterpart in Mono.Android): what the media classes read of a sound
// or a video, as nothing is played: its bytes, from a file path, a file: URI, an http(s): URI or one of
// the app's raw resources, and from them its duration (WAV, MP3 at a constant bit rate, MP4/M4A/MOV)
// and its video size (MP4/MOV).
using System;
using System.IO;
using System.Net.Http;
using Android.Graphics;

namespace Android.Media
{
    internal sealed class MediaSource
    {
        static readonly HttpClient httpClient = new HttpClient();

        MediaSource()
        {
            DurationMs = -1;
        }

        /// <summary>
        /// The length in milliseconds, or -1 when the format doesn't tell.
        /// </summary>
        public int DurationMs { get; private set; }

        public int VideoWidth { get; private set; }

        public int VideoHeight { get; private set; }

        /// <summary>
        /// The file path that a path or a file: URI names; null for any other URI.
        /// </summary>
        public static string LocalPath(string pathOrUri)
        {
            Uri uri;
            if (Uri.TryCreate(pathOrUri, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                return null;
            }
            return uri != null ? uri.LocalPath : pathOrUri;
        }

        /// <summary>
        /// Reads the media at a path or a URI; throws IOException when it can't be read.
        /// </summary>
        public static MediaSource Read(string pathOrUri)
        {
            if (string.IsNullOrEmpty(pathOrUri))
            {
                throw new IOException("No data source");
            }
            string path = LocalPath(pathOrUri);
            byte[] data;
            if (path != null)
            {
                data = File.ReadAllBytes(path);
            }
            else
            {
                try
                {
                    data = httpClient.GetByteArrayAsync(pathOrUri).GetAwaiter().GetResult();
                }
                catch (HttpRequestException e)
                {
                    throw new IOException("Can't read " + pathOrUri, e);
                }
            }
            MediaSource source = new MediaSource();
            if (data.Length >= 12 && Ascii(data, 0, 4) == "RIFF" && Ascii(data, 8, 4) == "WAVE")
            {
                source.ReadWave(data);
            }
            else if (data.Length >= 8 && Array.IndexOf(new string[] { "ftyp", "moov", "mdat", "wide", "free" }, Ascii(data, 4, 4)) >= 0)
            {
                source.ReadBoxes(data, 0, data.Length);
            }
            else
            {
                source.ReadMp3(data);
            }
            return source;
        }

        /// <summary>
        /// Reads the media of one of the app's resources (raw/NAME.wav …) by its id.
        /// </summary>
        public static MediaSource ReadResource(int resId)
        {
            string path = ResourceFile.Find(resId);
            if (path == null)
            {
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resId.ToString("x") + " not found.");
            }
            return Read(path);
        }

        /// <summary>
        /// A WAV file: the data chunk's size over the byte rate of the fmt chunk.
        /// </summary>
        void ReadWave(byte[] data)
        {
            int byteRate = 0;
            int position = 12;
            while (position + 8 <= data.Length)
            {
                string id = Ascii(data, position, 4);
                int size = BitConverter.ToInt32(data, position + 4);
                if (id == "fmt " && position + 16 <= data.Length)
                {
                    byteRate = BitConverter.ToInt32(data, position + 16);
                }
                else if (id == "data" && byteRate > 0)
                {
                    int available = Math.Min(size, data.Length - position - 8);
                    DurationMs = (int) (available * 1000L / byteRate);
                    return;
                }
                position += 8 + size + (size & 1);
            }
        }

        /// <summary>
        /// An MP3 file (after any ID3v2 tag): the audio's size over the bit rate of its first MPEG
        /// layer III frame.
        /// </summary>
        void ReadMp3(byte[] data)
        {
            int position = 0;
            if (data.Length >= 10 && Ascii(data, 0, 3) == "ID3")
            {
                position = 10 + (data[6] << 21 | data[7] << 14 | data[8] << 7 | data[9]);
            }
            while (position + 4 <= data.Length && !(data[position] == 0xFF && (data[position + 1] & 0xE0) == 0xE0))
            {
                position++;
            }
            if (position + 4 > data.Length)
            {
                return;
            }
            int version = (data[position + 1] >> 3) & 0x03;
            int layer = (data[position + 1] >> 1) & 0x03;
            int bitrateIndex = data[position + 2] >> 4;
            if (layer != 1 || version == 1 || bitrateIndex == 0 || bitrateIndex == 15)
            {
                return;
            }
            int[] bitrates = version == 3
                ? new int[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 }
                : new int[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
            // Bits over kilobits a second are milliseconds.
            DurationMs = (int) ((data.Length - position) * 8L / bitrates[bitrateIndex]);
        }

        /// <summary>
        /// An ISO media file (MP4, M4A, MOV): the duration of its movie header (mvhd), and the size of
        /// the first track header (tkhd) that has one.
        /// </summary>
        void ReadBoxes(byte[] data, int start, int end)
        {
            int position = start;
            while (position + 8 <= end)
            {
                long size = BigEndian32(data, position);
                string type = Ascii(data, position + 4, 4);
                int header = 8;
                if (size == 1 && position + 16 <= end)
                {
                    size = (long) BigEndian32(data, position + 8) << 32 | BigEndian32(data, position + 12);
                    header = 16;
                }
                else if (size == 0)
                {
                    size = end - position;
                }
                if (size < header || position + size > end)
                {
                    return;
                }
                int body = position + header;
                switch (type)
                {
                    case "moov":
                    case "trak":
                        ReadBoxes(data, body, (int) (position + size));
                        break;
                    case "mvhd":
                        bool longTimes = data[body] == 1;
                        long timescale = BigEndian32(data, body + (longTimes ? 20 : 12));
                        long duration = longTimes ? (long) BigEndian32(data, body + 24) << 32 | BigEndian32(data, body + 28) : BigEndian32(data, body + 16);
                        if (timescale > 0)
                        {
                            DurationMs = (int) (duration * 1000 / timescale);
                        }
                        break;
                    case "tkhd":
                        // The width and height are the box's last eight bytes, in 16.16 fixed point.
                        int width = (int) (BigEndian32(data, (int) (position + size - 8)) >> 16);
                        int height = (int) (BigEndian32(data, (int) (position + size - 4)) >> 16);
                        if (VideoWidth == 0 && width > 0 && height > 0)
                        {
                            VideoWidth = width;
                            VideoHeight = height;
                        }
                        break;
                }
                position += (int) size;
            }
        }

        static long BigEndian32(byte[] data, int offset)
        {
            return (uint) (data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
        }

        static string Ascii(byte[] data, int offset, int count)
        {
            return System.Text.Encoding.ASCII.GetString(data, offset, count);
        }
    }
}
