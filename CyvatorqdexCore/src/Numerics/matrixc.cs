/*
 * Wraps a MathNet complex matrix for script use, taking 1-based row and column numbers and
 * shifting each to the 0-based index the wrapped storage uses. Constructors and static factories
 * build dense, sparse or diagonal storage from nested tables, flat column-major tables, keyed
 * sparse tables, diagonal lists, functions, constants or a pair of real and imaginary matrices,
 * converting every table value through convertToComplex. Arithmetic and decomposition members pass
 * the work to MathNet and wrap each result in a new matrixc, leaving operands unchanged. Element,
 * row and submatrix setters, and the cached row views, write straight into the one wrapped matrix,
 * so every view of a matrixc sees the change.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Cyvator.qdex.Core.Scripting;
using System.Runtime.CompilerServices;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Storage;
using MathNet.Numerics.LinearAlgebra.Complex;

namespace Cyvator.qdex.Core.Numerics {
    public class matrixc {
        #region Fields
        /// <summary>
        /// The wrapped matrix; it is assigned only in constructors, so cached row views and
        /// anything holding the implicit conversion keep pointing at the live storage.
        /// </summary>
        private Matrix<System.Numerics.Complex> value;
        #endregion

        #region Constructors
        /// <summary>
        /// Each element gets an independent real and imaginary part, each min + range *
        /// NextDouble(), so both parts lie in [min, max); with min -1 and max 3, a draw of 0.25
        /// gives -1 + 4 * 0.25 = 0.
        /// </summary>
        private static matrixc randomInRange(int rows, int columns, double min, double max, Random random) {
            var range = max - min;
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Dense(rows, columns, (i, j) => new System.Numerics.Complex(min + range * random.NextDouble(), min + range * random.NextDouble())));
        }

        /// <summary>
        /// Reads a nested table of rows; getDimensions fixes the shape and netDense fills it.
        /// </summary>
        public matrixc(IQTabularData data) {
            this.value = netDense(data, convertToComplex);
        }
        /// <summary>
        /// Reads a flat table in column-major order and splits it into the given number of rows;
        /// see the netDense overload that takes rows.
        /// </summary>
        public matrixc(int rows, IQTabularData data) {
            this.value = netDense(rows, data, convertToComplex);
        }
        /// <summary>
        /// The initializer is called with 1-based indices, so the top-left element is
        /// initializer(1, 1).
        /// </summary>
        public matrixc(int rows, int columns, Func<int, int, complex> initializer) {
            this.value = Matrix<System.Numerics.Complex>.Build.Dense(rows, columns, (i, j) => initializer(i + 1, j + 1));
        }
        public matrixc(int rows, int columns, complex value) {
            this.value = Matrix<System.Numerics.Complex>.Build.Dense(rows, columns, value);
        }
        /// <summary>
        /// A real fill value is stored with a zero imaginary part.
        /// </summary>
        public matrixc(int rows, int columns, double value) {
            this.value = Matrix<System.Numerics.Complex>.Build.Dense(rows, columns, new System.Numerics.Complex(value, 0.0));
        }
        public matrixc(int rows, int columns) {
            this.value = Matrix<System.Numerics.Complex>.Build.Dense(rows, columns);
        }
        /// <summary>
        /// Both parts must have the same shape; element (i, j) takes its real part from real and
        /// its imaginary part from imaginary, read through matrix's conversion to
        /// Matrix&lt;double&gt;.
        /// </summary>
        public matrixc(matrix real, matrix imaginary) {
            if ((real.rowCount != imaginary.rowCount) || (real.columnCount != imaginary.columnCount))
                throw new ArgumentException(String.Format(CoreResources.MismatchedMatrixDimensions_Name1_Name2, "real", "imaginary"), "imaginary");
            var realValue = (Matrix<double>)real;
            var imagValue = (Matrix<double>)imaginary;
            this.value = Matrix<System.Numerics.Complex>.Build.Dense(real.rowCount, real.columnCount, (i, j) => new System.Numerics.Complex(realValue.At(i, j), imagValue.At(i, j)));
        }
        /// <summary>
        /// Stores the given MathNet matrix reference as is, so the caller and the new matrixc share
        /// the same storage.
        /// </summary>
        internal matrixc(Matrix<System.Numerics.Complex> value) {
            this.value = value;
        }
        public matrixc(System.Numerics.Complex[,] value) {
            this.value = Matrix<System.Numerics.Complex>.Build.DenseOfArray(value);
        }

        /// <summary>
        /// Accepts only a complex or a boxed double; a boxed int, a string or null fails both type
        /// tests and throws InvalidCastException.
        /// </summary>
        public static System.Numerics.Complex convertToComplex(object value) {
            if (value is complex)
                return (complex)value;
            if (value is double)
                return new System.Numerics.Complex((double)value, 0.0);
            throw new InvalidCastException(String.Format("Only double or complex values may be used to initialize vectorc or matrixc, not {0}.", value));
        }

        /// <summary>
        /// Rows come from data.Length and the column count is set by the first entry: a row table
        /// gives its length, and a bare double or complex gives 1, marking a column vector. Every
        /// later entry must agree, so {{1,2},{3,4}} gives 2x2, {1,2,3} gives 3x1, and {{1,2},5}
        /// throws RowsDifferInInitializerTable. Keys are not checked here; netDense reads entries
        /// by the keys 1..rows.
        /// </summary>
        internal static void getDimensions(IQTabularData data, out int rows, out int columns) {
            if (data == null)
                throw new ArgumentNullException("data");
            rows = data.Length;
            columns = -1;
            foreach (KeyValuePair<object, object> kvp in data) {
                var row = kvp.Value as IQTabularData;
                if (columns == -1) {
                    if (row != null)
                        columns = row.Length;
                    else {
                        // Any first entry that is neither a table nor a number is rejected before
                        // a width is set.
                        if ((kvp.Value is double) || (kvp.Value is complex))
                            columns = 1;
                        else throw new ArgumentException(CoreResources.InvalidElementInInitializerTable, "data");
                    }
                }
                else {
                    if (row != null) {
                        if (row.Length != columns)
                            throw new ArgumentException(CoreResources.RowsDifferInInitializerTable, "data");                    
                    }
                    else {
                        // A scalar after the first entry is allowed only when the shape is already
                        // one column wide.
                        if (columns != 1)
                            throw new ArgumentException(CoreResources.RowsDifferInInitializerTable, "data");
                        if (!(kvp.Value is double) && !(kvp.Value is complex))
                            throw new ArgumentException(CoreResources.InvalidElementInInitializerTable, "data");
                    }
                }
            }
        }

        /// <summary>
        /// Element (i, j) reads data[i + 1]; if that row is a table it then takes entry j + 1,
        /// otherwise the scalar itself is the element (a column vector, where j is always 0). For
        /// {{1,2},{3,4}}, element (1, 0) reads data[2][1] = 3.
        /// </summary>
        internal static Matrix<T> netDense<T>(IQTabularData data, Func<object, T> convert) where T : struct, IEquatable<T>, IFormattable {
            int rows, columns;
            getDimensions(data, out rows, out columns);
            return Matrix<T>.Build.Dense(rows, columns, (i, j) => {
                var row = data[i + 1];
                var rowt = row as IQTabularData;
                if (rowt != null)
                    row = rowt[j + 1];
                return convert(row);
            });             
        }

        /// <summary>
        /// Fills column by column: element (i, j) is item i + rows * j + 1. With rows 2 and six
        /// items, columns is 3 and element (1, 2) reads item 1 + 4 + 1 = 6, while the first column
        /// holds items 1 and 2. Five items with rows 2 throw, because 5 % 2 is not zero.
        /// </summary>
        internal static Matrix<T> netDense<T>(int rows, IQTabularData data, Func<object, T> convert) where T : struct, IEquatable<T>, IFormattable {
            if (rows <= 0)
                throw new ArgumentOutOfRangeException("rows");
            int n = data.Length;
            if (n % rows != 0)
                throw new ArgumentException(String.Format(CoreResources.SizeOfTableNotMultipleOfRows, n, rows), "data");
            int columns = n / rows;
            return Matrix<T>.Build.Dense(rows, columns, (i, j) => convert(data[i + rows * j + 1]));            
        }

        /// <summary>
        /// The static dense overloads only forward to the matching constructors.
        /// </summary>
        public static matrixc dense(IQTabularData data) {
            return new matrixc(data);
        }
        public static matrixc dense(int rows, IQTabularData data) {
            return new matrixc(rows, data);
        }
        public static matrixc dense(int rows, int columns, Func<int, int, complex> initializer) {
            return new matrixc(rows, columns, initializer);
        }
        public static matrixc dense(int rows, int columns, double value) {
            return new matrixc(rows, columns, value);
        }
        public static matrixc dense(int rows, int columns, complex value) {
            return new matrixc(rows, columns, value);
        }
        public static matrixc dense(int rows, int columns) {
            return new matrixc(rows, columns);
        }
        public static matrixc dense(matrix real, matrix imaginary) {
            return new matrixc(real, imaginary);
        }
        
        /// <summary>
        /// Builds the order-by-order identity in sparse storage.
        /// </summary>
        public static matrixc eye(int order) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.SparseIdentity(order));
        }

        /// <summary>
        /// A fixed seed gives a repeatable sequence of draws for randomInRange.
        /// </summary>
        public static matrixc random(int rows, int columns, double min, double max, int seed) {
            return randomInRange(rows, columns, min, max, new Random(seed));
        }
        /// <summary>
        /// Uses an unseeded Random, so results vary from call to call.
        /// </summary>
        public static matrixc random(int rows, int columns, double min, double max) {
            return randomInRange(rows, columns, min, max, new Random());
        }
        /// <summary>
        /// Uses MathNet's own random builder rather than the [min, max) range the other overloads
        /// take.
        /// </summary>
        public static matrixc random(int rows, int columns) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Random(rows, columns));
        }
        /// <summary>
        /// Turns a keyed table of the form {row key -&gt; {column key -&gt; value}} into 0-based
        /// (row, column, value) triples for SparseOfIndexed, so only entries present in the table
        /// are stored. Both GetEnumerator methods return the one enumerator made in the
        /// constructor, so every caller shares its position.
        /// </summary>
        private class SparseTableEnumerable<T> : IEnumerable<Tuple<int, int, T>> {
            private Enumerator enumerator;

            public SparseTableEnumerable(IQTabularData data, Func<object, T> convert) {
                this.enumerator = new Enumerator(data, convert);
            }

            IEnumerator<Tuple<int, int, T>> IEnumerable<Tuple<int, int, T>>.GetEnumerator() {
                return this.enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return this.enumerator;
            }

            /// <summary>
            /// Walks two levels: rowEnumerator over the outer table and columnEnumerator over the
            /// inner table of the current row.
            /// </summary>
            private class Enumerator : IEnumerator<Tuple<int, int, T>> {

                public Enumerator(IQTabularData data, Func<object, T> convert) {
                    this.rowEnumerator = data.GetEnumerator();
                    this.columnEnumerator = null;
                    this.current = null;
                    this.convert = convert;
                }

                private IDictionaryEnumerator rowEnumerator;
                private IDictionaryEnumerator columnEnumerator;
                private Tuple<int, int, T> current;
                private Func<object, T> convert;

                /// <summary>
                /// Reading before the first MoveNext or after the last one throws, since current is
                /// null at those times.
                /// </summary>
                public Tuple<int, int, T> Current {
                    get {
                        if (current == null)
                            throw new InvalidOperationException();
                        return current;
                    }
                }
                /// <summary>
                /// Both keys must be script numbers (doubles); they are truncated to int and made
                /// 0-based, so row key 3 and column key 2 give (2, 1). A non-numeric key throws
                /// ArgumentException.
                /// </summary>
                private void SetCurrent() {
                    if (rowEnumerator.Key is double) {
                        if (columnEnumerator.Key is double)
                            current = new Tuple<int, int, T>((int)(double)rowEnumerator.Key - 1, (int)(double)columnEnumerator.Key - 1, this.convert(columnEnumerator.Value));
                        else throw new ArgumentException(CoreResources.ColumnIndexNotANumber);
                    }
                    else throw new ArgumentException(CoreResources.RowIndexNotANumber);
                }
                /// <summary>
                /// First tries the next column in the current row; when there is no current row or
                /// it is used up, it advances through rows until one yields an entry. Every row
                /// value must be a table here, so a bare scalar row throws RowIsNotATable.
                /// </summary>
                public bool MoveNext() {
                    current = null;
                    if ((columnEnumerator == null) || !columnEnumerator.MoveNext()) {
                        while ((current == null) && rowEnumerator.MoveNext()) {
                            var row = rowEnumerator.Value as IQTabularData;
                            if (row == null)
                                throw new ArgumentException(CoreResources.RowIsNotATable);
                            columnEnumerator = row.GetEnumerator();
                            // An empty inner table leaves current null, so the loop moves on to
                            // the next row.
                            if (columnEnumerator.MoveNext())
                                SetCurrent();
                        }
                    }
                    else SetCurrent();
                    // False once the outer table is used up.
                    return current != null;
                }

                /// <summary>
                /// Dropping the column enumerator makes the next MoveNext start again at the first
                /// row.
                /// </summary>
                public void Reset() {
                    rowEnumerator.Reset();
                    columnEnumerator = null;
                    current = null;
                }

                void IDisposable.Dispose() {                    
                }

                object IEnumerator.Current {
                    get {
                        return this.Current;
                    }
                }
            }
        }

        /// <summary>
        /// Explicit sizes let the keyed table leave out whole rows or columns, all of which stay
        /// zero.
        /// </summary>
        internal static Matrix<T> netSparse<T>(int rows, int columns, IQTabularData data, Func<object, T> convert) where T : struct, IEquatable<T>, IFormattable {
            if (data == null)
                throw new ArgumentNullException("data");
            return Matrix<T>.Build.SparseOfIndexed(rows, columns, new SparseTableEnumerable<T>(data, convert));         
        }

        /// <summary>
        /// Sizes come from getDimensions, which requires every inner table to have the same number
        /// of entries; tables whose rows hold different counts need the overload with explicit
        /// sizes.
        /// </summary>
        internal static Matrix<T> netSparse<T>(IQTabularData data, Func<object, T> convert) where T : struct, IEquatable<T>, IFormattable {
            int rows, columns;
            getDimensions(data, out rows, out columns);
            return Matrix<T>.Build.SparseOfIndexed(rows, columns, new SparseTableEnumerable<T>(data, convert));            
        }


        public static matrixc sparse(IQTabularData data) {
            return new matrixc(netSparse(data, convertToComplex));            
        }
        public static matrixc sparse(int rows, int columns, IQTabularData data) {
            return new matrixc(netSparse(rows, columns, data, convertToComplex));
        }
        /// <summary>
        /// The initializer gets 1-based indices, as in the dense constructor.
        /// </summary>
        public static matrixc sparseByFunction(int rows, int columns, Func<int, int, complex> initializer) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Sparse(rows, columns, (i, j) => initializer(i + 1, j + 1)));
        }
        public static matrixc sparse(int rows, int columns, double value) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Sparse(rows, columns, value));
        }
        public static matrixc sparse(int rows, int columns, complex value) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Sparse(rows, columns, value));
        }
        public static matrixc sparse(int rows, int columns) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Sparse(rows, columns));
        }
        /// <summary>
        /// Same shape check and pairing as the matching constructor, but the result uses sparse
        /// storage.
        /// </summary>
        public static matrixc sparse(matrix real, matrix imaginary) {
            if ((real.rowCount != imaginary.rowCount) || (real.columnCount != imaginary.columnCount))
                throw new ArgumentException(String.Format(CoreResources.MismatchedMatrixDimensions_Name1_Name2, "real", "imaginary"), "imaginary");
            var realValue = (Matrix<double>)real;
            var imagValue = (Matrix<double>)imaginary;
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Sparse(real.rowCount, real.columnCount, (i, j) => new System.Numerics.Complex(realValue.At(i, j), imagValue.At(i, j))));
        }

        /// <summary>
        /// Diagonal position i takes entry i + 1 of the list, so a 3x5 matrix with {a, b, c} has a,
        /// b and c on its diagonal.
        /// </summary>
        internal static Matrix<T> netDiagonal<T>(int rows, int columns, IQTabularData data, Func<object, T> convert) where T : struct, IEquatable<T>, IFormattable {
            //IQTabularData data is a linear list of the diagonal values
            if (data == null)
                throw new ArgumentNullException("data");
            return Matrix<T>.Build.Diagonal(rows, columns, (i) => convert(data[i + 1]));            
        }

        /// <summary>
        /// The matrix is square with side equal to the list length, so {1, 2, 3} gives a 3x3
        /// diagonal matrix.
        /// </summary>
        internal static Matrix<T> netDiagonal<T>(IQTabularData data, Func<object, T> convert) where T : struct, IEquatable<T>, IFormattable {
            //IQTabularData data is a linear list of the diagonal values
            if (data == null)
                throw new ArgumentNullException("data");
            int n = data.Length;
            return Matrix<T>.Build.Diagonal(n, n, (i) => convert(data[i + 1]));            
        }

        public static matrixc diagonal(IQTabularData data) {
            return new matrixc(netDiagonal(data, convertToComplex));
        }

        public static matrixc diagonal(int rows, int columns, IQTabularData data) {
            return new matrixc(netDiagonal(rows, columns, data, convertToComplex));
        }
        /// <summary>
        /// A real fill value gets a zero imaginary part.
        /// </summary>
        public static matrixc diagonal(int rows, int columns, double value) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Diagonal(rows, columns, new System.Numerics.Complex(value, 0.0)));
        }
        public static matrixc diagonal(int rows, int columns, complex value) {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.Diagonal(rows, columns, value));
        }
        #endregion

        #region Operators
        /// <summary>
        /// Hands out the wrapped matrix itself, so changes made through the result show up in this
        /// matrixc.
        /// </summary>
        public static implicit operator Matrix<System.Numerics.Complex>(matrixc lhs) {
            return lhs.value;
        }
        /// <summary>
        /// A live view of one matrix row: it holds the 0-based row and the shared storage, takes
        /// 1-based columns, and writes straight into the matrix.
        /// </summary>
        public class QRowIndexer : IQVector<complex> {
            private Matrix<System.Numerics.Complex> matrix;
            private int row;

            public QRowIndexer(Matrix<System.Numerics.Complex> matrix, int row) {
                this.matrix = matrix;
                this.row = row;
            }
            /// <summary>
            /// Column 1 maps to storage column 0.
            /// </summary>
            public complex at(int column) {
                if (column < 1)
                    throw new ArgumentOutOfRangeException("column");
                return new complex(this.matrix.At(row, column - 1));
            }
            public void at(int column, double value) {
                if (column < 1)
                    throw new ArgumentOutOfRangeException("column");
                this.matrix.At(row, column - 1, new System.Numerics.Complex(value, 0.0));
            }
            public void at(int column, complex value) {
                if (column < 1)
                    throw new ArgumentOutOfRangeException("column");
                this.matrix.At(row, column - 1, value);
            }
            #region IQVector<complex> Members

            /// <summary>
            /// The getter returns a boxed complex; the setter accepts a double or a complex through
            /// convertToComplex.
            /// </summary>
            public object this[int column] {
                get {
                    return this.at(column);
                }
                set {
                    if (column < 1)
                        throw new ArgumentOutOfRangeException("column");
                    this.matrix.At(row, column - 1, matrixc.convertToComplex(value));
                }
            }

            /// <summary>
            /// The row length, which is the matrix's column count.
            /// </summary>
            public int count {
                get {
                    return this.matrix.ColumnCount;
                }
            }

            #endregion

            #region IQObject Members

            /// <summary>
            /// Copies the row's values into a new vectorc, so later changes to the matrix do not
            /// reach it.
            /// </summary>
            public vectorc clone() {
                return new vectorc(this.matrix.Row(row));
            }

            #endregion

            /// <summary>
            /// Values are separated by single spaces with no line break, unlike the matrix's own
            /// ToString.
            /// </summary>
            public override string ToString() {
                StringBuilder sb = new StringBuilder();
                string delim = "";
                for (int i = 0; i < this.matrix.ColumnCount; ++i) {
                    sb.Append(delim);
                    sb.Append(complex.ComplexToString(this.matrix.At(row, i)));
                    delim = " ";
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Built on first row access and keyed by the 1-based row, so repeated m[r] returns the
        /// same view object.
        /// </summary>
        private Dictionary<int, QRowIndexer> rowCache;

        /// <summary>
        /// The cached view stores row - 1, so m[1] views storage row 0.
        /// </summary>
        public QRowIndexer this[int row] {
            get {
                if (row < 1)
                    throw new ArgumentOutOfRangeException("row");
                if (rowCache == null)
                    rowCache = new Dictionary<int, QRowIndexer>();
                QRowIndexer qr;
                if (!rowCache.TryGetValue(row, out qr)) {
                    qr = new QRowIndexer(this.value, row - 1);
                    rowCache.Add(row, qr);
                }
                return qr;
            }
        }
        /// <summary>
        /// A setter-only overload keyed by long that copies a vector's values into row row - 1;
        /// reads go through the int indexer, which returns a live view.
        /// </summary>
        public vectorc this[long row] {
            set {
                if (row < 1)
                    throw new ArgumentOutOfRangeException("row");
                this.value.SetRow((int)(row - 1), value);
            }
        }
        /// <summary>
        /// Two null references or the same object are equal, one null is not, and otherwise the
        /// element comparison is left to MathNet.
        /// </summary>
        public static bool operator ==(matrixc lhs, matrixc rhs) {
            if (ReferenceEquals(lhs, rhs))
                return true;
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return false;
            return lhs.value.Equals(rhs.value);
        }

        public static bool operator !=(matrixc lhs, matrixc rhs) {
            return !(lhs == rhs);
        }
        /// <summary>
        /// Any object that is not a matrixc is unequal; everything else goes through ==.
        /// </summary>
        public override bool Equals(object obj) {
            if ((obj == null) || !(obj is matrixc))
                return false;
            return (this == (obj as matrixc));
        }

        /// <summary>
        /// The element hashes are summed, because dense and sparse storage enumerate in different
        /// orders but compare equal.
        /// </summary>
        public override int GetHashCode() {
            // Seeding with the shape keeps transposed shapes apart: a 2x3 matrix starts at 2 * 31
            // + 3 = 65 and a 3x2 one at 3 * 31 + 2 = 95.
            int hash = value.RowCount * 31 + value.ColumnCount;
            foreach (var element in value.Enumerate())
                hash = unchecked(hash + element.GetHashCode());
            return hash;
        }
        /// <summary>
        /// Each operator returns a new matrixc over MathNet's result and leaves both operands
        /// unchanged; shape mismatches are reported by MathNet.
        /// </summary>
        public static matrixc operator +(matrixc lhs, matrixc rhs) {
            return new matrixc(lhs.value + rhs.value);
        }
        public static matrixc operator +(matrixc lhs, double rhs) {
            return new matrixc(lhs.value + rhs);
        }
        public static matrixc operator +(matrixc lhs, complex rhs) {
            return new matrixc(lhs.value + rhs);
        }
        public static matrixc operator +(double lhs, matrixc rhs) {
            return new matrixc(lhs + rhs.value);
        }
        public static matrixc operator +(complex lhs, matrixc rhs) {
            return new matrixc(lhs + rhs.value);
        }
        public static matrixc operator -(matrixc lhs, matrixc rhs) {
            return new matrixc(lhs.value - rhs.value);
        }
        public static matrixc operator -(matrixc lhs, double rhs) {
            return new matrixc(lhs.value - rhs);
        }
        public static matrixc operator -(matrixc lhs, complex rhs) {
            return new matrixc(lhs.value - rhs);
        }
        public static matrixc operator -(double lhs, matrixc rhs) {
            return new matrixc(lhs - rhs.value);
        }
        public static matrixc operator -(complex lhs, matrixc rhs) {
            return new matrixc(lhs - rhs.value);
        }
        public static matrixc operator -(matrixc lhs) {
            return new matrixc(-lhs.value);
        }
        public static matrixc operator *(matrixc lhs, matrixc rhs) {
            return new matrixc(lhs.value * rhs.value);
        }
        /// <summary>
        /// Matrix times column vector, with the vectorc cast to a MathNet vector.
        /// </summary>
        public static vectorc operator *(matrixc lhs, vectorc rhs) {
            return new vectorc(lhs.value * (Vector<System.Numerics.Complex>)rhs);
        }
        /// <summary>
        /// Row vector times matrix, giving a vectorc.
        /// </summary>
        public static vectorc operator *(vectorc lhs, matrixc rhs) {
            return new vectorc((Vector<System.Numerics.Complex>)lhs * rhs.value);
        }
        public static matrixc operator *(matrixc lhs, double rhs) {
            return new matrixc(lhs.value * rhs);
        }
        public static matrixc operator *(matrixc lhs, complex rhs) {
            return new matrixc(lhs.value * rhs);
        }
        public static matrixc operator *(double lhs, matrixc rhs) {
            return new matrixc(lhs * rhs.value);
        }
        public static matrixc operator *(complex lhs, matrixc rhs) {
            return new matrixc(lhs * rhs.value);
        }
        public static matrixc operator /(matrixc lhs, double rhs) {
            return new matrixc(lhs.value / rhs);
        }
        public static matrixc operator /(matrixc lhs, complex rhs) {
            return new matrixc(lhs.value / rhs);
        }
        /// <summary>
        /// Scalar-by-matrix division is done by MathNet's operator.
        /// </summary>
        public static matrixc operator /(double lhs, matrixc rhs) {
            return new matrixc(lhs / rhs.value);
        }
        public static matrixc operator /(complex lhs, matrixc rhs) {
            return new matrixc(lhs / rhs.value);
        }
        /// <summary>
        /// Computes lhs times the inverse of rhs, so rhs must be square and invertible.
        /// </summary>
        public static matrixc operator /(matrixc lhs, matrixc rhs) {
            //Division of Matrix-by-Matrix in MathNet is not available at this time, so this is an
            //exact-solution alternative.
            return new matrixc(lhs.value * rhs.value.Inverse());
        }
        /// <summary>
        /// Each % overload uses MathNet's % operator for the same operand pair.
        /// </summary>
        public static matrixc operator %(matrixc lhs, matrixc rhs) {
            return new matrixc(lhs.value % rhs.value);
        }
        public static matrixc operator %(matrixc lhs, double rhs) {
            return new matrixc(lhs.value % rhs);
        }
        public static matrixc operator %(matrixc lhs, complex rhs) {
            return new matrixc(lhs.value % rhs);
        }
        public static matrixc operator %(double lhs, matrixc rhs) {
            return new matrixc(lhs % rhs.value);
        }
        public static matrixc operator %(complex lhs, matrixc rhs) {
            return new matrixc(lhs % rhs.value);
        }
        #endregion

        #region Operations
        public int rowCount {
            get {
                return value.RowCount;
            }
        }

        public int columnCount {
            get {
                return value.ColumnCount;
            }
        }

        /// <summary>
        /// Both indices are 1-based and shifted down, so at(1, 1) reads storage element (0, 0).
        /// </summary>
        public complex at(int row, int column) {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            return new complex(this.value.At(row - 1, column - 1));
        }

        /// <summary>
        /// A real value is stored with a zero imaginary part.
        /// </summary>
        public void at(int row, int column, double value) {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            this.value.At(row - 1, column - 1, new System.Numerics.Complex(value, 0.0));
        }

        public void at(int row, int column, complex value) {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            this.value.At(row - 1, column - 1, value);
        }

        /// <summary>
        /// Takes everything from (row, column) to the bottom-right corner: on a 4x5 matrix,
        /// submatrix(2, 3) calls SubMatrix(1, 3, 2, 3) and returns a 3x3 copy.
        /// </summary>
        public matrixc submatrix(int row, int column) {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            row--;
            column--;
            return new matrixc(value.SubMatrix(row, value.RowCount - row, column, value.ColumnCount - column));
        }

        /// <summary>
        /// rowCount and columnCount are sizes, not end positions.
        /// </summary>
        public matrixc submatrix(int row, int rowCount, int column, int columnCount) {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            return new matrixc(value.SubMatrix(row - 1, rowCount, column - 1, columnCount));
        }

        /// <summary>
        /// Writes the whole source matrix with its top-left corner at (row, column) of this matrix.
        /// </summary>
        public void submatrix(int row, int column, matrixc value) {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            this.value.SetSubMatrix(row - 1, column - 1, value.value);
        }

        /// <summary>
        /// Copies only the top-left rowCount by columnCount block of the source, which must be at
        /// least that large; with a 3x3 source, rowCount 2 and columnCount 3 write a 2x3 block.
        /// </summary>
        public void submatrix(int row, int rowCount, int column, int columnCount, matrixc value) {
            if (row < 1)
                throw new ArgumentOutOfRangeException("row");
            if (column < 1)
                throw new ArgumentOutOfRangeException("column");
            if (value == null)
                throw new ArgumentNullException("value");
            if (rowCount > value.rowCount)
                throw new ArgumentOutOfRangeException("rowCount", rowCount, String.Format(CoreResources.ArgumentOutOfRange_Name_Value, "rowCount", rowCount));
            if (columnCount > value.columnCount)
                throw new ArgumentOutOfRangeException("columnCount", columnCount, String.Format(CoreResources.ArgumentOutOfRange_Name_Value, "columnCount", columnCount));
            this.value.SetSubMatrix(row - 1, column - 1, value.value.SubMatrix(0, rowCount, 0, columnCount));
        }

        public matrixc clone() {
            return new matrixc(this.value.Clone());
        }

        /// <summary>
        /// Shifts are reduced into [0, count) even when negative; with 4 rows, rowShift -1 becomes
        /// ((-1 % 4) + 4) % 4 = 3. New element (i, j) is old ((i + rowShift) % rows, (j +
        /// columnShift) % columns), so the default shift of 1 moves every row up one place and row
        /// 1 wraps to the bottom. The result is always dense, whatever the source storage.
        /// </summary>
        public matrixc cycle(int rowShift = 1, int columnShift = 0) {
            rowShift = (((rowShift % this.value.RowCount) + this.value.RowCount) % this.value.RowCount);//double % fixes negative %
            columnShift = (((columnShift % this.value.ColumnCount) + this.value.ColumnCount) % this.value.ColumnCount);
            return new matrixc(MathNet.Numerics.LinearAlgebra.Complex.Matrix.Build.Dense(this.value.RowCount, this.value.ColumnCount, (i, j) => this.value.At((i + rowShift) % this.value.RowCount, (j + columnShift) % this.value.ColumnCount)));
        }

        /// <summary>
        /// The permutation is applied in place to a clone, so this matrix keeps its order.
        /// </summary>
        public matrixc permuteColumns(QPermutation permutation) {
            var m = new matrixc(this.value.Clone());
            m.value.PermuteColumns(permutation);
            return m;
        }

        /// <summary>
        /// Same clone-then-permute steps as permuteColumns, for rows.
        /// </summary>
        public matrixc permuteRows(QPermutation permutation) {
            var m = new matrixc(this.value.Clone());
            m.value.PermuteRows(permutation);
            return m;
        }

        /// <summary>
        /// The header names the storage kind, size and "-Complex"; for compressed sparse storage it
        /// adds the fill share, so 5 stored values in a 10x10 matrix print as 100 * 5 / 10 / 10 =
        /// 5.00 % Filled. Each matrix row then follows on its own line, with values separated by
        /// two spaces.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            // Storage that is neither dense nor compressed-row sparse is labeled a diagonal
            // matrix.
            var sparse = this.value.Storage as SparseCompressedRowMatrixStorage<System.Numerics.Complex>;
            if (this.value.Storage.IsDense)
                sb.Append("DenseMatrix ");
            else if (sparse != null)
                sb.Append("SparseMatrix ");
            else
                sb.Append("DiagonalMatrix ");
            sb.Append(this.rowCount);
            sb.Append("x");
            sb.Append(this.columnCount);
            sb.Append("-Complex");
            if (sparse != null)
                sb.AppendFormat(" {0:F2} % Filled", 100.0 * sparse.ValueCount / sparse.RowCount / sparse.ColumnCount);
            sb.AppendLine();
            for (int i = 0; i < this.rowCount; ++i) {
                string delim = string.Empty;
                for (int j = 0; j < this.columnCount; ++j) {
                    sb.Append(delim);
                    sb.Append(complex.ComplexToString(this.value.At(i, j)));
                    delim = "  ";
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        internal System.Numerics.Complex[,] ToArray() {
            return this.value.ToArray();
        }

        /// <summary>
        /// Returns the real parts and passes the imaginary parts out, each as a new real matrix.
        /// </summary>
        public matrix toCartesian(out matrix imaginary) {
            imaginary = new matrix(this.value.Map(v => v.Imaginary));
            return new matrix(this.value.Map(v => v.Real));
        }
        /// <summary>
        /// Returns the magnitudes and passes the phases out, in radians as
        /// System.Numerics.Complex.Phase gives them.
        /// </summary>
        public matrix toPolar(out matrix phase) {
            phase = new matrix(this.value.Map(v => v.Phase));
            return new matrix(this.value.Map(v => v.Magnitude));
        }

        /// <summary>
        /// Rounds the real and imaginary parts separately, so 1.2 - 1.5i becomes 2 - 1i.
        /// </summary>
        public matrixc ceiling() {
            return new matrixc(value.Map(v => new System.Numerics.Complex(Math.Ceiling(v.Real), Math.Ceiling(v.Imaginary))));
        }

        public complex cond() {
            return new complex(value.ConditionNumber());
        }

        public matrixc conjugate() {
            return new matrixc(value.Conjugate());
        }

        public complex det() {
            return new complex(value.Determinant());
        }

        /// <summary>
        /// The default Unknown hint lets MathNet decide how to treat symmetry.
        /// </summary>
        public QEigenvalueDecompositionComplex evd(MathNet.Numerics.LinearAlgebra.Symmetricity symmetricity = MathNet.Numerics.LinearAlgebra.Symmetricity.Unknown) {
            return new QEigenvalueDecompositionComplex(value.Evd(symmetricity));
        }

        public matrixc floor() {
            return new matrixc(value.Map(v => new System.Numerics.Complex(Math.Floor(v.Real), Math.Floor(v.Imaginary))));
        }

        public matrixc inverse() {
            return new matrixc(value.Inverse());
        }
        /// <summary>
        /// The null-space basis vectors become the columns of the result.
        /// </summary>
        public matrixc kernel() {
            return new matrixc(Matrix<System.Numerics.Complex>.Build.DenseOfColumnVectors(value.Kernel()));
        }

        public matrixc kron(matrixc other) {
            return new matrixc(value.KroneckerProduct(other.value));
        }

        public QLowerUpperFactorizationComplex lu() {
            return new QLowerUpperFactorizationComplex(value.LU());
        }

        public int nullity() {
            return value.Nullity();
        }

        /// <summary>
        /// Integer matrix power, which needs a square matrix.
        /// </summary>
        public matrixc pow(int exponent) {
            return new matrixc(value.Power(exponent));
        }

        public matrixc pdiv(matrixc rhs) {
            return new matrixc(value.PointwiseDivide(rhs.value));
        }

        public matrixc pexp() {
            return new matrixc(value.PointwiseExp());
        }

        public matrixc plog() {
            return new matrixc(value.PointwiseLog());
        }

        public matrixc pmod(matrixc rhs) {
            return new matrixc(value.PointwiseModulus(rhs.value));
        }

        public matrixc pmul(matrixc rhs) {
            return new matrixc(value.PointwiseMultiply(rhs.value));
        }

        public matrixc ppow(double exponent) {
            return new matrixc(value.PointwisePower(exponent));
        }

        public matrixc prem(matrixc rhs) {
            return new matrixc(value.PointwiseRemainder(rhs.value));
        }

        /// <summary>
        /// The square root of each element, done as a pointwise power of 0.5.
        /// </summary>
        public matrixc psqrt() {
            return new matrixc(value.PointwisePower(0.5));
        }

        /// <summary>
        /// Map may skip stored zeros in sparse storage; that is harmless here because sin(0) = 0,
        /// and likewise for tan, asin, atan, sinh and tanh.
        /// </summary>
        public matrixc psin() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Sin(value)));
        }

        /// <summary>
        /// Zeros.Include is needed because cos(0) = 1, so zero elements must be mapped too; pacos
        /// and pcosh do the same, since acos(0) = pi/2 and cosh(0) = 1.
        /// </summary>
        public matrixc pcos() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Cos(value), Zeros.Include));
        }

        public matrixc ptan() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Tan(value)));
        }

        public matrixc pasin() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Asin(value)));
        }

        public matrixc pacos() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Acos(value), Zeros.Include));
        }

        public matrixc patan() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Atan(value)));
        }

        public matrixc psinh() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Sinh(value)));
        }

        public matrixc pcosh() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Cosh(value), Zeros.Include));
        }

        public matrixc ptanh() {
            return new matrixc(this.value.Map(value => System.Numerics.Complex.Tanh(value)));
        }

        public int rank() {
            return value.Rank();
        }

        /// <summary>
        /// Passing false skips computing the singular vectors.
        /// </summary>
        public QSingularValueDecompositionComplex svd(bool computeVectors = true) {
            return new QSingularValueDecompositionComplex(value.Svd(computeVectors));
        }

        /// <summary>
        /// The sum of the diagonal, which needs a square matrix.
        /// </summary>
        public complex trace() {
            return new complex(value.Trace());
        }

        public matrixc transpose() {
            return new matrixc(value.Transpose());
        }

        /// <summary>
        /// The largest sum of absolute values over all columns.
        /// </summary>
        public double normL1() {
            return value.L1Norm();
        }

        /// <summary>
        /// The largest singular value.
        /// </summary>
        public double normL2() {
            return value.L2Norm();
        }

        /// <summary>
        /// The largest sum of absolute values over all rows.
        /// </summary>
        public double normInf() {
            return value.InfinityNorm();
        }
        #endregion
    }
}
