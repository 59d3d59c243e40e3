/*
 * Wraps System.Numerics.Complex in an immutable value type with lowercase member names, so complex
 * and double values can be mixed freely in arithmetic. Nearly every operation hands the stored
 * value to a Complex static method and wraps the result in a new struct, so no instance is ever
 * changed after construction. ToString leaves out zero parts, while the IFormattable overload
 * always prints both parts in parentheses.
 */
using System;
using System.Numerics;
using MathNet.Numerics;
using System.Globalization;

namespace Cyvator.qdex.Core.Numerics
{
    public struct complex: IEquatable<complex>, IFormattable
    {
        /// <summary>
        /// The only stored state; default(complex) holds Complex zero, which is why the
        /// parameterless zero below is 0 + 0i.
        /// </summary>
        private Complex value;

        public complex(double real, double imaginary = 0) {
            this.value = new Complex(real, imaginary);
        }

        public complex(Complex arg) {
            this.value = arg;
        }

        /// <summary>
        /// Rebuilds the value from the real and imaginary parts of the source.
        /// </summary>
        public complex(complex arg)
        {
            this.value = new Complex(arg.real, arg.imag);
        }

        public static implicit operator Complex(complex arg) => arg.value;

        /// <summary>
        /// Lets a double appear wherever a complex is expected, as a value with a zero imaginary
        /// part, so 2.0 becomes 2 + 0i.
        /// </summary>
        public static implicit operator complex(double arg) => new complex(arg, 0);
        
        public static complex operator +(complex lhs, double rhs) => new complex(lhs.real + rhs, lhs.imag);
        public static complex operator +(double lhs, complex rhs) => new complex(lhs + rhs.real, rhs.imag);
        public static complex operator +(complex lhs, complex rhs) => new complex(lhs.value + rhs.value);

        public static complex operator -(complex lhs, double rhs) => new complex(lhs.real - rhs, lhs.imag);
        /// <summary>
        /// Subtracting from a real number negates the imaginary part: 5 - (1 + 2i) gives 4 - 2i.
        /// </summary>
        public static complex operator -(double lhs, complex rhs) => new complex(lhs -  rhs.real, -rhs.imag);
        public static complex operator -(complex lhs, complex rhs) => new complex(lhs.value - rhs.value);

        public static complex operator *(complex lhs, double rhs) => new complex(lhs.real * rhs, lhs.imag * rhs);
        public static complex operator *(double lhs, complex rhs) => new complex(lhs * rhs.real, lhs * rhs.imag);
        public static complex operator *(complex lhs, complex rhs) => new complex(lhs.value * rhs.value);

        public static complex operator /(complex lhs, double rhs) => new complex(lhs.real / rhs, lhs.imag / rhs);
        /// <summary>
        /// Works out a / (c + di) as a(c - di) / (c² + d²) without first turning a into a complex;
        /// MagnitudeSquared is the MathNet.Numerics extension on Complex. For example, 2 / (1 + 1i)
        /// has c² + d² = 2 and gives 1 - 1i. A zero divisor follows double rules and yields
        /// infinities or NaN rather than throwing.
        /// </summary>
        public static complex operator /(double lhs, complex rhs) {
            var magnitudeSquared = rhs.value.MagnitudeSquared();
            return new complex(lhs * rhs.real / magnitudeSquared, -lhs * rhs.imag / magnitudeSquared);
        }
        public static complex operator /(complex lhs, complex rhs) => new complex(lhs.value / rhs.value);

        /// <summary>
        /// Compares both parts exactly, so values that differ only by rounding are unequal, and a
        /// value with a NaN part never equals itself.
        /// </summary>
        public bool Equals(complex other) => this.real == other.real && this.imag == other.imag;

        public static complex polar(double magnitude, double phase) => new complex(Complex.FromPolarCoordinates(magnitude, phase));

        public double real
        {
            get { return this.value.Real; }
        }

        public double imag
        {
            get { return this.value.Imaginary; }
        }

        public double magnitude
        {
            get { return this.value.Magnitude; }
        }

        public double phase
        {
            get { return this.value.Phase; }
        }

        /// <summary>
        /// Gives the same number as the magnitude property.
        /// </summary>
        public double abs() => Complex.Abs(this.value);
        public complex conjugate() => new complex(Complex.Conjugate(this.value));
        public complex reciprocal() => new complex(Complex.Reciprocal(this.value));
        public complex exp() => new complex(Complex.Exp(this.value));
        public complex log() => new complex(Complex.Log(this.value));
        public complex pow(double power)  => new complex(Complex.Pow(this.value, power));
        public complex pow(complex power) => new complex(Complex.Pow(this.value, power.value));

        public complex sqrt() => new complex(Complex.Sqrt(this.value));
        public complex sin()  => new complex(Complex.Sin(this.value));
        public complex cos()  => new complex(Complex.Cos(this.value));
        public complex tan()  => new complex(Complex.Tan(this.value));
        public complex asin() => new complex(Complex.Asin(this.value));
        public complex acos() => new complex(Complex.Acos(this.value));
        public complex atan() => new complex(Complex.Atan(this.value));
        public complex sinh() => new complex(Complex.Sinh(this.value));
        public complex cosh() => new complex(Complex.Cosh(this.value));
        public complex tanh() => new complex(Complex.Tanh(this.value));
        /// <summary>
        /// Uses the identity asinh(z) = -i·asin(i·z), built from the circular inverse.
        /// </summary>
        public complex asinh() => new complex(-Complex.ImaginaryOne * Complex.Asin(Complex.ImaginaryOne * this.value));
        /// <summary>
        /// Expresses acosh through Complex.Acos and two square roots, sqrt(z - 1)·acos(z) / sqrt(1
        /// - z).
        /// </summary>
        public complex acosh() => new complex(Complex.Sqrt(this.value - 1) * Complex.Acos(this.value) / Complex.Sqrt(1 - this.value));
        /// <summary>
        /// Uses the identity atanh(z) = -i·atan(i·z).
        /// </summary>
        public complex atanh() => new complex(-Complex.ImaginaryOne * Complex.Atan(Complex.ImaginaryOne * this.value));

        public static readonly complex i = new complex(Complex.ImaginaryOne);
        public static readonly complex zero = new complex();
        public static readonly complex one = new complex(1.0, 0.0);

        /// <summary>
        /// Drops whichever part is zero and moves the sign of a negative imaginary part into the
        /// separator: (3, -4) gives "(3 - 4i)", (3, 0) gives "3", (0, 2) gives "2i", and (0, 0)
        /// gives "0". Since -0.0 == 0.0, a negative zero is treated as zero here.
        /// </summary>
        internal static string ComplexToString(System.Numerics.Complex value) {
            var r = value.Real;
            var i = value.Imaginary;
            if( r != 0.0 ) {
                if( i < 0.0) {
                    return String.Format("({0} - {1}i)", r, -i);
                }
                else if( i == 0.0) {
                    return String.Format("{0}", r);
                }
                else {
                    return String.Format("({0} + {1}i)", r, i);
                }
            }
            else if( i != 0.0) {
                return String.Format("{0}i", i);
            }
            else {
                return "0";
            }
        }

        public override string ToString() => ComplexToString(this.value);

        public string ToString(string format, IFormatProvider formatProvider) {
            // Ensure there is a well-defined format string
            if (string.IsNullOrEmpty(format)) format = "G";
            // Falls back to the general "G" format and the current culture, so a null format or
            // provider still produces output.
            if (formatProvider == null) formatProvider = CultureInfo.CurrentCulture;

            // Merge the sign with its parameter
            string imagSign = " + ";
            double imag = this.imag;
            // Only the imaginary sign is folded into the separator: (1, -2) prints as "(1 - 2i)".
            // The real part keeps its own sign, and zero parts are still printed, so zero prints
            // as "(0 + 0i)".
            if (imag < 0)
            {
                imagSign = " - ";
                imag = -imag;
            }

            return "(" + real.ToString(format, formatProvider) + imagSign + imag.ToString(format, formatProvider) + "i)";
        }
    }
}
