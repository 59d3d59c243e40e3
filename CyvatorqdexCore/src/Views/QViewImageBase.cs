#region

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;
using System;

using Math = System.Math;
#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base Implementation for a <see cref="IQViewImage" />
    /// </summary>
    public abstract class QViewImageBase : QView, IQViewImage
    {
        #region Private data
        /// <summary>
        /// These are default image file names that platform code can use for loading, missing and
        /// placeholder states.
        /// </summary>
        public static readonly string IMAGE_LOADING_DEFAULT_IMAGE = "image_loading.png";
        public static readonly string IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE = "Image_not_available.png";
        public static readonly string IMAGE_PLACEHOLDER_DEFAULT_IMAGE = "Image_placeholder.png";
        public static readonly string IMAGESOURCE_EXTENSION_GIF = ".gif";
        protected const string entityName = "Image";
        private Action TapAction;
        private IQImage imageModel;
        private QSenderQueue tapQueue;
        #endregion Private data

        #region Abstract Methods

        /// <summary>
        ///     Updates the image.
        /// </summary>
        /// <param name="imageSource">Image source.</param>
        /// <param name="alternateText">Alternate text.</param>
        protected abstract void UpdateImage(string imageSource, string alternateText);

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewImageBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewImageBase(IQImage model) : base(model)
        {
            // Initialize runs before the model is stored. It only creates the queue and the tap
            // action.
            Initialize();

            // Both change events start with no subscribers until bindings attach them.
            OnImageSourceChanged = null;

            OnAlternateTextChanged = null;

            imageModel = model;
        }

        /// <summary>
        ///     Initializes the image instance.
        /// </summary>
        private void Initialize()
        {
            // Taps pass through a queue of size 1.
            tapQueue = new QSenderQueue(1);
            TapAction = new Action(() =>
            {
                // OnTap is read at invocation time, so late subscribers are included.
                OnTap?.Invoke();
            });
        }

        public event QTapHandler OnTap;

        #endregion Constructor

        #region IQViewImage

        public event QValueChangedHandler<string> OnImageSourceChanged;
        public event QValueChangedHandler<string> OnAlternateTextChanged;

        /// <summary>
        /// Tap is routed through DoPropertyEvent with the tap queue rather than invoked directly.
        /// </summary>
        public void Tap()
        {
            DoPropertyEvent(TapAction, tapQueue, nameof(Tap));
        }

        #endregion IQViewImage

        #region IQImageSource
        /// <summary>
        ///     Gets the image source.
        /// </summary>
        /// <value>The image source.</value>
        /// <exception cref="NotSupportedException">The ImageSource property is not supported on the image view.</exception>
        public string ImageSource => throw new System.NotSupportedException($"The ImageSource property is not supported on the image view.");
        /// <summary>
        ///     Gets the image source.
        /// </summary>
        /// <returns>The image source.</returns>
        protected string GetImageSource()
        {
            // With no model, an empty string is returned rather than throwing.
            if (imageModel != null)
            {
                return imageModel.ImageSource;
            }

            return string.Empty;
        }

        /// <summary>
        /// The argument is ignored. Only a refresh is requested, and it rereads the model.
        /// </summary>
        public void ImageSourceChanged(string imageSource)
        {
            NeedsUpdate = true;
        }

        #endregion IQImageSource

        #region IQAlternateText
        /// <summary>
        ///     Gets the alternate text.
        /// </summary>
        public string AlternateText => throw new System.NotSupportedException($"The AlternateText property is not supported on the image view.");

        /// <summary>
        ///     Gets the alternate text.
        /// </summary>
        /// <returns>The alternate text.</returns>
        protected string GetAlternateText()
        {
            // With no model, an empty string is returned rather than throwing.
            if (imageModel != null)
            {
                return imageModel.AlternateText;
            }

            return string.Empty;
        }

        public void AlternateTextChanged(string alternateText)
        {
            NeedsUpdate = true;
        }

        #endregion IQAlternateText

        #region IQImage

        /// <summary>
        ///     Gets a value indicating whether the view has inspect enabled
        /// </summary>
        /// <value><c>true</c> if inspect enabled; otherwise, <c>false</c>.</value>
        public bool InspectEnabled
        {
            get
            {
                IQImage im = imageModel;
                // When there is no model, inspection counts as enabled.
                return im == null || im.InspectEnabled;
            }
        }

        #endregion IQImage

        #region IQView

        public override void UpdateNativeView()
        {
            // With no model, no update happens and the native image keeps whatever it showed
            // before.
            if (imageModel != null)
            {
                imageModel.AcquireReadLock();
                try
                {
                    // The source and the alternate text are read under the same lock, so they
                    // always match each other.
                    UpdateImage(imageModel.ImageSource, imageModel.AlternateText);
                }
                finally
                {
                    imageModel.ReleaseReadLock();
                }
            }
        }

        #endregion IQView

        #region IDisposable

        /// <summary>
        /// Only managed disposal frees the tap queue. Nulling the field guards against a double
        /// dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (tapQueue != null)
                {
                    tapQueue.Dispose();
                    tapQueue = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable
    }
}
