/*
 * Exposes a Math.NET real eigenvalue decomposition to scripts and converts each result into the
 * scripting matrix, vector and complex-vector types. Every getter and solve call builds a new
 * wrapper from the stored decomposition, so nothing is cached here.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;
using System.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QEigenvalueDecomposition
    {
        private Evd<double> decomposition;

        internal QEigenvalueDecomposition(Evd<double> decomposition)
        {
            this.decomposition = decomposition;
        }

        public matrix D { get { return new matrix(decomposition.D); } }

        public matrix V { get { return new matrix(decomposition.EigenVectors); } }

        public double determinant { get { return decomposition.Determinant; } }

        /// <summary>
        /// Eigenvalues of a real matrix can be complex, so Math.NET returns them as a complex
        /// vector, and this property stays vectorc even in the real case.
        /// </summary>
        public vectorc eigenvalues { get { return new vectorc(decomposition.EigenValues); } }

        public int rank { get { return decomposition.Rank; } }

        public bool isFullRank { get { return decomposition.IsFullRank; } }

        public bool isSymmetric { get { return decomposition.IsSymmetric; } }

        public matrix solve(matrix rhs) { return new matrix(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Matrix<double>)rhs)); }

        public vector solve(vector rhs) { return new vector(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Vector<double>)rhs)); }

    }
}
