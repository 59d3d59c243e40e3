using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Represents a comparison system that tests a value or the set of values in an input signal, 
    /// or the values on a set of input signals for arithmetic comparison using one of six operations
    /// against zero or the values in a second input signal.
    /// </summary>
    public class QModelSystemCompare : QModelSystem
    {
        internal static int GetNumInputsForOperation(QCompareOperation operation)
        {
            // Depends on enum order: every member declared before Less is a compare-to-zero
            // operation with one input, and the rest take two inputs.
            return operation < QCompareOperation.Less ? 1 : 2;
        }
 
        private delegate bool UnaryOperation(double value);
        private delegate bool BinaryOperation(double x, double y);
        /// <summary>
        /// Exactly one of these two delegates is set, depending on the number of inputs;
        /// EvaluateOutputs chooses between them by NumberOfInputPorts.
        /// </summary>
        private UnaryOperation unaryOperation = null;
        private BinaryOperation binaryOperation = null;

        QCompareMode mode;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The context to add this system to.</param>
        /// <param name="operation">The type of comparison operation.</param>
        /// <param name="mode">The comparison mode.</param>
        public QModelSystemCompare(QModelSolver context, QCompareOperation operation, QCompareMode mode)
            : base(context, QModelSystemCompare.GetNumInputsForOperation(operation), 1)
        {
            this.mode = mode;

            switch (operation)
            {
                // Comparisons use IEEE doubles, so NaN makes every case false except the not-equal
                // ones, and -0.0 counts as equal to zero.
                case QCompareOperation.LessZero: unaryOperation = (v) => v < 0.0; break;
                case QCompareOperation.LessOrEqualZero: unaryOperation = (v) => v <= 0.0; break;
                case QCompareOperation.EqualZero: unaryOperation = (v) => v == 0.0; break;
                case QCompareOperation.NotEqualZero: unaryOperation = (v) => v != 0.0; break;
                case QCompareOperation.GreaterOrEqualZero: unaryOperation = (v) => v >= 0.0; break;
                case QCompareOperation.GreaterZero: unaryOperation = (v) => v > 0.0; break;
                case QCompareOperation.Less: binaryOperation = (lhs, rhs) => lhs < rhs; break;
                case QCompareOperation.LessOrEqual: binaryOperation = (lhs, rhs) => lhs <= rhs; break;
                case QCompareOperation.Equal: binaryOperation = (lhs, rhs) => lhs == rhs; break;
                case QCompareOperation.NotEqual: binaryOperation = (lhs, rhs) => lhs != rhs; break;
                case QCompareOperation.GreaterOrEqual: binaryOperation = (lhs, rhs) => lhs >= rhs; break;
                case QCompareOperation.Greater: binaryOperation = (lhs, rhs) => lhs > rhs; break;
                default:
                    // An operation value outside the enum throws here, so a constructed system
                    // always has exactly one delegate set.
                    throw new QException(this, String.Format(CoreResources.InvalidEnumeratedValue_Value_Name, operation.ToString(),
                        "operation"));
            }
        }

        private static readonly String systemName = "Compare";
        /// <summary>
        /// Returns the name of this system.
        /// </summary>
        public override String SystemName
        {
            get
            {
                return systemName;
            }
        }

        /// <summary>
        /// Evaluates the comparison for all relevant signal dimensions. This method will
        /// set the output signals to 1 where the comparison holds and to 0 otherwise. 
        /// </summary>
        protected override void EvaluateOutputs(double t)
        {
            // In Any and All mode the output starts as 0 or 1 and the loop stops at the first
            // element that decides the result. For example, All with inputs {1, -2, 3} and
            // GreaterZero gives 0 after two elements.
            if (U == null)
            {
                return;   // No inputs, nothing to compute
            }
            if (Y == null)
            {
                throw new QException("Error: cannot compute the system output because the output signal is null.");
            }

            QSignal[] uSrc = GetInputPort(0);
            QSignal[] yDst = GetOutputPort(0);
            int w = GetInputPortWidth(0);

            QSignal[] vSrc;
            int v;

            if (this.NumberOfInputPorts > 1)
            {
                vSrc = GetInputPort(1);
                v = GetInputPortWidth(1);
                // A scalar left-hand input is broadcast against every element of the right-hand
                // input. For example, 2 against {1, 3} with Less gives {0, 1}.
                if (w == 1)
                {
                    double lh = uSrc[0].Value;
                    switch (mode)
                    {
                        case QCompareMode.Elements:
                            for (int i = 0; i < v; i++)
                            {
                                yDst[i].Value = binaryOperation(lh, vSrc[i].Value) ? 1.0 : 0.0;
                            }
                            break;
                        case QCompareMode.Any:
                            yDst[0].Value = 0.0;
                            for (int i = 0; i < v; i++)
                            {
                                if (binaryOperation(lh, vSrc[i].Value))
                                {
                                    yDst[0].Value = 1.0;
                                    break;
                                }
                            }
                            break;
                        case QCompareMode.All:
                            yDst[0].Value = 1.0;
                            for (int i = 0; i < v; i++)
                            {
                                if (!binaryOperation(lh, vSrc[i].Value))
                                {
                                    yDst[0].Value = 0.0;
                                    break;
                                }
                            }
                            break;
                        default:
                            // Should not be here
                            break;
                    }
                }
                else if (v == 1)
                {
                    double rh = vSrc[0].Value;
                    switch (mode)
                    {
                        case QCompareMode.Elements:
                            for (int i = 0; i < w; i++)
                            {
                                yDst[i].Value = binaryOperation(uSrc[i].Value, rh) ? 1.0 : 0.0;
                            }
                            break;
                        case QCompareMode.Any:
                            yDst[0].Value = 0.0;
                            for (int i = 0; i < w; i++)
                            {
                                if (binaryOperation(uSrc[i].Value, rh))
                                {
                                    yDst[0].Value = 1.0;
                                    break;
                                }
                            }
                            break;
                        case QCompareMode.All:
                            yDst[0].Value = 1.0;
                            for (int i = 0; i < w; i++)
                            {
                                if (!binaryOperation(uSrc[i].Value, rh))
                                {
                                    yDst[0].Value = 0.0;
                                    break;
                                }
                            }
                            break;
                        default:
                            // Should not be here
                            break;
                    }
                }
                else
                {
                    // Both inputs are non-scalar here, so their widths must already match;
                    // DetermineOutputSignalDimensions enforces this.
                    switch (mode)
                    {
                        case QCompareMode.Elements:
                            for (int i = 0; i < w; i++)
                            {
                                yDst[i].Value = binaryOperation(uSrc[i].Value, vSrc[i].Value) ? 1.0 : 0.0;
                            }
                            break;
                        case QCompareMode.Any:
                            yDst[0].Value = 0.0;
                            for (int i = 0; i < w; i++)
                            {
                                if (binaryOperation(uSrc[i].Value, vSrc[i].Value))
                                {
                                    yDst[0].Value = 1.0;
                                    break;
                                }
                            }
                            break;
                        case QCompareMode.All:
                            yDst[0].Value = 1.0;
                            for (int i = 0; i < w; i++)
                            {
                                if (!binaryOperation(uSrc[i].Value, vSrc[i].Value))
                                {
                                    yDst[0].Value = 0.0;
                                    break;
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                switch (mode)
                {
                    case QCompareMode.Elements:
                        for (int i = 0; i < w; i++)
                        {
                            yDst[i].Value = unaryOperation(uSrc[i].Value) ? 1.0 : 0.0;
                        }
                        break;
                    case QCompareMode.Any:
                        yDst[0].Value = 0.0;
                        for (int i = 0; i < w; i++)
                        {
                            if (unaryOperation(uSrc[i].Value))
                            {
                                yDst[0].Value = 1.0;
                                break;
                            }
                        }
                        break;
                    case QCompareMode.All:
                        yDst[0].Value = 1.0;
                        for (int i = 0; i < w; i++)
                        {
                            if (!unaryOperation(uSrc[i].Value))
                            {
                                yDst[0].Value = 0.0;
                                break;
                            }
                        }
                        break;
                    default:
                        // Should not be here
                        break;
                }
            }
        }
        /// <summary>
        /// Sets the default options for this system. The input signal dimensions
        /// are all set to variable; the output is variable in element mode and scalar otherwise.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            // Initially set the input ports to variable, to be
            // determined lazily.
            this.SetInputPortWidth(0, QModelSystem.VariableDimension);
            if (this.NumberOfInputPorts > 1)
            {
                this.SetInputPortWidth(1, QModelSystem.VariableDimension);
            }
            // Element mode gives one output per compared element; Any and All mode always give a
            // scalar.
            if (mode == QCompareMode.Elements)
            {
                SetOutputPortWidth(0, VariableDimension);
            }
            else
            {
                SetOutputPortWidth(0, 1);
            }
        }
        /// <summary>
        /// Determines the output signal dimensions for this system. In element mode this
        /// method sets the output port to the larger width of the input ports of 
        /// this system; otherwise the output is scalar.
        /// </summary>
        /// <param name="inputsResolved">True if all inputs have been determined, false otherwise.</param>
        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            if (mode == QCompareMode.Elements)
            {
                int uwidth = GetInputPortWidth(0);

                if (this.NumberOfInputPorts > 1)
                {
                    int vwidth = GetInputPortWidth(1);

                    // Throw an exception if both input widths are non-scalar and don't
                    // match
                    if (uwidth > 1 && vwidth > 1 && uwidth != vwidth)
                    {
                        throw new QException(String.Format(CoreResources.NonScalarInputsDifferInLength_Name, this.SystemName));
                    }
                    else if (vwidth > uwidth)
                    {
                        uwidth = vwidth;
                    }
                }
                // While the inputs are unresolved, only a non-scalar width is trusted, because a
                // scalar might still grow once the inputs resolve.
                if (inputsResolved || uwidth > 1)
                {
                    SetOutputPortWidth(0, uwidth);
                }
            }
            else
            {
                if (this.NumberOfInputPorts > 1)
                {
                    int uwidth = GetInputPortWidth(0);
                    int vwidth = GetInputPortWidth(1);

                    // Any and All mode also compare non-scalar inputs element by element
                    if (uwidth > 1 && vwidth > 1 && uwidth != vwidth)
                    {
                        throw new QException(String.Format(CoreResources.NonScalarInputsDifferInLength_Name, this.SystemName));
                    }
                }
                SetOutputPortWidth(0, 1);
            }
        }
        /// <summary>
        /// Determines this system's preferred input dimensions. In element mode with two inputs,
        /// both inputs are set to the larger of their widths.
        /// </summary>
        /// <returns>True if preferences are available.</returns>
        public override bool DeterminePreferredInputSignalDimensions()
        {
            bool ans = false;
            if (mode == QCompareMode.Elements)
            {
                if (this.NumberOfInputPorts > 1)
                {
                    int uwidth = GetInputPortWidth(0);
                    int vwidth = GetInputPortWidth(1);
                    // Max of u and v.
                    uwidth = Math.Max(uwidth, vwidth);
                    if (uwidth != QModelSystem.VariableDimension)
                    {
                        // Both ports are set to the same width, so the element loop can index them
                        // in parallel.
                        SetInputPortWidth(0, uwidth);
                        SetInputPortWidth(1, uwidth);
                        ans = true;
                    }
                }
            }
            return ans;
        }    
    }
}
