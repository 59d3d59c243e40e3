using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using Cyvator.qdex.Core.Scripting;
using System;
using System.Collections.Generic;
using System.Text;

namespace Cyvator.qdex.Core.Numerics
{
    /// <summary>
    /// A single-precision floating-point matrix.
    /// </summary>
    public class matrixf
    {
        /// <summary>
        /// Every public operation wraps this Math.NET matrix. Indices exposed to scripts are
        /// 1-based and are shifted down by one before reaching it, which Math.NET indexes from 0.
        /// </summary>
        private Matrix<float> value;

        #region Functions for random matrix generation.

        /// <summary>
        /// Each element is min plus a fraction of the width in [0, 1) from NextDouble. With min 2
        /// and max 5, a draw of 0.5 gives 3.5. If max is below min the range is negative, so values
        /// fall in (max, min] instead.
        /// </summary>
        private static matrixf randomInRange(int rows, int columns, float min, float max, Random random)
        {
            // The width is computed once so the element lambda only does a multiply and an add.
            float range = max - min;
            return new matrixf(Matrix<float>.Build.Dense(rows, columns, (i, j) => (float)(min + (range * random.NextDouble()))));
        }

        #endregion            

        /// <summary>
        /// Creates a new matrixf, filling it with the given values. 
        /// </summary>
        /// <param name="data">A two-dimensional array containing the matrix's values.</param>
        public matrixf(IQTabularData data)
        {
            // Source values arrive as doubles and are narrowed to float through convertToFloat, so
            // precision beyond float is lost.
            this.value = matrix.netDense<float>(data, convertToFloat);
        }

        /// <summary>
        /// Creates a new matrixf, filling it with the given values.
        /// If the amount of data given is less than the size of the matrix, the values will simply be truncated.
        /// </summary>
        /// <param name="rows">The number of rows for the new matrix.</param>
        /// <param name="data">A two-dimensional array containing the matrix's values.</param>
        public matrixf(int rows, IQTabularData data)
        {
            this.value = matrix.netDense<float>(rows, data, convertToFloat);
        }

        /// <summary>
        /// Creates a new matrixf, calling the given initializer for each element to get its value.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="initializer">A function returning the value of the element at the given row and column.</param>
        public matrixf(int rows, int columns, Func<int, int, float> initializer)
        {
            // Math.NET passes 0-based indices, so one is added to each before calling the
            // initializer. Script code therefore sees row and column numbers starting at 1.
            this.value = Matrix<float>.Build.Dense(rows, columns, (i, j) => initializer(i + 1, j + 1));
        }

        /// <summary>
        /// Creates a new matrixf, filling it with the given value.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="value">The value of every element in the matrix.</param>
        public matrixf(int rows, int columns, float value)
        {
            this.value = Matrix<float>.Build.Dense(rows, columns, value);
        }

        /// <summary>
        /// Creates a new matrixf of the given size with zeroed elements.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        public matrixf(int rows, int columns)
        {
            this.value = Matrix<float>.Build.Dense(rows, columns);
        }

        /// <summary>
        /// The instance keeps the given matrix itself without copying it. Changes made through
        /// either reference show in both.
        /// </summary>
        internal matrixf(Matrix<float> value)
        {
            this.value = value;
        }

        /// <summary>
        /// Creates a new matrixf, initializing it with the given array for data.
        /// By convention, the arguments x and y in a[x, y] denote the row and column of the value, respectively.
        /// </summary>
        /// <param name="value">The matrix's data.</param>
        public matrixf(float[,] value)
        {
            this.value = Matrix<float>.Build.DenseOfArray(value);
        }

        /// <summary>
        /// This is an explicit double-to-float narrowing. Values outside float range become
        /// infinity.
        /// </summary>
        internal static float convertToFloat(double value)
        {
            return (float)value;
        }

        #region Factory functions.

        /// <summary>
        /// Creates a new dense matrixf from the given code-style data.
        /// The returned matrixf has the same number of rows as the supplied data has elements.
        /// If the length of each vector in the data set differs, the extra elements of longer vectors are ignored.
        /// </summary>
        /// <param name="data"></param>
        public static matrixf dense(IQTabularData data)
        {
            return new matrixf(data);
        }

        /// <summary>
        /// Creates a new dense matrixf from the given code-style data with the given number of rows.
        /// </summary>
        /// <param name="rows">Specifies how many vectors will be used from the supplied data. If the data doesn't have sufficient vectors, the last vector is duplicated.</param>
        /// <param name="data"></param>
        public static matrixf dense(int rows, IQTabularData data)
        {
            return new matrixf(rows, data);
        }

        /// <summary>
        /// Creates a new dense matrixf, calling the given function for each element to get its value.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="initializer">A function returning the value of the element at the given row and column.</param>
        public static matrixf dense(int rows, int columns, Func<int, int, float> initializer)
        {
            return new matrixf(rows, columns, initializer);
        }

        /// <summary>
        /// Creates a new dense matrixf, filling it with the given value.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="value">The value of every element in the matrix.</param>
        public static matrixf dense(int rows, int columns, float value)
        {
            return new matrixf(rows, columns, value);
        }

        /// <summary>
        /// Creates a new dense matrixf of the given size with zeroed elements.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        public static matrixf dense(int rows, int columns)
        {
            return new matrixf(rows, columns);
        }

        /// <summary>
        /// Creates an identity matrix.
        /// </summary>
        /// <param name="order">The order of the identity matrix.</param>
        public static matrixf eye(int order)
        {
            // The identity is built sparse, so results derived from eye keep sparse storage unless
            // an operation densifies them.
            return new matrixf(Matrix<float>.Build.SparseIdentity(order));
        }

        /// <summary>
        /// Creates a new dense matrixf with the given size and random entries in the given interval.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="seed"></param>
        public static matrixf random(int rows, int columns, float min, float max, int seed)
        {
            // The same seed always gives the same matrix for the same size and range, because
            // System.Random is deterministic per seed.
            return randomInRange(rows, columns, min, max, new Random(seed));
        }

        /// <summary>
        /// Creates a new dense matrixf with the given size and random entries the given interval.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static matrixf random(int rows, int columns, float min, float max)
        {
            // With no seed, Random picks its own seed, so results differ from run to run.
            return randomInRange(rows, columns, min, max, new Random());
        }

        /// <summary>
        /// Creates a new dense matrix with the given size and random values between 0 and 1.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        public static matrixf random(int rows, int columns)
        {
            // This uses the same [0, 1) interval draw as the ranged overloads, via
            // randomInRange.
            return randomInRange(rows, columns, 0f, 1f, new Random());
        }

        /// <summary>
        /// Generates a series of points centered at a point that define an ellipse.
        /// </summary>
        /// <param name="centre">Centre of the ellipse</param>
        /// <param name="radiusX">Length of the semi-major axis (horizontal radius)</param>
        /// <param name="radiusY">Length of the semi-minor axis (vertical radius)</param>
        /// <param name="points">The number of points generated between 0 and 360 degrees.</param>
        /// <returns>A matrix with one row per point, holding its x and y co-ordinates.</returns>
        public static matrixf ellipse(pointf centre, float radiusX, float radiusY, int points)
        {
            // The angle step splits a full turn into points equal parts. Row i sits at angle
            // i*delta, so the last point stops one step short of 2π and the first point is not
            // repeated. With 4 points delta is π/2, giving angles 0, π/2, π and 3π/2. If points is
            // 0, delta is infinite and the matrix has no rows.
            float delta = (float)(2 * Math.PI / points);
            // Column 0 holds x and column 1 holds y. Each is the radius times cos or sin, offset
            // by the centre.
            return new matrixf(Matrix<float>.Build.Dense(points, 2, (i, j) =>
                j == 0
                ? (float)(radiusX * Math.Cos(i * delta) + centre.X)
                : (float)(radiusY * Math.Sin(i * delta) + centre.Y)
            ));
        }

        /// <summary>
        /// Generates a series of points centered at a point that define a circle.
        /// </summary>
        /// <param name="centre">Centre of the circle</param>
        /// <param name="radius">Length of the radius</param>
        /// <param name="points">The number of points generated between 0 and 360 degrees.</param>
        /// <returns>A matrix with one row per point, holding its x and y co-ordinates.</returns>
        public static matrixf circle(pointf centre, float radius, int points)
        {
            // A circle is an ellipse with equal radii. Row layout and angle stepping are therefore
            // identical.
            return ellipse(centre, radius, radius, points);
        }

        /// <summary>
        /// Creates a new sparse matrixf from the given code-style data.
        /// </summary>
        /// <param name="data"></param>
        public static matrixf sparse(IQTabularData data)
        {
            return new matrixf(matrix.netSparse<float>(data, convertToFloat));
        }

        /// <summary>
        /// Creates a new sparse matrixf from the given code-style data with the given number of rows.
        /// </summary>
        /// <param name="rows">Specifies how many vectors will be used from the supplied data. If the data doesn't have sufficient vectors, the last vector is duplicated.</param>
        /// <param name="columns">Specifies the number of columns in the matrix. If any given vector is shorter or longer, it will be truncated to fit.</param>
        /// <param name="data"></param>
        public static matrixf sparse(int rows, int columns, IQTabularData data)
        {
            return new matrixf(matrix.netSparse<float>(rows, columns, data, convertToFloat));
        }

        /// <summary>
        /// Creates a new sparse matrixf, calling the given initializer for each element to get its value.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="initializer">A function returning the value of the element at the given row and column.</param>
        public static matrixf sparseByFunction(int rows, int columns, Func<int, int, float> initializer)
        {
            // Indices are shifted to 1-based before the initializer is called, as in the dense
            // initializer constructor.
            return new matrixf(Matrix<float>.Build.Sparse(rows, columns, (i, j) => initializer(i + 1, j + 1)));
        }

        /// <summary>
        /// Creates a new sparse matrixf, filling it with the given value.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="value">The value of every element in the matrix.</param>
        public static matrixf sparse(int rows, int columns, float value)
        {
            return new matrixf(Matrix<float>.Build.Sparse(rows, columns, value));
        }

        /// <summary>
        /// Creates a new sparse matrixf of the given size with zeroed elements.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        public static matrixf sparse(int rows, int columns)
        {
            return new matrixf(Matrix<float>.Build.Sparse(rows, columns));
        }

        /// <summary>
        /// Creates a new diagonal matrixf from the given code-style data.
        /// </summary>
        /// <param name="data"></param>
        public static matrixf diagonal(IQTabularData data)
        {
            return new matrixf(matrix.netDiagonal<float>(data, convertToFloat));
        }

        /// <summary>
        /// Creates a new diagonal matrixf from the given code-style data with the given size.
        /// Any remaining diagonal elements are zero filled.
        /// </summary>
        /// <param name="rows">Specifies the height of the matrix to create. If the size of the first dimension of data is smaller than this, the remaining rows will be filled with zeroes.</param>
        /// <param name="columns">Specifies the width of the matrix to create. If the size of the second dimension of data is smaller than this, the remaining columns will be filled with zeroes.</param>
        /// <param name="data"></param>
        public static matrixf diagonal(int rows, int columns, IQTabularData data)
        {
            return new matrixf(matrix.netDiagonal<float>(rows, columns, data, convertToFloat));
        }

        /// <summary>
        /// Creates a new diagonal matrixf, filling the diagonal with the given value.
        /// </summary>
        /// <param name="rows">Rows</param>
        /// <param name="columns">Columns</param>
        /// <param name="value">The value of every diagonal element.</param>
        public static matrixf diagonal(int rows, int columns, float value)
        {
            return new matrixf(Matrix<float>.Build.Diagonal(rows, columns, value));
        }

        #endregion

        #region Transformations.

        #region Translation/Rotation/Scaling/Reflection matrices.

        /// <summary>
        /// This is a 4x4 homogeneous translation for column vectors: the offset sits in the fourth
        /// column of rows 1 to 3. For example, x=2 with point (0,0,0,1) gives (2,0,0,1).
        /// </summary>
        public static matrixf translation(float x, float y, float z)
        {
            // The translation starts from the identity so the diagonal, including the homogeneous
            // 1 at (4,4), is already set.
            matrixf retr = eye(4);
            // Writes go through the 1-based at().
            retr.at(1, 4, x);
            retr.at(2, 4, y);
            retr.at(3, 4, z);
            return retr;
        }

        /// <summary>
        /// This builds the axis-angle (Rodrigues) rotation in the upper-left 3x3 block of a 4x4
        /// matrix, with the angle in radians. The formula assumes (x, y, z) is a unit vector. A
        /// non-unit axis is not normalized here, so the result also scales and shears.
        /// </summary>
        public static matrixf rotationAboutAxis(float x, float y, float z, float angle)
        {
            // The matrix starts all zero. Row 4 and column 4 stay zero except for (4,4), which is
            // set to 1 below.
            matrixf retr = new matrixf(4, 4);
            float cose = (float)Math.Cos(angle);
            float sine = (float)Math.Sin(angle);
            // This is 1 - cos(angle), the factor shared by every axis-product term.
            float ico = 1.0f - cose;
            float xsin = x * sine;
            float ysin = y * sine;
            float zsin = z * sine;
            float xy = x * y;
            float xz = x * z;
            float yz = y * z;
            float xycico = xy * ico;
            float zycico = yz * ico;
            float zxico = xz * ico;

            // Writes use Math.NET's 0-based At directly, unlike translation's 1-based at.
            retr.value.At(0, 0, cose + x * x * ico);
            retr.value.At(0, 1, xycico - zsin);
            retr.value.At(0, 2, zxico + ysin);
            retr.value.At(1, 0, xycico + zsin);
            retr.value.At(1, 1, cose + y * y * ico);
            retr.value.At(1, 2, zycico - xsin);
            retr.value.At(2, 0, zxico - ysin);
            retr.value.At(2, 1, zycico + xsin);
            retr.value.At(2, 2, cose + z * z * ico);
            // The homogeneous element is set so the transform keeps w=1 and has no translation.
            retr.value.At(3, 3, 1.0f);
            return retr;
        }

        public static matrixf rotationAboutAxis(vectorf axis, float angle)
        {
            // Only three components are accepted. Any other length throws before indexing.
            if (axis.count != 3)
                throw new ArgumentException(string.Format(CoreResources.InvalidVectorLength_Expected_Actual, 3, axis.count), "axis");
            return rotationAboutAxis(axis.at(1), axis.at(2), axis.at(3), angle);
        }

        /// <summary>
        /// This gives the rotation matrix of the quaternion w + xi + yj + zk. The formula is only a
        /// pure rotation when the quaternion has unit length, and no normalization is done. Each
        /// product is doubled once up front so each entry is a single sum.
        /// </summary>
        public static matrixf rotationFromQuaternion(float w, float x, float y, float z)
        {
            matrixf retr = new matrixf(4, 4);
            float ii = 2.0f * x * x;
            float jj = 2.0f * y * y;
            float kk = 2.0f * z * z;
            float ij = 2.0f * x * y;
            float ik = 2.0f * x * z;
            float jk = 2.0f * y * z;
            float wi = 2.0f * w * x;
            float wj = 2.0f * w * y;
            float wk = 2.0f * w * z;

            retr.value.At(0, 0, 1.0f - jj - kk);
            retr.value.At(0, 1, ij - wk);
            retr.value.At(0, 2, ik + wj);
            retr.value.At(1, 0, ij + wk);
            retr.value.At(1, 1, 1.0f - ii - kk);
            retr.value.At(1, 2, jk - wi);
            retr.value.At(2, 0, ik - wj);
            retr.value.At(2, 1, jk + wi);
            retr.value.At(2, 2, 1.0f - ii - jj);
            retr.value.At(3, 3, 1.0f);
            return retr;
        }

        /// <summary>
        /// Component order is (w, x, y, z): the scalar part must come first in the vector.
        /// </summary>
        public static matrixf rotationFromQuaternion(vectorf quaternion)
        {
            if (quaternion.count != 4)
                throw new ArgumentException(string.Format(CoreResources.InvalidVectorLength_Expected_Actual, 4, quaternion.count), "quaternion");
            return rotationFromQuaternion(quaternion.at(1), quaternion.at(2), quaternion.at(3), quaternion.at(4));
        }

        /// <summary>
        /// This is a 4x4 homogeneous scaling with the factors on the diagonal. The fourth diagonal
        /// entry is 1 so w is preserved.
        /// </summary>
        public static matrixf scaling(float x, float y, float z)
        {
            matrixf retr = new matrixf(4, 4);
            retr.value.At(0, 0, x);
            retr.value.At(1, 1, y);
            retr.value.At(2, 2, z);
            retr.value.At(3, 3, 1.0f);
            return retr;
        }

        public static matrixf scaling(float factor)
        {
            return scaling(factor, factor, factor);
        }

        public static matrixf scaling(vectorf factors)
        {
            if (factors.count != 3)
                throw new ArgumentException(string.Format(CoreResources.InvalidVectorLength_Expected_Actual, 3, factors.count), "factors");
            return scaling(factors.at(1), factors.at(2), factors.at(3));
        }

        /// <summary>
        /// This is a reflection through the plane ax + by + cz = 0 through the origin, given as I -
        /// 2nnᵀ with n the normalized (a, b, c). For example, (0, 0, 1) flips the z sign.
        /// </summary>
        public static matrixf reflection(float a, float b, float c)
        {
            var retr = new matrixf(4, 4);
            // The normal is normalized first so the coefficients need not be unit length. If all
            // three are zero, d is zero and the divisions give NaN.
            float d = (float)Math.Sqrt(a * a + b * b + c * c);
            a /= d;
            b /= d;
            c /= d;

            // These hold the off-diagonal -2·n_i·n_j products. The names bc and ac do not match
            // their factors: bc is the a·c term and ac is the b·c term. The matrix is symmetric,
            // so each value goes in two places.
            float ab = -2f * a * b;
            float bc = -2f * a * c;
            float ac = -2f * b * c;

            retr.value.At(0, 0, 1f - 2f * a * a);
            retr.value.At(0, 1, ab);
            retr.value.At(0, 2, bc);
            retr.value.At(1, 0, ab);
            retr.value.At(1, 1, 1f - 2f * b * b);
            retr.value.At(1, 2, ac);
            retr.value.At(2, 0, bc);
            retr.value.At(2, 1, ac);
            retr.value.At(2, 2, 1f - 2f * c * c);
            retr.value.At(3, 3, 1);
            return retr;
        }

        public static matrixf reflection(vectorf coefficients)
        {
            if (coefficients.count != 3)
                throw new ArgumentException(string.Format(CoreResources.InvalidVectorLength_Expected_Actual, 3, coefficients.count), "coefficients");
            return reflection(coefficients.at(1), coefficients.at(2), coefficients.at(3));
        }

        #endregion

        #endregion

        #region Indexers and Comparison Operators.

        /// <summary>
        /// This exposes the wrapped Math.NET matrix itself, not a copy. Mutating it mutates this
        /// matrixf.
        /// </summary>
        public static implicit operator Matrix<float>(matrixf lhs)
        {
            return lhs.value;
        }

        /// <summary>
        /// Returns a container for the row, which forwards calls to at().
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns>An IQVector that contains that row.</returns>
        public QRowIndexer this[int row]
        {
            get
            {
                // Row numbers are 1-based. Zero and negative values are rejected here, while
                // values past the last row are only caught when an element is read or written.
                if (row < 1)
                    throw new ArgumentOutOfRangeException("row");
                // The cache is created on first use. Repeated this[row] calls return the same
                // indexer object for a given row.
                if (rowCache == null)
                    rowCache = new Dictionary<int, QRowIndexer>();

                QRowIndexer retr;
                if (!rowCache.TryGetValue(row, out retr))
                {
                    // The indexer keeps a reference to the live matrix and a 0-based row. Writes
                    // through it change this matrix.
                    retr = new QRowIndexer(this.value, row - 1);
                    rowCache.Add(row, retr);
                }
                return retr;
            }
        }

        private Dictionary<int, QRowIndexer> rowCache;

        /// <summary>
        /// Assigns the given vector to the row.
        /// </summary>
        /// <param name="row">The row.</param>
        public vectorf this[long row]
        {
            // This is set-only. The long overload exists so that assigning a whole row does not
            // clash with the int getter that returns a row view.
            set
            {
                if (row < 1)
                    throw new ArgumentOutOfRangeException("row");
                // The vector converts implicitly to a Math.NET vector. SetRow requires its length
                // to equal the column count.
                this.value.SetRow((int)(row - 1), value);
            }
        }

        #endregion

        #region Operators.

        /// <summary>
        /// This is a live view of one row of a matrix. Columns are 1-based in at() and the indexer,
        /// and the view does not copy data.
        /// </summary>
        public class QRowIndexer : IQVector<float>
        {
            public QRowIndexer(Matrix<float> matrix, int row)
            {
                this.matrix = matrix;
                this.row = row;
            }

            public float at(int column)
            {
                // Only the lower bound is checked here. Columns past the end fail in Math.NET.
                if (column < 1)
                    throw new ArgumentOutOfRangeException("column");
                return matrix.At(row, column - 1);
            }

            public void at(int column, float value)
            {
                if (column < 1)
                    throw new ArgumentOutOfRangeException("column");
                matrix.At(row, column - 1, value);
            }

            public float this[int column]
            {
                get { return at(column); }
                set { at(column, value); }
            }


            /// <summary>
            /// The row's length is the matrix width.
            /// </summary>
            public int count => matrix.ColumnCount;

            public vectorf clone()
            {
                // Unlike the view, clone copies the row, so later matrix writes do not affect it.
                return new vectorf(matrix.Row(row));
            }

            public override string ToString()
            {
                var b = new StringBuilder();
                String space = String.Empty;
                // Elements are joined by single spaces with no leading or trailing space, and no
                // brackets are added.
                for (int i = 0; i < matrix.ColumnCount; i++)
                {
                    b.Append(space);
                    b.Append(matrix.At(row, i));
                    space = " ";
                }
                return b.ToString();
            }

            private readonly Matrix<float> matrix;
            private readonly int row;
        };

        public static bool operator ==(matrixf lhs, matrixf rhs)
        {
            // Two nulls compare equal here. A single null is unequal, without dereferencing it.
            if (object.ReferenceEquals(lhs, rhs)) return true;
            if (((object)lhs == null) || ((object)rhs == null)) return false;
            // Equality is element-wise through Math.NET. It compares dimensions and values, not
            // identity.
            return lhs.value.Equals(rhs.value);
        }

        public static bool operator !=(matrixf lhs, matrixf rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is matrixf))
                return false;
            return this == obj as matrixf;
        }

        public override int GetHashCode()
        {
            // The element hashes are summed, because dense and sparse storage enumerate in
            // different orders but compare equal.
            int hash = value.RowCount * 31 + value.ColumnCount;
            foreach (float element in value.Enumerate())
                hash = unchecked(hash + element.GetHashCode());
            return hash;
        }

        public static matrixf operator +(matrixf lhs, matrixf rhs)
        {
            return new matrixf(lhs.value + rhs.value);
        }

        public static matrixf operator +(matrixf lhs, float rhs)
        {
            return new matrixf(lhs.value + rhs);
        }

        public static matrixf operator +(float lhs, matrixf rhs)
        {
            return new matrixf(lhs + rhs.value);
        }

        public static matrixf operator -(matrixf lhs, matrixf rhs)
        {
            return new matrixf(lhs.value - rhs.value);
        }

        public static matrixf operator -(matrixf lhs, float rhs)
        {
            return new matrixf(lhs.value - rhs);
        }

        public static matrixf operator -(float lhs, matrixf rhs)
        {
            return new matrixf(lhs - rhs.value);
        }

        public static matrixf operator -(matrixf lhs)
        {
            return new matrixf(-lhs.value);
        }

        public static matrixf operator *(matrixf lhs, matrixf rhs)
        {
            return new matrixf(lhs.value * rhs.value);
        }

        public static vectorf operator *(matrixf lhs, vectorf rhs)
        {
            return new vectorf(lhs.value * rhs);
        }

        public static vectorf operator *(vectorf lhs, matrixf rhs)
        {
            return new vectorf(lhs * rhs.value);
        }

        public static matrixf operator *(matrixf lhs, float rhs)
        {
            return new matrixf(lhs.value * rhs);
        }

        public static matrixf operator *(float lhs, matrixf rhs)
        {
            return new matrixf(lhs * rhs.value);
        }

        /// <summary>
        /// Get the right division of the given matrix and scalar.
        /// Note that it is generally preferred to use the left division via \\.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static matrixf operator /(matrixf lhs, float rhs)
        {
            // Each element is divided by the scalar. Math.NET's float division gives infinity or
            // NaN for a zero divisor rather than throwing.
            return new matrixf(lhs.value / rhs);
        }

        /// <summary>
        /// Get the right division of the given scalar and matrix.
        /// Note that it is generally preferred to use the left division via \\.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static matrixf operator /(float lhs, matrixf rhs)
        {
            // This divides the scalar by each element, not by a matrix inverse.
            return new matrixf(lhs / rhs.value);
        }

        /// <summary>
        /// Get the right division of the given matrices.
        /// Note that it is generally preferred to use the left division via \\.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static matrixf operator /(matrixf lhs, matrixf rhs)
        {
            // Right division is lhs times the inverse of rhs. rhs must be square and invertible,
            // and its columns must match lhs's.
            return new matrixf(lhs.value * rhs.value.Inverse());
        }

        /// <summary>
        /// Get the pointwise remainder of the given matrices.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static matrixf operator %(matrixf lhs, matrixf rhs)
        {
            // This is Math.NET's % operator, which follows C# remainder sign rules: the result
            // takes the sign of the dividend. For example, -7 % 3 = -1.
            return new matrixf(lhs.value % rhs.value);
        }

        /// <summary>
        /// Get the remainder of the given matrix and scalar.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static matrixf operator %(matrixf lhs, float rhs)
        {
            return new matrixf(lhs.value % rhs);
        }

        /// <summary>
        /// Get the remainder of the given scalar and matrix.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static matrixf operator %(float lhs, matrixf rhs)
        {
            return new matrixf(lhs % rhs.value);
        }

        #endregion

        #region Matrix interface.

        /// <summary>
        /// The matrix's number of rows.
        /// </summary>
        public int rowCount => value.RowCount;

        /// <summary>
        /// The matrix's number of columns.
        /// </summary>
        public int columnCount => value.ColumnCount;

        /// <summary>
        /// Retrieves the value of an element at a specified row and column.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public float at(int row, int column)
        {
            // Both indices are 1-based, and only lower bounds are checked here.
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            return value.At(row - 1, column - 1);
        }

        /// <summary>
        /// Assigns the given value to the element at a specified row and column.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="value">The new value of the element.</param>
        public void at(int row, int column, float value)
        {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            this.value.At(row - 1, column - 1, value);
        }

        /// <summary>
        /// Gets a submatrix starting at a specified row and column and oontinuing to the end of the matrix.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        public matrixf submatrix(int row, int column)
        {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");

            // Both indices are converted to 0-based here so the counts below measure everything
            // from the start to the end. For example, row 2 of a 5-row matrix keeps 4 rows.
            --row;
            --column;

            // SubMatrix returns a new matrix, so the result does not alias this one.
            return new matrixf(value.SubMatrix(row, value.RowCount - row, column, value.ColumnCount - column));
        }

        /// <summary>
        /// Gets a submatrix starting at the specified row and column and having the given number of rows and columns.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="rowCount"></param>
        /// <param name="column"></param>
        /// <param name="columnCount"></param>
        public matrixf submatrix(int row, int rowCount, int column, int columnCount)
        {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");

            // The start is 1-based, but rowCount and columnCount are counts, not end indices.
            return new matrixf(value.SubMatrix(row - 1, rowCount, column - 1, columnCount));
        }

        /// <summary>
        /// Assigns the given matrix to a submatrix starting at the specified row and column and continuing to the end of the matrix.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="value">The new value of the submatrix.</param>
        public void submatrix(int row, int column, matrixf value)
        {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");

            // The whole source matrix is copied in at the given 1-based corner. It must fit inside
            // this matrix.
            this.value.SetSubMatrix(row - 1, column - 1, value.value);
        }

        /// <summary>
        /// Assigns the given matrix to a submatrix starting at the specified row and column and having the given number of rows and columns.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="value">The new value of the submatrix.</param>
        public void submatrix(int row, int rowCount, int column, int columnCount, matrixf value)
        {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            // The null check comes before value.rowCount is read, so a null argument throws
            // ArgumentNullException rather than a null-reference error.
            if (value == null)
                throw new ArgumentNullException("value");
            // Only the top-left rowCount x columnCount block of value is copied, so the counts
            // cannot exceed value's size.
            if (rowCount > value.rowCount)
                throw new ArgumentOutOfRangeException("rowCount", rowCount, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "rowCount", rowCount));
            if (columnCount > value.columnCount)
                throw new ArgumentOutOfRangeException("columnCount", columnCount, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "columnCount", columnCount));

            this.value.SetSubMatrix(row - 1, column - 1, value.value.SubMatrix(0, rowCount, 0, columnCount));
        }

        /// <summary>
        /// Creates a new matrixf by cloning the instance of this matrixf.
        /// </summary>
        public matrixf clone()
        {
            return new matrixf(value.Clone());
        }

        /// <summary>
        /// Create a new matrix where each row and column has been cyclically shifted by the given amount.
        /// </summary>
        /// <param name="rowShift">Number of rows to shift. Default is 1.</param>
        /// <param name="columnShift">Number of columns to shift. Default is 0.</param>
        public matrixf cycle(int rowShift = 1, int columnShift = 0)
        {
            // Adding the count after % makes negative shifts non-negative. For example, -1 with 4
            // rows gives 3, which equals a shift of 3. The result may reach up to twice the count,
            // which the modulo in the lambda folds back. A matrix with zero rows or columns
            // divides by zero here.
            rowShift = (rowShift % value.RowCount + value.RowCount);
            columnShift = (columnShift % value.ColumnCount + value.ColumnCount);

            // Result element (i, j) is taken from (i + shift, j + shift), wrapping around. With
            // shift 1, row 1 of the result is the old row 2.
            return new matrixf(Matrix<float>.Build.Dense(value.RowCount, value.ColumnCount, (i, j) => value.At((i + rowShift) % value.RowCount, (j + columnShift) % value.ColumnCount)));
        }

        /// <summary>
        /// Returns a clone of the matrix with permuted columns with respect to the given permutation vector.
        /// </summary>
        /// <param name="permutation">The permutation to perform.</param>
        public matrixf permuteColumns(QPermutation permutation)
        {
            // The clone is permuted, not this matrix, because PermuteColumns works in place.
            var retr = new matrixf(this.value.Clone());
            retr.value.PermuteColumns(permutation);
            return retr;
        }

        /// <summary>
        /// Returns a clone of the matrix with permuted rows with respect to the given permutation vector.
        /// </summary>
        /// <param name="permutation">The permutation to perform.</param>
        public matrixf permuteRows(QPermutation permutation)
        {
            var retr = new matrixf(this.value.Clone());
            retr.value.PermuteRows(permutation);
            return retr;
        }

        /// <summary>
        /// Returns a double-precision clone of the matrix.
        /// </summary>
        public matrix toDouble()
        {
            return new matrix(value.ToDouble());
        }

        /// <summary>
        /// Returns a colors-struct with three or four columns. 
        /// </summary>
        public colors toColors()
        {
            // Each row must be one color: 3 columns mean RGB and 4 mean RGBA.
            if(this.value.ColumnCount != 3 && this.value.ColumnCount != 4)
            {
                throw new InvalidOperationException($"Invalid number of columns. Expected 3 or 4 columns.");
            }

            if(this.value.ColumnCount == 3)
            {
                // colors.dense passes a 1-based index, so one is subtracted before reading. Each
                // float is cast straight to byte with no scaling, so values are expected in 0 to
                // 255 and the fraction is truncated.
                return colors.dense(this.value.RowCount, i => color.rgb((byte)value.At(i - 1, 0),
                                                                        (byte)value.At(i - 1, 1),
                                                                        (byte)value.At(i - 1, 2)));
            }
            else
            {
                return colors.dense(this.value.RowCount, i => color.rgba((byte)value.At(i - 1, 0),
                                                                         (byte)value.At(i - 1, 1),
                                                                         (byte)value.At(i - 1, 2),
                                                                         (byte)value.At(i - 1, 3)));
            }
        }

        public override string ToString()
        {
            // Passing null format and provider selects Math.NET's default matrix formatting.
            return value.ToString(null, null);
        }

        /// <summary>
        /// Returns the data from the matrix. The first array contains the columns, the second array contains the rows.
        /// </summary>
        public float[,] ToArray()
        {
            // ToArray copies the data, so edits to the array do not reach the matrix.
            return value.ToArray();
        }

        #endregion

        #region Matrix functions.

        /// <summary>
        /// Pointwise applies the less than function and returns a matrix that satisfies the less than function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf less(matrixf rhs)
        {
            // Strict comparisons map (0, 0) to 0, so Math.NET may skip zero entries. Any
            // comparison that is true at 0 must use Zeros.Include, or sparse results go wrong.
            return new matrixf(value.Map2((x, y) => x < y ? 1 : 0, rhs.value, Zeros.AllowSkip));
        }

        /// <summary>
        /// Pointwise applies the less than function and returns a matrix that satisfies the less than function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf less(float rhs)
        {
            return new matrixf(value.Map(x => x < rhs ? 1f : 0f, Zeros.AllowSkip));
        }

        /// <summary>
        /// Pointwise applies the less than or equals function and returns a matrix that satisfies the less than or equals function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf lessOrEqual(matrixf rhs)
        {
            // 0 <= 0 is true, so zeros must be visited. Skipping them would leave implicit zeros
            // as 0 in sparse input.
            return new matrixf(value.Map2((x, y) => x <= y ? 1 : 0, rhs.value, Zeros.Include));
        }

        /// <summary>
        /// Pointwise applies the less than or equals function and returns a matrix that satisfies the less than or equals function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf lessOrEqual(float rhs)
        {
            // Zeros are included because an implicit zero may satisfy x <= rhs, which gives 1.
            return new matrixf(value.Map(x => x <= rhs ? 1f : 0f, Zeros.Include));
        }

        /// <summary>
        /// Pointwise applies the greater than function and returns a matrix that satisfies the greater than function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf greater(matrixf rhs)
        {
            return new matrixf(value.Map2((x, y) => x > y ? 1 : 0, rhs.value, Zeros.AllowSkip));
        }

        /// <summary>
        /// Pointwise applies the greater than function and returns a matrix that satisfies the greater than function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf greater(float rhs)
        {
            return new matrixf(value.Map(x => x > rhs ? 1f : 0f, Zeros.AllowSkip));
        }

        /// <summary>
        /// Pointwise applies the greater than or equals function and returns a matrix that satisfies the greater than or equals function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf greaterOrEqual(matrixf rhs)
        {
            return new matrixf(value.Map2((x, y) => x >= y ? 1 : 0, rhs.value, Zeros.Include));
        }

        /// <summary>
        /// Pointwise applies the greater than or equals function and returns a matrix that satisfies the greater than or equals function.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf greaterOrEqual(float rhs)
        {
            return new matrixf(value.Map(x => x >= rhs ? 1f : 0f, Zeros.Include));
        }

        #region Point-wise functions.

        /// <summary>
        /// A point-wise implementation of the C# Math.Sign(x) function.
        /// </summary>
        public matrixf sign()
        {
            // Sign, like ceiling, floor, sin, tan, asin, atan, sinh and tanh, maps 0 to 0, so
            // sparse zeros may be skipped.
            var retr = this.value.Map<float>(x => Math.Sign(x), Zeros.AllowSkip);
            return new matrixf(retr);
        }

        /// <summary>
        /// A point-wise implementation of the C# Math.Ceiling(x) function.
        /// </summary>
        public matrixf ceiling()
        {
            var retr = this.value.Map(v => (float)Math.Ceiling(v), Zeros.AllowSkip); 
            return new matrixf(retr);
        }

        #endregion

        /// <summary>
        /// Computes the condition number of the matrix.
        /// </summary>
        public float cond()
        {
            return value.ConditionNumber();
        }

        /// <summary>
        /// Returns the conjugate (Hermitian) transpose of the matrix.
        /// </summary>
        public matrixf conjugate()
        {
            return new matrixf(value.Conjugate());
        }

        /// <summary>
        /// Returns the determinant of the matrix.
        /// </summary>
        public float det()
        {
            return value.Determinant();
        }

        /// <summary>
        /// Computes the eigenvalue decomposition.
        /// </summary>
        /// <param name="symmetricity">Whether to forcefully consider the matrix a symmetric matrix. The default is neither forced symmetric nor forced asymmetric.</param>
        public QEigenvalueDecompositionFloat evd(Symmetricity symmetricity = Symmetricity.Unknown)
        {
            // Unknown lets Math.NET test for symmetry itself.
            return new QEigenvalueDecompositionFloat(this.value.Evd(symmetricity));
        }

        /// <summary>
        /// A point-wise implementation of the C# Math.Floor(x) function.
        /// </summary>
        public matrixf floor()
        {
            var retr = this.value.Map(v => (float)Math.Floor(v), Zeros.AllowSkip);
            return new matrixf(retr);
        }

        /// <summary>
        /// Returns the inverse of the matrix.
        /// </summary>
        public matrixf inverse()
        {
            return new matrixf(value.Inverse());
        }

        /// <summary>
        /// Returns a orthogonalized version of the kernel where every vector has length 1.
        /// </summary>
        public matrixf kernel()
        {
            // The kernel basis vectors become the columns of the result.
            return new matrixf(Matrix<float>.Build.DenseOfColumnVectors(value.Kernel()));
        }

        //
        // Summary:
        //     Calculates the Kronecker product of two matrices (this ⊗ other).
        //
        // Parameters:
        //   other:
        //     The second matrix (i.e. B in A⊗B).
        //
        // Returns:
        //     A matrix composed of B scaled by A[i, j] at [m * i, n * j], where (p, q) is the
        //     shape of B.
        public matrixf kron(matrixf other)
        {
            return new matrixf(value.KroneckerProduct(other.value));
        }

        /// <summary>
        /// Computes the Lower-Upper decomposition.
        /// </summary>
        public QLowerUpperFactorizationFloat lu()
        {
            return new QLowerUpperFactorizationFloat(this.value.LU());
        }

        /// <summary>
        /// Returns the number of dimensions in the kernel of the matrix.
        /// </summary>
        public int nullity()
        {
            return value.Nullity();
        }

        /// <summary>
        /// Raises a matrix to an integer power.
        /// </summary>
        /// <param name="exponent">Integer exponent.</param>
        public matrixf pow(int exponent)
        {
            // The exponent is integer matrix power, not element-wise power. The matrix must be
            // square.
            return new matrixf(value.Power(exponent));
        }

        /// <summary>
        /// Pointwise divides the given matrices and returns the resulting matrix.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf pdiv(matrixf rhs)
        {
            return new matrixf(value.PointwiseDivide(rhs.value));
        }

        /// <summary>
        /// Pointwise raises e to the value of each matrixf element.
        /// </summary>
        public matrixf pexp()
        {
            return new matrixf(value.PointwiseExp());
        }

        /// <summary>
        /// Finds the natural logarithm of each matrixf element.
        /// </summary>
        public matrixf plog()
        {
            return new matrixf(value.PointwiseLog());
        }

        /// <summary>
        /// Pointwise modular division of the matrices.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf pmod(matrixf rhs)
        {
            return new matrixf(value.PointwiseModulus(rhs.value));
        }

        /// <summary>
        /// Pointwise multiples a matrix.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf pmul(matrixf rhs)
        {
            return new matrixf(value.PointwiseMultiply(rhs.value));
        }

        /// <summary>
        /// Raises all elements of the matrix to the floating point exponent.
        /// </summary>
        /// <param name="exponent">Floating point exponent.</param>
        public matrixf ppow(float exponent)
        {
            return new matrixf(value.PointwisePower(exponent));
        }

        /// <summary>
        /// Computes the remainder of a pointwise divison of the matrix.
        /// </summary>
        /// <param name="rhs"></param>
        public matrixf prem(matrixf rhs)
        {
            return new matrixf(value.PointwiseRemainder(rhs.value));
        }

        /// <summary>
        /// Produces a matrix where each element is the square root of the original element.
        /// </summary>
        public matrixf psqrt()
        {
            // The square root is taken as a 0.5 power. Negative elements give NaN.
            return new matrixf(value.PointwisePower(0.5f));
        }

        #region Trigonometric functions.

        /// <summary>
        /// Produces the matrix formed by performing the operation sin on every element.
        /// </summary>
        public matrixf psin()
        {
            return new matrixf(this.value.Map(value => (float)Math.Sin(value), Zeros.AllowSkip));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation cos on every element.
        /// </summary>
        public matrixf pcos()
        {
            // Zeros are included because cos 0 = 1. Skipping them would leave sparse zeros at 0.
            // The same holds for acos (π/2) and cosh (1).
            return new matrixf((this.value).Map(value => (float)Math.Cos(value), Zeros.Include));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation tan on every element.
        /// </summary>
        public matrixf ptan()
        {
            return new matrixf(this.value.Map(value => (float)Math.Tan(value), Zeros.AllowSkip));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation asin on every element.
        /// </summary>
        public matrixf pasin()
        {
            return new matrixf(this.value.Map(value => (float)Math.Asin(value), Zeros.AllowSkip));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation acos on every element.
        /// </summary>
        public matrixf pacos()
        {
            return new matrixf((this.value).Map(value => (float)Math.Acos(value), Zeros.Include));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation atan on every element.
        /// </summary>
        public matrixf patan()
        {
            return new matrixf(this.value.Map(value => (float)Math.Atan(value), Zeros.AllowSkip));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation sinh on every element.
        /// </summary>
        public matrixf psinh()
        {
            return new matrixf(this.value.Map(value => (float)Math.Sinh(value), Zeros.AllowSkip));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation cosh on every element.
        /// </summary>
        public matrixf pcosh()
        {
            return new matrixf((this.value).Map(value => (float)Math.Cosh(value), Zeros.Include));
        }

        /// <summary>
        /// Produces the matrix formed by performing the operation tanh on every element.
        /// </summary>
        public matrixf ptanh()
        {
            return new matrixf(this.value.Map(value => (float)Math.Tanh(value), Zeros.AllowSkip));
        }

        #endregion

        /// <summary>
        /// Returns the rank of the matrix. The rank is the number of dimensions of the vector space spanned by its columns.
        /// </summary>
        public int rank()
        {
            return value.Rank();
        }

        /// <summary>
        /// Computes the singular value decomposition.
        /// </summary>
        /// <param name="computeVectors">Whether or not to compute U and VT. Default is true.</param>
        public QSingularValueDecompositionFloat svd(bool computeVectors = true)
        {
            return new QSingularValueDecompositionFloat(this.value.Svd(computeVectors));
        }

        /// <summary>
        /// Returns the trace of the matrix (i.e. the sum of its diagonal elements).
        /// </summary>
        public float trace()
        {
            return value.Trace();
        }

        /// <summary>
        /// Returns the transpose of the matrixf.
        /// </summary>
        public matrixf transpose()
        {
            return new matrixf(value.Transpose());
        }

        /// <summary>
        /// Computes the induced 1-norm of the matrix. In other words, the norm is calculated on the columns.
        /// </summary>
        public double normL1()
        {
            // These norms return double even though the matrix is single precision.
            return value.L1Norm();
        }

        /// <summary>
        /// Computes the induced 2-norm of the matrix.
        /// </summary>
        /// <remarks>The 2-norm is equivalent to the largest singular value of the matrix.</remarks>
        public double normL2()
        {
            return value.L2Norm();
        }

        /// <summary>
        /// Computes the infinity norm of the matrix.
        /// </summary>
        public double normInf()
        {
            return value.InfinityNorm();
        }

        #endregion
    }
}
