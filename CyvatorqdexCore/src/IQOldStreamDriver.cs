/*
 * Declares a byte stream that can listen and accept, or connect, to a URI, then send and receive
 * buffers while reporting connection and available-data state.
 */
using System;

namespace Cyvator.qdex.Core
{
    public interface IQOldStreamDriver
    {
        bool Connected { get; }

        Uri URI { get; }

        int ReceiveBytesAvailable { get; }

        bool PendingConnectionsAvailable { get; }

        void Accept();

        void Listen(Uri URI);

        void Connect(Uri URI);

        void Close();

        int Send(byte[] Buffer, int Offset, int Size);

        int Receive(ref byte[] Buffer);
    }
}
