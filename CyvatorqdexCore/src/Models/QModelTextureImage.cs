/*
 * Image model for a texture that adds a mipmap level, held in one field and read through both the
 * public property and the read-only interface view.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
	public class QModelTextureImage : QModelImage, IQModelTextureImage
	{
		private int mipmapLevel;

		public QModelTextureImage(IQModelTexture parent, string uri = null) : base(parent, uri) { }
		public QModelTextureImage() { }

		/// <summary>
		/// Negative mipmap levels are rejected. The setter does not raise OnMipMapLevelChanged.
		/// </summary>
		public int MipMapLevel
		{
			get => mipmapLevel;
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(nameof(MipMapLevel));
				mipmapLevel = value;
			}
		}

		int IQTextureImage.MipMapLevel => mipmapLevel;

		public event QValueChangedHandler<int> OnMipMapLevelChanged;

		public void MipMapLevelChanged(int level)
		{
			// Goes through the setter, so a negative level throws here too.
			MipMapLevel = level;
		}
	}
}
