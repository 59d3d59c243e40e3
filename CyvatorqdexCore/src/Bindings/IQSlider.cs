using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a slider that can be used to display or manipulate a floating point value.
    /// </summary>
    public interface IQSlider : IQBindable, IQStylish, IQConcurrent, IQValue<float>
    {
        /// <summary>
        /// Returns the maximum value of the slider.
        /// </summary>
        float MaxValue { get; }

        /// <summary>
        /// Returns the minimum value of the slider.
        /// </summary>
        float MinValue { get; }

        /// <summary>
        /// Raised when the maximum value has changed.
        /// </summary>
        [QBindingEvent("MaxValueChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<float> OnMaxValueChanged;

        /// <summary>
        /// Executed when this slider's max value has changed.
        /// </summary>
        /// <param name="value">the max value</param>
        [QBindingDelegate("MaxValueChanged")]
        void MaxValueChanged(float value);

        /// <summary>
        /// Raised when the minimum value has changed.
        /// </summary>
        [QBindingEvent("MinValueChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<float> OnMinValueChanged;

        /// <summary>
        /// Executed when this slider's min value has changed.
        /// </summary>
        /// <param name="value">the min value</param>
        [QBindingDelegate("MinValueChanged")]
        void MinValueChanged(float value);
    }
}
