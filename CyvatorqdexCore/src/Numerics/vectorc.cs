/*
 * Represents a vector of complex numbers by wrapping a MathNet.Numerics Vector<Complex> and
 * turning every public 1-based index into the library's 0-based position. Constructors and the
 * dense and random factories build the wrapped vector from tabular data, initializer functions,
 * constants, separate real and imaginary parts or raw arrays. Arithmetic operators and most
 * methods leave their operands untouched and return new vectorc or complex results computed by the
 * library. The indexer, the at setters and the subvector setters write into the wrapped storage in
 * place. Sorting uses nested comparers that order elements by magnitude or by a comparison the
 * caller supplies.
 */
using System;
using Complex = System.Numerics.Complex;
using System.Collections.Generic;
using System.Text;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.IntegralTransforms;
using Cyvator.qdex.Core.Scripting;
namespace Cyvator.qdex.Core.Numerics
{
    public class vectorc
    {
        /// <summary>
        /// Wrapped library vector, indexed from 0. Every public index is 1-based and is shifted
        /// down by one before it reaches this field. The implicit conversion hands out this same
        /// instance, so writes made through it change this vectorc.
        /// </summary>
        private Vector<Complex> value;
        /// <summary>
        /// Orders elements by magnitude only, so 1, -1 and i all compare equal; phase plays no
        /// part.
        /// </summary>
        private class AscendingComparer : IComparer<Complex>
        {
            int IComparer<Complex>.Compare(Complex x, Complex y)
            {
                return x.Magnitude.CompareTo(y.Magnitude);
            }
        }
        /// <summary>
        /// Negating the result turns ascending magnitude order into descending order; equal
        /// magnitudes still compare as 0.
        /// </summary>
        private class DescendingComparer : IComparer<Complex>
        {
            int IComparer<Complex>.Compare(Complex x, Complex y)
            {
                return -x.Magnitude.CompareTo(y.Magnitude);
            }
        }
        /// <summary>
        /// Adapts a comparison over complex values to the IComparer&lt;Complex&gt; that the library
        /// sort needs, wrapping each raw element in a new complex before every call.
        /// </summary>
        private class FunctionComparer : IComparer<Complex>
        {
            private readonly Func<complex, complex, int> comparison;

            public FunctionComparer(Func<complex, complex, int> comparison)
            {
                this.comparison = comparison;
            }

            int IComparer<Complex>.Compare(Complex x, Complex y)
            {
                return comparison(new complex(x), new complex(y));
            }
        }
#region Initialization
        /// <summary>
        /// Draws the real part and then the imaginary part of each element independently as min +
        /// range * NextDouble(), so both fall in [min, max). For min -1 and max 1, a draw of 0.25
        /// gives -1 + 2 * 0.25 = -0.5. All elements draw from the one Random, so a seeded generator
        /// reproduces the whole vector.
        /// </summary>
        private static vectorc randomInRange(int length, double min, double max, Random random)
        {
            double range = max - min;
            return new vectorc(
                Vector<Complex>.Build.Dense(length, i => new Complex(min + range * random.NextDouble(), min + range * random.NextDouble())));
        }
        public vectorc(IQTabularData data)
        {
            // Element i is read from data[i + 1] and converted by matrixc.convertToComplex; see
            // netDense.
            value = netDense<Complex>(data, matrixc.convertToComplex);
        }

        public vectorc(int length, Func<int, complex> initializer)
        {
            // The initializer receives 1-based positions: for length 3 it is called with 1, 2 and
            // 3, and each result is cast to Complex.
            value = Vector<Complex>.Build.Dense(
                length,
                i => (Complex)initializer(i + 1));
        }
        public vectorc(int length, double value)
        {
            // Every element gets the given real value with a zero imaginary part.
            this.value = Vector<Complex>.Build.Dense(length, new Complex(value, 0.0));
        }
        public vectorc(int length, complex value)
        {
            this.value = Vector<Complex>.Build.Dense(length, (Complex)value);
        }
        public vectorc(int length)
        {
            value = Vector<Complex>.Build.Dense(length);
        }
        public vectorc(vector real, vector imaginary)
        {
            // Lengths are checked before anything is built, and the exception names the imaginary
            // argument.
            if (real.count != imaginary.count)
                throw new ArgumentException(
                    string.Format(
                        CoreResources.MismatchedVectorLengths_Name1_Length1_Name2_Length2,
                        "real",
                        real.count,
                        "imaginary",
                        imaginary.count), "imaginary");

            // Converted once to library vectors so that the element initializer can read them with
            // At by 0-based position.
            Vector<double> realValue = real;
            Vector<double> imagValue = imaginary;
            value = Vector<Complex>.Build.Dense(
                real.count,
                i => new Complex(realValue.At(i), 
                                 imagValue.At(i)));
        }
        internal vectorc(Vector<Complex> value)
        {
            // Stores the given library vector itself, so the caller and this vectorc share its
            // storage.
            this.value = value;
        }
        public vectorc(Complex[] value)
        {
            this.value = Vector<Complex>.Build.Dense(value);
        }
#endregion
        /// <summary>
        /// Builds a dense vector whose length is data.Length. It reads data at 1-based positions 1
        /// through Length and passes each object through convert. A null data argument is rejected
        /// before any access.
        /// </summary>
        internal static Vector<T> netDense<T>(IQTabularData data, Func<object, T> convert) where T: struct, IEquatable<T>, IFormattable
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            int numCols = data.Length;
            return Vector<T>.Build.Dense(
                numCols,
                i => convert(data[i + 1]));
        }

#region Factory Functions
        public static vectorc dense(IQTabularData data)
        {
            return new vectorc(data);
        }
        public static vectorc dense(int length, Func<int, complex> initializer)
        {
            return new vectorc(length, initializer);
        }
        public static vectorc dense(int length, complex value)
        {
            return new vectorc(length, value);
        }
        public static vectorc dense(int length, double value)
        {
            return new vectorc(length, value);
        }
        public static vectorc dense(int length)
        {
            return new vectorc(length);
        }
        public static vectorc dense(vector real, vector imaginary)
        {
            return new vectorc(real,imaginary);
        }

        /// <summary>
        /// The same seed yields the same vector, because randomInRange draws every value from the
        /// one seeded generator.
        /// </summary>
        public static vectorc random(int length, double min, double max, int seed)
        {
            return randomInRange(length,min,max,new System.Random(seed));
        }
        public static vectorc random(int length, double min, double max)
        {
            return randomInRange(length,min,max,new System.Random());
        }
        public static vectorc random(int length)
        {
            // Unlike the ranged overloads, this one takes its values from the library's random
            // builder rather than from [min, max).
            return new vectorc(Vector<Complex>.Build.Random(length));
        }
#endregion
#region Value Operators
        public static implicit operator Vector<Complex>(vectorc lhs)
        {
            return lhs.value;
        }
        /// <summary>
        /// Untyped 1-based access. Reads return a complex through at. Writes accept any object that
        /// matrixc.convertToComplex can turn into a Complex. Only the lower bound is checked here.
        /// </summary>
        public object this[int index]
        {
            get { return at(index); }
            set
            {
                if (index < 1)
                    throw new ArgumentOutOfRangeException(nameof(index));
                this.value.At(index - 1, matrixc.convertToComplex(value));
            }
        }
#endregion
#region Object Overrides
        /// <summary>
        /// Two distinct instances are equal when the library reports their wrapped vectors equal,
        /// which compares element values rather than references.
        /// </summary>
        public static bool operator ==(vectorc lhs, vectorc rhs)
        {
            // If both are null, or both are same instance, return true. 
            if (Object.ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)lhs == null) || ((object)rhs == null))
            {
                return false;
            }
            return lhs.value.Equals(rhs.value);
        }
        public static bool operator !=(vectorc lhs, vectorc rhs)
        {
            return !(lhs == rhs);
        }
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null || !(obj is vectorc))
            {
                return false;
            }
            // Delegates to the operator so that both equality paths give the same answer.
            return (this == (obj as vectorc));
        }
        public override int GetHashCode()
        {
            // Taken from the elements, matching equality by value, dense or sparse.
            int hash = value.Count;
            foreach (Complex element in value)
            {
                hash = unchecked(hash * 31 + element.GetHashCode());
            }
            return hash;
        }
#endregion
#region Arithmetic operators
        /// <summary>
        /// Element-wise sum built by the library; neither operand is modified.
        /// </summary>
        public static vectorc operator +(vectorc lhs, vectorc rhs)
        {
            return new vectorc(lhs.value + rhs.value);
        }
        public static vectorc operator +(vectorc lhs, double rhs)
        {
            // The double becomes a Complex with a zero imaginary part and is then added to every
            // element.
            return new vectorc(lhs.value + (Complex)rhs);
        }
        public static vectorc operator +(vectorc lhs, complex rhs)
        {
            return new vectorc(lhs.value + (Complex)rhs);
        }
        public static vectorc operator +(double lhs, vectorc rhs)
        {
            return new vectorc((Complex)lhs + rhs.value);
        }
        public static vectorc operator +(complex lhs, vectorc rhs)
        {
            return new vectorc((Complex)lhs + rhs.value);
        }
        
        public static vectorc operator -(vectorc lhs, vectorc rhs)
        {
            return new vectorc(lhs.value - rhs.value);
        }
        public static vectorc operator -(vectorc lhs, double rhs)
        {
            return new vectorc(lhs.value - (Complex)rhs);
        }
        public static vectorc operator -(vectorc lhs, complex rhs)
        {
            return new vectorc(lhs.value - (Complex)rhs);
        }
        public static vectorc operator -(double lhs, vectorc rhs)
        {
            // Subtracts each element from the scalar: 5 - [1, 2] gives [4, 3].
            return new vectorc((Complex)lhs - rhs.value);
        }
        public static vectorc operator -(complex lhs, vectorc rhs)
        {
            return new vectorc((Complex)lhs - rhs.value);
        }
        public static vectorc operator -(vectorc lhs)
        {
            return new vectorc(-lhs.value);
        }
        
        /// <summary>
        /// Multiplying two vectors yields a scalar, the library dot product, which is the same
        /// value dot returns.
        /// </summary>
        public static complex operator *(vectorc lhs, vectorc rhs)
        {
            return new complex(lhs.value * rhs.value);
        }
        public static vectorc operator *(vectorc lhs, double rhs)
        {
            return new vectorc(lhs.value * (Complex)rhs);
        }
        public static vectorc operator *(vectorc lhs, complex rhs)
        {
            return new vectorc(lhs.value * (Complex)rhs);
        }
        public static vectorc operator *(double lhs, vectorc rhs)
        {
            return new vectorc((Complex)lhs * rhs.value);
        }
        public static vectorc operator *(complex lhs, vectorc rhs)
        {
            return new vectorc((Complex)lhs * rhs.value);
        }
        
        public static vectorc operator /(vectorc lhs, double rhs)
        {
            return new vectorc(lhs.value / (Complex)rhs);
        }
        public static vectorc operator /(vectorc lhs, complex rhs)
        {
            return new vectorc(lhs.value / (Complex)rhs);
        }
        public static vectorc operator /(double lhs, vectorc rhs)
        {
            // Divides the scalar by each element: 1 / [2, 4] gives [0.5, 0.25].
            return new vectorc((Complex)lhs / rhs.value);
        }
        public static vectorc operator /(complex lhs, vectorc rhs)
        {
            return new vectorc((Complex)lhs / rhs.value);
        }
#endregion
#region methods
        public int count => value.Count;
        /// <summary>
        /// Shifts the 1-based index down by one, so index 1 reads the first element. Only indexes
        /// below 1 are rejected here.
        /// </summary>
        public complex at(int index)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            return new complex(value.At(index - 1));
        }
        public void at(int index, complex value)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            this.value.At(index - 1, (Complex)value);
        }
        /// <summary>
        /// Stores the double as a Complex with a zero imaginary part.
        /// </summary>
        public void at(int index, double value)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            this.value.At(index - 1, new Complex(value, 0.0));
        }

        /// <summary>
        /// Returns every element from the 1-based index to the end. For 5 elements and index 3, the
        /// start becomes 2 and the length 5 - 2 = 3, giving elements 3, 4 and 5.
        /// </summary>
        public vectorc subvector(int index)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            index--;
            return new vectorc(value.SubVector(index,count-index));
        }

        /// <summary>
        /// Here count is the parameter, the number of elements copied from the 1-based index, not
        /// this vector's length.
        /// </summary>
        public vectorc subvector(int index, int count)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            return new vectorc(value.SubVector(index - 1, count));
        }

        /// <summary>
        /// Walks positions 1 through count and yields the element wherever the mask entry is
        /// non-zero, keeping the original order.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Complex> GetMaskedElementsEnumerator(vector mask)
        {
            for (int i = 1; i <= this.count; i++ )
                if (mask.at(i) != 0)
                    yield return (Complex)at(i);
        }

        /// <summary>
        /// Keeps the elements whose mask entry is non-zero: mask [1, 0, 2] on [a, b, c] gives [a,
        /// c]. The mask must be exactly as long as this vector.
        /// </summary>
        public vectorc subvector(vector mask)
        {
            if (this.count != mask.count)
                throw new ArgumentException(
                    string.Format(
                        CoreResources.InvalidMaskVectorLength_Expected_Actual,
                        mask.count, 
                        this.count),
                    nameof(mask));
            return new vectorc(Vector<Complex>.Build.DenseOfEnumerable(GetMaskedElementsEnumerator(mask)));
        }

        /// <summary>
        /// Copies count elements of value into this vector from the 1-based index onward, changing
        /// this vector in place.
        /// </summary>
        public void subvector(int index, int count, vectorc value)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            this.value.SetSubVector(index - 1, count, value);
        }

        /// <summary>
        /// Writes all of value into this vector from the 1-based index onward, changing it in
        /// place.
        /// </summary>
        public void subvector(int index, vectorc value)
        {
            if (index < 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            this.value.SetSubVector(index - 1,value.count, value);
        }

        /// <summary>
        /// The copy owns separate storage, so later writes to either vector leave the other
        /// unchanged.
        /// </summary>
        public vectorc clone()
        {
            return new vectorc(value.Clone());
        }
        public vectorc cycle(int shift = 1)
        {
            // Adding Count after % keeps the shift non-negative, because C# % takes the sign of
            // the dividend. For 5 elements and shift -1, -1 % 5 + 5 = 4, so [a, b, c, d, e]
            // becomes [e, a, b, c, d].
            shift = shift % value.Count + value.Count;
            // Element i reads position (i + shift) % Count. With shift 2, the stored shift is 7,
            // so position 0 reads element 2 and the result is [c, d, e, a, b].
            return new vectorc(Vector<Complex>.Build.Dense(value.Count,i=>value.At((i+shift)%value.Count)));
        }
        public vectorc permute(QPermutation permutation)
        {
            // The permutation must cover exactly as many positions as this vector has elements.
            if(permutation.dimension != value.Count)
            {
                throw new ArgumentException(string.Format(CoreResources.InvalidColumnDimension_Expected_Actual,value.Count,permutation.dimension));
            }
            vectorc result = new vectorc(value.Count);
            for (int column = 1; column <= value.Count; column++)
            {
                // The element at 1-based position column is written to position
                // permutation[column]. A permutation that sends 1 to 3 therefore moves the first
                // element to third place.
                result.at(permutation[column], at(column));
            };
            return result;
        }


        /// <summary>
        /// Elements are joined with single spaces and no trailing separator. An empty vector gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            string separator = string.Empty;
            for (int i = 0; i < count; i++)
            {
                sb.Append(separator);
                sb.Append(complex.ComplexToString(value.At(i)));
                separator = " ";
            }
            return sb.ToString();
        }

        internal Complex[] ToArray()
        {
            return value.ToArray();
        }
        /// <summary>
        /// Returns the real parts and passes the imaginary parts out, both as new real vectors of
        /// the same length.
        /// </summary>
        public vector toCartesian(out vector imaginary)
        {
            imaginary = new vector(value.Map(v => v.Imaginary));
            return new vector(value.Map(v => v.Real));
        }
        /// <summary>
        /// Returns the magnitudes and passes the phases out, as Complex.Phase reports them in
        /// radians.
        /// </summary>
        public vector toPolar(out vector phase)
        {
            phase = new vector(value.Map(v => v.Phase));
            return new vector(value.Map(v => v.Magnitude));
        }
        public complex absmax()
        {
            return new complex(value.AbsoluteMaximum());
        }
        public complex absmin()
        {
            return new complex(value.AbsoluteMinimum());
        }
        /// <summary>
        /// Rounds the real and imaginary parts separately: 1.2 - 0.5i becomes 2 + 0i.
        /// </summary>
        public vectorc ceiling()
        {
            return new vectorc(value.Map(v => new Complex(Math.Ceiling(v.Real), Math.Ceiling(v.Imaginary))));
        }
        public complex dot( vectorc rhs )
        {
            return new complex(value.DotProduct(rhs.value));
        }
        /// <summary>
        /// Fourier.Forward transforms an array in place, so the elements are first copied out to an
        /// array and this vector stays unchanged.
        /// </summary>
        public vectorc fft(FourierOptions options = FourierOptions.AsymmetricScaling)
        {
            var array = value.ToArray();
            Fourier.Forward(array, options);
            return new vectorc(array);
        }
        /// <summary>
        /// Uses the same copy-then-transform pattern as fft. With the default options on both
        /// sides, ifft(fft(x)) gives x back up to rounding.
        /// </summary>
        public vectorc ifft(FourierOptions options = FourierOptions.AsymmetricScaling)
        {
            var array = value.ToArray();
            Fourier.Inverse(array, options);
            return new vectorc(array);
        }
        public vectorc floor()
        {
            return new vectorc(value.Map(v => new Complex(Math.Floor(v.Real), Math.Floor(v.Imaginary))));
        }
        public complex max()
        {
            return new complex(value.Maximum());
        }
        public complex min()
        {
            return new complex(value.Minimum());
        }
        public double norm(double p)
        {
            return value.Norm(p);
        }
        public double normInf()
        {
            return value.InfinityNorm();
        }
        public double normL1()
        {
            return value.L1Norm();
        }
        public double normL2()
        {
            return value.L2Norm();
        }
        /// <summary>
        /// The resulting matrix has this vector's length as its row count and rhs's length as its
        /// column count.
        /// </summary>
        public matrixc outerProduct(vectorc rhs)
        {
            return new matrixc(value.OuterProduct(rhs.value));
        }
        public vectorc pdiv(vectorc rhs)
        {
            return new vectorc(value.PointwiseDivide(rhs.value));
        }
        public vectorc pexp()
        {
            return new vectorc(value.PointwiseExp());
        }
        public vectorc plog()
        {
            return new vectorc(value.PointwiseLog());
        }
        public vectorc pmod(vectorc rhs)
        {
            return new vectorc(value.PointwiseModulus(rhs.value));
        }
        public vectorc pmul(vectorc rhs)
        {
            return new vectorc(value.PointwiseMultiply(rhs.value));
        }
        public vectorc ppow(double exponent)
        {
            return new vectorc(value.PointwisePower(exponent));
        }
        public vectorc prem(vectorc rhs)
        {
            return new vectorc(value.PointwiseRemainder(rhs.value));
        }
        public vectorc psin()
        {
            // Zeros.AllowSkip lets the library leave zero entries untouched, which is correct
            // because sin(0) = 0. Tan, asin, atan, sinh and tanh below share that property and use
            // the same option.
            return new vectorc(value.Map(v=>Complex.Sin(v),Zeros.AllowSkip));
        }
        public vectorc pcos()
        {
            // Zeros.Include is needed because cos(0) = 1, so zero entries must be mapped as well.
            // Acos, at π/2 for zero, and cosh, at 1 for zero, follow the same rule.
            return new vectorc(value.Map(v => Complex.Cos(v), Zeros.Include));
        }
        public vectorc ptan()
        {
            return new vectorc(value.Map(v => Complex.Tan(v), Zeros.AllowSkip));
        }
        public vectorc pasin()
        {
            return new vectorc(value.Map(v => Complex.Asin(v), Zeros.AllowSkip));
        }
        public vectorc pacos()
        {
            return new vectorc(value.Map(v => Complex.Acos(v), Zeros.Include));
        }
        public vectorc patan()
        {
            return new vectorc(value.Map(v => Complex.Atan(v), Zeros.AllowSkip));
        }
        public vectorc psinh()
        {
            return new vectorc(value.Map(v => Complex.Sinh(v), Zeros.AllowSkip));
        }
        public vectorc pcosh()
        {
            return new vectorc(value.Map(v => Complex.Cosh(v), Zeros.Include));
        }
        public vectorc ptanh()
        {
            return new vectorc(value.Map(v => Complex.Tanh(v), Zeros.AllowSkip));
        }
        /// <summary>
        /// Sorts a clone so that this vector keeps its order. The comparator receives complex
        /// values and returns a negative, zero or positive result, as any IComparer does.
        /// </summary>
        public vectorc sort(Func<complex,complex,int> comparator)
        {
            Vector<Complex> result = value.Clone();
            Sorting.Sort(result, new FunctionComparer(comparator));
            return new vectorc(result);
        }
        /// <summary>
        /// Sorts a clone by ascending magnitude; elements of equal magnitude compare equal whatever
        /// their phase.
        /// </summary>
        public vectorc sort()
        {
            Vector<Complex> result = value.Clone();
            Sorting.Sort(result, new AscendingComparer());
            return new vectorc(result);
        }
        /// <summary>
        /// Sorts a clone from largest to smallest magnitude, leaving this vector unchanged.
        /// </summary>
        public vectorc sortDescending()
        {
            Vector<Complex> result = value.Clone();
            Sorting.Sort(result, new DescendingComparer());
            return new vectorc(result);
        }
#endregion
    }
}
