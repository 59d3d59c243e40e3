using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

using Cyvator.qdex.Core.Scripting;
using MathNet.Numerics.LinearAlgebra;

namespace Cyvator.qdex.Core.Numerics
{
  /// <summary>
  /// Represents a matrix.
  /// </summary>
  public class matrix
  {
    /// <summary>
    /// The internal value.
    /// </summary>
    Matrix<double> value;

    /// <summary>
    /// A cache of rows for indexing; indexing creates a garbage free read access after the row has been
    /// created for the first time.
    /// </summary>
    Dictionary<int, QRowIndexer> rowCache = null;

    /// <summary>
    /// A helper function to create a dense random matrix with values in a give range.
    /// </summary>
    static matrix randomInRange(int rows, int columns, double min, double max, Random random)
    {
      // Values lie in [min, max) because NextDouble returns a value in [0, 1). For example, min 2
      // and max 5 give range 3 and values from 2 up to just below 5.
      double range = max - min;
      return new matrix(Matrix<double>.Build.Dense(rows, columns, (i, j) => min + range * random.NextDouble()));
    }

    /// <summary>
    /// Deprecated constructor. Creates a new dense matrix from a table.
    /// </summary>
    public matrix(IQTabularData data)
    {
      value = matrix.netDense(data, matrix.convertToDouble);
    }

    /// <summary>
    /// Deprecated constructor. Creates a new matric with the given number of rows filling it column by column
    /// from a table.
    /// </summary>
    public matrix(int rows, IQTabularData data)
    {
      value = matrix.netDense(rows, data, matrix.convertToDouble);
    }

    /// <summary>
    /// Deprecated constructor. Creates a new dense matrix of the given size using the given initializer function.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="initializer">The initializer function that is called for each entry in the matrix.</paramref>
    public matrix(int rows, int columns, Func<int, int, double> initializer)
    {
      // The library passes zero-based indices, but scripts are one-based, so entry (0,0) calls
      // initializer(1,1).
      value = Matrix<double>.Build.Dense(rows, columns, (i, j) => initializer(i+1, j+1));
    }

    /// <summary>
    /// Deprecated constructor. Creates a new dense matrix of the given size and fills it with the given value.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="value">The value of each element in the matrix.</paramref>
    public matrix(int rows, int columns, double value)
    {
      this.value = Matrix<double>.Build.Dense(rows, columns, value);
    }

    /// <summary>
    /// Deprecated constructor. Creates a new dense matrix filled with zeros of the given size.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    public matrix(int rows, int columns)
    {
      value = Matrix<double>.Build.Dense(rows, columns);
    }

    /// <summary>
    /// Deprecated constructor; internal use.
    /// </summary>
    internal matrix(Matrix<double> value)
    {
      this.value = value;
    }

    /// <summary>
    /// Deprecated constructor; deprecated usage.
    /// </summary>
    public matrix(double[,] value)
    {
      this.value = Matrix<double>.Build.DenseOfArray(value);
    }

    /// <summary>
    /// Converts a double to double; helper for matrix creation.
    /// </summary>
    static internal double convertToDouble(double value)
    {
      return value;
    }

    /// <summary>
    /// Computes the table dimensions from a nested table.
    /// </summary>
    static internal void getDimensions(IQTabularData data, out int rows, out int columns)
    {
      // Rows are the number of table entries. Columns are taken from the first entry: the length
      // of a nested table, or 1 for a plain number. Every later entry must match, so {{1,2},{3,4}}
      // is 2x2, {1,2,3} is 3x1, and mixing tables with numbers throws unless every nested table
      // has one element.
      if (data == null)
        throw new ArgumentNullException("data");

      rows = data.Length;
      columns = -1;

      foreach (KeyValuePair<object, object> entry in data)
      {
        IQTabularData subData = entry.Value as IQTabularData;

        if (columns == -1)
        {
          if (subData != null)
            columns = subData.Length;
          else if (entry.Value is double)
            columns = 1;
          else
            throw new ArgumentException(CoreResources.InvalidElementInInitializerTable, "data");
        }
        else
        {
          if (subData != null)
          {
            if (subData.Length != columns)
              throw new ArgumentException(CoreResources.RowsDifferInInitializerTable, "data");
          }
          else
          {
            if (columns != 1)
              throw new ArgumentException(CoreResources.RowsDifferInInitializerTable, "data");

            if (!(entry.Value is double))
              throw new ArgumentException(CoreResources.InvalidElementInInitializerTable, "data");
          }
        }
      }
    }

    /// <summary>
    /// Creates a dense matrix from a nested table converting each value using the given function.
    /// </summary>
    static internal Matrix<T> netDense<T>(IQTabularData data, Func<double, T> convert) where T : struct, IEquatable<T>, IFormattable
    {
      int rows, columns;

      getDimensions(data, out rows, out columns);

      return Matrix<T>.Build.Dense(rows, columns, (i, j) =>
        {
          // Script tables are one-based, so row i is read at key i+1. A row that is a plain number
          // forms a single-column row and ignores j.
          object element = data[i+1];
          IQTabularData subTable = element as IQTabularData;

          if (subTable != null)
            element = subTable[j+1];

          // Each element is unboxed as double, so an inner element that is not a double throws
          // InvalidCastException.
          return convert((double)element);
        });
    }

    /// <summary>
    /// Creates a dense matrix from a nested table converting each value using the given function and filling
    /// the matrix a column at a time.
    /// </summary>
    static internal Matrix<T> netDense<T>(int rows, IQTabularData data, Func<double, T> convert) where T : struct, IEquatable<T>, IFormattable
    {
      if (rows <= 0)
        throw new ArgumentOutOfRangeException("rows");

      int dataLength = data.Length;

      // The table length must be a whole multiple of rows. For example, 6 entries with 3 rows give
      // 2 columns, while 7 entries throw.
      if (dataLength % rows != 0)
        throw new ArgumentException(string.Format(CoreResources.SizeOfTableNotMultipleOfRows, dataLength, rows), "data");

      int columns = dataLength / rows;

      // The matrix is filled column by column. Element (i,j) reads entry i+rows*j+1, so with 3
      // rows, element (0,1) reads entry 4.
      return Matrix<T>.Build.Dense(rows, columns, (i, j) => convert((double)data[i+rows*j+1]));
    }

    /// <summary>
    /// Deprecated; creates a new dense matrix from the given table; if the table contains values instead of other
    /// tables, the values are considered to be the sequence of values filling the matrix row by row.
    /// </summary>
    /// <param name="data">The table containing the matrix definition.</param>
    /// <returns>A dense matrix from the given table.</returns>
    public static matrix dense (IQTabularData data) { return new matrix(data); }

    /// <summary>
    /// Deprecated; creates a new dense matrix with the given number of rows and fills it with the data from the
    /// given table column by column.
    /// </summary>
    /// <param name="rows">The number of rows of the matric.</param>
    /// <param name="data">The table containing the data to fill the matrix with a column at a time.</param>
    /// <returns>The dense matrix created.</returns>
    public static matrix dense (int rows, IQTabularData data) { return new matrix(rows, data); }

    /// <summary>
    /// Creates a dense matrix with the given sizes and uses the given intializer function to fill in the values.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="initializer">The initializer function called for each value in the matrix.</paramref>
    /// <returns>The dense matrix created.</returns>
    public static matrix dense(int rows, int columns, Func<int, int, double> initializer)
    {
      return new matrix(rows, columns, initializer);
    }

    /// <summary>
    /// Creates a dense matrix with the given sizes and fills it with the given value.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="value">The value to set each entry of the matrix to.</paramref>
    /// <returns>The dense matrix created.</returns>
    public static matrix dense(int rows, int columns, double value)
    {
      return new matrix(rows, columns, value);
    }

    /// <summary>
    /// Creates a dense matrix with the given sizes and initializes it with zeros.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <returns>The dense matrix created.</returns>
    public static matrix dense(int rows, int columns)
    {
      return new matrix(rows, columns);
    }

    /// <summary>
    /// Creates an identity matrix of the given order.
    /// <paramref name="order">The order of the matrix.</paramref>
    /// <returns>The identity matrix of that order.</returns>
    /// </summary>
    public static matrix eye(int order)
    {
      return new matrix(Matrix<double>.Build.SparseIdentity(order));
    }

    /// <summary>
    /// Creates a random matrix of the given size, where each element is in [min, max] and where
    /// the given random seed is used.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="min">The minimum of the range of the element values.</paramref>
    /// <paramref name="max">The maximum of the range of the element values.</paramref>
    /// <paramref name="seed">The random seed to use for random number generation.</paramref>
    public static matrix random(int rows, int columns, double min, double max, int seed)
    {
      return matrix.randomInRange(rows, columns, min, max, new Random(seed));
    }

    /// <summary>
    /// Creates a random matrix of the given size, where each element is in [min, max] and where
    /// a random seed is generated and used for random number generation.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="min">The minimum of the range of the element values.</paramref>
    /// <paramref name="max">The maximum of the range of the element values.</paramref>
    public static matrix random(int rows, int columns, double min, double max)
    {
      return matrix.randomInRange(rows, columns, min, max, new Random());
    }

    /// <summary>
    /// Creates a random matrix of the given size using the default random distribution of the
    /// matrix builder.
    /// </summary>
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    public static matrix random(int rows, int columns)
    {
      return new matrix(Matrix<double>.Build.Random(rows, columns));
    }

    /// <summary>
    /// Creates a sparse matrix from a (possibly nested) table.
    /// <paramref name="data">The table containing the sparse matrix definition.</paramref>
    static internal Matrix<T> netSparse<T>(int rows, int columns, IQTabularData data, Func<double, T> convert) where T : struct, IEquatable<T>, IFormattable
    {
      if (data == null)
        throw new ArgumentNullException("data");

      // The table maps one-based numeric row keys to tables that map one-based numeric column keys
      // to values. Only the listed entries are set, and all others stay zero.
      return Matrix<T>.Build.SparseOfIndexed(rows, columns, new SparseTableEnumerable<T>(data, convert));
    }

    static internal Matrix<T> netSparse<T>(IQTabularData data, Func<double, T> convert) where T : struct, IEquatable<T>, IFormattable
    {
      int rows, columns;

      getDimensions(data, out rows, out columns);

      // The size comes from getDimensions, so each row table's length counts as the column count
      // here.
      return Matrix<T>.Build.SparseOfIndexed(rows, columns, new SparseTableEnumerable<T>(data, convert));
    }

    public static matrix sparse(IQTabularData data) { return new matrix(netSparse(data, matrix.convertToDouble)); }

    /// <summary>
    /// Deprecated; creates a new sparse matrix from the given table.
    /// <paramref name="data">The table containing the sparse matrix definition.</paramref>
    public static matrix sparse(int rows, int columns, IQTabularData data) { return new matrix(netSparse(rows, columns, data, matrix.convertToDouble)); }

    /// <summary>
    /// Deprecated; creates a new sparse matrix from the given sizes using the given initializer function.
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="initializer">The initializer function to call for each value in the matrix.</paramref>
    public static matrix sparseByFunction(int rows, int columns, Func<int, int, double> initializer) { return new matrix(Matrix<double>.Build.Sparse(rows, columns, (i, j) => initializer(i+1, j+1))); }

    /// <summary>
    /// Deprecated; creates a new sparse matrix of the given sizes filled with the given value.
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="value">The value to fill the sparse matrix with.</paramref>
    public static matrix sparse(int rows, int columns, double value) { return new matrix(Matrix<double>.Build.Sparse(rows, columns, value)); }

    /// <summary>
    /// Deprecated; creates a new sparse matrix from the given sizes filled with all zeros.
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    public static matrix sparse(int rows, int columns) { return new matrix(Matrix<double>.Build.Sparse(rows, columns)); }

    /// <summary>
    /// Creates a matrix with the given sizes with all elements zero except along the main diagonal; diagonal
    /// element values are taken from the table elements.
    /// <paramref name="rows">The number of rows of the matrix.</paramref>
    /// <paramref name="columns">The number of columns of the matrix.</paramref>
    /// <paramref name="data">The table containing the diagonal definition.</paramref>
    static internal Matrix<T> netDiagonal<T>(int rows, int columns, IQTabularData data, Func<double, T> convert) where T : struct, IEquatable<T>, IFormattable
    {
      if (data == null)
        throw new ArgumentNullException("data");

      // The library gives a zero-based diagonal index, so the table is read at index+1.
      return Matrix<T>.Build.Diagonal(rows, columns, (index) => convert((double)data[index+1]));
    }

    static internal Matrix<T> netDiagonal<T>(IQTabularData data, Func<double, T> convert) where T : struct, IEquatable<T>, IFormattable
    {
      if (data == null)
        throw new ArgumentNullException("data");

      int entries = data.Length;

      // The result is square, with its order equal to the table length. For example, {1,2,3} gives
      // a 3x3 matrix.
      return Matrix<T>.Build.Diagonal(entries, entries, (index) => convert((double)data[index+1]));
    }

    /// <summary>
    /// Deprecated; builds a square, diagonal matrix with the entry values filled in from the given table.
    /// </summary>
    /// <param name="data">The table containing the diagolan matrix definition.</param>
    /// <returns>The diagonal matrix created.</returns>
    public static matrix diagonal(IQTabularData data) { return new matrix(netDiagonal(data, matrix.convertToDouble)); }

    /// <summary>
    /// Deprecated; builds a rectangular matrix with the given dimensions and sets all values to zero, except
    /// possibly for the values along the main diagonal.
    /// </summary>
    /// <paramref name="rows">Number of rows.</paramref>
    /// <paramref name="columns">Number of columns.</paramref>
    /// <paramref name="data">Diagonal definition for the main diagonal.</paramref>
    /// <returns>The dense matrix built according to the definition.</returns>
    public static matrix diagonal(int rows, int columns, IQTabularData data) { return new matrix(netDiagonal(rows, columns, data, matrix.convertToDouble)); }

    /// <summary>
    /// Deprecated; builds a rectangular matrix with the given dimensions and sets all elements along the main
    /// diagonal to the given value.
    /// </summary>
    /// <param name="rows">Number of rows.</param>
    /// <param name="columns">Number of columns.</param>
    /// <param name="value">The value to use along the main diagonal.</param>
    /// <returns>The dense matrix built according to the definition.</returns>
    public static matrix diagonal(int rows, int columns, double value) { return new matrix(Matrix<double>.Build.Diagonal(rows, columns, value)); }

    /// <summary>
    /// This returns the internal matrix itself rather than a copy, so changes made through the
    /// result change this matrix.
    /// </summary>
    public static implicit operator Matrix<double>(matrix lhs)
    {
      return lhs.value;
    }

    /// <summary>
    /// Provides row wise read-only access to the matrix; caches the row indexers to reduce garbage collection.
    /// </summary>
    /// <param name="row"></param>
    /// <returns></returns>
    public QRowIndexer this[int row]
    {
      get
      {
        // Rows are one-based. Only the lower bound is checked here, and the library checks the
        // upper bound when an element is accessed.
        if (row<1)
          throw new ArgumentOutOfRangeException("row");

        if (rowCache==null)
          rowCache = new Dictionary<int, QRowIndexer>();

        // Cached indexers keep a reference to value, which is assigned only in constructors, so a
        // cached indexer stays bound to this matrix's data.
        if (!rowCache.TryGetValue(row, out QRowIndexer indexer))
        {
          indexer = new QRowIndexer(value, row-1);
          rowCache.Add(row, indexer);
        }

        return indexer;
      }
    }

    /// <summary>
    /// Allows write access to a matrix row by row.
    /// </summary>
    public vector this[long row]
    {
      set
      {
        if (row < 1)
          throw new ArgumentOutOfRangeException("row");

        // The one-based script row is converted to the zero-based library row.
        this.value.SetRow((int)(row - 1), value);
      }
    }

    public static bool operator ==(matrix lhs, matrix rhs)
    {
      // Reference equality covers the case where both sides are null.
      if (ReferenceEquals(lhs, rhs))
        return true;

      if (((object)lhs == null)||((object)rhs == null))
        return false;

      // Equality compares the matrices element by element through the library, not by reference.
      return lhs.value.Equals(rhs.value);
    }

    public static bool operator !=(matrix lhs, matrix rhs)
    {
      return !(lhs == rhs);
    }

    public override bool Equals(object obj)
    {
      // If parameter is null return false.
      if (obj == null || !(obj is matrix))
        return false;

      // Return true if the fields match:
      return this == obj as matrix;
    }

    /// <summary>
    /// Returns a hash code for the matrix.
    /// </summary>
    public override int GetHashCode()
    {
      // The element hashes are summed, because dense and sparse storage enumerate in different
      // orders but compare equal.
      int hash = value.RowCount * 31 + value.ColumnCount;
      foreach (double element in value.Enumerate())
        hash = unchecked(hash + element.GetHashCode());
      return hash;
    }

    /// <summary>
    /// Adds two matrices.
    /// </summary>
    public static matrix operator +(matrix lhs, matrix rhs)
    {
      return new matrix(lhs.value+rhs.value);
    }

    /// <summary>
    /// Adds a value to a matrix.
    /// </summary>
    public static matrix operator +(matrix lhs, double rhs)
    {
      return new matrix(lhs.value+rhs);
    }

    /// <summary>
    /// Adds a value to a matrix.
    /// </summary>
    public static matrix operator +(double lhs, matrix rhs)
    {
      return new matrix(lhs+rhs.value);
    }

    /// <summary>
    /// Subtracts two matrices.
    /// </summary>
    public static matrix operator -(matrix lhs, matrix rhs)
    {
      return new matrix(lhs.value-rhs.value);
    }

    /// <summary>
    /// Subtracts a value from a matrix.
    /// </summary>
    public static matrix operator -(matrix lhs, double rhs)
    {
      return new matrix(lhs.value-rhs);
    }

    /// <summary>
    /// Subtracts a matrix from a value.
    /// </summary>
    public static matrix operator -(double lhs, matrix rhs)
    {
      return new matrix(lhs-rhs.value);
    }

    /// <summary>
    /// Applies unary minus to the elements of a matrix.
    /// </summary>
    public static matrix operator -(matrix lhs)
    {
      return new matrix(-lhs.value);
    }

    /// <summary>
    /// Computes the matrix product of matrix with matrix.
    /// </summary>
    public static matrix operator *(matrix lhs, matrix rhs)
    {
      return new matrix(lhs.value*rhs.value);
    }

    /// <summary>
    /// Computes the matrix product of matrix with vector.
    /// </summary>
    public static vector operator *(matrix lhs, vector rhs)
    {
      return new vector(lhs.value*rhs);
    }

    /// <summary>
    /// Coomputes the matrix product of vector with matrix.
    /// </summary>
    public static vector operator *(vector lhs, matrix rhs)
    {
      return new vector(lhs*rhs.value);
    }

    /// <summary>
    /// Multiplies all matrix elements with a value.
    /// </summary>
    public static matrix operator *(matrix lhs, double rhs)
    {
      return new matrix(lhs.value*rhs);
    }

    /// <summary>
    /// Multiplies all matrix elements with a value.
    /// </summary>
    public static matrix operator *(double lhs, matrix rhs)
    {
      return new matrix(lhs*rhs.value);
    }

    /// <summary>
    /// Divides all matrix elements by a value.
    /// </summary>
    public static matrix operator /(matrix lhs, double rhs)
    {
      return new matrix(lhs.value/rhs);
    }

    /// <summary>
    /// Divides a value by each matrix element.
    /// </summary>
    public static matrix operator /(double lhs, matrix rhs)
    {
      return new matrix(lhs/rhs.value);
    }

    /// <summary>
    /// Computes matrix product of matrix with the inverse of matrix.
    /// </summary>
    public static matrix operator /(matrix lhs, matrix rhs)
    {
      // Division multiplies by the inverse, so rhs must be square and invertible.
      return new matrix(lhs.value*rhs.value.Inverse());
    }

    /// <summary>
    /// Computes modulo matrix using a matrix for the divisor.
    /// </summary>
    public static matrix operator %(matrix lhs, matrix rhs)
    {
      return new matrix(lhs.value%rhs.value);
    }

    /// <summary>
    /// Computes modulo matrix using a value for the divisor.
    /// </summary>
    public static matrix operator %(matrix lhs, double rhs)
    {
      return new matrix(lhs.value%rhs);
    }

    /// <summary>
    /// Computes modulo of a value using a matrix for the divisor.
    /// </summary>
    public static matrix operator %(double lhs, matrix rhs)
    {
      return new matrix(lhs%rhs.value);
    }

    /// <summary>
    /// Returns the number of rows.
    /// </summary>
    public int rowCount
    {
      get
      {
        return value.RowCount;
      }
    }

    /// <summary>
    /// Returns the number of columns.
    /// </summary>
    public int columnCount
    {
      get
      {
        return value.ColumnCount;
      }
    }

    /// <summary>
    /// Returns the value of a single matrix entry.
    /// </summary>
    public double at(int row, int column)
    {
      if (row < 1)
        throw new ArgumentOutOfRangeException("row");

      if (column < 1)
        throw new ArgumentOutOfRangeException("column");
      
      return value.At(row-1, column-1);
    }

    /// <summary>
    /// Sets the value of a single matrix entry.
    /// </summary>
    public void at(int row, int column, double value)
    {
      if (row < 1)
        throw new ArgumentOutOfRangeException("row");

      if (column < 1)
        throw new ArgumentOutOfRangeException("column");

      this.value.At(row-1, column-1, value);
    }

    /// <summary>
    /// Returns a submatrix starting and the given row/column.
    /// </summary>
    public matrix submatrix(int row, int column)
    {
      if (row < 1)
        throw new ArgumentOutOfRangeException("row");

      if (column < 1)
        throw new ArgumentOutOfRangeException("column");

      row--;
      column--;

      // The submatrix runs to the last row and column. For example, a 4x5 matrix with row 2 and
      // column 3 starts at zero-based (1,2) and yields 3 rows by 3 columns.
      return new matrix(value.SubMatrix(row, value.RowCount-row, column, value.ColumnCount-column));
    }

        /// <summary>
        /// Returns a submatrix starting and the given row/column with the given size.
        /// </summary>
        public matrix submatrix(int row, int rowCount, int column, int columnCount)
    {
      if (row < 1)
        throw new ArgumentOutOfRangeException("row");

      if (column < 1)
        throw new ArgumentOutOfRangeException("column");

      return new matrix(value.SubMatrix(row-1, rowCount, column-1, columnCount));
    }

    /// <summary>
    /// Sets a submatrix starting at the given position in the matrix.
    /// </summary>
    public void submatrix(int row, int column, matrix value)
    {
      if (row < 1)
        throw new ArgumentOutOfRangeException("row");

      if (column < 1)
        throw new ArgumentOutOfRangeException("column");

      this.value.SetSubMatrix(row-1, column-1, value.value);
    }

    /// <summary>
    /// Sets a submatrix starting at the given position in the matrix.
    /// </summary>
    public void submatrix(int row, int rowCount, int column, int columnCount, matrix value)
    {
      if (row < 1)
        throw new ArgumentOutOfRangeException("row");

      if (column < 1)
        throw new ArgumentOutOfRangeException("column");

      if (value == null)
        throw new ArgumentNullException("value");

      // The copied block is the top-left rowCount x columnCount part of value, so neither count
      // may exceed value's size.
      if (rowCount > value.rowCount)
        throw new ArgumentOutOfRangeException("rowCount", rowCount, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "rowCount", rowCount));

      if (columnCount > value.columnCount)
        throw new ArgumentOutOfRangeException("columnCount", columnCount, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "columnCount", columnCount));

      this.value.SetSubMatrix(row-1, column-1, value.value.SubMatrix(0, rowCount, 0, columnCount));
    }

    /// <summary>
    /// Returns a copy of the matrix.
    /// </summary>
    /// <returns></returns>
    public matrix clone()
    {
      return new matrix(value.Clone());
    }

    /// <summary>
    /// Returns a new matrix which is a cyclic permutation (rotation) of the entries around the
    /// main diagonal of the current matrix.
    /// </summary>
    public matrix cycle(int rowShift=1, int columnShift=0)
    {
      // In C#, % keeps the sign of the dividend, so adding the count makes the shift non-negative.
      // For example, 4 rows with rowShift -1 give -1 + 4 = 3, and result row i reads source row
      // (i+3)%4. A matrix with zero rows or columns throws DivideByZeroException here.
      rowShift = ((rowShift%value.RowCount)+value.RowCount);
      columnShift = ((columnShift%value.ColumnCount)+value.ColumnCount);

      return new matrix(Matrix<double>.Build.Dense(value.RowCount, value.ColumnCount, (i, j) => value.At((i+rowShift)%value.RowCount, (j+columnShift)%value.ColumnCount)));
    }

    /// <summary>
    /// Permutes the columns according to the given permutation and returns a new matrix with the
    /// result; the original matrix is not modified.
    /// </summary>
    /// <param name="permutation">The permutation to apply.</param>
    /// <returns>The matrix with permuted columns.</returns>
    public matrix permuteColumns(QPermutation permutation)
    {
      // PermuteColumns works in place, so the clone keeps this matrix unchanged.
      matrix copy = new matrix(value.Clone());

      copy.value.PermuteColumns(permutation);

      return copy;
    }

    /// <summary>
    /// Permutes the rows according to the given permutation and returns a new matrix with the
    /// result; the original matrix is not modified.
    /// </summary>
    /// <param name="permutation">The permutation to apply.</param>
    /// <returns>The matrix with permuted rows.</returns>
    public matrix permuteRows(QPermutation permutation)
    {
      // PermuteRows works in place, so the clone keeps this matrix unchanged.
      matrix copy = new matrix(value.Clone());

      copy.value.PermuteRows(permutation);

      return copy;
    }

    /// <summary>
    /// Converts a matrix to a single precision floating point matrix.
    /// </summary>
    /// <returns>The matrix as single precision floating point matrix.</returns>
    public matrixf toFloat()
    {
      return new matrixf(value.ToSingle());
    }

    /// <summary>
    /// Converts a matrix to a complex matrix.
    /// </summary>
    /// <returns>The matrix as complex matrix.</returns>
    public matrixc toComplex()
    {
      return new matrixc(value.ToComplex());
    }

    /// <summary>
    /// Builds a string representation of the matrix.
    /// </summary>
    public override string ToString()
    {
      return value.ToString(null, null);
    }

    /// <summary>
    /// Converts the matrix to a nested array of doubles.
    /// </summary>
    public double[,] ToArray()
    {
      return value.ToArray();
    }

    /// <summary>
    /// Comparisons return 1 where the condition holds and 0 elsewhere. AllowSkip lets the library
    /// skip the zero entries of sparse storage.
    /// </summary>
    public matrix less(matrix rhs) { return new matrix(value.Map2((x, y) => x < y ? 1 : 0, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix less(double rhs) { return new matrix(value.Map(x => x < rhs ? 1d : 0d, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    /// <summary>
    /// Include makes the library apply the function to zero entries as well. Here zero can map to a
    /// nonzero result, since 0 &lt;= 0 gives 1.
    /// </summary>
    public matrix lessOrEqual(matrix rhs) { return new matrix(value.Map2((x, y) => x <= y ? 1 : 0, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.Include)); }
    public matrix lessOrEqual(double rhs) { return new matrix(value.Map(x => x <= rhs ? 1d : 0d, MathNet.Numerics.LinearAlgebra.Zeros.Include)); }
    public matrix greater(matrix rhs) { return new matrix(value.Map2((x, y) => x > y ? 1 : 0, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix greater(double rhs) { return new matrix(value.Map(x => x > rhs ? 1d : 0d, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix greaterOrEqual(matrix rhs) { return new matrix(value.Map2((x, y) => x >= y ? 1 : 0, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.Include)); }
    public matrix greaterOrEqual(double rhs) { return new matrix(value.Map(x => x >= rhs ? 1d : 0d, MathNet.Numerics.LinearAlgebra.Zeros.Include)); }
    public matrix sign() { return new matrix(value.Map<double>(x => Math.Sign(x), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix ceiling() { return new matrix(value.Map(v => Math.Ceiling(v), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public double cond() { return value.ConditionNumber(); }
    public matrix conjugate() { return new matrix(value.Conjugate()); }
    public double det() { return value.Determinant(); }
    public QEigenvalueDecomposition evd(MathNet.Numerics.LinearAlgebra.Symmetricity symmetricity=Symmetricity.Unknown) { return new QEigenvalueDecomposition(value.Evd(symmetricity)); }
    public matrix floor() { return new matrix(value.Map(v => Math.Floor(v), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix inverse() { return new matrix(value.Inverse()); }
    public matrix kernel() { return new matrix(Matrix<double>.Build.DenseOfColumnVectors(value.Kernel())); }
    public matrix kron(matrix other) { return new matrix(value.KroneckerProduct(other)); }
    public QLowerUpperFactorization lu() { return new QLowerUpperFactorization(value.LU()); }
    public int nullity() { return value.Nullity(); }
    public matrix pow(int exponent) { return new matrix(value.Power(exponent)); }
    public matrix pdiv(matrix rhs) { return new matrix(value.PointwiseDivide(rhs)); }
    public matrix pexp() { return new matrix(value.PointwiseExp()); }
    public matrix plog() { return new matrix(value.PointwiseLog()); }
    public matrix pmod(matrix rhs) { return new matrix(value.PointwiseModulus(rhs)); }
    public matrix pmul(matrix rhs) { return new matrix(value.PointwiseMultiply(rhs)); }
    public matrix ppow(double exponent) { return new matrix(value.PointwisePower(exponent)); }
    public matrix prem(matrix rhs) { return new matrix(value.PointwiseRemainder(rhs)); }
    /// <summary>
    /// The square root is computed as a pointwise power of 0.5.
    /// </summary>
    public matrix psqrt() { return new matrix(value.PointwisePower(0.5)); }
    public matrix psin() { return new matrix(this.value.Map(value => Math.Sin(value), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    /// <summary>
    /// cos(0) is 1, so zero entries must be included.
    /// </summary>
    public matrix pcos() { return new matrix(this.value.Map(value => Math.Cos(value), MathNet.Numerics.LinearAlgebra.Zeros.Include)); }
    public matrix ptan() { return new matrix(this.value.Map(value => Math.Tan(value), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix pasin() { return new matrix(this.value.Map(value => Math.Asin(value), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix pacos() { return new matrix(this.value.Map(value => Math.Acos(value), MathNet.Numerics.LinearAlgebra.Zeros.Include)); }
    public matrix patan() { return new matrix(this.value.Map(value => Math.Atan(value), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix psinh() { return new matrix(this.value.Map(value => Math.Sinh(value), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public matrix pcosh() { return new matrix(this.value.Map(value => Math.Cosh(value), MathNet.Numerics.LinearAlgebra.Zeros.Include)); }
    public matrix ptanh() { return new matrix(this.value.Map(value => Math.Tanh(value), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip)); }
    public int rank() { return value.Rank(); }
    public QSingularValueDecomposition svd(bool computeVectors=true) { return new QSingularValueDecomposition(value.Svd(computeVectors)); }
    public double trace() { return value.Trace(); }
    public matrix transpose() { return new matrix(value.Transpose()); }
    public double normL1() { return value.L1Norm(); }
    public double normL2() { return value.L2Norm(); }
    public double normInf() { return value.InfinityNorm(); }

    /// <summary>
    /// Provides row-wise indexer into the matrix as a vector.
    /// </summary>
    public class QRowIndexer : IQVector<double>
    {
      /// <summary>
      /// The indexer holds the owning matrix's storage, so writes through it change that matrix.
      /// </summary>
      Matrix<double> matrix;
      int row;

      /// <summary>
      /// Ctor; creates an indexer object into the given matrix at the given row.
      /// </summary>
      /// <param name="matrix">The matrix to access.</param>
      /// <param name="row">The zero based row index to access.</param>
      public QRowIndexer(Matrix<double> matrix, int row)
      {
        this.matrix = matrix;
        this.row = row;
      }

      /// <summary>
      /// Returns the value of the row entry at the given column index.
      /// </summary>
      /// <param name="column">The one based column index to access.</param>
      /// <returns>The element's value.</returns>
      public double at(int column)
      {
        if (column < 1)
          throw new ArgumentOutOfRangeException("column");

        return matrix.At(row, column-1);
      }

      public void at(int column, double value)
      {
        if (column < 1)
          throw new ArgumentOutOfRangeException("column");

        matrix.At(row, column-1, value);
      }


      /// <summary>
      /// The indexer is one-based for both reading and writing.
      /// </summary>
      public double this[int column] { get { return at(column); } set { at(column, value); } }

      public int count { get { return matrix.ColumnCount; } }

      public vector clone()
      {
        // Row copies the data, so the returned vector is independent of the matrix.
        return new vector(matrix.Row(row));
      }

      public override string ToString()
      {
        StringBuilder result = new StringBuilder();
        string prefix = string.Empty;

        for (int column=0; column<matrix.ColumnCount; column++)
        {
          result.Append(prefix);
          result.Append(matrix.At(row, column));
          prefix = " ";
        }

        return result.ToString();
      }
    }

    /// <summary>
    /// Every GetEnumerator call returns the same enumerator instance rather than a fresh one.
    /// </summary>
    class SparseTableEnumerable<T> : IEnumerable<Tuple<int, int, T>> where T : struct, IEquatable<T>, IFormattable
    {
      Enumerator enumerator;

      public SparseTableEnumerable(IQTabularData data, Func<double, T> convert)
      {
        this.enumerator = new Enumerator(data, convert);
      }

      public IEnumerator<Tuple<int, int, T>> GetEnumerator()
      {
        return enumerator;
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return enumerator;
      }

      class Enumerator : IEnumerator<Tuple<int, int, T>>
      {
        private IDictionaryEnumerator rowEnumerator;
        private IDictionaryEnumerator columnEnumerator;
        private Tuple<int, int, T> current;
        private Func<double, T> convert;

        public Enumerator(IQTabularData data, Func<double, T> convert)
        {
          this.rowEnumerator = data.GetEnumerator();
          this.columnEnumerator = null;
          this.current = null;
          this.convert = convert;
        }

        public Tuple<int, int, T> Current
        {
          get
          {
            if (current == null)
              throw new InvalidOperationException();

            return current;
          }
        }

        /// <summary>
        /// Keys must be numbers. They are converted from one-based to zero-based, so a key of 3.0
        /// becomes index 2, and any fractional part is truncated.
        /// </summary>
        private void SetCurrent()
        {
          if (!(rowEnumerator.Key is double))
            throw new ArgumentException(CoreResources.RowIndexNotANumber);

          if (!(columnEnumerator.Key is double))
            throw new ArgumentException(CoreResources.ColumnIndexNotANumber);

          current = new Tuple<int, int, T>((int)(double)rowEnumerator.Key-1, (int)(double)columnEnumerator.Key-1, convert((double)columnEnumerator.Value));
        }

        public bool MoveNext()
        {
          current = null;

          // The enumerator advances within the current row first. Only when that row is exhausted
          // does it move to the next row table.
          if ((columnEnumerator == null)||!columnEnumerator.MoveNext())
          {
            while (rowEnumerator.MoveNext())
            {
              // Every row value must itself be a table of column entries.
              if (!(rowEnumerator.Value is IQTabularData rowTable))
                throw new ArgumentException(CoreResources.RowIsNotATable);

              columnEnumerator = rowTable.GetEnumerator();

              if (columnEnumerator.MoveNext())
              {
                SetCurrent();
                break;
              }
            }
          }
          else
            SetCurrent();

          // current stays null unless SetCurrent ran, which signals the end.
          return current != null;
        }

        /// <summary>
        /// Enumeration restarts at the first row, and the column enumerator is rebuilt on the next
        /// MoveNext.
        /// </summary>
        public void Reset()
        {
          rowEnumerator.Reset();
          columnEnumerator = null;
          current = null;
        }

        void IDisposable.Dispose()
        {
        }

        object IEnumerator.Current
        {
          get { return Current; }
        }
      }
    }
  }
}
