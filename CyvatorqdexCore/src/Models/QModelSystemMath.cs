/*
 * Applies one elementwise math operation, picked at construction, to its input signal and writes
 * the result to a single output port. The constructor stores the operation as either a unary or a
 * binary delegate, and the number of input ports comes from GetNumInputsForOperation;
 * EvaluateOutputs then calls the delegate that matches that port count. The width methods let the
 * solver settle signal sizes: SetDefaultSignalDimensions marks every port unresolved,
 * DeterminePreferredInputSignalDimensions proposes one shared width for two inputs, and
 * DetermineOutputSignalDimensions commits the output width, letting a scalar input broadcast over
 * a vector one. The private helpers build reciprocal, inverse and hyperbolic functions from
 * System.Math.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemMath : QModelSystem
    {
        /// <summary>
        /// The port count comes from the enum position, so a new operation must be placed before or
        /// after the cutoff in GetNumInputsForOperation accordingly.
        /// </summary>
        public QModelSystemMath(QModelSolver context, QMathOperation operation)
            : base(context, GetNumInputsForOperation(operation), 1)
        {
            // Each non-default case assigns exactly one of unaryOperation and binaryOperation and
            // leaves the other null, and EvaluateOutputs picks between them by NumberOfInputPorts,
            // so the case an operation falls in must match its side of the cutoff in
            // GetNumInputsForOperation.
            switch (operation)
            {
                case QMathOperation.Reciprocal:
                    unaryOperation = Reciprocal;
                    break;
                case QMathOperation.Square:
                    unaryOperation = Square;
                    break;
                case QMathOperation.Sqrt:
                    // Math.Sqrt returns NaN for a negative input instead of throwing, so bad
                    // values travel downstream as NaN.
                    unaryOperation = Math.Sqrt;
                    break;
                case QMathOperation.Exp:
                    unaryOperation = Math.Exp;
                    break;
                case QMathOperation.Ln:
                    // The one-argument Math.Log is the natural logarithm; the binary Log case
                    // below uses the two-argument overload.
                    unaryOperation = Math.Log;
                    break;
                case QMathOperation.Pow10:
                    unaryOperation = Pow10;
                    break;
                case QMathOperation.Log10:
                    unaryOperation = Math.Log10;
                    break;
                case QMathOperation.Pow2:
                    unaryOperation = Pow2;
                    break;
                case QMathOperation.Log2:
                    unaryOperation = Log2;
                    break;

                // The trigonometric functions work in radians, so degree signals need a DegToRad
                // block before them.
                case QMathOperation.Sin:
                    unaryOperation = Math.Sin;
                    break;
                case QMathOperation.Cos:
                    unaryOperation = Math.Cos;
                    break;
                case QMathOperation.Tan:
                    unaryOperation = Math.Tan;
                    break;
                case QMathOperation.Csc:
                    unaryOperation = Cosecant;
                    break;
                case QMathOperation.Sec:
                    unaryOperation = Secant;
                    break;
                case QMathOperation.Cot:
                    unaryOperation = Cotangent;
                    break;
                // Math.Asin and Math.Acos return NaN for inputs outside [-1, 1].
                case QMathOperation.Asin:
                    unaryOperation = Math.Asin;
                    break;
                case QMathOperation.Acos:
                    unaryOperation = Math.Acos;
                    break;
                case QMathOperation.Atan:
                    unaryOperation = Math.Atan;
                    break;
                case QMathOperation.Acsc:
                    unaryOperation = Arccosecant;
                    break;
                case QMathOperation.Asec:
                    unaryOperation = Arcsecant;
                    break;
                case QMathOperation.Acot:
                    unaryOperation = Arccotangent;
                    break;

                case QMathOperation.Sinh:
                    unaryOperation = Math.Sinh;
                    break;
                case QMathOperation.Cosh:
                    unaryOperation = Math.Cosh;
                    break;
                case QMathOperation.Tanh:
                    unaryOperation = Math.Tanh;
                    break;
                case QMathOperation.Csch:
                    unaryOperation = Csch;
                    break;
                case QMathOperation.Sech:
                    unaryOperation = Sech;
                    break;
                case QMathOperation.Coth:
                    unaryOperation = Coth;
                    break;
                case QMathOperation.Asinh:
                    unaryOperation = Arcsinh;
                    break;
                case QMathOperation.Acosh:
                    unaryOperation = Arccosh;
                    break;
                case QMathOperation.Atanh:
                    unaryOperation = Arctanh;
                    break;
                case QMathOperation.Acsch:
                    unaryOperation = Arccsch;
                    break;
                case QMathOperation.Asech:
                    unaryOperation = Arcsech;
                    break;
                case QMathOperation.Acoth:
                    unaryOperation = Arccoth;
                    break;

                case QMathOperation.Floor:
                    unaryOperation = Math.Floor;
                    break;
                case QMathOperation.Ceil:
                    unaryOperation = Math.Ceiling;
                    break;
                case QMathOperation.Round:
                    // The one-argument Math.Round rounds halves to even, so Round(2.5) is 2 and
                    // Round(3.5) is 4.
                    unaryOperation = Math.Round;
                    break;
                case QMathOperation.Trunc:
                    unaryOperation = Math.Truncate;
                    break;
                case QMathOperation.Sign:
                    unaryOperation = Sign;
                    break;
                case QMathOperation.Abs:
                    unaryOperation = Math.Abs;
                    break;

                case QMathOperation.RadToDeg:
                    unaryOperation = RadiansToDegrees;
                    break;
                case QMathOperation.DegToRad:
                    unaryOperation = DegreesToRadians;
                    break;

                // The cases from here on take two inputs: port 0 is the first argument and port 1
                // the second.
                case QMathOperation.Mod:
                    binaryOperation = Mod;
                    break;
                case QMathOperation.Rem:
                    // IEEERemainder rounds the quotient to the nearest integer, so Rem(5, 3) is -1
                    // while Mod(5, 3) is 2.
                    binaryOperation = Math.IEEERemainder;
                    break;
                case QMathOperation.Pow:
                    // Port 0 is raised to the power of port 1, so inputs 2 and 3 give 8.
                    binaryOperation = Math.Pow;
                    break;
                case QMathOperation.Log:
                    // The two-argument Math.Log uses port 1 as the base, so Log(8, 2) is 3.
                    binaryOperation = Math.Log;
                    break;
                case QMathOperation.Atan2:
                    binaryOperation = Atan2;
                    break;
                default:
                    // An enum value with no case ends here, so a new operation needs both a case
                    // in this switch and the correct position relative to the cutoff.
                    throw new QException(this, string.Format(CoreResources.InvalidEnumeratedValue_Value_Name, operation.ToString(), "operation"));
            }
        }

        static double Reciprocal(double value)
        {
            // Division by zero in double arithmetic gives positive or negative infinity, following
            // the sign of the zero, and does not throw.
            return 1.0 / value;
        }

        static double Square(double value)
        {
            return value * value;
        }

        static double Pow10(double value)
        {
            // Pow10(2) is 100 and Pow10(-1) is 0.1.
            return Math.Pow(10.0, value);
        }

        static double Pow2(double value)
        {
            return Math.Pow(2.0, value);
        }

        static double Log2(double value)
        {
            // Base-2 logarithm by change of base: Log2(8) = ln 8 / ln 2 = 3.
            return Math.Log(value) / ln2;
        }

        static double Cosecant(double value)
        {
            // Math.Sin(Math.PI) is a tiny nonzero number, so Cosecant(Math.PI) comes out as a very
            // large finite value, not infinity.
            return 1.0 / Math.Sin(value);
        }

        static double Secant(double value)
        {
            return 1.0 / Math.Cos(value);
        }

        static double Cotangent(double value)
        {
            return 1.0 / Math.Tan(value);
        }

        static double Arccosecant(double value)
        {
            // For |value| < 1 the reciprocal is larger than 1 in magnitude and Math.Asin returns
            // NaN; Arccosecant(2) is Asin(0.5), which is pi/6.
            return Math.Asin(1.0 / value);
        }

        static double Arcsecant(double value)
        {
            return Math.Acos(1.0 / value);
        }

        static double Arccotangent(double value)
        {
            // Math.Atan returns values in (-pi/2, pi/2), so a negative input gives a negative
            // angle; an input of 0 gives Atan(infinity), which is pi/2.
            return Math.Atan(1.0 / value);
        }

        static double Csch(double value)
        {
            return 1.0 / Math.Sinh(value);
        }

        static double Sech(double value)
        {
            return 1.0 / Math.Cosh(value);
        }

        static double Coth(double value)
        {
            // Written as a ratio instead of 1/tanh, so Coth(0) is +/-infinity or NaN according to
            // the sign of zero in Sinh.
            return Math.Cosh(value) / Math.Sinh(value);
        }

        static double Arcsinh(double value)
        {
            // Negative inputs go through the odd symmetry asinh(-x) = -asinh(x), so the formula
            // below only sees values >= 0, where value + sqrt(value^2 + 1) does not cancel toward
            // zero; the recursion goes at most one level deep.
            if (value < 0.0)
                return -Arcsinh(-value);
            // Arcsinh(0) is ln(1) = 0, and Arcsinh(1) is ln(1 + sqrt 2), about 0.8814.
            return Math.Log(value + Math.Sqrt(value * value + 1.0));
        }

        static double Arccosh(double value)
        {
            // Real only for value >= 1; below that the square root yields NaN.
            return Math.Log(value + Math.Sqrt(value * value - 1.0));
        }

        static double Arctanh(double value)
        {
            // Real only for |value| < 1; at +/-1 the result is +/-infinity.
            return Math.Log((1.0 + value) / (1.0 - value)) * 0.5;
        }

        static double Arccsch(double value)
        {
            return Arcsinh(1.0 / value);
        }

        static double Arcsech(double value)
        {
            // The result is real only for 0 < value <= 1, because Arccosh needs 1/value >= 1.
            return Arccosh(1.0 / value);
        }

        static double Arccoth(double value)
        {
            // The result is real only for |value| > 1, which puts 1/value inside (-1, 1) as
            // Arctanh needs.
            return Arctanh(1.0 / value);
        }

        /// <summary>
        /// The divisor's sign is dropped and the result takes the sign of |y|, so Mod(-1, 3) = 2
        /// and Mod(-1, -3) = 2; a zero divisor yields NaN.
        /// </summary>
        static double Mod(double x, double y)
        {
            y = Math.Abs(y);
            // For example, Mod(7.5, 2) = 7.5 - floor(3.75) * 2 = 1.5.
            return x - Math.Floor(x / y) * y;
        }

        static double Sign(double value)
        {
            // Math.Sign gives -1, 0 or 1 as an int, widened to double here; for a NaN input
            // Math.Sign throws ArithmeticException.
            return Math.Sign(value);
        }

        static double RadiansToDegrees(double value)
        {
            // RadiansToDegrees(pi) = pi / (pi / 180) = 180.
            return value / degToRad;
        }

        static double DegreesToRadians(double value)
        {
            return degToRad * value;
        }

        /// <summary>
        /// Parameters are swapped when passed to Math.Atan2, so input port 0 is the x coordinate
        /// and port 1 the y coordinate.
        /// </summary>
        static double Atan2(double x, double y)
        {
            return Math.Atan2(y, x);
        }

        /// <summary>
        /// This is called in the constructor's base initializer, before any instance exists, and so
        /// it has to be static.
        /// </summary>
        internal static int GetNumInputsForOperation(QMathOperation operation)
        {
            // Enum values up to 40 are unary operations; every value above takes two inputs.
            return ((int)operation <= 40 ? 1 : 2);
        }

        public override string SystemName
        {
            get { return systemName; }
        }

        /// <summary>
        /// A missing input vector makes the step return quietly, while a missing output vector is
        /// an error.
        /// </summary>
        protected override void EvaluateOutputs(double t)
        {
            if (U == null)
                return;
            if (Y == null)
                throw new QException("Error: cannot compute the system output because the output signal is null.");

            var input0 = GetInputPort(0);
            var y = GetOutputPort(0);
            // The loops take their lengths from input widths, so the output port must already have
            // been sized at least that wide by DetermineOutputSignalDimensions.
            var frame = GetInputPortWidth(0);

            if (NumberOfInputPorts > 1)
            {
                var input1 = GetInputPort(1);
                var frame1 = GetInputPortWidth(1);

                // A scalar on either port is broadcast over the other port's elements; otherwise
                // both ports are read element by element using port 0's width.
                if (frame == 1)
                {
                    // The scalar is read once, outside the loop; for example Pow with port 0 = [2]
                    // and port 1 = [1, 2, 3] gives [2, 4, 8].
                    var input0Value = input0[0].Value;
                    for (var i = 0; i < frame1; ++i)
                        y[i].Value = binaryOperation(input0Value, input1[i].Value);
                }
                else if (frame1 == 1)
                {
                    var input1Value = input1[0].Value;
                    for (var i = 0; i < frame; ++i)
                        y[i].Value = binaryOperation(input0[i].Value, input1Value);
                }
                else
                {
                    // Both ports are indexed up to port 0's width; DetermineOutputSignalDimensions
                    // has already rejected two non-scalar widths that differ.
                    for (var i = 0; i < frame; ++i)
                        y[i].Value = binaryOperation(input0[i].Value, input1[i].Value);
                }
            }
            else
            {
                for (var i = 0; i < frame; ++i)
                    y[i].Value = unaryOperation(input0[i].Value);
            }
        }

        /// <summary>
        /// Every width starts at -1, unresolved, and is filled in from connected systems during
        /// resolution.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            SetInputPortWidth(0, -1);
            if (NumberOfInputPorts > 1)
                SetInputPortWidth(1, -1);
            SetOutputPortWidth(0, -1);
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // Since -1 is smaller than any resolved width, taking the larger of the two widths
            // prefers a resolved one.
            var inputSize = GetInputPortWidth(0);
            if (NumberOfInputPorts > 1)
            {
                var inputSize2 = GetInputPortWidth(1);
                // Two non-scalar inputs must match in length; a scalar paired with a vector is
                // allowed and widens to the vector.
                if (inputSize > 1 && inputSize2 > 1 && inputSize != inputSize2)
                    throw new QException(string.Format(CoreResources.NonScalarInputsDifferInLength_Name, SystemName));
                // Widths 1 and 4 give 4, -1 and 3 give 3, and two unresolved ports stay at -1.
                if (inputSize2 > inputSize)
                    inputSize = inputSize2;
            }
            // Before inputs are resolved, only a width above 1 is committed, because a width of 1
            // could still be widened by broadcasting.
            if (inputsResolved || inputSize > 1)
                SetOutputPortWidth(0, inputSize);
        }

        /// <summary>
        /// Only the two-input form proposes widths; a single-input system returns false and leaves
        /// its port alone.
        /// </summary>
        public override bool DeterminePreferredInputSignalDimensions()
        {
            var inputSize = GetInputPortWidth(0);
            bool hasInputConstraints = false;
            if (NumberOfInputPorts > 1)
            {
                var inputSize2 = GetInputPortWidth(1);
                // Widths -1 and 3 set both ports to 3; this also resets a port already at width 1
                // to the larger width.
                inputSize = Math.Max(inputSize, inputSize2);
                // Once any port width is known, both ports are proposed to share it.
                if (inputSize != -1)
                {
                    SetInputPortWidth(0, inputSize);
                    SetInputPortWidth(1, inputSize);
                    hasInputConstraints = true;
                }
            }
            return hasInputConstraints;
        }

        /// <summary>
        /// These delegate shapes match the System.Math signatures, so method groups such as
        /// Math.Sin and Math.Pow bind to them directly.
        /// </summary>
        delegate double BinaryOperation(double x, double y);
        delegate double UnaryOperation(double value);

        static readonly string systemName = "Math";
        /// <summary>
        /// Computed once so Log2 does not recompute ln 2 on every call.
        /// </summary>
        static readonly double ln2 = Math.Log(2.0);
        /// <summary>
        /// pi / 180, the number of radians in one degree.
        /// </summary>
        static readonly double degToRad = 0.017453292519943295;

        /// <summary>
        /// Only one of the two fields is set per instance, depending on the operation's arity.
        /// </summary>
        UnaryOperation unaryOperation;
        BinaryOperation binaryOperation;
    }
}
