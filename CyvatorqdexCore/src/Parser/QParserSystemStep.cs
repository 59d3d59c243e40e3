/*
 * Adapts the step model for parser use. The initial value, final value and time come in as vectors
 * and are stored as arrays. The properties return new vectors and accept any object through
 * GetVectorProperty, which receives the property name. Port and signal numbers for outputs count
 * from 1 and are converted to the base's 0-based indices.
 */
using System;

using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemStep : QModelSystemStep
    {
        public QParserSystemStep(QModelSolver parent, vector initialValue, vector finalValue, vector time)
            : base(parent, initialValue.ToArray(), finalValue.ToArray(), time.ToArray())
        {
        }

        /// <summary>
        /// Each get wraps the current base array in a new vector.
        /// </summary>
        public object InitialValue
        {
            get { return new vector(base.InitialValue); }
            set { base.InitialValue = GetVectorProperty("InitialValue", value); }
        }

        public object FinalValue
        {
            get { return new vector(base.FinalValue); }
            set { base.FinalValue = GetVectorProperty("FinalValue", value); }
        }

        public object Time
        {
            get { return new vector(base.Time); }
            set { base.Time = GetVectorProperty("Time", value); }
        }

        public double OutputAt(int port, int signal)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException("port");
            }
            if (signal < 1)
            {
                throw new ArgumentOutOfRangeException("signal");
            }
            // Example: OutputAt(1, 3) reads base OutputAt(0, 2). Upper bounds are checked only by
            // the base.
            return base.OutputAt(port - 1, signal - 1);
        }

        public vector OutputsAt(int port)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException("port");
            }
            // Only the port is checked, because a whole port's outputs are returned.
            return new vector(base.OutputsAt(port - 1));
        }
    }
}
