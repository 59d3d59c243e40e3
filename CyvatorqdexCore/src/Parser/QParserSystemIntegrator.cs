/*
 * Wraps an integrator for the parser. Initial condition, minimum and maximum are exchanged as
 * vector objects and may be null, which is passed through as null in both directions. Output
 * access takes one-based port and signal numbers.
 */
using Cyvator.qdex.Core.Models;
using System;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemIntegrator : QModelSystemIntegrator
    {
        /// <summary>
        /// Each optional vector is converted to an array only when present, so omitted limits or
        /// initial conditions reach the base as null.
        /// </summary>
        public QParserSystemIntegrator(
            QModelSolver parent, 
            vector initial_conditions, 
            vector minimums, 
            vector maximums, 
            QEdgeType reset
            ) : 
            base(
                parent, 
                initial_conditions != null ? initial_conditions.ToArray() : null, 
                minimums != null ? minimums.ToArray() : null, 
                maximums != null ? maximums.ToArray() : null, 
                reset
            ) 
        { }

        /// <summary>
        /// Returns null when the base has no initial condition, rather than an empty vector.
        /// </summary>
        public new object InitialCondition
        {
            get
            {
                return base.InitialCondition != null ? new vector(base.InitialCondition) : null; 
            }
            set
            {
                // The object is handed with the property name to the inherited GetVectorProperty,
                // and its result is stored.
                base.InitialCondition = GetVectorProperty(nameof(InitialCondition), value);
            } 
        }

        /// <summary>
        /// Minimum and Maximum follow the same null-preserving pattern as InitialCondition.
        /// </summary>
        public new object Minimum
        {
            get
            {
                return base.Minimum != null ? new vector(base.Minimum) : null;
            }
            set
            {
                base.Minimum = GetVectorProperty(nameof(Minimum), value);
            }
        }

        public new object Maximum
        {
            get
            {
                return base.Maximum != null ? new vector(base.Maximum) : null;
            }
            set
            {
                base.Maximum = GetVectorProperty(nameof(Maximum), value);
            }
        }

        /// <summary>
        /// Lower bounds are checked and then both numbers are made zero-based: OutputAt(1, 1) reads
        /// base port 0, signal 0.
        /// </summary>
        public double OutputAt(int port, int signal)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            if (signal < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(signal));
            }
            return base.OutputAt(port - 1, signal - 1);
        }

        /// <summary>
        /// Port is shifted down by one, and the base outputs come back wrapped in a vector.
        /// </summary>
        public vector OutputsAt(int port)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(port));
            }
            return new vector(base.OutputsAt(port - 1));
        }
    }
}
