/*
 * Concatenates all input vectors, in port order, into one output vector whose width is the sum of
 * the input widths.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemMultiplexer : QModelSystem
    {
        public QModelSystemMultiplexer(QModelSolver context, int numInputPorts = 1)
            : base(context, numInputPorts, 1)
        {
        }

        public override string SystemName
        {
            get { return systemName; }
        }

        protected override void EvaluateOutputs(double t)
        {
            if (U == null)
                return;
            if (Y == null)
                throw new QException("Error: Mux cannot compute the system output because the output signal is null.");

            var output = GetOutputPort(0);
            var outputIdx = 0;
            for (var i = 0; i < NumberOfInputPorts; ++i)
            {
                var input_i = GetInputPort(i);
                var inputSize_i = GetInputPortWidth(i);
                // A null input leaves its part of the output untouched. The offset still advances,
                // so later inputs stay in place.
                if (input_i != null)
                {
                    for (var j = 0; j < inputSize_i; ++j)
                        output[outputIdx + j].Value = input_i[j].Value;
                }

                // Example: widths 2 and 3 put port 1 at output elements 2 to 4.
                outputIdx += inputSize_i;
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            for (var port = 0; port < NumberOfInputPorts; ++port)
                SetInputPortWidth(port, -1);
            SetOutputPortWidth(0, -1);
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // Unresolved inputs report -1, which would corrupt the sum, so the output width waits
            // until inputs are resolved.
            if (!inputsResolved)
                return;

            var totalSize = 0;
            for (var port = 0; port < NumberOfInputPorts; ++port)
                totalSize += GetInputPortWidth(port);

            SetOutputPortWidth(0, totalSize);
        }

        static readonly string systemName = "Multiplexer";
    }
}
