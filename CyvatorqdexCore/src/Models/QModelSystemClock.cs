using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Represents a clock object that dumps the current system time to an output port.
    /// </summary>
    public class QModelSystemClock : QModelSystemSource
    {
        private static readonly String systemName = "Clock";
        /// <summary>
        /// Returns the name of this system.
        /// </summary>
        public override String SystemName
        {
            get
            {
                return systemName;
            }
        }
        
        /// <summary>
        /// Evaluates this system's outputs and sets them to the current time
        /// specified.
        /// </summary>
        protected override void EvaluateOutputs(double t)
        {
            // Dump the clock signal
            GetOutputPort(0)[0].Value = t;
        }
        /// <summary>
        /// Sets the default signal dimension for the output port to 1.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            SetOutputPortWidth(0, 1);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The simulation context to add this system to.</param>
        public QModelSystemClock(QModelSolver context)
            : base (context, 1)
        {   
        }
    }
}
