/*
 * Reports whether account registration succeeded; the result is read-only after construction.
 */
namespace Cyvator.qdex.Core
{
	public class QAccountRegistrationEventArgs
	{
		public bool Success { get; private set; }

		public QAccountRegistrationEventArgs (bool success)
		{
			this.Success = success;
		}
	}
}
