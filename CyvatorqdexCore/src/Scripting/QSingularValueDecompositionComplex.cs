/*
 * Exposes a Math.NET complex singular value decomposition to scripts. Factors, condition number,
 * determinant and solutions are rewrapped in the scripting complex types on each access, while the
 * L2 norm stays a real double.
 */
using MathNet.Numerics.LinearAlgebra.Factorization;
using Cyvator.qdex.Core.Numerics;
using System.Numerics;

namespace Cyvator.qdex.Core.Scripting
{
    public class QSingularValueDecompositionComplex
    {
        private Svd<Complex> decomposition;

        internal QSingularValueDecompositionComplex(Svd<Complex> decomposition)
        {
            this.decomposition = decomposition;
        }

        /// <summary>
        /// The singular values come back in the complex vector type, even though they are
        /// real-valued.
        /// </summary>
        public vectorc S { get { return new vectorc(decomposition.S); } }

        public matrixc W { get { return new matrixc(decomposition.W); } }

        public matrixc U { get { return new matrixc(decomposition.U); } }

        public matrixc VT { get { return new matrixc(decomposition.VT); } }

        /// <summary>
        /// Math.NET returns the condition number in the element type, so here it is a Complex
        /// wrapped in the scripting complex type.
        /// </summary>
        public complex conditionNumber { get { return new complex(decomposition.ConditionNumber); } }

        public complex determinant { get { return new complex(decomposition.Determinant); } }

        public int rank { get { return decomposition.Rank; } }

        public double l2norm { get { return decomposition.L2Norm; } }

        public matrixc solve(matrixc rhs) { return new matrixc(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Matrix<Complex>)rhs)); }

        public vectorc solve(vectorc rhs) { return new vectorc(decomposition.Solve((MathNet.Numerics.LinearAlgebra.Vector<Complex>)rhs)); }
    }
}
