/*
 * Bridges an IQSlider model to a platform slider. Notifications about the value, minimum or
 * maximum only set NeedsUpdate. UpdateNativeView then reads all three from the model under its
 * read lock and passes them together to SetMinMaxValue. A user change enters through the Value
 * setter, which hands DoPropertyEvent an action that reads the native slider with GetValue and
 * raises OnValueChanged. That path uses a sender queue the view creates and disposes.
 */
#region

using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using System;
using Math = System.Math;

#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base functionality shared by all Sliders.
    /// </summary>
    public abstract class QViewSliderBase : QView, IQViewSlider
    {
        #region Private data

        /// <summary>
        /// Public defaults for the value and the range (0 to 1); this class itself does not read
        /// them.
        /// </summary>
        public const float DefaultValue = 0.0f;
        public const float DefaultMaxValue = 1.0f;
        public const float DefaultMinValue = 0.0f;
        protected const string entityName = "Slider";
        protected IQSlider sliderModel;

        private QSenderQueue valueSetQueue;

        private Action ValueSetAction;
        #endregion Private data

        #region Abstract methods

        protected abstract float GetValue();
        protected abstract void SetMinMaxValue(float min, float max, float value);
        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewSliderBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewSliderBase(IQSlider model)
            : base(model)
        {
            valueSetQueue = new QSenderQueue(1);
            // The value raised comes from the native control when the action runs, so the value
            // assigned to Value is never used.
            ValueSetAction = () => OnValueChanged?.Invoke(GetValue());

            OnMaxValueChanged = null;

            OnMinValueChanged = null;

            sliderModel = model;
        }
        #endregion Constructor

        #region IQViewSlider
        /// <summary>
        ///     Event that gets raised when the Value Changes
        /// </summary>
        public event QValueChangedHandler<float> OnValueChanged;
        public event QValueChangedHandler<float> OnMinValueChanged;
        public event QValueChangedHandler<float> OnMaxValueChanged;

        /// <summary>
        ///     Gets or Sets the slider value
        /// </summary>
        /// <value>The value.</value>
        public float Value
        {
            // The view keeps no value of its own; the model is the source, read in
            // UpdateNativeView.
            get => throw new NotSupportedException("The Value property getter of the slider view is not supported.");
            set
            {
                DoPropertyEvent(ValueSetAction, valueSetQueue, nameof(Value));
            }
        }
        /// <summary>
        ///     Gets the MaxValue
        /// </summary>
        public float MaxValue => throw new NotSupportedException($"The {nameof(MaxValue)} property of the slider view is not supported.");
        /// <summary>
        ///     Gets the MinValue
        /// </summary>
        public float MinValue => throw new NotSupportedException($"The {nameof(MinValue)} property of the slider view is not supported.");

        public void ValueChanged(float value)
        {
            NeedsUpdate = true;
        }
        public void MinValueChanged(float value)
        {
            NeedsUpdate = true;
        }
        public void MaxValueChanged(float value)
        {
            NeedsUpdate = true;
        }
        #endregion IQViewSlider

        #region IQView

        public override void UpdateNativeView()
        {
            sliderModel.AcquireReadLock();
            try
            {
                // Range and value are passed in one call, so the native slider receives a set read
                // under a single lock.
                SetMinMaxValue(sliderModel.MinValue, sliderModel.MaxValue, sliderModel.Value);
            }
            finally
            {
                sliderModel.ReleaseReadLock();
            }
        }

        #endregion IQView

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // The field is nulled after disposal so repeated Dispose(true) calls skip it;
            // base.Dispose runs in every case.
            if (disposing && valueSetQueue != null)
            {
                valueSetQueue.Dispose();
                valueSetQueue = null;
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable
    }
}
