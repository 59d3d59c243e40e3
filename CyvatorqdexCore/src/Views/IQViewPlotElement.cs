/*
 * A plot element view with GL setup that takes a texture manager, an event-handler-shaped Draw
 * call, and GL teardown.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    public interface IQViewPlotElement : IQView, IQPlotElement
    {
        void InitializeGL(IQViewTextureManager textureManager);
        void Draw(object sender, EventArgs e);
        void UninitializeGL();
    }
}
