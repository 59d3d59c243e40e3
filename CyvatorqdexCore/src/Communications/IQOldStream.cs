using System;

namespace Cyvator.qdex.Core.Communications
{
    /// <summary>
    /// The internal contract for the older synchronous stream. Each Connect and Listen overload
    /// exists in both string and Uri forms, and those two forms should behave the same. The
    /// NonBlocking overloads return a bool for whether the connect succeeded, while the plain
    /// overloads return nothing. The buffer-size overloads set the send and receive buffer sizes in
    /// bytes. The Receive and Send methods come in two families, for example ReceiveDoubles and
    /// ReceiveDoubleArray. Both take an array sized by the caller and return a count of elements,
    /// not bytes. Poll returns 0 on timeout and otherwise returns a bitmask of the events that
    /// occurred, so test its result with bitwise AND rather than equality. SetSwapBytes and
    /// SetCharacterFormat change how later data is encoded, so the two ends of a stream must agree
    /// on them before any transfer. Close ends this stream, while CloseAll ends all streams. The
    /// byte methods use sbyte, so values above 127 read as negative.
    /// </summary>
    internal interface IQOldStream
    {
        /// <summary>
        /// Accept a connection on a listening stream.
        /// </summary>
        /// <returns>The accepted stream.</returns>
        QOldStream Accept();

        /// <summary>
        /// Accept a connection on a listening stream.
        /// </summary>
        /// <param name="SendBufferSize">Size of the Send Buffer in Bytes.</param>
        /// <param name="ReceiveBufferSize">Size of  the Receive Buffer in Bytes.</param>
        /// <returns>The accepted stream.</returns>
        QOldStream Accept(int SendBufferSize, int ReceiveBufferSize);

        /// <summary>
        /// Close the stream.
        /// </summary>
        void Close();

        /// <summary>
        /// Close all streams.
        /// </summary>
        void CloseAll();

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        void Connect(string URI);

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        void Connect(Uri URI);

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="NonBlocking">Indicates if this connect should be blocking or not (normally false).</param>
        /// <returns>Returns true it it successfully connected.</returns>
        bool Connect(string URI, bool NonBlocking);

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="NonBlocking">Indicates if this connect should be blocking or not (normally false).</param>
        /// <returns>Returns true it it successfully connected.</returns>
        bool Connect(Uri URI, bool NonBlocking);

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="SendBufferSize">Size of the Send Buffer in Bytes.</param>
        /// <param name="ReceiveBufferSize">Size of  the Receive Buffer in Bytes.</param>
        void Connect(string URI, int SendBufferSize, int ReceiveBufferSize);

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="SendBufferSize">Size of the Send Buffer in Bytes.</param>
        /// <param name="ReceiveBufferSize">Size of  the Receive Buffer in Bytes.</param>
        void Connect(Uri URI, int SendBufferSize, int ReceiveBufferSize);

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="NonBlocking">Indicates if this connect should be blocking or not (normally false).</param>
        /// <param name="SendBufferSize">Size of the Send Buffer in Bytes.</param>
        /// <param name="ReceiveBufferSize">Size of  the Receive Buffer in Bytes.</param>
        /// <returns>Returns true it it successfully connected.</returns>
        bool Connect(string URI, bool NonBlocking, int SendBufferSize, int ReceiveBufferSize);

        /// <summary>
        /// Connect to a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="NonBlocking">Indicates if this connect should be blocking or not (normally false).</param>
        /// <param name="SendBufferSize">Size of the Send Buffer in Bytes.</param>
        /// <param name="ReceiveBufferSize">Size of  the Receive Buffer in Bytes.</param>
        /// <returns>Returns true it it successfully connected.</returns>
        bool Connect(Uri URI, bool NonBlocking, int SendBufferSize, int ReceiveBufferSize);

        /// <summary>
        /// Flush a stream.
        /// </summary>
        /// <returns>Returns true if successful, false otherwise.</returns>
        /// <remarks>The underlying implementation may take advantage of this call to send data buffered at the transport layer.</remarks>
        bool Flush();

        /// <summary>
        /// Get Character Format of a Stream.
        /// </summary>
        /// <returns>Character Format.</returns>
        QOldStream.QCharacterFormat GetCharacterFormat();

        /// <summary>
        /// Ignore data from a stream.
        /// </summary>
        /// <param name="NumberOfBytes">Number of Bytes to ignore.</param>
        /// <returns>Number of bytes ignored.</returns>
        int Ignore(int NumberOfBytes);

        /// <summary>
        /// Listen on a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        void Listen(string URI);

        /// <summary>
        /// Listen on a stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        void Listen(Uri URI);

        /// <summary>
        /// Listen on this stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="NonBlocking">Indicates wehether the listening stream should be blocking (false) or not (true).</param>
        void Listen(string URI, bool NonBlocking);

        /// <summary>
        /// Listen on this stream.
        /// </summary>
        /// <param name="URI">URI of stream (e.g. etht://domain:port)</param>
        /// <param name="NonBlocking">Indicates wehether the listening stream should be blocking (false) or not (true).</param>
        void Listen(Uri URI, bool NonBlocking);

        /// <summary>
        /// Blocks until the following event occurs on the network stream and returns the bitmask of that event. Returns 0 on timeout.
        /// </summary>
        /// <param name="TimeOut">Duration to wait to poll.</param>
        /// <param name="Flags">Poll for specified statuses.</param>
        int Poll(double TimeOut, int Flags);

        /// <summary>
        /// Receives double on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with Doubles.</param>
        /// <returns>The number of doubles to receive.</returns>
        int ReceiveDoubles(double[] Buffer);

        /// <summary>
        /// Receives shorts on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with Shorts.</param>
        /// <returns>The number of shorts to receive.</returns>
        int ReceiveShorts(short[] Buffer);

        /// <summary>
        /// Receives ints on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with Ints.</param>
        /// <returns>The number of ints to receive.</returns>
        int ReceiveInts(int[] Buffer);

        /// <summary>
        /// Receives longs on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with longs.</param>
        /// <returns>The number of longs to receive.</returns>
        int ReceiveLongs(long[] Buffer);

        /// <summary>
        /// Receives bytes on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with bytes.</param>
        /// <returns>The number of bytes to receive.</returns>
        int ReceiveBytes(sbyte[] Buffer);

        /// <summary>
        /// Receives floats on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with floats.</param>
        /// <returns>The number of floats to receive.</returns>
        int ReceiveFloats(float[] Buffer);

        /// <summary>
        /// Receives double on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with Doubles.</param>
        /// <returns>The number of doubles to receive.</returns>
        int ReceiveDoubleArray(double[] Buffer);

        /// <summary>
        /// Receives shorts on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with Shorts.</param>
        /// <returns>The number of shorts to receive.</returns>
        int ReceiveShortArray(short[] Buffer);

        /// <summary>
        /// Receives ints on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with Ints.</param>
        /// <returns>The number of ints to receive.</returns>
        int ReceiveIntArray(int[] Buffer);

        /// <summary>
        /// Receives longs on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with longs.</param>
        /// <returns>The number of longs to receive.</returns>
        int ReceiveLongArray(long[] Buffer);

        /// <summary>
        /// Receives bytes on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with bytes.</param>
        /// <returns>The number of bytes to receive.</returns>
        int ReceiveByteArray(sbyte[] Buffer);

        /// <summary>
        /// Receives floats on this stream.
        /// </summary>
        /// <param name="Buffer">Array to receive and fill with floats.</param>
        /// <returns>The number of floats to receive.</returns>
        int ReceiveFloatArray(float[] Buffer);

        /// <summary>
        /// Sends doubles on this stream.
        /// </summary>
        /// <param name="Buffer">Array with doubles to stream.</param>
        /// <returns>The number of doubles sent.</returns>
        int SendDoubles(double[] Buffer);

        /// <summary>
        /// Sends shorts on this stream.
        /// </summary>
        /// <param name="Buffer">Array with shorts to stream.</param>
        /// <returns>The number of shorts sent.</returns>
        int SendShorts(short[] Buffer);

        /// <summary>
        /// Sends integers on this stream.
        /// </summary>
        /// <param name="Buffer">Array with integers to stream.</param>
        /// <returns>The number of integers sent.</returns>
        int SendInts(int[] Buffer);

        /// <summary>
        /// Sends longs on this stream.
        /// </summary>
        /// <param name="Buffer">Array of longs to stream.</param>
        /// <returns>The number of longs sent.</returns>
        int SendLongs(long[] Buffer);

        /// <summary>
        /// Sends bytes on this stream.
        /// </summary>
        /// <param name="Buffer">Array of bytes to stream.</param>
        /// <returns>The number of bytes sent.</returns>
        int SendBytes(sbyte[] Buffer);

        /// <summary>
        /// Sends floats on this stream.
        /// </summary>
        /// <param name="Buffer">Array of float to stream.</param>
        /// <returns>The number of floats sent.</returns>
        int SendFloats(float[] Buffer);

        /// <summary>
        /// Sends doubles on this stream.
        /// </summary>
        /// <param name="Buffer">Array with doubles to stream.</param>
        /// <returns>The number of doubles sent.</returns>
        int SendDoubleArray(double[] Buffer);

        /// <summary>
        /// Sends shorts on this stream.
        /// </summary>
        /// <param name="Buffer">Array with shorts to stream.</param>
        /// <returns>The number of shorts sent.</returns>
        int SendShortArray(short[] Buffer);

        /// <summary>
        /// Sends integers on this stream.
        /// </summary>
        /// <param name="Buffer">Array with integers to stream.</param>
        /// <returns>The number of integers sent.</returns>
        int SendIntArray(int[] Buffer);

        /// <summary>
        /// Sends longs on this stream.
        /// </summary>
        /// <param name="Buffer">Array of longs to stream.</param>
        /// <returns>The number of longs sent.</returns>
        int SendLongArray(long[] Buffer);

        /// <summary>
        /// Sends bytes on this stream.
        /// </summary>
        /// <param name="Buffer">Array of bytes to stream.</param>
        /// <returns>The number of bytes sent.</returns>
        int SendByteArray(sbyte[] Buffer);

        /// <summary>
        /// Sends floats on this stream.
        /// </summary>
        /// <param name="Buffer">Array of float to stream.</param>
        /// <returns>The number of floats sent.</returns>
        int SendFloatArray(float[] Buffer);

        /// <summary>
        /// Sets Character Format of a Stream.
        /// </summary>
        /// <param name="CharacterFormat">Character Format.</param>
        void SetCharacterFormat(QOldStream.QCharacterFormat CharacterFormat);

        /// <summary>
        /// Sets Byte Swap.
        /// </summary>
        /// <param name="Swap">True if Bytes should be swapped (big-endian to little endian or vice versa), false otherwise.</param>
        void SetSwapBytes(bool Swap);

        /// <summary>
        /// Shutdown the stream.
        /// </summary>
        void Shutdown();
    }
}
