/*
 * Exposes a Math.NET real singular value decomposition to scripts. Factors, norms and solutions
 * are rewrapped in the scripting matrix and vector types on each access, and solve works from the
 * stored factors.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QSingularValueDecomposition
    {
        private Svd<double> decomposition;

        internal QSingularValueDecomposition(Svd<double> decomposition)
        {
            this.decomposition = decomposition;
        }

        /// <summary>
        /// S holds the singular values as a vector, while W holds the same values on the diagonal
        /// of a matrix.
        /// </summary>
        public vector S { get { return new vector(decomposition.S); } }

        public matrix W { get { return new matrix(decomposition.W); } }

        public matrix U { get { return new matrix(decomposition.U); } }

        public matrix VT { get { return new matrix(decomposition.VT); } }

        public double conditionNumber { get { return decomposition.ConditionNumber; } }

        public double determinant { get { return decomposition.Determinant; } }

        /// <summary>
        /// Rank comes from the decomposition, not from counting rows or columns.
        /// </summary>
        public int rank { get { return decomposition.Rank; } }

        public double l2norm { get { return decomposition.L2Norm; } }

        public matrix solve(matrix rhs) { return new matrix(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Matrix<double>)rhs)); }

        public vector solve(vector rhs) { return new vector(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Vector<double>)rhs)); }
    }
}
