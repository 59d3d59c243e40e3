namespace Cyvator.qdex.Core.Views
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using Cyvator.qdex.Core.Bindings;

    /// <summary>
    /// Represents an OpenGL texture.
    /// </summary>
    public class QGLTexture : IQViewTexture
    {
        /// <summary>
        /// Four bytes make one RGBA pixel: white with zero alpha, so a bound texture draws nothing
        /// until real image data arrives.
        /// </summary>
        private static readonly byte[] INVISIBLE_TEXTURE = new byte[] { 0xFF, 0xFF, 0xFF, 0x00 };

        private IQTexture texture;
        private int textureId;
        /// <summary>
        /// Filled by the background loader and drained by Update on the GL thread; the concurrent
        /// queue is what lets the two threads share it without locks.
        /// </summary>
        private ConcurrentQueue<QGLTextureImage> images;

        /// <summary>
        /// Loads the texture images asynchronously.
        /// </summary>
        /// <returns>The images async.</returns>
        private async Task LoadImagesAsync()
        {
            try
            {
                // Images load one at a time in list order, so they are queued, and later uploaded,
                // in the same order as texture.Images.
                foreach (var image in texture.Images)
                {
                    // A failing image is logged and alerted, then skipped, so the remaining images
                    // still load.
                    try
                    {
                        var nativeImage = await QContext.ImageService.LoadImageFromUrlAsync(image.ImageSource, parameters: null);

                        // The image may be null in cases where it fails to download
                        // or hits a memory exception.
                        if (nativeImage == null)
                        {
                            throw new QException(this, "Failed to load image from " + image.ImageSource);
                        }

                        // Only decoded images reach the queue; nothing is uploaded here because GL
                        // calls must run on the thread that owns the context.
                        images.Enqueue(new QGLTextureImage(image.MipMapLevel, nativeImage));
                    }
                    catch (Exception ex)
                    {
                        QLog.LogException(this, ex);
                        await QException.AlertAsync(ex);
                    }
                }

                // When we are done downloading the images, we update our model.
                texture.Update();
            }
            catch (Exception ex)
            {
                // Errors outside the per-image handler, such as enumerating Images or calling
                // Update on the model, are only logged, with no alert.
                QLog.LogException(this, ex);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QGLTexture"/> class.
        /// The images are downloaded asynchronously, then
        /// processed on the main thread when Update is called.
        /// </summary>
        /// <param name="texture">Texture.</param>
        internal QGLTexture(IQTexture texture)
        {
            this.texture = texture;
            // -1 marks that no GL texture exists yet; Update creates one lazily because the
            // constructor may not run on the GL thread.
            textureId = -1;
            images = new ConcurrentQueue<QGLTextureImage>();

            // Start downloading the texture asynchronously.
            Task.Run(() => LoadImagesAsync());
        }

        /// <summary>
        /// Tests for OpenGL errors.
        /// </summary>
        [Conditional("DEBUG")]
        protected void DebugOpenGLError()
        {
            // Reading the error code clears the GL error flag; the value is discarded.
            OpenTK.Graphics.ES20.GL.GetError();
        }

        /// <summary>
        /// Gets the OpenGL id of the texture.
        /// </summary>
        /// <value>The texture identifier.</value>
        public int TextureId
        {
            // Stays -1 until Update has run once on the GL thread.
            get { return textureId; }
        }

        /// <summary>
        /// Gets the abstract texture for this texture.
        /// </summary>
        /// <value>The texture.</value>
        public IQTexture Texture
        {
            get { return texture; }
        }

        /// <summary>
        /// Updates the texture.
        /// </summary>
        public void Update()
        {
            try
            {
                // Generate the texture if this is the first time this method
                // has been called. It will be invisible until we download
                // and draw the first frame of the animation.
                if (textureId == -1)
                {
                    // GL texture names are normally positive, so -1 is never confused with a real
                    // name.
                    textureId = OpenTK.Graphics.ES20.GL.GenTexture();
                    OpenTK.Graphics.ES20.GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, textureId);
                    // The 1x1 transparent pixel keeps the texture complete and drawable before any
                    // image has been downloaded.
                    OpenTK.Graphics.ES20.GL.TexImage2D(OpenTK.Graphics.ES20.TextureTarget.Texture2D, 0, OpenTK.Graphics.ES20.PixelInternalFormat.Rgba, 1, 1, 0, OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte, INVISIBLE_TEXTURE);
                }

                QGLTextureImage image;

                if (images.TryDequeue(out image))
                {
                    var nativeImage = image.NativeImage;

                    OpenTK.Graphics.ES20.GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, textureId);
                    // Rows are tightly packed with no padding, which widths that are not a
                    // multiple of 4 need; the default alignment of 4 would skew them.
                    OpenTK.Graphics.ES20.GL.PixelStore(OpenTK.Graphics.ES20.PixelStoreParameter.UnpackAlignment, 1);
                    var nativeImageData = nativeImage.TextureData;

                    // Decoded data can be empty; an upload of width x height would then read past
                    // the array.
                    if (nativeImageData.Any())
                    {
                        OpenTK.Graphics.ES20.GL.TexImage2D(OpenTK.Graphics.ES20.TextureTarget.Texture2D, image.MipMapLevel, OpenTK.Graphics.ES20.PixelInternalFormat.Rgba, nativeImage.UnscaledWidth, nativeImage.UnscaledHeight, 0, OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte, nativeImageData);
                    }
                    else
                    {
                        // just show an invisible image
                        OpenTK.Graphics.ES20.GL.TexImage2D(OpenTK.Graphics.ES20.TextureTarget.Texture2D, 0, OpenTK.Graphics.ES20.PixelInternalFormat.Rgba, 1, 1, 0, OpenTK.Graphics.ES20.PixelFormat.Rgba, OpenTK.Graphics.ES20.PixelType.UnsignedByte, INVISIBLE_TEXTURE);
                    }

                    // Nearest filtering with no mipmap min filter means only level 0 is sampled;
                    // other uploaded levels have no visible effect.
                    OpenTK.Graphics.ES20.GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMinFilter, (int)OpenTK.Graphics.ES20.All.Nearest);
                    OpenTK.Graphics.ES20.GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.ES20.All.Nearest);

                    DebugOpenGLError();
                }
            }
            catch (Exception ex)
            {
                QLog.LogException(this, ex);
                QException.Alert(ex);
            }
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="Cyvator.qdex.Core.Views.QGLTexture"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current <see cref="Cyvator.qdex.Core.Views.QGLTexture"/>.</returns>
        public override string ToString()
        {
            // Falls back to "??" when there is no texture or no first image, so logging never
            // throws a NullReferenceException.
            return string.Format("[QGLTexture<0x{0:X}>: TextureId={1}, Image={2}]", GetHashCode(), TextureId, texture?.Images.FirstOrDefault()?.ImageSource ?? "??");
        }
    }
}
