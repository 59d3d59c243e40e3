/*
 * Exposes a Math.NET complex eigenvalue decomposition to scripts and wraps each factor and result
 * in the scripting complex types on every access. solve casts the script right-hand side to a
 * Math.NET complex matrix or vector and wraps the solution.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;
using System.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QEigenvalueDecompositionComplex
    {
        private Evd<Complex> decomposition;

        internal QEigenvalueDecompositionComplex(Evd<Complex> decomposition)
        {
            this.decomposition = decomposition;
        }

        public matrixc D { get { return new matrixc(decomposition.D); } }

        public matrixc V { get { return new matrixc(decomposition.EigenVectors); } }

        /// <summary>
        /// Math.NET returns the determinant as a System.Numerics Complex, which is wrapped here in
        /// the scripting complex type.
        /// </summary>
        public complex determinant { get { return new complex(decomposition.Determinant); } }

        public vectorc eigenvalues { get { return new vectorc(decomposition.EigenValues); } }

        public int rank { get { return decomposition.Rank; } }

        public bool isFullRank { get { return decomposition.IsFullRank; } }

        public bool isSymmetric { get { return decomposition.IsSymmetric; } }

        public matrixc solve(matrixc rhs) { return new matrixc(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Matrix<Complex>)rhs)); }

        public vectorc solve(vectorc rhs) { return new vectorc(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Vector<Complex>)rhs)); }

    }
}
