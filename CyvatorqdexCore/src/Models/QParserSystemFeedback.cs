/*
 * Joins its one or two child systems into a loop through a two-input sum it creates, and presents
 * the loop as a single wire. Inputs are forwarded to that sum, and outputs come from the first
 * child. WireSubsystems must run before any SetInput call, because sum stays null until then and
 * those calls throw. Every child must implement IQModelWire or the casts fail.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QParserSystemFeedback : QModelGroup, IQModelWire
    {
        /// <summary>
        /// Read only when WireSubsystems runs; changing it later does not rewire an existing sum.
        /// </summary>
        public bool UsePositiveFeedback;

        /// <summary>
        /// Set by WireSubsystems for one or two children; stays null for none, or before wiring.
        /// </summary>
        IQModelWire sum;

        public QParserSystemFeedback(IQModel parent) : base(parent)
        {
            UsePositiveFeedback = false;
            sum = null;
        }

        public void WireSubsystems(QModelSolver solver)
        {
            if (Children != null)
            {
                var count = Children.Count;

                switch (count)
                {
                    case 0:
                        // Nothing to do
                        break;

                    case 1:
                        {
                            // This group is a feedback loop containing a single feedback path back around the sum.

                            var options = UsePositiveFeedback ? null : "+-";
                            // Positive feedback passes null options, otherwise "+-". Calling
                            // WireSubsystems again builds a new sum with a new ID and replaces the
                            // old one.
                            sum = new QModelSystemSum(solver, 2, options);
                            ((QModelSystem)sum).ID = Guid.NewGuid();
                            var subsystem = (IQModelWire)Children[0];
                            subsystem.SetInputSystem(sum);
                            // Closes the loop sum → child → sum port 1, with the child's port 0 as
                            // the fed-back signal.
                            sum.SetInputSignals(1, subsystem, 0);
                        }
                        break;

                    case 2:
                        {
                            // This group is a feedback path containing a forward path feeding the sum and a backward path feeding back around the sum.

                            var options = UsePositiveFeedback ? null : "+-";
                            sum = new QModelSystemSum(solver, 2, options);
                            ((QModelSystem)sum).ID = Guid.NewGuid();
                            var subsystem = (IQModelWire)Children[0];
                            subsystem.SetInputSystem(sum);
                            var feedback = (IQModelWire)Children[1];
                            feedback.SetInputSystem(subsystem);
                            // Loop is sum → forward child → feedback child → sum port 1; the
                            // loop's output remains the forward child's, per NumberOfOutputPorts.
                            sum.SetInputSignals(1, feedback, 0);
                        }
                        break;

                    default:
                        // Three or more children are rejected.
                        throw new QException("Feedback elements only support one or two systems (forward path and feedback path). Use series to place more than one system in series in either path.");
                }
            }
        }

        public int NumberOfInputPorts
        {
            // Always 1, whatever the children.
            get { return 1; }
        }

        public int NumberOfOutputPorts
        {
            get
            {
                // Follows the first child's output ports; 1 when there are no children.
                return (Children != null) && (Children.Count > 0) ? ((IQModelWire)Children[0]).NumberOfOutputPorts : 1;
            }
        }

        public QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal)
        {
            if ((Children != null) && (Children.Count > 0))
            {
                return ((IQModelWire)Children[0]).GetNonvirtualSystem(port, signal, out systemPort, out systemSignal);
            }
            else
            {
                throw new QException("There is no output system of the feedback loop because the feedback loop is empty.");
            }
        }

        public void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0)
        {
            if (sum != null)
            {
                sum.SetInputSignal(port, signal, source, sourcePort, sourceSignal);
            }
            else
            {
                throw new QException("There is no input to the feedback loop because the feedback loop is empty.");
            }
        }

        public void SetInputSignals(int port, int signalOffset, IQModelWire source, int sourcePort = 0)
        {
            // Passes -1 as sourceSignal and leaves the sum to interpret it.
            SetInputSignal(port, signalOffset, source, sourcePort, -1);
        }

        public void SetInputSignals(int port, IQModelWire source, int sourcePort = 0)
        {
            SetInputSignal(port, -1, source, sourcePort, -1);
        }

        public void SetInputSystem(IQModelWire source)
        {
            // Passes -1 for every index and leaves the sum to interpret them.
            SetInputSignal(-1, -1, source, -1, -1);
        }
    }
}
