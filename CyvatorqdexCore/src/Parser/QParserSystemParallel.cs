/*
 * Combines child subsystems in parallel. Every input wired to the group is forwarded to each
 * child, and the children's outputs feed one sum block whose output is the group's output.
 * WireSubsystems must run after the children are added and before GetNonvirtualSystem, which
 * throws until the sum exists. An empty group throws on both wiring directions.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemParallel : QModelGroup, IQModelWire
    {
        /// <summary>
        /// Null until WireSubsystems runs with at least one child; each later call replaces it with
        /// a new block.
        /// </summary>
        private QModelSystemSum sum;
        /// <summary>
        /// Passed unchanged to the sum block; null is the constructor default.
        /// </summary>
        private string polarity;

        public QParserSystemParallel(IQModel parent, string polarity = null) : base(parent)
        {
            sum = null;
            this.polarity = polarity;
        }

        public void WireSubsystems(QModelSolver solver)
        {
            if(Children != null && Children.Count > 0)
            {
                // The sum gets one input per child, and child i is wired to sum input i, so three
                // children give a three-input sum.
                sum = new QModelSystemSum(solver, Children.Count, polarity);
                // A fresh identifier is assigned because this block is created here rather than
                // parsed from input.
                sum.ID = System.Guid.NewGuid();
                for(int i = 0; i < Children.Count; ++i)
                {
                    // The cast throws when a child does not implement IQModelWire.
                    var child = (IQModelWire)Children[i];
                    sum.SetInputSignals(i, child); 
                }                
            }
        }
                
        /// <summary>
        /// Always 1 regardless of the children, since the group presents one input and one output.
        /// </summary>
        public int NumberOfInputPorts
        {
            get { return 1; }
        }

        public int NumberOfOutputPorts
        {
            get { return 1; }
        }

        public QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal)
        {
            if (sum != null)
            {
                // Delegates to the sum, so the group's output resolves to the sum block's output.
                return sum.GetNonvirtualSystem(port, signal, out systemPort, out systemSignal);
            }
            throw new QException("There is no output system of the parallel combination because the parallel element is empty.");
        }

        public void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0)
        {
            if (Children != null && Children.Count > 0)
            {
                // Broadcasts the same source to every child with identical port and signal
                // arguments.
                foreach (var child in (Children))
                {
                    ((IQModelWire)child).SetInputSignal(port, signal, source, sourcePort, sourceSignal);
                }
            }
            else
            {
                throw new QException("There is no input system of the parallel combination because the parallel element is empty.");
            }
        }

        public void SetInputSignals(int port, int signalOffset, Models.IQModelWire source, int sourcePort = 0)
        {
            // Passes -1 as the source signal; the children interpret that value.
            SetInputSignal(port, signalOffset, source, sourcePort, -1);
        }

        public void SetInputSignals(int port, Models.IQModelWire source, int sourcePort = 0)
        {
            SetInputSignal(port, -1, source, sourcePort, -1);
        }

        public void SetInputSystem(IQModelWire source)
        {
            // Uses -1 for port, signal, source port and source signal alike.
            SetInputSignal(-1, -1, source, -1, -1);
        }
    }
}
