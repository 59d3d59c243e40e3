using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a sim
    /// </summary>
    public interface IQSimulation : IQControl, IQBindable, IQStylish, IQConcurrent
    {
        /// <summary>
        /// Returns the current simulation time.
        /// </summary>
        [QScriptable]
        double Time { get; }

        /// <summary>
        /// Returns the duration of the simulation. If the duration is <c>0.0</c>, then the duration is undetermined
        /// </summary>
        [QScriptable]
        double Duration { get; }

        /// <summary>
        /// Returns the period of the simulation.
        /// </summary>
        [QScriptable]
        double Period { get; }

        /// <summary>
        /// Raised when the duration of the simulation has been changed.
        /// </summary>
        [QBindingEvent("DurationChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<double> OnDurationChanged;

        /// <summary>
        /// Called by the model to notify the view the duration has changed.
        /// </summary>
        [QBindingDelegate("DurationChanged")]
        void DurationChanged(double value);

        /// <summary>
        /// Raised when the period of the simulation has been changed.
        /// </summary>
        [QBindingEvent("PeriodChanged", QBindingDirection.ModelToView)]
        event QValueChangedHandler<double> OnPeriodChanged;

        /// <summary>
        /// Called by the model to notify the view the period has changed.
        /// </summary>
        [QBindingDelegate("PeriodChanged")]
        void PeriodChanged(double value);
    }
}
