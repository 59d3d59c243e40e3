namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binds to a model handling a periodic solver. Typically used as the very last model bound to a simulation
    /// view, just before the <see cref="IQSimulationController"/>.
    /// </summary>
    public interface IQSolver
    {
        /// <summary>
        /// Returns the period of the solver.
        /// </summary>
        double Period { get; }
    }
}
