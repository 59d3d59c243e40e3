/*
 * Event data pairing an optional learning module with an optional callback; both default to null
 * and are read-only.
 */
using System;
namespace Cyvator.qdex.Core.Library
{
	public class QLibraryEventArgs : EventArgs
	{
        public QLearningModule Module { get; private set; }
        public Action Action { get; private set; }

		public QLibraryEventArgs(QLearningModule module = null, Action action = null)
		{
            this.Module = module;
            this.Action = action;
		}
	}
}
