/*
 * Declares a disposable native image that exposes its platform image object, its scaled and
 * unscaled sizes, and its raw and texture byte data.
 */
using System;

namespace Cyvator.qdex.Core
{
    public interface IQNativeImage : IDisposable
    {
        IDisposable Image { get; }

        int Width { get; }

        int Height { get; }

        int UnscaledWidth { get; }

        int UnscaledHeight { get; }

        byte[] Data { get; }

        byte[] TextureData { get; }
    }
}
