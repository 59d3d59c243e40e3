/*
 * Adapts the transfer function model for parser use. The numerator and denominator come in as
 * vectors and are stored as arrays. Each property returns a new vector and accepts any object
 * through GetVectorProperty. Output port and signal numbers count from 1.
 */
using System;

using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemTransferFunction : QModelSystemTransferFunction
    {
        public QParserSystemTransferFunction(QModelSolver parent, vector numerator, vector denominator)
            : base(parent, numerator.ToArray(), denominator.ToArray())
        {
        }

        /// <summary>
        /// Each set hands the value and the name "Numerator" to GetVectorProperty.
        /// </summary>
        public object Numerator
        {
            get { return new vector(base.Numerator); }
            set { base.Numerator = GetVectorProperty("Numerator", value); }
        }

        public object Denominator
        {
            get { return new vector(base.Denominator); }
            set { base.Denominator = GetVectorProperty("Denominator", value); }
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
            // Example: OutputAt(1, 1) reads base OutputAt(0, 0). Port or signal values below 1
            // throw before the base is called.
            return base.OutputAt(port - 1, signal - 1);
        }

        public vector OutputsAt(int port)
        {
            if (port < 1)
            {
                throw new ArgumentOutOfRangeException("port");
            }
            return new vector(base.OutputsAt(port - 1));
        }
    }
}
