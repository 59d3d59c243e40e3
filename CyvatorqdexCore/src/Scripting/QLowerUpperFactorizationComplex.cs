/*
 * Exposes a Math.NET complex LU factorization to scripts. L, U, the permutation, the determinant,
 * the inverse and solutions are each rewrapped in the scripting complex types on every access.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;
using System.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QLowerUpperFactorizationComplex
    {

        private LU<Complex> factorization;

        internal QLowerUpperFactorizationComplex(LU<Complex> factorization)
        {
            this.factorization = factorization;
        }

        public matrixc L { get { return new matrixc(factorization.L); } }

        public matrixc U { get { return new matrixc(factorization.U); } }

        /// <summary>
        /// P is wrapped in QPermutation so that scripts see 1-based row indices.
        /// </summary>
        public QPermutation P { get { return new QPermutation(factorization.P); } }

        /// <summary>
        /// The Math.NET Complex determinant is converted into the scripting complex type.
        /// </summary>
        public complex determinant { get { return new complex(factorization.Determinant); } }

        public matrixc inverse() { return new matrixc(factorization.Inverse()); }

        public matrixc solve(matrixc rhs) { return new matrixc(factorization.Solve((MathNet.Numerics.LinearAlgebra.Matrix<Complex>)rhs)); }

        public vectorc solve(vectorc rhs) { return new vectorc(factorization.Solve((MathNet.Numerics.LinearAlgebra.Vector<Complex>)rhs)); }
    }
}
