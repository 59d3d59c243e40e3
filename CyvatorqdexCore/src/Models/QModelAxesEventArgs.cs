using System;

namespace Cyvator.qdex.Core.Models
{
	/// <summary>
	/// An EventArgs subclass that adds no members and carries no data.
	/// </summary>
	public class QModelAxesEventArgs : EventArgs
	{
        public QModelAxesEventArgs()
        {
        }
	}
}
