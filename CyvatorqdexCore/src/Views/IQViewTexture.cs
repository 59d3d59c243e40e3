/*
 * Pairs a core IQTexture with an integer TextureId and an Update call; a disposable manager maps
 * each IQTexture to its view texture and offers a DefaultTexture.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    public interface IQViewTexture
    {
        int TextureId { get; }

        IQTexture Texture { get; }

        void Update();
    }

    public interface IQViewTextureManager : IDisposable
    {
        IQViewTexture GetTexture(IQTexture texture);

        IQViewTexture DefaultTexture { get; }
    }
}
