using System.Threading;
using Unity;

namespace Cyvator.qdex.Core.Threading {
  /// <summary>
  /// Implementation of threading.
  /// </summary>
  public class QThread : IQThread {
    private Thread thread = null;

    /// <summary>
    /// Initializes the underlying thread.
    /// </summary>
    /// <param name="start">Routine to pass to the underlying thread routine.</param>
    [InjectionConstructor]
    public QThread(ThreadRoutine start) {
      // The routine receives the object passed to Start.
      thread = new Thread((obj) => {
        start(obj);
      });
    }

    /// <summary>
    /// Starts the underlying thread.
    /// </summary>
    /// <param name="parameter">Parameter to pass to the underlying thread routine (can be null).</param>
    public void Start(object parameter) {
      thread.Start(parameter);
    }

    // Blocks the calling thread until a thread terminates.
    public void Join() {
      thread.Join();
    }
  }
}
