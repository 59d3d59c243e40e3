/*
 * Models a plain text input that holds its text, a placeholder, a multiline flag and a spell-check
 * flag. Each setter stores a changed value and, when a handler is attached, raises the matching
 * event through DoPropertyEvent. The TextChanged and PlaceholderTextChanged methods route incoming
 * values through those setters. Unlike the other text model, nothing here takes the base read or
 * write locks.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public class QModelTextInput : QModel, IQModelTextInput, IQDeepClone<QModelTextInput, IQModel>
    {
        public QModelTextInput(IQModel parent, bool spellCheck = true) : base (parent)
        {
            Initialize(spellCheck);
        }

        public QModelTextInput(bool spellCheck = true)
        {
            Initialize(spellCheck);
        }

        private void Initialize(bool spellCheck)
        {
            // This sets IsMultiline to false, so new inputs are single-line; the getter's true
            // fallback applies only while the backing value is null.
            IsMultiline = false;
            placeholderText = string.Empty;
            text = string.Empty;
            SpellCheck = spellCheck;
            PlaceholderTextChangedAction = () => { OnPlaceholderTextChanged?.Invoke(PlaceholderText); };
            // Each action reads its property when it runs, so handlers get the value current at
            // dispatch.
            TextChangedAction = () => { OnTextChanged?.Invoke(Text); };
        }

        public event QValueChangedHandler<string> OnTextChanged;

        public string Text {
            get => text;
            set
            {
                if (value != text)
                {
                    text = value;
                    if (OnTextChanged != null)
                        DoPropertyEvent(TextChangedAction, null, "Text");
                }
            }
        }

        /// <summary>
        /// The incoming value goes through the setter, so an equal value raises no event.
        /// </summary>
        public void TextChanged(string text)
        {
            Text = text;
        }

        public event QValueChangedHandler<string> OnPlaceholderTextChanged;

        public string PlaceholderText
        {
            get => placeholderText;
            set
            {
                if (value != placeholderText)
                {
                    placeholderText = value;
                    if (OnPlaceholderTextChanged != null)
                        DoPropertyEvent(PlaceholderTextChangedAction, null, "PlaceholderText");
                }
            }
        }

        public void PlaceholderTextChanged(string placeholder)
        {
            PlaceholderText = placeholder;
        }

        /// <summary>
        /// Specifies whether the text input allows users to enter multiple lines of text.
        /// </summary>
        public bool IsMultiline {
            get
            {
                if (!isMultiline.HasValue)
                    isMultiline = true;
                return isMultiline.Value;
            }
            set => isMultiline = value;
        }

        public bool SpellCheck { get; private set; }

        /// <summary>
        /// The clone is built with spellCheck true, and DeepCloneMembers then overwrites SpellCheck
        /// with the original's value; Dictionary.Add throws if this model is already mapped.
        /// </summary>
        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelTextInput model = new QModelTextInput(parent);
            modelMapping.Add(this, model);
            model.DeepCloneMembers(modelMapping, this);
            return model;
        }

        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelTextInput original)
        {
            base.DeepCloneMembers(modelMapping, original);
            this.text = original.text;
            this.placeholderText = original.placeholderText;
            this.isMultiline = original.isMultiline;
            this.SpellCheck = original.SpellCheck;
        }

        private string placeholderText;
        private string text;
        private Action PlaceholderTextChangedAction;
        private Action TextChangedAction;
        private bool? isMultiline;
    }
}
