/*
 * Button model with three string properties and a click action, each of which can notify
 * subscribers through DoPropertyEvent. A setter stores a value only when it differs from the
 * current one, and it raises the matching event only when a handler is attached. The Changed
 * methods send outside updates through those same setters. Both constructors call Initialize to
 * reset the fields and build the cached delegates. Cloning builds a button under the new parent,
 * registers it in the mapping, and then copies the fields and the base model state.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public class QModelButton : QModel, IQModelButton, IQDeepClone<QModelButton, IQModel>
    {
        /// <summary>
        /// The backing fields start empty rather than null, so on a fresh button the change checks
        /// compare against an empty string.
        /// </summary>
        private string text;
        private string imageSource;
        private string alternateText;

        private Action ClickAction;
        private Action TextChangedAction;
        private Action ImageSourceChangedAction;
        private Action AlternateTextChangedAction;

        public event QClickHandler OnClick;
        public event QValueChangedHandler<string> OnTextChanged;
        public event QValueChangedHandler<string> OnImageSourceChanged;
        public event QValueChangedHandler<string> OnAlternateTextChanged;

        private void Initialize()
        {
            text = string.Empty;
            imageSource = string.Empty;
            alternateText = string.Empty;

            // Each cached delegate reads its field when it is invoked, not when it is built, so a
            // handler receives the value current at that moment, such as the text the setter has
            // just stored.
            ClickAction = delegate
            {
                if (OnClick != null)
                    OnClick();
            };

            TextChangedAction = delegate
            {
                if (OnTextChanged != null)
                    OnTextChanged(text);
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

        public QModelButton(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        /// <summary>
        /// With no parent, the base constructor gives this button its own style set and no place in
        /// a hierarchy.
        /// </summary>
        public QModelButton()
        {
            Initialize();
        }

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelButton clone = new QModelButton(parent);
            // The mapping entry is added before any member is copied; Dictionary.Add throws if
            // this button was already cloned into the same mapping.
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        #region IButton / IClick / IQModelButton Members

        /// <inheritdoc />
        public void Click()
        {
            // If no handler is attached, nothing is dispatched.
            if (OnClick != null)
                DoPropertyEvent(ClickAction, null, "Click");
        }

        /// <inheritdoc />
        [QScriptable]
        public string Text
        {
            get { return text; }
            set
            {
                // The comparison is ordinal: assigning "OK" twice notifies once, while assigning
                // "OK" and then "ok" notifies both times.
                if (text != value)
                {
                    text = value;
                    if (OnTextChanged != null)
                        DoPropertyEvent(TextChangedAction, null, "Text");
                }
            }
        }

        /// <inheritdoc />
        public void TextChanged(string text)
        {
            // This goes through the setter rather than the field, so the equality check and the
            // notification still apply.
            Text = text;
        }

        /// <inheritdoc />
        [QScriptable]
        public string ImageSource
        {
            get { return imageSource; }
            set
            {
                if (value != imageSource)
                {
                    imageSource = value;
                    if (OnImageSourceChanged != null)
                        DoPropertyEvent(ImageSourceChangedAction, null, "ImageSource");
                }
            }
        }

        /// <inheritdoc />
        public void ImageSourceChanged(string imageSource)
        {
            ImageSource = imageSource;
        }

        /// <inheritdoc />
        [QScriptable]
        public string AlternateText
        {
            get { return alternateText; }
            set
            {
                if (value != alternateText)
                {
                    alternateText = value;
                    if (OnAlternateTextChanged != null)
                        DoPropertyEvent(AlternateTextChangedAction, null, "AlternateText");
                }
            }
        }

        /// <inheritdoc />
        public void AlternateTextChanged(string alternateText)
        {
            AlternateText = alternateText;
        }

        #endregion

        #region IQDeepClone<QModelButton, IQModel> Members

        /// <summary>
        /// Deep clones members on the QModelButton class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelButton original)
        {
            // The fields are written directly, bypassing the setters, so the clone raises no
            // change events, and event subscriptions are not carried over.
            this.alternateText = original.alternateText;
            this.imageSource = original.imageSource;
            this.text = original.text;

            base.DeepCloneMembers(modelMapping, original);
        }

        #endregion
    }
}
