/*
 * Checks the numerics types that document scripts use: vector arithmetic, matrix products, the
 * determinant, an LU solve, the range of random floats and the length check on complex vectors.
 */
using System;
using Cyvator.qdex.Core.Numerics;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The numerics library that document scripts call: vectors, matrices and a decomposition.
    /// </summary>
    public class NumericsTests
    {
        [Fact]
        public void VectorAndMatrixArithmeticAndLuSolve()
        {
            vector v = new vector(1.0, 2.0, 3.0);
            vector w = vector.dense(3, 1.0);

            // With v = (1, 2, 3) and w = (1, 1, 1): v + 2w = (3, 4, 5), 1 − v = (0, −1, −2), and v
            // * w is the dot product 6.
            Assert.Equal(new[] { 3.0, 4.0, 5.0 }, (v + w * 2.0).ToArray());
            Assert.Equal(new[] { 0.0, -1.0, -2.0 }, (1.0 - v).ToArray());
            Assert.Equal(6.0, v * w);
            // Indices start at 1, so element 3 of v / 2 is 3 / 2 = 1.5.
            Assert.Equal(1.5, (v / 2.0)[3]);

            matrix a = new matrix(new double[,] { { 4.0, 1.0 }, { 2.0, 3.0 } });
            // Row 1 of a times column 1 of a gives 4·4 + 1·2 = 18, and det a = 4·3 − 1·2 = 10.
            Assert.Equal(18.0, (a * a).at(1, 1));
            Assert.Equal(10.0, a.det(), 10);

            // Solves a x = b through the LU factorization, then multiplies back.
            vector b = new vector(1.0, 2.0);
            vector x = a.lu().solve(b);
            // From 4x1 + x2 = 1 and 2x1 + 3x2 = 2: x1 = (3 − 2) / 10 = 0.1 and x2 = (8 − 2) / 10 =
            // 0.6.
            Assert.Equal(0.1, x[1], 10);
            Assert.Equal(0.6, x[2], 10);
            vector ax = a * x;
            Assert.Equal(1.0, ax[1], 10);
            Assert.Equal(2.0, ax[2], 10);
        }

        [Fact]
        public void FloatRandomsWithoutARangeLieBetweenZeroAndOne()
        {
            vectorf v = vectorf.random(1000);
            Assert.InRange(v.min(), 0f, 1f);
            Assert.InRange(v.max(), 0f, 1f);
            foreach (float x in matrixf.random(30, 30).ToArray())
            {
                Assert.InRange(x, 0f, 1f);
            }
        }

        [Fact]
        public void ComplexVectorFromPartsOfDifferentLengthsIsRejected()
        {
            var e = Assert.Throws<ArgumentException>(() => new vectorc(new vector(1.0, 2.0), new vector(1.0)));
            // The exception names the imaginary part as the argument at fault.
            Assert.Equal("imaginary", e.ParamName);
        }
    }
}
