/*
 * Reports whether a login succeeded; the flag is fixed at construction.
 */
namespace Cyvator.qdex.Core
{
	public class QUserLoginEventArgs
	{
		public bool Success { get; private set; }

		public QUserLoginEventArgs (bool success)
		{
			this.Success = success;
		}
	}
}
