namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// An image that is layered into a <see cref="IQTexture"/> and used to layer on the display canvas.
    /// </summary>
    /// <remarks>
    /// \since 1.1
    /// </remarks>
    public interface IQTextureImage : IQImageSource
    {
        /// <summary>
        /// Mip map level of this texture.
        /// </summary>
        int MipMapLevel { get; }

        /// <summary>
        /// Raised after the MipMap level has changed.
        /// </summary>
        [QBindingEvent("MipMapLevelChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<int> OnMipMapLevelChanged;

        /// <summary>
        /// Executed when model's mip map level changes.
        /// </summary>
        /// <param name="level">new mip map level</param>
        [QBindingDelegate("MipMapLevelChanged")]
        void MipMapLevelChanged(int level);
    }
}
