using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binds to a model useful to display a value.
    /// </summary>
    public interface IQValue<T>
    {
        /// <summary>
        /// Returns the value to display or query.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Raised when <see cref="Value"/> has changed.
        /// </summary>
        [QBindingEvent("ValueChanged", QBindingDirection.TwoWay)]
        event QValueChangedHandler<T> OnValueChanged;

        /// <summary>
        /// Executed when model's value changes
        /// </summary>
        /// <param name="value">updated value</param>
        [QBindingDelegate("ValueChanged")]
        void ValueChanged(T value);
    }
}
