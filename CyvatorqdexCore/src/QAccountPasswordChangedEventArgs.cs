/*
 * Reports whether a password change succeeded; only the constructor sets the flag.
 */
namespace Cyvator.qdex.Core
{
	public class QAccountPasswordChangedEventArgs
	{
		public bool Success { get; private set; }

		public QAccountPasswordChangedEventArgs (bool success)
		{
			this.Success = success;
		}
	}
}
