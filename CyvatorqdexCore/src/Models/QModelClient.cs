using System;
using System.Linq;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Models
{
	/// <summary>
	/// Handles client communications for a model.
	/// </summary>
	/// 
	public class QModelClient : QModel, IQModelError
	{
		private QClientStream stream;
		
		public event Action< string > OnError;

		public event Action OnConnected;
		private Action connectedAction;
		
		public event Action OnDisconnected;
		private Action disconnectedAction;

		public event Action OnReceive;
		private Action receiveAction;

		private QSenderQueue queue;

		/// <inheritdoc cref="QModel( IQModel )" />
		public QModelClient( IQModel parent, int receiveBufferSize = 8192, int sendBufferSize = 8192 ) :
			base( parent )
		{
			// Queue capacity is 100 pending event dispatches.
			queue = new QSenderQueue( 100 );
		
			// The actions are built once so each dispatch reads the current subscribers at the
			// moment it runs.
			connectedAction = () => OnConnected?.Invoke();
			disconnectedAction = () => OnDisconnected?.Invoke();
			receiveAction = () => OnReceive?.Invoke();

			stream = new QClientStream( receiveBufferSize, sendBufferSize );
		}

		/// <summary>
		/// The uniform resource identifier to connect to.
		/// </summary>
		public string Uri { get; set; }
		
		/// <summary>
		/// The timeout value in seconds for any blocking operation (i.e. connect).
		/// </summary>
		public double Timeout { get; set; }

		private void Connected()
		{
			// Dispatch is skipped when nobody listens, avoiding queue work.
			if( OnConnected != null ) {
				DoPropertyEvent( connectedAction, queue, nameof( Connected ) );
			}
		}

		private void Disconnected()
		{
			if( OnDisconnected != null ) {
				DoPropertyEvent( disconnectedAction, queue, nameof( Disconnected ) );
			}
		}

		private void ReceivedNewData()
		{
			if( OnReceive != null ) {
				DoPropertyEvent( receiveAction, queue, nameof( ReceivedNewData ) );
			}
		}
		
		/// <summary>
		/// Determines whether this client is connected.
		/// </summary>
		public bool IsOpen => stream.IsConnected;
		
		/// <summary>
		/// Attempts to connect with the underlying URI.
		/// </summary>
		public bool Open()
		{
			// Any handlers left from an earlier Open are removed first, so each is attached once.
			stream.OnConnected -= Connected;
			stream.OnDisconnected -= Disconnected;
			stream.OnReceive -= ReceivedNewData;
			stream.OnConnected += Connected;
			stream.OnDisconnected += Disconnected;
			stream.OnReceive += ReceivedNewData;
			
			// Timeout is in seconds and Connect takes milliseconds; 2.5 s becomes 2500 ms, with
			// the fraction below a millisecond truncated.
			return stream.Connect( Uri, ( int ) ( 1e3 * Timeout ) );
		}

		/// <summary>
		/// Sends a double array to the connected client.
		/// </summary>
		/// 
		/// <param name="values">The values to send.</param>
		/// 
		public int SendDoubleArray( double[] values ) => stream.SendDoubleArray( values );

		/// <summary>
		/// Receives a double array from the connected client.
		/// </summary>
		/// 
		/// <param name="values">The values to receive. This can be arbitrary in length.</param>
		/// 
		public int ReceiveDoubleArray( double[] values ) => stream.ReceiveDoubleArray( values );

		/// <summary>
		/// Closes this client's connection.
		/// </summary>
		public void Close()
		{
			// The stream is closed before unsubscribing, so a disconnect raised during Close still
			// reaches listeners.
			stream.Close();
			stream.OnConnected -= Connected;
			stream.OnDisconnected -= Disconnected;
			stream.OnReceive -= ReceivedNewData;
		}
	}
}
