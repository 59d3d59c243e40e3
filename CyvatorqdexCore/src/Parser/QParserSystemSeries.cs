/*
 * Chains child systems in series: each child's input is wired to the previous child's output, and
 * the group acts as one wire element. Input-side queries and wiring go to the first child, and
 * output-side queries go to the last child, so from outside the chain looks like a single system.
 * WireSubsystems reads Children in list order and creates the internal links, so it has to run
 * after the children are added. The SetInputSignals and SetInputSystem overloads all end in
 * SetInputSignal, passing -1 for the port or signal they leave unspecified.
 */
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemSeries : QModelGroup, IQModelWire
    {
        public QParserSystemSeries(IQModel parent)
            : base(parent)
        {

        }

        public void WireSubsystems()
        {
            if (Children != null && Children.Count > 0)
            {
                IQModelWire source = (IQModelWire)Children[0];
                // Each child must implement IQModelWire, or the cast throws. The loop starts at 1
                // because child 0 takes the series' own input. Example: children A, B and C give
                // B.SetInputSystem(A), then C.SetInputSystem(B).
                for (int i = 1; i<Children.Count; i++)
                {
                    IQModelWire self = (IQModelWire)Children[i];
                    self.SetInputSystem(source);
                    source = self;
                }
            }
        }

        public int NumberOfInputPorts
        {
            get
            {
                if (Children != null && Children.Count > 0)
                {
                    return ((IQModelWire)Children[0]).NumberOfInputPorts;
                }
                // An empty or null child list reports one port, not zero.
                return 1;
            }
        }

        public int NumberOfOutputPorts
        {
            get
            {
                if (Children != null && Children.Count > 0)
                {
                    // Only the last child's output ports count, since that child produces the
                    // series output.
                    return ((IQModelWire)Children[Children.Count - 1]).NumberOfOutputPorts;
                }
                return 1;
            }
        }

        public QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal)
        {
            if(Children != null && Children.Count > 0)
            {
                // The port and signal pass unchanged to the last child, which resolves them to a
                // concrete system.
                return ((IQModelWire)Children[Children.Count - 1]).GetNonvirtualSystem(port, signal, out systemPort, out systemSignal);
            }
            throw new QException("There is no output system of the series because the series is empty.");
        }

        public void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0)
        {
            if(Children != null && Children.Count > 0)
            {
                ((IQModelWire)Children[0]).SetInputSignal(port, signal, source, sourcePort, sourceSignal);
                // Only the first child receives external input; the later children are fed by
                // WireSubsystems.
                return;
            }
            throw new QException("There is no input system of the series because the series is empty.");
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
            // Every port and signal argument is -1 here.
            SetInputSignal(-1, -1, source, -1, -1);
        }
    }
}
