/*
 * Exposes a Math.NET real LU factorization to scripts. L, U and the row permutation P are
 * rewrapped on each access, and inverse and solve work from the stored factorization.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QLowerUpperFactorization
    {

        private LU<double> factorization;

        internal QLowerUpperFactorization(LU<double> factorization)
        {
            this.factorization = factorization;
        }

        public matrix L { get { return new matrix(factorization.L); } }

        public matrix U { get { return new matrix(factorization.U); } }

        /// <summary>
        /// P is wrapped in QPermutation so that scripts see 1-based row indices.
        /// </summary>
        public QPermutation P { get { return new QPermutation(factorization.P); } }

        public double determinant { get { return factorization.Determinant; } }

        /// <summary>
        /// A new inverse is computed on every call, so callers should keep the result if they need
        /// it more than once.
        /// </summary>
        public matrix inverse() { return new matrix(factorization.Inverse()); }

        public matrix solve(matrix rhs) { return new matrix(factorization.Solve((MathNet.Numerics.LinearAlgebra.Matrix<double>)rhs)); }

        public vector solve(vector rhs) { return new vector(factorization.Solve((MathNet.Numerics.LinearAlgebra.Vector<double>)rhs)); }
    }
}
