/*
 * Wraps a Math.NET permutation with 1-based indexing for scripts. The public constructor shifts
 * 1-based indices down, and the indexer shifts both the index and the result back up. The implicit
 * conversion hands the 0-based Math.NET object to library calls.
 */
using System;

namespace Cyvator.qdex.Core.Scripting
{
    public class QPermutation
    {
        private MathNet.Numerics.Permutation permutation;

        internal QPermutation(MathNet.Numerics.Permutation permutation)
        {
            this.permutation = permutation;
        }

        public QPermutation(params int[] indices)
        {
            // Converts 1-based script indices to Math.NET's 0-based form, so QPermutation(2, 3, 1)
            // becomes Permutation(1, 2, 0).
            int[] shiftedIndices = new int[indices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                shiftedIndices[i] = indices[i] - 1;
            }
            this.permutation = new MathNet.Numerics.Permutation(shiftedIndices);
        }

        public static implicit operator MathNet.Numerics.Permutation (QPermutation lhs)
        {
            return lhs.permutation;
        }

        public int dimension { get { return permutation.Dimension; } }

        public int this[int index]
        {
            get {
                // Valid indices run from 1 to dimension inclusive.
                if (index < 1 || index > permutation.Dimension)
                {
                    throw new ArgumentOutOfRangeException("index", index, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "index", index));
                }
                // For the permutation built from (2, 3, 1), this[1] reads entry 0, which is 1, and
                // returns 2.
                return permutation[index-1] + 1;
            }
        }

        public QPermutation inverse() { return new QPermutation(this.permutation.Inverse()); }
    }
}
