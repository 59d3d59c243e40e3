using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to an image.
    /// </summary>
    public interface IQImageSource : IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns the image source to use
        /// </summary>
        string ImageSource { get; }

        /// <summary>
        /// Raised when this image's source has changed.
        /// </summary>
        [QBindingEvent("ImageSourceChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnImageSourceChanged;

        /// <summary>
        /// Executed when model's image source has changed.
        /// </summary>
        /// <param name="imageSource">the new image source</param>
        [QBindingDelegate("ImageSourceChanged")]
        void ImageSourceChanged(string imageSource);

        /// <summary>
        /// Returns the text to use when the image has issues displaying.
        /// </summary>
        string AlternateText { get; }

        /// <summary>
        /// Raised when this image's alternate text has changed.
        /// </summary>
        [QBindingEvent("AlternateTextChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<string> OnAlternateTextChanged;

        /// <summary>
        /// Executed when model's alternate text has changed.
        /// </summary>
        /// <param name="alternateText">the new alternate text</param>
        [QBindingDelegate("AlternateTextChanged")]
        void AlternateTextChanged(string alternateText);
    }
}
