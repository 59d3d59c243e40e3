/*
 * Hands out one GL-side texture wrapper per texture model, creating it on the first request and
 * reusing it afterwards. It also lazily builds a default texture that has no model. UninitializeGL
 * deletes the GL textures of every cached wrapper and of the default, then empties the cache so
 * that later requests build fresh wrappers. Dispose only drops the cache without making GL calls,
 * and after it GetTexture throws.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.ES20;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    public class QGLViewTextureManager : IQViewTextureManager
    {
        /// <summary>
        /// Keyed by model, so repeated GetTexture calls for the same model return the same wrapper
        /// instance.
        /// </summary>
        private Dictionary<IQTexture, IQViewTexture> textureMap;
        private IQViewTexture defaultTexture;
        private bool disposed;

        public QGLViewTextureManager()
        {
            textureMap = new Dictionary<IQTexture, IQViewTexture>();
        }

        public IQViewTexture GetTexture(IQTexture model)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("QGLViewTextureManager");
            }
            // On a miss the wrapper is built and stored before returning, so only the first call
            // for a model pays for construction.
            if (!textureMap.TryGetValue(model, out IQViewTexture viewTexture))
            {
                viewTexture = new QGLTexture(model);
                textureMap.Add(model, viewTexture);
            }
            return viewTexture;
        }

        public IQViewTexture DefaultTexture 
        { 
            get 
            {
                if (defaultTexture == null)
                {
                    defaultTexture = new QGLDefaultTexture();
                }
                return defaultTexture;
            } 
        }

        public void UninitializeGL()
        {
            // After Dispose the map is null, and this guard keeps UninitializeGL from failing.
            if (textureMap != null)
            {
                foreach (var pair in textureMap)
                {
                    // use native method to delete texture
                    GL.DeleteTexture(pair.Value.TextureId);
                }
                textureMap.Clear();
            }
            if (defaultTexture != null)
            {
                // use native method to delete texture
                GL.DeleteTexture(defaultTexture.TextureId);
                // Nulling it makes the next DefaultTexture access create a new wrapper, whose GL
                // texture is generated again on its next Update.
                defaultTexture = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (textureMap != null)
                {
                    textureMap.Clear();
                    textureMap = null;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// The finalizer runs the same cleanup, which touches no GL state.
        /// </summary>
        ~QGLViewTextureManager() { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return String.Format("QGLViewTextureManager<0x{0:X}>", GetHashCode());
        }

        /// <summary>
        /// These four bytes fill the single RGBA pixel that QGLDefaultTexture uploads.
        /// </summary>
        private static byte[] EMPTY_TEXTURE = new byte[] { 
                    0xFF, 0xFF, 0xFF, 0xFF
            };

        private class QGLDefaultTexture : IQViewTexture
        {
            private int textureId;

            public QGLDefaultTexture()
            {
                // The value -1 marks that no GL texture exists yet, and Update checks it so the
                // texture is generated only once.
                this.textureId = -1;
            }

            public int TextureId { get { return textureId; } }

            /// <summary>
            /// Returns null because the default texture has no backing model.
            /// </summary>
            public IQTexture Texture { get { return null; } }

            public void Update()
            {
                // has the texture been generated yet?
                if (textureId == -1)
                {
                    // generate the texture
                    textureId = GL.GenTexture();
                    // Binding first makes the following TexImage2D upload go into this new
                    // texture.
                    GL.BindTexture(TextureTarget.Texture2D, textureId);
                    // parameters
                    GL.TexImage2D<byte>(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, 1, 1, 0,
                        PixelFormat.Rgba, PixelType.UnsignedByte, EMPTY_TEXTURE);
                }
            }
        }
    }
}
