/*
 * Exposes a Math.NET single-precision LU factorization to scripts. L, U, the permutation, the
 * determinant, the inverse and solutions are rewrapped in the float scripting types on each
 * access.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QLowerUpperFactorizationFloat
    {

        private LU<float> factorization;

        internal QLowerUpperFactorizationFloat(LU<float> factorization)
        {
            this.factorization = factorization;
        }

        public matrixf L { get { return new matrixf(factorization.L); } }

        public matrixf U { get { return new matrixf(factorization.U); } }

        /// <summary>
        /// P is wrapped in QPermutation so that scripts see 1-based row indices.
        /// </summary>
        public QPermutation P { get { return new QPermutation(factorization.P); } }

        public float determinant { get { return factorization.Determinant; } }

        /// <summary>
        /// A new inverse is computed on every call.
        /// </summary>
        public matrixf inverse() { return new matrixf(factorization.Inverse()); }

        public matrixf solve(matrixf rhs) { return new matrixf(factorization.Solve((MathNet.Numerics.LinearAlgebra.Matrix<float>)rhs)); }

        public vectorf solve(vectorf rhs) { return new vectorf(factorization.Solve((MathNet.Numerics.LinearAlgebra.Vector<float>)rhs)); }

    }
}
