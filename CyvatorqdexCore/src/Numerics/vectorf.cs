using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using Cyvator.qdex.Core.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvator.qdex.Core.Numerics
{
	/// <summary>
	/// This class represents a vector of floating-point numbers.
	/// </summary>
	public class vectorf
	{
		private Vector<float> value;
		
		#region Construction
				
		/// <summary>
		/// Each element is min + range * NextDouble(), so values fall in [min, max) when min &lt;=
		/// max; with length 3, min 2 and max 6, a draw of 0.5 gives 4.
		/// </summary>
		private static vectorf randomInRange( int length, float min, float max, Random random )
		{
			var range = max - min;
			return new vectorf( Vector<float>.Build.Dense( length, i => ( float ) ( ( min ) + ( range * random.NextDouble() ) ) ) );
		}
		
		/// <summary>
		/// Constructor taking tabular data.
		/// </summary>
		/// 
		/// <param name="data">The tabular data containing values.</param>
		/// 
		public vectorf( IQTabularData data ) 
		{
			// Conversion of each cell to float is delegated to matrixf.convertToFloat, so the
			// element rules of tabular data follow that converter.
			value = vector.netDense<float>( data, matrixf.convertToFloat );
		}

		/// <summary>
		/// Constructor taking a length with an initializer.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// <param name="initializer">The initializer called at each index.</param>
		/// 
		public vectorf( int length, Func< int, float > initializer )
		{
			// The initializer receives one-based indices, so for length 3 it is called with 1, 2
			// and 3, matching at() and the indexer.
			value = Vector<float>.Build.Dense( length, i => initializer( i + 1 ) );
		}
		
		/// <summary>
		/// Constructor taking a length with an initial value.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// <param name="value">The value to fill.</param>
		/// 
		public vectorf( int length, float value )
		{
			this.value = Vector<float>.Build.Dense( length, value );
		}
		
		/// <summary>
		/// Constructor taking a length.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// 
		public vectorf( int length )
		{
			value = Vector<float>.Build.Dense( length );
		}
		
		/// <summary>
		/// Constructor taking a default implementation.
		/// </summary>
		/// 
		/// <param name="value">The value to initialize with.</param>
		/// 
		internal vectorf( Vector<float> value )
		{
			this.value = value;
		}

		/// <summary>
		/// Constructor taking a C# array.
		/// </summary>
		/// 
		/// <param name="value">The C# array.</param>
		/// 
		public vectorf( float[] value )
		{
			this.value = Vector<float>.Build.Dense( value );
		}

		/// <summary>
		/// Creates a dense vector of floating-point numbers instantiated with the given data.
		/// </summary>
		/// 
		/// <param name="data">The data that contain the values.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf dense( IQTabularData data )
		{
			return new vectorf( data );
		}
		
		/// <summary>
		/// Creates a dense vector of floating-point numbers instantiated with the given length and initializer.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// <param name="initializer">The initializer called at each index.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf dense( int length, Func< int, float > initializer )
		{
			return new vectorf( length, initializer );
		}
		
		/// <summary>
		/// Creates a dense vector of floating-point numbers instantiated with the given length and value.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// <param name="value">The value to fill.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf dense( int length, float value )
		{
			return new vectorf( length, value );
		}
		
		/// <summary>
		/// Creates a dense vector of floating-point numbers instantiated with the given length.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf dense( int length )
		{
			return new vectorf( length );
		}

		/// <summary>
		/// Creates a dense vector of floating-point numbers instantiated with the given length, minimum, and maximum values, using the given seed.
		/// The elements are uniformly distributed within the range.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// <param name="min">The minimum value of the distribution.</param>
		/// <param name="max">The maximum value of the distribution.</param>
		/// <param name="seed">The seed of the random number generator.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf random( int length, float min, float max, int seed )
		{
			return randomInRange( length, min, max, new Random( seed ) );
		}
		
		/// <summary>
		/// Creates a dense vector of floating-point numbers instantiated with the given length, minimum, and maximum values.
		/// The elements are uniformly distributed within the range.
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// <param name="min">The minimum value of the distribution.</param>
		/// <param name="max">The maximum value of the distribution.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf random( int length, float min, float max )
		{
			return randomInRange( length, min, max, new Random() );
		}
		
		/// <summary>
		/// Creates a dense vector of floating-point numbers instantiated with the given length.
		/// The elements are uniformly distributed [0,1).
		/// </summary>
		/// 
		/// <param name="length">The length of the vector.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf random( int length )
		{
			return randomInRange( length, 0.0f, 1.0f, new Random() );
		}
		
		/// <summary>
		/// Creates a vector within the specified values.
		/// </summary>
		/// 
		/// <param name="start">The start value.</param>
		/// <param name="step">The step size. If negative, then the end value refers to an infimum.</param>
		/// <param name="stop">The end value.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf linearRange( float start, float step, float stop )
		{
			// A zero step would divide by zero when computing the length, so it is rejected first.
			if( step == 0 ) {
				throw new ArgumentException( "Step size cannot be zero.", nameof( step ) );
			}
		
			// The length is floor((stop - start) / step), so stop itself is never included; start
			// 0, step 0.5, stop 2 gives 4 elements {0, 0.5, 1, 1.5}.
			return new vectorf( Vector<float>.Build.Dense( ( int ) Math.Floor( ( stop - start ) / step ), index => start + ( step * index ) ) );
		}

		/// <summary>
		/// Creates a vector with the given start and end values and the given length.
		/// </summary>
		/// 
		/// <param name="start">The start value.</param>
		/// <param name="stop">The end value.</param>
		/// <param name="length">The vector length. Must be positive.</param>
		/// 
		/// <returns>The instantiated vector.</returns>
		/// 
		public static vectorf linearSpaced( float start, float stop, int length )
		{
			// Zero passes this check and yields an empty vector; only negative lengths throw.
			if( length < 0 ) {
				throw new ArgumentException( "Length must be positive.", nameof( length ) );
			}
			
			// The step is (stop - start) / length, so stop is not reached; start 0, stop 1, length
			// 4 gives {0, 0.25, 0.5, 0.75}. With length 0 the step is infinite or NaN but no
			// element is built.
			float step = (stop - start) / length;
			return new vectorf( Vector<float>.Build.Dense( length, index => start + (step * index) ) );
		}
		
		#endregion
		
		#region Internal Representation
		
		/// <summary>
		/// Conversion from a qdex vector to a Math.NET vector
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to convert.</param>
		/// 
		/// <returns>The Math.NET vector.</returns>
		/// 
		public static implicit operator Vector<float>( vectorf lhs )
		{
			// Returns the wrapped Math.NET vector itself, so changes made through the result are
			// seen by this vectorf.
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
		public float this[ int index ] {
			get { return at( index ); }
			set { at( index, value ); }
		}
		
		#endregion
		
		#region Operation Overloads
		
		/// <summary>
		/// Equality operator.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand. Passed by reference.</param>
		/// <param name="rhs">The right-hand operand. Passed by reference.</param>
		/// 
		/// <returns>True if the operands are equal.</returns>
		/// 
		public static bool operator ==( vectorf lhs, vectorf rhs )
		{
			// Covers two nulls and the same instance before any member access.
			if( ReferenceEquals( lhs, rhs ) ) {
				return true;
			}
			
			// The object casts force reference comparison; using == on vectorf here would call
			// this operator again and recurse.
			if( ( object ) lhs == null || ( object ) rhs == null ) {
				return false;
			}
			
			// Equality is decided by the wrapped Math.NET vectors, so two distinct wrappers with
			// the same elements compare equal.
			return lhs.value.Equals( rhs.value );
		}
		
		/// <summary>
		/// Inequality operator.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand. Passed by reference.</param>
		/// <param name="rhs">The right-hand operand. Passed by reference.</param>
		/// 
		/// <returns>True if the operands are not equal.</returns>
		/// 
		public static bool operator !=( vectorf lhs, vectorf rhs )
		{
			return ! ( lhs == rhs );
		}
		
		/// <summary>
		/// Equals operator.
		/// </summary>
		/// 
		/// <param name="obj">The object to compare against.</param>
		/// 
		/// <returns>True if the object is equal.</returns>
		/// 
		public override bool Equals( object obj )
		{
			if( obj == null ) { // If the object is null, that means they are not equal.
				return false;
			} else if( ! ( obj is vectorf ) ) {
				return false;
			}
			
			// Routes through the == operator so Equals and == always agree.
			return this == obj as vectorf;
		}
		
		/// <summary>
		/// This hash is taken from the elements, matching equality by content, so equal vectors
		/// hash alike in dictionaries and sets, dense or sparse.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = value.Count;
			foreach( float element in value ) {
				hash = unchecked( hash * 31 + element.GetHashCode() );
			}
			return hash;
		}
		
		/// <summary>
		/// Addition.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the addition.</param>
		/// <param name="rhs">The right-hand operand to the addition.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator +( vectorf lhs, vectorf rhs )
		{
			return new vectorf( lhs.value + rhs.value );
		}
		
		/// <summary>
		/// Addition.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the addition.</param>
		/// <param name="rhs">The right-hand operand to the addition.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator +( vectorf lhs, float rhs )
		{
			return new vectorf( lhs.value + rhs );
		}
		
		/// <summary>
		/// Addition.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the addition.</param>
		/// <param name="rhs">The right-hand operand to the addition.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator +( float lhs, vectorf rhs )
		{
			return new vectorf( lhs + rhs.value );
		}

		/// <summary>
		/// Subtraction.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the subtraction.</param>
		/// <param name="rhs">The right-hand operand to the subtraction.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator -( vectorf lhs, vectorf rhs )
		{
			return new vectorf( lhs.value - rhs.value );
		}
		
		/// <summary>
		/// Subtraction.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the subtraction.</param>
		/// <param name="rhs">The right-hand operand to the subtraction.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator -( vectorf lhs, float rhs )
		{
			return new vectorf( lhs.value - rhs );
		}
		
		/// <summary>
		/// Subtraction.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the subtraction.</param>
		/// <param name="rhs">The right-hand operand to the subtraction.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator -( float lhs, vectorf rhs )
		{
			return new vectorf( lhs - rhs.value );
		}
		
		/// <summary>
		/// Unary negation.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the subtraction.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator -( vectorf lhs )
		{
			return new vectorf( -lhs.value );
		}
		
		/// <summary>
		/// Multiplication (i.e., dot product).
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the multiplication.</param>
		/// <param name="rhs">The right-hand operand to the multiplication.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static float operator *( vectorf lhs, vectorf rhs )
		{
			// Vector times vector is the dot product and returns a scalar, not an element-wise
			// product; use pmul for the latter.
			return lhs.value * rhs.value;
		}
		
		/// <summary>
		/// Multiplication.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the multiplication.</param>
		/// <param name="rhs">The right-hand operand to the multiplication.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator *( vectorf lhs, float rhs )
		{
			return new vectorf( lhs.value * rhs );
		}
		
		/// <summary>
		/// Multiplication.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the multiplication.</param>
		/// <param name="rhs">The right-hand operand to the multiplication.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator *( float lhs, vectorf rhs )
		{
			return new vectorf( lhs * rhs.value );
		}
		
		/// <summary>
		/// Division.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the division.</param>
		/// <param name="rhs">The right-hand operand to the division.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator /( vectorf lhs, float rhs )
		{
			return new vectorf( lhs.value / rhs );
		}
		
		/// <summary>
		/// Division.
		/// </summary>
		/// 
		/// <param name="lhs">The left-hand operand to the division.</param>
		/// <param name="rhs">The right-hand operand to the division.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public static vectorf operator /( float lhs, vectorf rhs )
		{
			return new vectorf( lhs / rhs.value );
		}

		#endregion

		#region Instance Methods
		
		/// <summary>
		/// Gets the number of rows.
		/// </summary>
		/// 
		/// <returns>The size.</returns>
		/// 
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
		public float at( int index )
		{
			// Only the lower bound is checked here; an index above count is left to Math.NET to
			// reject.
			if( index < 1 ) {
				throw new ArgumentOutOfRangeException( nameof( index ) );
			}
		
			// Indices are one-based at this boundary and converted to Math.NET's zero-based index.
			return value.At( index - 1 );
		}
		
		/// <summary>
		/// Sets the value at the given index.
		/// </summary>
		/// 
		/// <param name="index">The index starting with 1.</param>
		/// <param name="value">The new value.</param>
		/// 
		public void at( int index, float value )
		{
			if( index < 1 ) {
				throw new ArgumentOutOfRangeException( nameof( index ) );
			}
			
			this.value.At( index - 1, value );
		}
		
		/// <summary>
		/// Obtains the subvector of this vector starting at the specified index to the end.
		/// Indexing starts at 1.
		/// </summary>
		/// 
		/// <param name="index">The index to start the constructed subvector.</param>
		/// 
		/// <returns>The constructed subvector.</returns>
		/// 
		public vectorf subvector( int index )
		{
			if( index < 1 ) {
				throw new ArgumentOutOfRangeException( nameof( index ) );
			}

			// Converts to zero-based before the remaining length count - index is computed; index
			// 2 on a length-5 vector yields 4 elements.
			index--;
			return new vectorf( value.SubVector( index, count - index ) );
		}
		
		/// <summary>
		/// Obtains the subvector of this vector starting at the specified index with the given length.
		/// Indexing starts at 1.
		/// </summary>
		/// 
		/// <param name="index">The index to start the constructed subvector.</param>
		/// <param name="count">The length of the subvector.</param>
		/// 
		/// <returns>The constructed subvector.</returns>
		/// 
		public vectorf subvector( int index, int count )
		{
			if( index < 1 ) {
				throw new ArgumentOutOfRangeException( nameof( index ) );
			}
		
			return new vectorf( value.SubVector( index - 1, count ) );
		}

		/// <summary>
		/// Enumerates all values where the mask is true.
		/// </summary>
		/// 
		/// <param name="mask">The mask vector.</param>
		/// 
		/// <returns>The values.</returns>
		/// 
		private IEnumerable< float > GetMaskedElementsEnumerator( vectorf mask )
		{
			for( int i = 1; i <= count; ++i ) {
				// Any nonzero mask value selects the element, not only 1, so the 0/1 outputs of
				// less, greater and the like work directly as masks.
				if( mask.at( i ) != 0 ) {
					yield return at( i );
				}
			}
		}

		/// <summary>
		/// Obtains the subvector of this vector where the mask is true.
		/// </summary>
		/// 
		/// <param name="mask">The mask vector.</param>
		/// 
		/// <returns>The constructed subvector.</returns>
		/// 
		public vectorf subvector( vectorf mask )
		{
			// Mask and vector must have the same length because the enumerator walks both by the
			// same index.
			if( this.count != mask.count ) {
				throw new ArgumentException( string.Format( CoreResources.InvalidMaskVectorLength_Expected_Actual, mask.count, this.count ), nameof( mask ) );
			}
			
			return new vectorf( MathNet.Numerics.LinearAlgebra.Vector<float>.Build.DenseOfEnumerable( GetMaskedElementsEnumerator( mask ) ) );
		}
		
		/// <summary>
		/// Sets the subvector of this vector starting at the specified index.
		/// Indexing starts at 1.
		/// </summary>
		/// 
		/// <param name="index">The index to start the subvector.</param>
		/// <param name="count">The subvector count.</param>
		/// <param name="value">The contents of the subvector.</param>
		/// 
		public void subvector( int index, int count, vectorf value )
		{
			if( index < 1 ) {
				throw new ArgumentOutOfRangeException( nameof( index ) );
			}
		
			this.value.SetSubVector( index - 1, count, value );
		}

		/// <summary>
		/// Sets the subvector of this vector starting at the specified index.
		/// Indexing starts at 1.
		/// </summary>
		/// 
		/// <param name="index">The index to start the subvector.</param>
		/// <param name="value">The contents of the subvector.</param>
		/// 
		public void subvector( int index, vectorf value )
		{
			if( index < 1 ) {
				throw new ArgumentOutOfRangeException( nameof( index ) );
			}
		
			// The whole of the given vector is written, starting at the one-based index.
			this.value.SetSubVector( index - 1, value.count, value );
		}
		
		/// <summary>
		/// Creates a clone of this vector.
		/// </summary>
		/// 
		/// <returns>The clone.</returns>
		/// 
		public vectorf clone()
		{
			return new vectorf( value.Clone() );
		}
		
		/// <summary>
		/// Cycles the indices by the given shift.
		/// Positive values shift to the left and negative values shift to the right.
		/// 
		/// <example>
		/// <para>Consider the vector { 0, 1, 2, 3 }. Cycle by 1 yields { 1, 2, 3, 0 }. Cycle by 2 yields { 2, 3, 0, 1 }. All other integers can be represented therefrom.</para>
		/// <para>Similarly, the vector { 0, 1, 2, 3 } cycle by -1 yields { 3, 0, 1, 2 }.</para>
		/// </example>
		/// </summary>
		/// 
		/// <param name="shift">The target shift.</param>
		/// 
		/// <returns>The cycled vector.</returns>
		/// 
		public vectorf cycle( int shift = 1 )
		{
			// The % result keeps the sign of shift, so adding Count makes it non-negative before
			// the second %; for Count 4, shift -1 becomes 3 and element i takes source (i + 3) %
			// 4, giving {3, 0, 1, 2} from {0, 1, 2, 3}. An empty vector divides by zero here.
			shift = shift % value.Count + value.Count;
			return new vectorf(Vector<float>.Build.Dense( value.Count, i => value.At( ( i + shift ) % value.Count ) ) );
		}
		
		/// <summary>
		/// Rearranges this vector using the given permutation.
		/// </summary>
		/// 
		/// <param name="permutation">The permutation.</param>
		/// 
		/// <returns>The rearranged vector.</returns>
		/// 
		/// <exception cref="ArgumentException">Thrown when the permutation dimension differs.</exception>
		/// 
		public vectorf permute( QPermutation permutation )
		{
			if( permutation.dimension != value.Count ) {
				throw new ArgumentException( string.Format( CoreResources.InvalidColumnDimension_Expected_Actual, value.Count, permutation.dimension ) );
			}
			
			vectorf rv = new vectorf( value.Count );
			for( int i = 1; i <= value.Count; ++i ) {
				// Element i moves to position permutation[i], so the permutation gives target
				// positions, both one-based.
				rv.at( permutation[ i ], at( i ) );
			}
			
			return rv;
		}
		
		/// <summary>
		/// Converts this vector to a double-precision floating point version.
		/// </summary>
		/// 
		/// <returns>The converted vector.</returns>
		/// 
		public vector toDouble()
		{
			return new vector( MathNet.Numerics.LinearAlgebra.VectorExtensions.ToDouble( value ) );
		}

		/// <summary>
		/// Returns a string representation of this vector.
		/// </summary>
		/// 
		/// <returns>The string representation of this vector.</returns>
		/// 
		public override string ToString()
		{
			// Null format and provider select Math.NET's default formatting.
			return value.ToString( null, null );
		}
		
		/// <summary>
		/// Converts this vector to a C# array.
		/// </summary>
		/// 
		/// <returns>The C# array.</returns>
		/// 
		public float[] ToArray()
		{
			return value.ToArray();
		}

		/// <summary>
		/// Computes less-than relations element-wise with given vector.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison vector.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf less( vectorf rhs )
		{
			// Comparisons yield 1 for true and 0 for false. AllowSkip is used only where a pair of
			// zeros maps to 0 (0 < 0 is false); the inclusive comparisons use Include because 0 <=
			// 0 yields 1.
			return new vectorf( value.Map2( ( x, y ) => x < y ? 1.0f : 0.0f, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Computes less-than relations element-wise with given scalar.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison scalar.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf less( double rhs )
		{
			return new vectorf( value.Map( x => x < rhs ? 1.0f : 0.0f, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Computes less-than or equal relations element-wise with given vector.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison vector.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf lessOrEqual( vectorf rhs )
		{
			return new vectorf( value.Map2( ( x, y ) => x <= y ? 1.0f : 0.0f, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.Include ) );
		}
		
		/// <summary>
		/// Computes less-than or equal relations element-wise with given vector.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison scalar.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf lessOrEqual( double rhs )
		{
			return new vectorf( value.Map( x => x <= rhs ? 1.0f : 0.0f, MathNet.Numerics.LinearAlgebra.Zeros.Include ) );
		}
		
		/// <summary>
		/// Computes greater-than relations element-wise with given vector.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison vector.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf greater( vectorf rhs )
		{
			return new vectorf( value.Map2( ( x, y ) => x > y ? 1.0f : 0.0f, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Computes greater-than relations element-wise with given scalar.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison scalar.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf greater( double rhs )
		{
			return new vectorf( value.Map( x => x > rhs ? 1.0f : 0.0f, MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Computes greater-than or equal relations element-wise with given vector.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison vector.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf greaterOrEqual( vectorf rhs )
		{
			return new vectorf( value.Map2( ( x, y ) => x >= y ? 1.0f : 0.0f, rhs.value, MathNet.Numerics.LinearAlgebra.Zeros.Include ) );
		}
		
		/// <summary>
		/// Computes greater-than or equal relations element-wise with given scalar.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand comparison scalar.</param>
		/// 
		/// <returns>The result vector.</returns>
		/// 
		public vectorf greaterOrEqual( double rhs )
		{
			return new vectorf( value.Map( x => x >= rhs ? 1.0f : 0.0f, MathNet.Numerics.LinearAlgebra.Zeros.Include ) );
		}
		
		/// <summary>
		/// Obtains the point-wise sign of this vector.
		/// </summary>
		/// 
		/// <returns>-1 if element is negative; 0 if element is 0; 1 if element is positive.</returns>
		/// 
		public vectorf sign()
		{
			// Math.Sign of NaN throws, so a NaN element makes sign() fail.
			return new vectorf( value.Map( x => ( float ) Math.Sign( x ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Returns the absolute maximum element.
		/// </summary>
		/// 
		/// <returns>The absolute maximum element.</returns>
		/// 
		public float absmax()
		{
			return value.AbsoluteMaximum();
		}

		/// <summary>
		/// Returns the absolute minimum element.
		/// </summary>
		/// 
		/// <returns>The absolute minimum element.</returns>
		/// 
		public float absmin()
		{
			return value.AbsoluteMinimum();
		}
		
		/// <summary>
		/// Computes the point-wise adjacent (higher) whole number.
		/// </summary>
		/// 
		/// <returns>The point-wise adjacent whole number.</returns>
		/// 
		public vectorf ceiling()
		{
			return new vectorf( value.Map( v => ( float ) Math.Ceiling( v ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}

		/// <summary>
		/// Computes the dot product with the given vector
		/// </summary>
		/// 
		/// <param name="rhs">The right hand dot operand.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public float dot( vectorf rhs )
		{
			return value.DotProduct( rhs.value );
		}
		
		/// <summary>
		/// Computes the point-wise adjacent (lower) whole number.
		/// </summary>
		/// 
		/// <returns>The point-wise adjacent whole number.</returns>
		/// 
		public vectorf floor()
		{
			return new vectorf( value.Map( v => ( float )Math.Floor( v ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}

		/// <summary>
		/// Obtains the maximum element.
		/// </summary>
		/// 
		/// <returns>The maximum element.</returns>
		/// 
		public float max()
		{
			return value.Maximum();
		}
		
		/// <summary>
		/// Obtains the minimum element.
		/// </summary>
		/// 
		/// <returns>The minimum element.</returns>
		/// 
		public float min()
		{
			return value.Minimum();
		}
		
		/// <summary>
		/// Computes the p-Norm.
		/// 
		/// <para>For <b>p = Inf</b>, the result is max(abs(x)) where x is the vector.</para>
		/// <para>For any <b>p &gt; 0</b>, the result is sum(abs(x).^p) ^ 1/p where x is the vector.</para>
		/// </summary>
		/// 
		/// <param name="p">The type of norm.</param>
		/// 
		/// <returns>The norm of the vector. Zero if the vector is empty.</returns>
		/// 
		/// <exception cref="ArgumentOutOfRangeException">Thrown if p is out of range.</exception>
		/// 
		public double norm( double p )
		{
			return value.Norm( p );
		}

		/// <summary>
		/// Computes the infinity-Norm which is the maximum element of the absolute values.
		/// </summary>
		/// 
		/// <returns>The norm of the vector.</returns>
		/// 
		public double normInf()
		{
			return value.InfinityNorm();
		}
		
		/// <summary>
		/// Computes the one-Norm which is the sum of the absolute values.
		/// </summary>
		/// 
		/// <returns>The norm of the vector.</returns>
		/// 
		public double normL1()
		{
			return value.L1Norm();
		}
		
		/// <summary>
		/// Computes the two-Norm or length of the vector.
		/// </summary>
		/// 
		/// <returns>The norm of the vector.</returns>
		/// 
		public double normL2()
		{
			return value.L2Norm();
		}
		
		/// <summary>
		/// Calculates the outer product.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand multiplication operand.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public matrixf outerProduct( vectorf rhs )
		{
			return new matrixf( value.OuterProduct( rhs.value ) );
		}

		/// <summary>
		/// Computes a Hermitian point-wise division.
		/// </summary>
		/// 
		/// <param name="rhs">The right hand operand vector.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public vectorf pdiv( vectorf rhs )
		{
			return new vectorf( value.PointwiseDivide( rhs.value ) );
		}
		
		/// <summary>
		/// Computes the point-wise exponential e^x.
		/// </summary>
		/// 
		/// <returns>The point-wise exponential.</returns>
		/// 
		public vectorf pexp()
		{
			return new vectorf( value.PointwiseExp() );
		}
		
		/// <summary>
		/// Computes the point-wise natural logarithm.
		/// </summary>
		/// 
		/// <returns>The point-wise natural logarithm.</returns>
		/// 
		public vectorf plog()
		{
			return new vectorf( value.PointwiseLog() );
		}
		
		/// <summary>
		/// Computes the point-wise modulus.
		/// </summary>
		/// 
		/// <param name="rhs">The right-hand operand vector.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public vectorf pmod( vectorf rhs )
		{
			return new vectorf( value.PointwiseModulus( rhs.value ) );
		}
			
		/// <summary>
		/// Computes a Hermitian point-wise multiplication.
		/// </summary>
		/// 
		/// <param name="rhs">The right-hand operand vector.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public vectorf pmul( vectorf rhs )
		{
			return new vectorf( value.PointwiseMultiply( rhs.value ) );
		}
		
		/// <summary>
		/// Computes the point-wise power.
		/// </summary>
		/// 
		/// <param name="exponent">The exponent operand.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public vectorf ppow( float exponent )
		{
			return new vectorf( value.PointwisePower( exponent ) );
		}
		
		/// <summary>
		/// Computes the point-wise remainder.
		/// </summary>
		/// 
		/// <param name="rhs">The right-hand operand vector.</param>
		/// 
		/// <returns>The result.</returns>
		/// 
		public vectorf prem( vectorf rhs )
		{
			return new vectorf( value.PointwiseRemainder( rhs.value ) );
		}
		
		/// <summary>
		/// Computes the sine of each value.
		/// </summary>
		/// 
		/// <returns>The sine vector.</returns>
		/// 
		public vectorf psin()
		{
			// Functions with f(0) = 0 (sin, tan, sinh, tanh, asin, atan) may skip zeros; cos, cosh
			// and acos use Include because f(0) is nonzero.
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Sin( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Computes the cosine of each value.
		/// </summary>
		/// 
		/// <returns>The cosine vector.</returns>
		/// 
		public vectorf pcos()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Cos( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.Include ) );
		}
		
		/// <summary>
		/// Computes the tangent of each value.
		/// </summary>
		/// 
		/// <returns>The tangent vector.</returns>
		/// 
		public vectorf ptan()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Tan( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}

		/// <summary>
		/// Computes the hyperbolic sine of each value.
		/// </summary>
		/// 
		/// <returns>The hyperbolic sine vector.</returns>
		/// 
		public vectorf psinh()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Sinh( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}

		/// <summary>
		/// Computes the hyperbolic cosine of each value.
		/// </summary>
		/// 
		/// <returns>The hyperbolic cosine vector.</returns>
		/// 
		public vectorf pcosh()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Cosh( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.Include ) );
		}
		
		/// <summary>
		/// Computes the hyperbolic tangent of each value.
		/// </summary>
		/// 
		/// <returns>The hyperbolic tangent vector.</returns>
		/// 
		public vectorf ptanh()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Tanh( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Computes the arc sine of each value.
		/// </summary>
		/// 
		/// <returns>The arc sine vector.</returns>
		/// 
		public vectorf pasin()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Asin( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}
		
		/// <summary>
		/// Computes the arc cosine of each value.
		/// </summary>
		/// 
		/// <returns>The arc cosine vector.</returns>
		/// 
		public vectorf pacos()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Acos( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.Include ) );
		}
		
		/// <summary>
		/// Computes the arc tangent of each value.
		/// </summary>
		/// 
		/// <returns>The arc tangent vector.</returns>
		/// 
		public vectorf patan()
		{
			return new vectorf( this.value.Map( ( value ) => ( float ) Math.Atan( ( double ) value ), MathNet.Numerics.LinearAlgebra.Zeros.AllowSkip ) );
		}

		/// <summary>
		/// Sorts the vector with the given comparison function.
		/// </summary>
		/// 
		/// <param name="comparator">Function accepting x and y values, returning the comparative position.</param>
		/// 
		/// <returns>The sorted vector.</returns>
		/// 
		public vectorf sort( Func< float, float, int > comparator )
		{
			// Sorting works in place, so a clone is sorted to leave this vector unchanged.
			var rv = value.Clone();
			Sorting.Sort( rv, new FunctionComparer( comparator ) );
			return new vectorf( rv );
		}

		/// <summary>
		/// Adapts a comparison delegate to the IComparer that Sorting.Sort expects.
		/// </summary>
		private class FunctionComparer : IComparer< float >
		{
			private readonly Func< float, float, int > comparison;
			
			public FunctionComparer( Func< float, float, int > comparison )
			{
				this.comparison = comparison;
			}
			
			int IComparer< float >.Compare( float x, float y )
			{
				return comparison( x, y );
			}
		}

		/// <summary>
		/// Sorts the vector in ascending order.
		/// </summary>
		/// 
		/// <returns>The sorted vector.</returns>
		/// 
		public vectorf sort()
		{
			var rv = value.Clone();
			// A null comparer means the default ascending float order.
			Sorting.Sort( rv, null );
			return new vectorf( rv );
		}
		
		/// <summary>
		/// <inheritdoc cref="vectorf.sort()" />
		/// 
		/// <para>The vector will be sorted in descending order.</para>
		/// </summary>
		public vectorf sortDescending()
		{
			var rv = value.Clone();
			Sorting.Sort( rv, new DescendingComparer() );
			return new vectorf( rv );
		}
	
		private class DescendingComparer : IComparer< float >
		{
			int IComparer<float>.Compare( float x, float y )
			{
				// Negating CompareTo reverses the order; CompareTo returns only -1, 0 or 1 here,
				// so negation cannot overflow.
				return -x.CompareTo( y );
			}
		}
		
		#endregion
	}
}
