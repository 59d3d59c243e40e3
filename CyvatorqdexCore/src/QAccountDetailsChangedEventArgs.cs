/*
 * Carries whether an account details change succeeded, fixed at construction.
 */
namespace Cyvator.qdex.Core
{
	public class QAccountDetailsChangedEventArgs
	{
		public bool Success { get; private set; }

		public QAccountDetailsChangedEventArgs (bool success)
		{
			this.Success = success;
		}
	}
}
