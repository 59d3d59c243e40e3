using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Scripting;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a custom system block that was defined within a script.
    /// </summary>
    public class QModelSystemCustom : QModelSystem
    {
        /// <summary>
        /// Both callbacks are assigned from the script and may stay null; they are checked only
        /// when outputs or derivatives are evaluated.
        /// </summary>
        private IQScriptCallback outputsCallback;
        private IQScriptCallback derivativesCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="QModelSystemCustom"/> class.
        /// </summary>
        /// <param name="solver">The <see cref="QModelSolver"/> context for this system.</param>
        /// <param name="numInputPorts">The number of input ports that the system uses.</param>
        /// <param name="numOutputPorts">The number of output ports that the system uses.</param>
        public QModelSystemCustom(QModelSolver solver, int numInputPorts, int numOutputPorts)
            : base(solver, numInputPorts, numOutputPorts)
        {
        }

        private static readonly string systemName = "Custom";

        /// <summary>
        /// Gets the name of the block.
        /// </summary>
        public override string SystemName => systemName;

        /// <summary>
        /// Sets the dimensions of the input port.
        /// </summary>
        /// <param name="port">The index of the port to set the dimension for.</param>
        /// <param name="width">The new width of the port.</param>
        public void ConfigureInput(int port, int width = 1)
        {
            if (port < 0 || port >= NumberOfInputPorts)
            {
                throw new QException(string.Format(CoreResources.InvalidInputPort_Port_NumPorts, port, NumberOfInputPorts));
            }
            if (width < 1)
            {
                throw new QException(string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "width", width));
            }

            SetInputPortWidth(port, width);
        }

        /// <summary>
        /// Sets the dimensions of the output port.
        /// </summary>
        /// <param name="port">The index of the port to set the dimension for.</param>
        /// <param name="width">The new width of the port.</param>
        public void ConfigureOutput(int port, int width = 1)
        {
            if (port < 0 || port >= NumberOfOutputPorts)
            {
                throw new QException(string.Format(CoreResources.InvalidInputPort_Port_NumPorts, port, NumberOfOutputPorts));
            }
            if (width < 1)
            {
                throw new QException(string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "width", width));
            }

            SetOutputPortWidth(port, width);
        }

        /// <summary>
        /// Sets the callback that should be invoked for evaluating the system outputs.
        /// </summary>
        /// <param name="callback">The callback to invoke.</param>
        public void SetOutputCallback(IQScriptCallback callback)
        {
            this.outputsCallback = callback;
        }

        /// <summary>
        /// Sets the callback that should be invoked for evaluating the system derivatives.
        /// </summary>
        /// <param name="callback">The callback to invoke.</param>
        public void SetDerivativesCallback(IQScriptCallback callback)
        {
            this.derivativesCallback = callback;
        }

        private object[] GetCallbackArguments(double t)
        {
            // Argument layout is time, then the state vector when states exist, then one vector
            // per input port. For example, 2 states and 3 inputs give 5 arguments.
            object[] args = new object[1 + (NumberOfStates > 0 ? 1 : 0) + NumberOfInputPorts];

            args[0] = t;

            int index = 1;
            if (NumberOfStates > 0)
            {
                args[1] = new vector(X);
                index = 2;
            }

            for (int i = 0; i < NumberOfInputPorts; i++)
            {
                var width = GetInputPortWidth(i);
                var port = GetInputPort(i);

                // An unconnected input port still passes a zero-filled vector of the port width,
                // so the callback always gets one argument per port.
                double[] inputs = new double[width];

                if (port != null)
                {
                    for (int idx = 0; idx < width; idx++)
                    {
                        inputs[idx] = port[idx].Value;
                    }
                }

                args[index + i] = new vector(inputs);
            }

            return args;
        }

        /// <summary>
        /// Calculate the derivatives for model states (dX = Ax + Bu).
        /// </summary>
        /// <param name="t">The current simulation time.</param>
        public override void CalculateDerivatives(double t)
        {
            // A block without states needs no derivatives callback.
            if (NumberOfStates == 0) return;

            if (this.derivativesCallback == null)
            {
                throw new QException("There is no onDerivatives callback even though states have been defined.");
            }

            if (X == null || Xdot == null)
            {
                throw new QException("Cannot compute dX since the states are null.");
            }

            if (U == null)
            {
                throw new QException("Cannot compute dX since the inputs are null.");
            }

            object[] args = GetCallbackArguments(t);
            object[] results = this.derivativesCallback.Call(args);

            // Only the first returned value is used, and it must be a vector with exactly
            // NumberOfStates elements.
            if (results != null && results.Length >= 1)
            {
                vector derivatives = results[0] as vector;
                if (derivatives != null && derivatives.count == NumberOfStates)
                {
                    // This replaces the Xdot array with a new one rather than writing into the
                    // existing buffer.
                    Xdot = derivatives.ToArray();
                }
                else
                {
                    throw new QException(string.Format(CoreResources.DerivativesMismatch_Expected_Actual, NumberOfStates, derivatives != null ? derivatives.count : 0));
                }
            }
            else
            {
                throw new QException(string.Format(CoreResources.DerivativesMismatch_Expected_Actual, NumberOfStates, 0));
            }
        }

        /// <summary>
        /// Evaluates the block's output port(s).
        /// </summary>
        /// <param name="t">The current simulation time.</param>
        protected override void EvaluateOutputs(double t)
        {
            // The outputs callback is required when output ports exist. With no output ports it is
            // optional, but it is still called if set.
            if (NumberOfOutputPorts > 0)
            {
                if (this.outputsCallback == null)
                {
                    throw new QException("There is no onOutputs callback even though output ports have been defined.");
                }
            }
            else if (this.outputsCallback == null)
            {
                return;
            }

            // Evaluation is skipped silently while the inputs are not yet available.
            if (NumberOfInputPorts > 0 && U == null) return;

            if (NumberOfOutputPorts > 0 && Y == null)
            {
                throw new QException("Error: cannot compute the system output because the output signal is null.");
            }

            object[] args = GetCallbackArguments(t);
            object[] results = this.outputsCallback.Call(args);

            // The callback must return one vector per output port. With zero output ports, a
            // mismatched count is not treated as an error.
            if (results != null && results.Length == NumberOfOutputPorts)
            {
                for (int i = 0; i < NumberOfOutputPorts; i++)
                {
                    var port_width = GetOutputPortWidth(i);

                    vector outputs = results[i] as vector;
                    // Each returned vector must match the resolved width of its port exactly.
                    if (outputs != null && outputs.count == port_width)
                    {
                        var port = GetOutputPort(i);
                        if (port != null)
                        {
                            for (int idx = 0; idx < port_width; idx++)
                            {
                                port[idx].Value = outputs[1 + idx];
                            }
                        }
                    }
                    else
                    {
                        throw new QException(string.Format(CoreResources.OutputsMismatch_Expected_Actual, port_width, outputs != null ? outputs.count : 0));
                    }
                }
            }
            else if (NumberOfOutputPorts > 0)
            {
                throw new QException(string.Format(CoreResources.ReturnValuesMismatch_Expected_Actual, NumberOfOutputPorts, results != null ? results.Length : 0));
            }
        }

        /// <summary>
        /// Sets the default signal dimensions for the block.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            // do nothing, handled in configure
        }
    }
}
