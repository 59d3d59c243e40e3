namespace Cyvator.qdex.Core.Views
{
    using Cyvator.qdex.Core.Bindings;

    /// <summary>
    /// Represents a decoded image on the texture, which may belong to a list of
    /// mipmappped images.
    /// </summary>
    public class QGLTextureImage
    {
        /// <summary>
        /// Gets the map map level. This determines the level of detail
        /// for this image when shown mipmapped, where 0 represents the
        /// highest resolution.
        /// </summary>
        /// <value>The mip map level.</value>
        public int MipMapLevel { get; private set; }

        /// <summary>
        /// Gets the native image that provides the image data for OpenGL.
        /// </summary>
        /// <value>The image.</value>
        public IQNativeImage NativeImage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvator.qdex.Core.Views.QGLTextureImage"/> class.
        /// </summary>
        /// <param name="mipMapLevel">Mip map level.</param>
        /// <param name="image">Image.</param>
        public QGLTextureImage(int mipMapLevel, IQNativeImage image)
        {
            MipMapLevel = mipMapLevel;
            // Kept until Update uploads it; Update reads TextureData and the unscaled size from
            // it.
            NativeImage = image;
        }
    }
}
