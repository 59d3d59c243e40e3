using System;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Implementation base for native images supporting IQNativeImage.
    /// </summary>
    public abstract class QNativeImageBase : IQNativeImage
    {
        /// <summary>
        /// Creates an instance with a given native image.
        /// </summary>
        /// <param name="nativeImage">The native image instance.</param>
        public QNativeImageBase(IDisposable nativeImage)
        {
            Image = nativeImage;
        }

        /// <summary>
        /// The width of the this image (scales with device scaling).
        /// </summary>
        public abstract int Width { get; }

        /// <summary>
        /// The height of this image (scales with device scaling).
        /// </summary>
        public abstract int Height { get; }

        /// <summary>
        /// The "original" design-time width of this image (does not scale with device scaling).
        /// </summary>
        public abstract int UnscaledWidth { get; }

        /// <summary>
        /// The "original" design-time height of this image (does not scale with device scaling).
        /// </summary>
        public abstract int UnscaledHeight { get; }

        /// <summary>
        /// Gets a byte[] representation of this image.
        /// </summary>
        /// <value>The data.</value>
        public abstract byte[] Data { get; }

        /// <summary>
        /// Gets a byte[] representation of this image which can be used for conversion to a texture.
        /// </summary>
        /// <value>The texture data.</value>
        public abstract byte[] TextureData { get; }

        /// <summary>
        /// Gets the platform dependent native image implementation of the image.
        /// </summary>
        [QScriptable]
        public IDisposable Image { get; protected set; }

        /// <summary>
        /// Disposes of the native image associated with the instance.
        /// </summary>
        public virtual void Dispose()
        {
            // Only the reference is cleared; disposing the native image itself is left to derived
            // types.
            Image = null;
        }
    }
}
