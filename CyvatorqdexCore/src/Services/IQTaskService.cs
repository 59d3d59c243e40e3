/*
 * Keyed task registry: add, remove or cancel tasks by string key, each with an optional
 * cancellation action.
 */
using System.Threading;

namespace Cyvator.qdex.Core.Services {
  public interface IQTaskService {
    bool AddTask( string key, System.Action action, System.Action cancellationAction = null );
    bool RemoveTask( string key );
    bool CancelTask( string key );

    CancellationTokenSource GetCancellationTokenSource( string key );
  }

}
