/*
 * Image model that resolves its source against the base URI held by QModelMedia, and that also
 * exposes alternate text, an inspect flag and a tap action. Source and text changes and taps reach
 * subscribers through DoPropertyEvent only when a handler is attached. The Changed methods go
 * through the setters. Both constructors call Initialize to set the defaults and the cached
 * delegates, and cloning copies the base state and then the stored fields.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines one or more web-viewable images in the QML document
    /// </summary>
    /// <seealso cref="IQModel"/>
    public class QModelImage : QModelMedia, IQModelImage, IQDeepClone<QModelImage, IQModel>
    {
        private string imageSource;
        private string alternateText;
        private Action TapAction;
        private Action ImageSourceChangedAction;
        private Action AlternateTextChangedAction;

        /// <summary>
        /// The uri argument defaults to null, which leaves ImageSource values unresolved.
        /// </summary>
        public QModelImage(IQModel parent, string uri = null)
            : base(parent, uri)
        {
            Initialize();
        }

        public QModelImage()
        {
            Initialize();
        }

        private void Initialize()
        {
            imageSource = string.Empty;
            alternateText = string.Empty;
            // Inspection is on by default.
            InspectEnabled = true;

            TapAction = delegate
            {
                if (OnTap != null)
                    OnTap();
            };

            ImageSourceChangedAction = delegate
            {
                if (OnImageSourceChanged != null)
                    OnImageSourceChanged(imageSource);
            };

            AlternateTextChangedAction = delegate
            {
                if (OnAlternateTextChanged != null)
                    OnAlternateTextChanged(alternateText);
            };
        }

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            // The clone is built without a base URI; copying the source that is already resolved
            // keeps its value without resolving it again.
            QModelImage clone = new QModelImage(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        #region IClick Members

        /// <inheritdoc />
        public event QTapHandler OnTap;

        #endregion

        #region IQImageSource

        /// <inheritdoc />
        public event QValueChangedHandler<string> OnImageSourceChanged;

        /// <inheritdoc />
        [QScriptable]
        public string ImageSource
        {
            get { return imageSource; }
            set
            {
                // The raw argument is compared with the stored resolved form, so when a base URI
                // is set, assigning the same relative path twice resolves and notifies both times,
                // while assigning the stored absolute form changes nothing.
                if (value != imageSource)
                {
                    imageSource = GetAbsoluteUri(value);
                    if (OnImageSourceChanged != null)
                        DoPropertyEvent(ImageSourceChangedAction, null, "ImageSource");
                }
            }
        }

        #endregion

        #region IQImageSource Members

        /// <inheritdoc />
        public event QValueChangedHandler<string> OnAlternateTextChanged;

        /// <inheritdoc />
        [QScriptable]
        public string AlternateText
        {
            get { return alternateText; }
            set
            {
                // Alternate text is stored exactly as given, with no URI resolution.
                if (value != alternateText)
                {
                    alternateText = value;
                    if (OnAlternateTextChanged != null)
                        DoPropertyEvent(AlternateTextChangedAction, null, "AlternateText");
                }
            }
        }

        #endregion

        #region IClick/IQModelParagraph Members

        /// <inheritdoc />
        [QScriptable]
        public void Tap()
        {
            // If no tap handler is attached, nothing is dispatched.
            if (OnTap != null)
                DoPropertyEvent(TapAction, null, "Tap");
        }

        #endregion

        #region IQImageSource Members

        /// <inheritdoc />
        public void ImageSourceChanged(string imageSource)
        {
            ImageSource = imageSource;
        }

        #endregion

        /// <inheritdoc />
        public void AlternateTextChanged(string alternateText)
        {
            AlternateText = alternateText;
        }

        #region IQInspectable Members

        [QScriptable]
        public bool InspectEnabled { get; set; }

        #endregion

        #region IQDeepClone<QModelImage, IQModel> Members

        /// <summary>
        /// Deep clones members on the QModelImage class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelImage original)
        {
            base.DeepCloneMembers(modelMapping, original);
            // The fields are set directly after the base step, so the clone raises no change
            // events and its source is not resolved a second time.
            this.imageSource = original.imageSource;
            this.alternateText = original.alternateText;
            this.InspectEnabled = original.InspectEnabled;
        }

        #endregion
    }
}
