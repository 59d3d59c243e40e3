/*
 * Exposes a Math.NET single-precision eigenvalue decomposition to scripts and wraps factors and
 * solutions in the float scripting types on each access. Eigenvalues still come back as a complex
 * vector, because those of a real matrix can be complex.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QEigenvalueDecompositionFloat
    {
        private Evd<float> decomposition;

        internal QEigenvalueDecompositionFloat(Evd<float> decomposition)
        {
            this.decomposition = decomposition;
        }

        public matrixf D { get { return new matrixf(decomposition.D); } }

        public matrixf V { get { return new matrixf(decomposition.EigenVectors); } }

        public float determinant { get { return decomposition.Determinant; } }

        public vectorc eigenvalues { get { return new vectorc(decomposition.EigenValues); } }

        public int rank { get { return decomposition.Rank; } }

        /// <summary>
        /// Full rank is found by comparing the rank with the eigenvalue count, which equals the
        /// matrix order. For a 3x3 matrix of rank 2 this compares 2 with 3 and gives false.
        /// </summary>
        public bool isFullRank { get { return this.rank == decomposition.EigenValues.Count; } }

        public bool isSymmetric { get { return decomposition.IsSymmetric; } }

        public matrixf solve(matrixf rhs) { return new matrixf(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Matrix<float>)rhs)); }

        public vectorf solve(vectorf rhs) { return new vectorf(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Vector<float>)rhs)); }

    }
}
