using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Represents a node used to break an algebraic loop in the simulation model. Passes its input 
    /// through to its output with unit gain.
    /// </summary>
    public class QModelSystemBreakLoop : QModelSystemGain
    {
        /// <summary>
        /// Constructor. Creates a breakloop system object in the supplied simulation context.
        /// </summary>
        /// <param name="context">The simulation context to add this system to.</param>
        public QModelSystemBreakLoop(QModelSolver context)
            : base(context, 1.0)
        {
            // Marks this block as one the loop search may use to break an algebraic loop; its
            // output is the input unchanged, gain 1.0.
            this.LastInLoop = true;
        }

        private static readonly String systemName = "Loop Break";

        /// <summary>
        /// Returns the name of this system.
        /// </summary>
        public override String SystemName
        {
            get { return systemName; }
        }
    }
}
