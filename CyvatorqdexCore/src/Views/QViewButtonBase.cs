/*
 * Bridges an IQButton model to a platform button. Subclasses supply SetText, SetImageSource and
 * SetAlternateText, and this base decides when they run. Model change notifications only set
 * NeedsUpdate. UpdateNativeView then reads the text, image source and alternate text from the
 * model under its read lock and pushes them through those setters. Clicks go the other way: Click
 * hands DoPropertyEvent an action that raises OnClick, along with a sender queue the view creates
 * and disposes.
 */
#region

using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;

#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base functionality shared among all button views.
    /// </summary>
    public abstract class QViewButtonBase : QView, IQViewButton
    {
        #region Private data

        protected const string entityName = "Button";
        private Action ClickAction;
        private IQButton buttonModel;
        private QSenderQueue clickQueue;
        #endregion

        #region Protected Methods

        protected abstract void SetText(string text);

        protected abstract void SetImageSource(string imageSource);

        protected abstract void SetAlternateText(string text);
        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewButtonBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewButtonBase(IQButton model)
            : base(model)
        {
            clickQueue = new QSenderQueue(10);
            // Built once, so every Click passes the same delegate. The null-conditional call makes
            // a click with no subscribers do nothing.
            ClickAction = () => OnClick?.Invoke();
            buttonModel = model;

            OnTextChanged = null;
            OnImageSourceChanged = null;
            OnAlternateTextChanged = null;
        }

        public event QClickHandler OnClick;


        #endregion Constructor

        #region IQViewButton

        public event QValueChangedHandler<string> OnTextChanged;
        public event QValueChangedHandler<string> OnImageSourceChanged;
        public event QValueChangedHandler<string> OnAlternateTextChanged;

        public void Click()
        {
            DoPropertyEvent(ClickAction, clickQueue, nameof(Click));
        }

        #endregion

        #region IQSimpleText

        /// <summary>
        /// The view keeps no copy of the text, so reading it throws. The current value is taken
        /// from the model in UpdateNativeView.
        /// </summary>
        public string Text => throw new System.NotSupportedException("The Text property of the button view is not supported.");

        public void TextChanged(string text)
        {
            // The new value is ignored. Setting the flag defers the work to UpdateNativeView,
            // which rereads all three button properties from the model.
            NeedsUpdate = true;
        }
        #endregion

        #region IQImageSource

        public string ImageSource => throw new System.NotSupportedException("The ImageSource property of the button view is not supported.");

        public void ImageSourceChanged(string imageSource)
        {
            NeedsUpdate = true;
        }
        #endregion

        #region IQAlternateText

        public string AlternateText => throw new System.NotSupportedException("The AlternateText property of the button view is not supported.");

        public void AlternateTextChanged(string alternateText)
        {
            NeedsUpdate = true;
        }
        #endregion

        #region IQView

        public override void UpdateNativeView()
        {
            // All three values are read inside one read lock, so they come from the same model
            // state. The finally block releases the lock even when a setter throws.
            buttonModel.AcquireReadLock();
            try
            {
                SetText(buttonModel.Text);
                SetImageSource(buttonModel.ImageSource);
                SetAlternateText(buttonModel.AlternateText);

                if (StyleNeedsUpdate)
                    ApplyStyle();
            }
            finally
            {
                buttonModel.ReleaseReadLock();
            }
        }

        public override void Unload()
        {
            base.Unload();
        }

        public override void Load()
        {
            base.Load();
        }
        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Nulling the field after disposal makes a second Dispose(true) skip the queue.
                if (clickQueue != null)
                {
                    clickQueue.Dispose();
                    clickQueue = null;
                }
            }
            
            base.Dispose(disposing);
        }

        #endregion
    }
}
