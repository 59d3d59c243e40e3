/*
 * Exposes a Math.NET single-precision singular value decomposition to scripts as vectorf and
 * matrixf values. Each property builds a new wrapper around the library's result on every read,
 * and both solve overloads cast their argument to the library's matrix or vector type before
 * solving with the stored factorization.
 */
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QSingularValueDecompositionFloat
    {
        private MathNet.Numerics.LinearAlgebra.Factorization.Svd<float> decomposition;

        /// <summary>
        /// Internal, so only code in this assembly can build one, passing an already computed
        /// decomposition.
        /// </summary>
        internal QSingularValueDecompositionFloat(MathNet.Numerics.LinearAlgebra.Factorization.Svd<float> decomposition)
        {
            this.decomposition = decomposition;
        }

        public vectorf S
        {
            get
            {
                return new vectorf(decomposition.S);
            }
        }

        public matrixf W
        {
            get
            {
                return new matrixf(decomposition.W);
            }
        }

        public matrixf U
        {
            get
            {
                return new matrixf(decomposition.U);
            }
        }

        public matrixf VT
        {
            get
            {
                return new matrixf(decomposition.VT);
            }
        }

        public float conditionNumber
        {
            get
            {
                return decomposition.ConditionNumber;
            }
        }

        public float determinant
        {
            get
            {
                return decomposition.Determinant;
            }
        }

        public int rank
        {
            get
            {
                return decomposition.Rank;
            }
        }

        /// <summary>
        /// The one floating-point member returned as double rather than float.
        /// </summary>
        public double l2norm
        {
            get
            {
                return decomposition.L2Norm;
            }
        }

        public matrixf solve(matrixf rhs)
        {
            // The explicit cast to the library matrix type is what lets the stored factorization
            // accept a script-level matrix.
            return new matrixf(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Matrix<float>)rhs));
        }
        public vectorf solve(vectorf rhs)
        {
            return new vectorf(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Vector<float>)rhs));
        }
    }
}
