/*
 * Wraps only Children[0]; any further children are not used. The wrapper either exposes all of the
 * child's ports or a single selected input port and a single selected output port. A selection of
 * -1 passes the caller's port through unchanged. Any other value replaces the caller's port, so
 * from outside the wrapper has exactly one port on that side. Port counts, output lookup and input
 * wiring all follow this rule.
 */
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemUsing : QModelGroup, IQModelWire
    {
        /// <summary>
        /// A value of -1 keeps all of the child's input ports. Any other value is the child input
        /// port exposed as this wrapper's only input.
        /// </summary>
        int inputPort;
        /// <summary>
        /// Same rule as inputPort, applied to the output side.
        /// </summary>
        int outputPort;
        public QParserSystemUsing(IQModel parent, int inputPort, int outputPort)
            : base(parent)
        {
            this.inputPort = inputPort;
            this.outputPort = outputPort;
        }

        public int NumberOfInputPorts
        {
            get
            {
                // With a selected port, or with no child, the count is 1.
                if(inputPort == -1 && Children != null && Children.Count > 0)
                {
                    return ((IQModelWire)Children[0]).NumberOfInputPorts;
                }
                return 1;
            }
        }

        public int NumberOfOutputPorts
        {
            get
            {
                if (outputPort == -1 && Children != null && Children.Count > 0)
                {
                    return ((IQModelWire)Children[0]).NumberOfOutputPorts;
                }
                return 1;
            }
        }

        /// <summary>
        /// Example: with outputPort 1, GetNonvirtualSystem(0, s) asks the child about port 1, and a
        /// request for port 1 throws.
        /// </summary>
        public QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal)
        {
            if (Children != null && Children.Count > 0)
            {
                // Unless all ports are kept, only port 0 is valid on the outside since the selection
                // exposes a single port; the error reports one available port.
                if (outputPort != -1 && port > 0)
                {
                    throw new QException(string.Format(CoreResources.InvalidOutputPort_Port_NumPorts, port, 1));
                }
                // The caller's port is replaced by the selected output port of the child, if one is selected.
                return ((IQModelWire)Children[0]).GetNonvirtualSystem(outputPort == -1 ? port : outputPort, signal, out systemPort, out systemSignal);
            }
            // An empty wrapper cannot resolve any output.
            throw new QException("There is no output system because the virtual system is empty.");
        }

        /// <summary>
        /// Example: with inputPort 2, SetInputSignal(0, 1, src) becomes the child's
        /// SetInputSignal(2, 1, src). The -1 from SetInputSystem also becomes 2, so whole-system
        /// wiring reaches only the selected port.
        /// </summary>
        public void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0)
        {
            if (Children != null && Children.Count > 0)
            {
                // Unless all ports are kept, only port 0 or -1 passes; -1 from SetInputSystem is accepted too.
                if (inputPort != -1 && port > 0)
                {
                    throw new QException(string.Format(CoreResources.InvalidInputPort_Port_NumPorts, port, 1));
                }
                ((IQModelWire)Children[0]).SetInputSignal(inputPort == -1 ? port : inputPort, signal, source, sourcePort, sourceSignal);
                return;
            }
            // An empty wrapper has no child to wire.
            throw new QException("There is no input system because the virtual system is empty.");
        }

        public void SetInputSignals(int port, int signalOffset, IQModelWire source, int sourcePort = 0)
        {
            SetInputSignal(port, signalOffset, source, sourcePort, -1);
        }

        public void SetInputSignals(int port, IQModelWire source, int sourcePort = 0)
        {
            SetInputSignal(port, -1, source, sourcePort, -1);
        }

        public void SetInputSystem(IQModelWire source)
        {
            // Every argument is -1, and the input selection decides which child port is used.
            SetInputSignal(-1, -1, source, -1, -1);
        }
    }
}
