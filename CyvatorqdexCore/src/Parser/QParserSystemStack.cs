/*
 * Places child systems side by side so that their ports are concatenated. The stack's port counts
 * are the sums of the children's counts. A stack port number is mapped to a child by walking
 * Children in order and subtracting each earlier child's count. Output lookup and input wiring use
 * the same walk. On input, a port of -1 wires every child to the source, each child starting at
 * the next source port.
 */
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemStack : QModelGroup, IQModelWire
    {
        public QParserSystemStack(IQModel parent)
            : base(parent)
        {
        }

        public int NumberOfInputPorts
        {
            get
            {
                // A null or empty child list gives 0, whereas an empty series or using group
                // reports 1.
                int count = 0;
                if (Children != null)
                {
                    foreach (var child in Children)
                    {
                        count += ((IQModelWire)child).NumberOfInputPorts;
                    }
                }
                return count;
            }
        }

        public int NumberOfOutputPorts
        {
            get
            {
                int count = 0;
                if (Children != null)
                {
                    foreach (var child in Children)
                    {
                        count += ((IQModelWire)child).NumberOfOutputPorts;
                    }
                }
                return count;
            }
        }

        public QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal)
        {
            if (Children != null && Children.Count > 0)
            {
                // Example: with children having 2 and 3 output ports, stack port 3 is not below 2,
                // so it becomes 1, which is below 3; the result is port 1 of the second child. A
                // port at or beyond the total falls through to the exception.
                for (int i = 0; i < Children.Count; i++)
                {
                    IQModelWire system = ((IQModelWire)Children[i]);
                    if (port < system.NumberOfOutputPorts)
                    {
                        return system.GetNonvirtualSystem(port, signal, out systemPort, out systemSignal);
                    }
                    port -= system.NumberOfOutputPorts;
                }
            }
            throw new QException("Unable to map the given port to an actual system in the stack system.");
        }

        public void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0)
        {
            if (Children != null && Children.Count > 0)
            {
                // For -1, each child receives the whole source, and sourcePort starts at 0 and
                // advances by that child's input port count. Example: children with 2 and 3 inputs
                // get source ports 0 and 2. The caller's sourcePort and sourceSignal are not used
                // in this branch.
                if(port == -1)
                {
                    port = 0;
                    for(int i = 0; i<Children.Count; i++)
                    {
                        // This method casts children to QModelSystem rather than IQModelWire, so
                        // here every child must be a QModelSystem.
                        QModelSystem system = (QModelSystem)Children[i];
                        system.SetInputSignal(-1, -1, source, port, -1);
                        port += system.NumberOfInputPorts;
                    }
                    return;
                }
                for (int i = 0; i < Children.Count; i++)
                {
                    QModelSystem system = (QModelSystem)Children[i];
                    if (port < system.NumberOfInputPorts)
                    {
                        system.SetInputSignal(port, signal, source, sourcePort, sourceSignal);
                        return;
                    }
                    port -= system.NumberOfInputPorts;
                }
                // A port at or beyond the total input count returns without wiring anything.
                // GetNonvirtualSystem throws in the same case.
                return;
            }
            throw new QException("There is no input system of the stacked combination because the stack element is empty.");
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
            SetInputSignal(-1, -1, source, -1, -1);
        }
    }
}
