/*
 * Declares wiring between model blocks: port counts, tracing a port's signal back to its
 * nonvirtual system, and connecting inputs to a source's output ports or signals.
 */
namespace Cyvator.qdex.Core.Models {
  public interface IQModelWire {
    int NumberOfInputPorts { get; }
    int NumberOfOutputPorts { get; }

    QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal);

    void SetInputSignal(int port, int signal, IQModelWire source, int sourcePort = 0, int sourceSignal = 0);
    void SetInputSignals(int port, int signalOffset, IQModelWire source, int sourcePort = 0);
    void SetInputSignals(int port, IQModelWire source, int sourcePort = 0);
    void SetInputSystem(IQModelWire source);

  }
}
