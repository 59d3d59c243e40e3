using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Models
{
	/// <summary>
	/// Handles local stream manipulation for a model.
	/// </summary>
	/// 
	public class QModelStream : QModel
	{
		/// <summary>
		/// The local stream.
		/// </summary>
		public QAsyncStream Stream { get; private set; }
		
		/// <summary>
		/// The target URI this stream holds.
		/// </summary>
		public string Uri { get; set; }

		/// <inheritdoc cref="QModel( IQModel )" />
		public QModelStream( IQModel parent ) :
			base( parent )
		{
			// Receive and send buffers are fixed at 8192 bytes each.
			Stream = new QAsyncStream( 8192, 8192 );
		}
	}
}
