using System;
using System.Collections.Generic;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Cyvator.qdex.Core.Numerics
{
    /// <summary>
    /// This class represents a vector of double-precision floating-point numbers.
    /// </summary>
    public class vector
    {
        private Vector<double> value;

        /// <summary>
        /// Adapts a comparison delegate to the IComparer that Sorting.Sort expects.
        /// </summary>
        private class FunctionComparer : IComparer<double>
        {
            private readonly Func<double, double, int> comparison;

            public FunctionComparer(Func<double, double, int> comparison)
            {
                this.comparison = comparison;
            }

            int IComparer<double>.Compare(double x, double y)
            {
                return comparison(x, y);
            }
        }

        #region Construction

        /// <summary>
        /// Constructor taking tabular data.
        /// </summary>
        /// 
        /// <param name="data">The tabular data containing values.</param>
        /// 
        public vector(IQTabularData data)
        {
            value = netDense<double>(data, matrix.convertToDouble);
        }

        /// <summary>
        /// Constructor taking a length with an initializer.
        /// </summary>
        /// 
        /// <param name="length">The length of the vector.</param>
        /// <param name="initializer">The initializer called at each index.</param>
        /// 
        public vector(int length, Func<int, double> initializer)
        {
            // The initializer receives one-based indices, matching at() and the indexer.
            value = Vector<double>.Build.Dense(length, i => initializer(i + 1));
        }

        /// <summary>
        /// Constructor taking a length with an initial value.
        /// </summary>
        /// 
        /// <param name="length">The length of the vector.</param>
        /// <param name="value">The value to fill.</param>
        /// 
        public vector(int length, double value)
        {
            this.value = Vector<double>.Build.Dense(length, value);
        }

        /// <summary>
        /// Constructor taking a length; the elements are zero.
        /// </summary>
        /// 
        /// <param name="length">The length of the vector.</param>
        /// 
        public vector(int length)
        {
            value = Vector<double>.Build.Dense(length);
        }

        /// <summary>
        /// Constructor taking a default implementation.
        /// </summary>
        /// 
        /// <param name="value">The value to initialize with.</param>
        /// 
        internal vector(Vector<double> value)
        {
            this.value = value;
        }

        /// <summary>
        /// Constructor taking a C# array or the elements themselves, e.g. new vector(x, y, z).
        /// </summary>
        /// 
        /// <param name="value">The elements.</param>
        /// 
        public vector(params double[] value)
        {
            this.value = Vector<double>.Build.Dense(value);
        }

        /// <summary>
        /// Creates a dense vector from a table, converting each value with the given function.
        /// The table's values are read at the one-based keys 1 to its length.
        /// </summary>
        internal static Vector<T> netDense<T>(IQTabularData data, Func<double, T> convert) where T : struct, IEquatable<T>, IFormattable
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Each element is unboxed as double, as matrix.netDense does.
            return Vector<T>.Build.Dense(data.Length, i => convert((double)data[i + 1]));
        }

        #endregion

        #region Factory Functions

        /// <summary>
        /// Creates a dense vector instantiated with the given data.
        /// </summary>
        /// 
        /// <param name="data">The data that contain the values.</param>
        /// 
        /// <returns>The instantiated vector.</returns>
        /// 
        public static vector dense(IQTabularData data)
        {
            return new vector(data);
        }

        /// <summary>
        /// Creates a dense vector instantiated with the given length and initializer.
        /// </summary>
        /// 
        /// <param name="length">The length of the vector.</param>
        /// <param name="initializer">The initializer called at each index.</param>
        /// 
        /// <returns>The instantiated vector.</returns>
        /// 
        public static vector dense(int length, Func<int, double> initializer)
        {
            return new vector(length, initializer);
        }

        /// <summary>
        /// Creates a dense vector instantiated with the given length and value.
        /// </summary>
        /// 
        /// <param name="length">The length of the vector.</param>
        /// <param name="value">The value to fill.</param>
        /// 
        /// <returns>The instantiated vector.</returns>
        /// 
        public static vector dense(int length, double value)
        {
            return new vector(length, value);
        }

        /// <summary>
        /// Creates a dense vector of zeros with the given length.
        /// </summary>
        /// 
        /// <param name="length">The length of the vector.</param>
        /// 
        /// <returns>The instantiated vector.</returns>
        /// 
        public static vector dense(int length)
        {
            return new vector(length);
        }

        #endregion

        #region Internal Representation

        /// <summary>
        /// Conversion from a qdex vector to a Math.NET vector; the wrapped vector itself is
        /// returned, so changes made through the result are seen by this vector.
        /// </summary>
        public static implicit operator Vector<double>(vector lhs)
        {
            return lhs.value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Index-based accessor.
        /// </summary>
        /// 
        /// <param name="index">The index starting with 1.</param>
        /// 
        /// <returns>The value.</returns>
        /// 
        public double this[int index]
        {
            get { return at(index); }
            set { at(index, value); }
        }

        #endregion

        #region Operation Overloads

        /// <summary>
        /// Equality operator; vectors are equal when their elements are.
        /// </summary>
        public static bool operator ==(vector lhs, vector rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if (((object)lhs == null) || ((object)rhs == null))
            {
                return false;
            }

            return lhs.value.Equals(rhs.value);
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        public static bool operator !=(vector lhs, vector rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is vector))
            {
                return false;
            }

            return this == obj as vector;
        }

        /// <summary>
        /// The hash is taken from the elements, matching equality by content, dense or sparse.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = value.Count;
            foreach (double element in value)
            {
                hash = unchecked(hash * 31 + element.GetHashCode());
            }
            return hash;
        }

        public static vector operator +(vector lhs, vector rhs)
        {
            return new vector(lhs.value + rhs.value);
        }

        public static vector operator +(vector lhs, double rhs)
        {
            return new vector(lhs.value + rhs);
        }

        public static vector operator +(double lhs, vector rhs)
        {
            return new vector(lhs + rhs.value);
        }

        public static vector operator -(vector lhs, vector rhs)
        {
            return new vector(lhs.value - rhs.value);
        }

        public static vector operator -(vector lhs, double rhs)
        {
            return new vector(lhs.value - rhs);
        }

        public static vector operator -(double lhs, vector rhs)
        {
            return new vector(lhs - rhs.value);
        }

        public static vector operator -(vector lhs)
        {
            return new vector(-lhs.value);
        }

        /// <summary>
        /// Multiplication of two vectors is the dot product.
        /// </summary>
        public static double operator *(vector lhs, vector rhs)
        {
            return lhs.value * rhs.value;
        }

        public static vector operator *(vector lhs, double rhs)
        {
            return new vector(lhs.value * rhs);
        }

        public static vector operator *(double lhs, vector rhs)
        {
            return new vector(lhs * rhs.value);
        }

        public static vector operator /(vector lhs, double rhs)
        {
            return new vector(lhs.value / rhs);
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        public int count
        {
            get { return value.Count; }
        }

        /// <summary>
        /// Returns the value at the given index.
        /// </summary>
        /// 
        /// <param name="index">The index starting with 1.</param>
        /// 
        /// <returns>The value at the specified index.</returns>
        /// 
        public double at(int index)
        {
            // Only the lower bound is checked here; an index above count is left to Math.NET to
            // reject.
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));

            return value.At(index - 1);
        }

        /// <summary>
        /// Sets the value at the given index.
        /// </summary>
        /// 
        /// <param name="index">The index starting with 1.</param>
        /// <param name="value">The new value.</param>
        /// 
        public void at(int index, double value)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));

            this.value.At(index - 1, value);
        }

        /// <summary>
        /// Creates a clone of this vector.
        /// </summary>
        public vector clone()
        {
            return new vector(value.Clone());
        }

        /// <summary>
        /// Returns a string representation of this vector.
        /// </summary>
        public override string ToString()
        {
            return value.ToString(null, null);
        }

        /// <summary>
        /// Converts this vector to a C# array.
        /// </summary>
        public double[] ToArray()
        {
            return value.ToArray();
        }

        /// <summary>
        /// Sorts the vector with the given comparison function.
        /// </summary>
        /// 
        /// <param name="comparator">Function accepting x and y values, returning the comparative position.</param>
        /// 
        /// <returns>The sorted vector; this vector is left unchanged.</returns>
        /// 
        public vector sort(Func<double, double, int> comparator)
        {
            var rv = value.Clone();
            Sorting.Sort(rv, new FunctionComparer(comparator));
            return new vector(rv);
        }

        #endregion
    }
}
