/*
 * Adapts the state-space model for parser use. The matrices A, B, C and D are taken as matrix
 * values and stored as arrays in the base, and each one is returned as a new matrix. Port and
 * signal numbers for outputs count from 1.
 */
using System;

using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemStateSpace : QModelSystemStateSpace
    {
        public QParserSystemStateSpace(QModelSolver parent, matrix A, matrix B, matrix C, matrix D)
            : base(parent)
        {
            // All four matrices are passed together through SetABCD after the base constructor has
            // run.
            SetABCD(A.ToArray(), B.ToArray(), C.ToArray(), D.ToArray());
        }

        /// <summary>
        /// These properties are typed as matrix and convert with ToArray directly, unlike the
        /// vector properties of the other parser systems, which go through GetVectorProperty.
        /// </summary>
        public matrix A
        {
            get { return new matrix(base.A); }
            set { base.A = value.ToArray(); }
        }

        public matrix B
        {
            get { return new matrix(base.B); }
            set { base.B = value.ToArray(); }
        }

        public matrix C
        {
            get { return new matrix(base.C); }
            set { base.C = value.ToArray();  }
        }

        public matrix D
        {
            get { return new matrix(base.D); }
            set { base.D = value.ToArray(); }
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
            // Example: OutputAt(2, 1) reads base OutputAt(1, 0). Values below 1 throw before the
            // base is called.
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
