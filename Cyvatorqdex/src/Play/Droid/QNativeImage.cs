/*
 * Reads sizes and pixel bytes from a wrapped Android Bitmap for the shared native image type.
 * Every member returns 0 or an empty array when the wrapped object is not a Bitmap. The two byte
 * properties log and alert on any exception instead of throwing.
 */
using System;
using Android.Graphics;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid
{
	public class QNativeImage : QNativeImageBase
	{
		[QScriptable]
		public override int Width
		{
			get
			{
				// The target density passed here is the bitmap's own Density value.
				var nativeImg = Image as Bitmap;
				return nativeImg == null
					       ? 0
					       : nativeImg.GetScaledWidth(nativeImg.Density);
			}
		}

		[QScriptable]
		public override int Height
		{

			get
			{
				var nativeImg = Image as Bitmap;
				return nativeImg == null
					? 0
					       : nativeImg.GetScaledHeight(nativeImg.Density);
			}
		}

		[QScriptable]
		public override int UnscaledWidth
		{
			get
			{
				var nativeImg = Image as Bitmap;
				return nativeImg == null
				? 0
				       : nativeImg.Width;
			}
		}

		[QScriptable]
		public override int UnscaledHeight
		{
			get
			{
				var nativeImg = Image as Bitmap;
				return nativeImg == null
				? 0
				       : nativeImg.Height;
			}
		}

		[QScriptable]
		public override byte[] Data
		{
			get
			{
				try
				{
					var nativeImg = Image as Bitmap;
					if (nativeImg != null)
					{
						// GetPixels fills one packed ARGB int per pixel, row by row, with a stride
						// equal to the width.
						var pixels = new int[nativeImg.Width * nativeImg.Height];
						nativeImg.GetPixels(pixels, 0, nativeImg.Width, 0, 0, nativeImg.Width, nativeImg.Height);

						var data = new byte[nativeImg.ByteCount];

						// On little-endian hosts each ARGB int is unpacked into R, G, B, A byte
						// order, so 0x80FF2010 becomes FF 20 10 80. Each pixel takes four bytes
						// starting at index o << 2.
						if (BitConverter.IsLittleEndian)
						{
							for (int i = pixels.Length, o = 0; o < i; ++o)
							{
								int ptr = o << 2;
								var val = pixels[o];
								data[ptr] = (byte)(val >> 16);
								data[ptr + 1] = (byte)(val >> 8);
								data[ptr + 2] = (byte)(val);
								data[ptr + 3] = (byte)(val >> 24);
							}
						}
						else
						{
							// On big-endian hosts the ints are copied as raw memory in that host's
							// byte order.
							Buffer.BlockCopy(pixels, 0, data, 0, data.Length);
						}

						return data;
					}
				}
				catch (Exception ex)
				{
					QLog.LogException(this, ex, QLogLevel.Error);
					QException.Alert(ex, false);
				}

				return new byte[0];
			}
		}

		public override byte[] TextureData
		{
			get
			{
				try
				{
					var nativeImg = Image as Bitmap;
					if (nativeImg != null)
					{
						var pixels = new int[nativeImg.Width * nativeImg.Height];
						nativeImg.GetPixels(pixels, 0, nativeImg.Width, 0, 0, nativeImg.Width, nativeImg.Height);

						var data = new byte[nativeImg.ByteCount];
						// Copies the ints as raw memory in host byte order. On a little-endian
						// host, 0x80FF2010 is stored as 10 20 FF 80, that is B, G, R, A.
						Buffer.BlockCopy(pixels, 0, data, 0, data.Length);

						return data;
					}
				}
				catch (Exception ex)
				{
					QLog.LogException(this, ex, QLogLevel.Error);
					QException.Alert(ex, false);
				}

				return new byte[0];
			}
		}

		public QNativeImage(IDisposable nativeImage)
			: base(nativeImage)
		{
			// A non-Bitmap argument leaves Image null, which sends every member to its empty
			// result.
			Image = nativeImage as Bitmap;
		}
	}
}
