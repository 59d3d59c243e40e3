/*
 * Reports a logout's outcome and which logout option applied; the option is the current session
 * unless the caller passes another.
 */
using System;
using Cyvator.qdex.Core.Account;

namespace Cyvator.qdex.Core
{
	public class QUserLogoutEventArgs
	{
		public bool Success { get; private set; }

		public QLogoutOption Type { get; private set; }

		public QUserLogoutEventArgs (bool success, QLogoutOption type = QLogoutOption.CurrentSession)
		{
			this.Success = success;
			this.Type = type;
		}
	}
}
