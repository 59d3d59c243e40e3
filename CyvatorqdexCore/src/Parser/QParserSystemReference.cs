/*
 * Stands in for another wired system. Port counts, output lookup and input wiring are all
 * forwarded to the target. A null target reports zero ports, and output lookup or input wiring
 * then throws.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemReference : QModelGroup, IQModelWire
    {
        /// <summary>
        /// Fixed at construction; null means the reference was not resolved.
        /// </summary>
        public readonly IQModelWire Target;

        public QParserSystemReference(IQModel parent, IQModelWire target) : base(parent)
        {
            Target = target;
        }

        public int NumberOfInputPorts
        {
            // Zero when there is no target, so callers see a system with no ports.
            get { return Target != null ? Target.NumberOfInputPorts : 0; }
        }

        public int NumberOfOutputPorts
        {
            get { return Target != null ? Target.NumberOfOutputPorts : 0; }
        }

        public QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal)
        {
            if (Target != null)
            {
                // The output system found is the target's, not this group's.
                return Target.GetNonvirtualSystem(port, signal, out systemPort, out systemSignal);
            }
            throw new QException("There is no output system of the reference because the referenced system could not be resolved.");
        }
				
        public void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0)
        {
            if (Target != null)
            {
                // Forwarded with the same arguments, so -1 values from the overloads below reach
                // the target unchanged.
                Target.SetInputSignal(port, signal, source, sourcePort, sourceSignal);
            }
            else
            {
                throw new QException("There is no input system of the series because the series is empty.");
            }
        }

        public void SetInputSignals(int port, int signalOffset, Models.IQModelWire source, int sourcePort = 0)
        {
            // The overloads differ only in which arguments they fix to -1 before forwarding.
            SetInputSignal(port, signalOffset, source, sourcePort, -1);
        }

        public void SetInputSignals(int port, Models.IQModelWire source, int sourcePort = 0)
        {
            SetInputSignal(port, -1, source, sourcePort, -1);
        }

        public void SetInputSystem(IQModelWire source)
        {
            SetInputSignal(-1, -1, source, -1, -1);
        }
    }
}
