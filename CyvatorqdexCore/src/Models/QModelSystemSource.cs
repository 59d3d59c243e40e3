/*
 * Abstract base for source systems, which have no inputs. The two-argument constructor passes zero
 * input ports to the base, and every input-wiring overload throws a QException naming this system,
 * so connecting anything into a source fails.
 */
namespace Cyvator.qdex.Core.Models
{
    public abstract class QModelSystemSource : QModelSystem
    {
        /// <summary>
        /// This overload leaves the port counts to the base constructor.
        /// </summary>
        public QModelSystemSource(QModelSolver context) : base(context)
        { }

        public QModelSystemSource(QModelSolver context, int numOutputPorts) : base(context, 0, numOutputPorts)
        { }

        public override void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0)
        {
            throw new QException(string.Format(CoreResources.CannotConnectInputToSource_Name, Name));
        }

        public override void SetInputSignals(int port, int signalOffset, IQModelWire source, int sourcePort = 0)
        {
            throw new QException(string.Format(CoreResources.CannotConnectInputToSource_Name, Name));
        }

        public override void SetInputSignals(int port, IQModelWire source, int sourcePort = 0)
        {
            throw new QException(string.Format(CoreResources.CannotConnectInputToSource_Name, Name));
        }

        public override void SetInputSystem(IQModelWire source)
        {
            throw new QException(string.Format(CoreResources.CannotConnectInputToSource_Name, Name));
        }
    }
}
