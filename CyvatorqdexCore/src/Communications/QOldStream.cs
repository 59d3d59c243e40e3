/*
 * Wraps a driver, chosen by URI scheme, in a byte stream that queues outgoing and incoming bytes
 * and converts typed values through shared converters, with optional byte swapping. Connect, or
 * Listen followed by Accept, sets up the driver, sizes the queues and driver arrays in
 * InitializeBuffers, and registers the instance in the static Streams list that Close and CloseAll
 * work from. Send and Poke calls only add bytes to memory, and Flush moves the send queue to the
 * driver in chunks. Receive, Ignore and Peek calls first pull driver data into the receive queue,
 * then decode or drop whole elements from its front. Most calls report failures as QError codes in
 * their return value rather than throwing, and in non-blocking mode they return WouldBlock instead
 * of waiting.
 */
namespace Cyvator.qdex.Core.Communications
{
    using Cyvator.qdex.Core.Data;
    using Cyvator.qdex.Core.Timing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Unity;

    /// <summary>
    /// Accept returns this same instance rather than a new one, so one object serves both the
    /// listening driver and the connection it accepts.
    /// </summary>
    public class QOldStream : IQOldStream
    {
        /// <summary>
        /// Registry of streams that connected or accepted successfully. Connect and Accept add to
        /// it without checking for an existing entry, and Close removes one matching entry.
        /// </summary>
        public static List<QOldStream> Streams { get; private set; }
        public Uri URI { get; private set; }
        /// <summary>
        /// Null until Listen or Connect. While it is null, Flush and Poll throw QStreamException
        /// and Connected reports false.
        /// </summary>
        public IQOldStreamDriver Driver { get; private set; }
        /// <summary>
        /// Only stored and returned here. The constructor sets Auto, and no conversion in this
        /// class reads it.
        /// </summary>
        public QCharacterFormat CharacterFormat { get; private set; }

        /// <summary>
        /// Passed to every converter call, so it affects typed sends, receives, pokes and peeks
        /// alike. The raw byte Send and SendArray ignore it.
        /// </summary>
        public bool Swap { get; private set; }
        /// <summary>
        /// Set by Listen and Connect. When it is true, sends and PokeEnd return WouldBlock on a
        /// full queue, receives return WouldBlock after one short read, and Accept throws a
        /// QStreamException carrying WouldBlock when nothing is pending.
        /// </summary>
        public bool NonBlocking { get; private set; }
        public bool Connected
        {
            get
            {
                if (Driver == null) return false;
                return Driver.Connected;
            }
        }

        /// <summary>
        /// Set by InitializeBuffers. It sizes driverReceiveArray, but it does not cap the receive
        /// queue, which grows with whatever the driver delivers.
        /// </summary>
        public int ReceiveBufferSize { get; private set; }
        /// <summary>
        /// Non-blocking sends test against this value, and it is also the Flush chunk size through
        /// driverSendArray. A single send can still push the queue past it, because the test runs
        /// before enqueueing.
        /// </summary>
        public int SendBufferSize { get; private set; }
        public Queue<byte> ReceiveBuffer { get; private set; }
        public Queue<byte> SendBuffer { get; private set; }
        /// <summary>
        /// Holds the bytes of one poke group between PokeBegin and PokeEnd.
        /// </summary>
        public QDataBuffer<byte> PokeBuffer { get; private set; }
        public QDataBuffer<byte> PeekBuffer { get; private set; }
        /// <summary>
        /// result, bytesSent, bytesFlushed and bytesReceived are per-instance scratch values. Each
        /// call that uses one overwrites it, so a value means something only inside the call that
        /// set it.
        /// </summary>
        private int result = 0;
        private int bytesSent = 0;
        private int bytesFlushed = 0;
        private int bytesReceived = 0;
        /// <summary>
        /// Running byte count of the open poke group. PokeEnd copies exactly this many bytes.
        /// </summary>
        private int bytesPoked = 0;
        /// <summary>
        /// Offset into the receive queue where the next peek starts. PeekEnd dequeues this many
        /// bytes, and PeekBegin resets it to zero without dequeuing anything.
        /// </summary>
        private int bytesPeeked = 0;
        /// <summary>
        /// These flags make Poke and Peek calls throw QException when they run outside a Begin/End
        /// group.
        /// </summary>
        private bool poking = false;
        private bool peeking = false;
        /// <summary>
        /// Staging array of SendBufferSize bytes. Flush copies each chunk here before handing it to
        /// the driver.
        /// </summary>
        private byte[] driverSendArray;
        /// <summary>
        /// Passed by ref to Driver.Receive. The number of bytes the driver reports is copied from
        /// here into the receive queue.
        /// </summary>
        private byte[] driverReceiveArray;

        /// <summary>
        /// The default blocking state.
        /// </summary>
        const bool DEFAULT_NON_BLOCKING_STATE = false;

        /// <summary>
        /// Time in milliseconds of delay between checks for blocking operations.
        /// </summary>
        const int DEFAULT_BLOCKING_DELAY_MS = 50;


        /// <summary>
        /// Value (in bytes) of the default size of the buffer used for reading using a stream driver.
        /// </summary>
        const int DEFAULT_RECEIVE_BUFFER_SIZE = 8192;

        /// <summary>
        /// Value (in bytes) of the default size of the buffer used for writing using a stream driver.
        /// </summary>
        const int DEFAULT_SEND_BUFFER_SIZE = 8192;

        public enum QCharacterFormat
        {
            Auto,
            Utf16,
            Utf32,
            Utf8
        }

        /// <summary>
        /// One converter per element type, shared by all streams. Converter.Size is the byte width
        /// that turns byte counts into element counts.
        /// </summary>
        static QConverter.SByteConverter sbyteConverter = new QConverter.SByteConverter();
        static QConverter.ShortConverter shortConverter = new QConverter.ShortConverter();
        static QConverter.IntConverter intConverter = new QConverter.IntConverter();
        static QConverter.LongConverter longConverter = new QConverter.LongConverter();
        static QConverter.FloatConverter floatConverter = new QConverter.FloatConverter();
        static QConverter.DoubleConverter doubleConverter = new QConverter.DoubleConverter();

        /// <summary>
        /// Leaves Driver and every buffer null. Connect, or Listen followed by Accept, must run
        /// before sending, receiving, poking or peeking.
        /// </summary>
        public QOldStream()
        {
            SetCharacterFormat(QCharacterFormat.Auto);
        }

        /// <summary>
        /// Only drops the queue references. The driver is closed only through Close.
        /// </summary>
        ~QOldStream()
        {
            SendBuffer = null;
            ReceiveBuffer = null;
        }

        static QOldStream()
        {
            Streams = new List<QOldStream>();
        }

        /// <summary>
        /// Overloads without NonBlocking use blocking mode. The string forms build a Uri, which
        /// throws UriFormatException on a malformed string.
        /// </summary>
        public void Listen(String URI)
        {
            Listen(new Uri(URI));
        }

        public void Listen(Uri URI)
        {
            Listen(URI, false);
        }

        public void Listen(String URI, bool NonBlocking)
        {
            Listen(new Uri(URI), NonBlocking);
        }

        /// <summary>
        /// Loads the driver and starts listening, but leaves the buffers uninitialized; Accept
        /// creates them. Unlike Connect, this method does not catch driver failures.
        /// </summary>
        public void Listen(Uri URI, bool NonBlocking)
        {
            this.URI = URI;
            this.NonBlocking = NonBlocking;
            Driver = LoadDriverFrom(URI);
            Driver.Listen(URI);
        }

        public QOldStream Accept()
        {
            return Accept(DEFAULT_SEND_BUFFER_SIZE, DEFAULT_RECEIVE_BUFFER_SIZE);
        }

        /// <summary>
        /// Asks the driver for a connection, then sizes the buffers and registers this instance. A
        /// QStreamException from the driver yields null. A non-blocking call with nothing pending
        /// throws QStreamException with WouldBlock before the try, so callers must handle both
        /// outcomes.
        /// </summary>
        public QOldStream Accept(int SendBufferSize, int ReceiveBufferSize)
        {
            if (NonBlocking && !Driver.PendingConnectionsAvailable)
                throw new QStreamException(QError.WouldBlock);

            if (Driver == null)
                throw new QStreamException("Must call Listen(..) with a URI first!", new NullReferenceException(nameof(Driver)));

            try
            {
                Driver.Accept();
                InitializeBuffers(SendBufferSize, ReceiveBufferSize);

                if (Streams != null)
                    Streams.Add(this);
                return this;
            }
            catch (QStreamException)
            {
                return null;
            }
        }

        /// <summary>
        /// The void overloads drop the bool result, so a failed connect shows up only through
        /// Connected or the results of later calls.
        /// </summary>
        public void Connect(String URI)
        {
            Connect(new Uri(URI), DEFAULT_NON_BLOCKING_STATE, DEFAULT_SEND_BUFFER_SIZE, DEFAULT_RECEIVE_BUFFER_SIZE);
        }

        public void Connect(Uri URI)
        {
            Connect(URI, DEFAULT_NON_BLOCKING_STATE, DEFAULT_SEND_BUFFER_SIZE, DEFAULT_RECEIVE_BUFFER_SIZE);
        }

        public bool Connect(String URI, bool NonBlocking)
        {
            return Connect(new Uri(URI), NonBlocking, DEFAULT_SEND_BUFFER_SIZE, DEFAULT_RECEIVE_BUFFER_SIZE);
        }

        public bool Connect(Uri URI, bool NonBlocking)
        {
            return Connect(URI, NonBlocking, DEFAULT_SEND_BUFFER_SIZE, DEFAULT_RECEIVE_BUFFER_SIZE);
        }

        public void Connect(String URI, int SendBufferSize, int ReceiveBufferSize)
        {
            Connect(new Uri(URI), DEFAULT_NON_BLOCKING_STATE, SendBufferSize, ReceiveBufferSize);
        }

        public void Connect(Uri URI, int SendBufferSize, int ReceiveBufferSize)
        {
            Connect(URI, DEFAULT_NON_BLOCKING_STATE, SendBufferSize, ReceiveBufferSize);
        }

        public bool Connect(String URI, bool NonBlocking, int SendBufferSize, int ReceiveBufferSize)
        {
            return Connect(new Uri(URI), NonBlocking, SendBufferSize, ReceiveBufferSize);
        }

        /// <summary>
        /// Replaces URI, mode and driver, connects, then resets the queues. Only QStreamException
        /// becomes false; other exceptions propagate. A reconnect on the same instance clears any
        /// bytes still queued from before.
        /// </summary>
        public bool Connect(Uri URI, bool NonBlocking, int SendBufferSize, int ReceiveBufferSize)
        {
            this.URI = URI;
            this.NonBlocking = NonBlocking;

            try
            {
                Driver = LoadDriverFrom(URI);
                Driver.Connect(URI);
                // Buffers are reset only after a successful connect, so a failed attempt leaves
                // the old queues as they were.
                InitializeBuffers(SendBufferSize, ReceiveBufferSize);

                if (Streams != null)
                    Streams.Add(this);

                return true;
            }
            catch (QStreamException)
            {
                return false;
            }
        }

        internal int Send(Byte[] ByteBuffer)
        {
            return Send(ByteBuffer, ByteBuffer.Length);
        }

        /// <summary>
        /// Copies the first Count bytes onto the send queue and returns Count; nothing reaches the
        /// driver until Flush. Example: with SendBufferSize 8192 and 8000 bytes queued, a
        /// non-blocking send of 500 bytes is accepted and leaves 8500 queued, and the next send
        /// returns WouldBlock.
        /// </summary>
        internal int Send(byte[] ByteBuffer, int Count)
        {
            if (NonBlocking && SendBuffer.Count >= SendBufferSize)
                return (int)QError.WouldBlock;

            bytesSent = 0;
            for (int i = 0; i < Count; i++)
            {
                SendBuffer.Enqueue(ByteBuffer[i]);
                bytesSent++;
            }

            return bytesSent;
        }

        /// <summary>
        /// Queues the whole array the same way as Send and returns its length.
        /// </summary>
        internal int SendArray(byte[] ByteBuffer)
        {
            if (NonBlocking && SendBuffer.Count >= SendBufferSize)
                return (int)QError.WouldBlock;

            foreach (byte b in ByteBuffer)
                SendBuffer.Enqueue(b);

            return ByteBuffer.Length;
        }

        /// <summary>
        /// Converts all elements to bytes using the swap setting, then divides the queued byte
        /// count by Converter.Size to get an element count. If Size were 4, three ints would queue
        /// 12 bytes and return 3.
        /// </summary>
        internal int Send<T>(T[] Buffer, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            return Send(Converter.ConvertToBytes(Buffer, Swap)) / Converter.Size;
        }

        internal int SendArray<T>(T[] Buffer, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            return SendArray(Converter.ConvertToBytes(Buffer, Swap)) / Converter.Size;
        }

        /// <summary>
        /// Returns 1 when the value is queued, because its bytes divide evenly by Size.
        /// </summary>
        int Send<T>(T Value, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            return Send(Converter.ConvertToBytes(Value, Swap)) / Converter.Size;
        }

        public int SendByte(sbyte Value) { return Send(Value, sbyteConverter); }
        public int SendShort(Int16 Value) { return Send(Value, shortConverter); }
        public int SendInt(Int32 Value) { return Send(Value, intConverter); }
        public int SendLong(Int64 Value) { return Send(Value, longConverter); }
        public int SendFloat(Single Value) { return Send(Value, floatConverter); }
        public int SendDouble(Double Value) { return Send(Value, doubleConverter); }

        public int SendBytes(sbyte[] Buffer) { return Send(Buffer, sbyteConverter); }
        public int SendShorts(Int16[] Buffer) { return Send(Buffer, shortConverter); }
        public int SendInts(Int32[] Buffer) { return Send(Buffer, intConverter); }
        public int SendLongs(Int64[] Buffer) { return Send(Buffer, longConverter); }
        public int SendFloats(Single[] Buffer) { return Send(Buffer, floatConverter); }
        public int SendDoubles(Double[] Buffer) { return Send(Buffer, doubleConverter); }

        public int SendByteArray(sbyte[] Buffer) { return SendArray(Buffer, sbyteConverter); }
        public int SendShortArray(Int16[] Buffer) { return SendArray(Buffer, shortConverter); }
        public int SendIntArray(Int32[] Buffer) { return SendArray(Buffer, intConverter); }
        public int SendLongArray(Int64[] Buffer) { return SendArray(Buffer, longConverter); }
        public int SendFloatArray(Single[] Buffer) { return SendArray(Buffer, floatConverter); }
        public int SendDoubleArray(Double[] Buffer) { return SendArray(Buffer, doubleConverter); }

        /// <summary>
        /// Returns true only when the send queue is empty afterward. False means the stream is
        /// disconnected or the driver took part of a chunk, and any unsent bytes stay queued in
        /// their original order.
        /// </summary>
        public bool Flush()
        {
            if (Driver == null)
                throw new QStreamException("Must call Listen(URI) or Connect(URI) before calling Flush()!", new NullReferenceException(nameof(Driver)));

            if (SendBuffer == null)
                throw new QStreamException("Must call InitializeBuffer(int, int) before calling Flush()!", new NullReferenceException(nameof(SendBuffer)));

            // In non-blocking mode an empty queue counts as flushed even when disconnected. In
            // blocking mode the connection check comes first.
            if (NonBlocking && SendBuffer.Count == 0)
                return true;

            if (!Connected)
                return false;

            bytesFlushed = 0;
            // Hands the queue to the driver in chunks no larger than the driver array. Bytes leave
            // the queue only once the driver has accepted them.
            while (SendBuffer.Count > 0)
            {
                // Example: with 20000 bytes queued and an 8192-byte array, successive passes send
                // 8192, 8192 and 3616 bytes. Each chunk is copied from the queue front without
                // dequeuing.
                int chunk = 0;
                foreach (byte b in SendBuffer)
                {
                    if (chunk == driverSendArray.Length)
                        break;
                    driverSendArray[chunk++] = b;
                }

                // A negative return is an error code: Math.Max keeps it out of bytesFlushed, and
                // the dequeue loop removes nothing. Stopping on zero also ends the loop when the
                // driver accepts nothing or the array is empty, which would otherwise repeat
                // forever.
                int sent = Driver.Send(driverSendArray, 0, chunk);
                for (int i = 0; i < sent; i++)
                    SendBuffer.Dequeue();
                bytesFlushed += Math.Max(sent, 0);

                // Success means the driver accepted every byte. On a shortfall the rest stays
                // queued for a later Flush.
                if (sent < chunk || sent <= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Makes sure at least MinimumBytes sit in the receive queue. It returns the bytes read
        /// from the driver in this call, or a negative code, and callers here test only the sign.
        /// When the queue already holds enough, it makes at most one extra read if the driver
        /// reports pending bytes, and it returns 0 even if that read added data. Receive(0)
        /// therefore tops up the queue without waiting.
        /// </summary>
        private int Receive(int MinimumBytes)
        {
            if (!Connected)
                return (int)QError.ConnectionLost;

            bytesReceived = 0;

            //If data in buffer isn't enough, receive from socket
            if (ReceiveBuffer.Count < MinimumBytes)
            {
                // In blocking mode this keeps reading until the queue reaches MinimumBytes or the
                // driver returns an error. Reads of zero bytes keep it looping.
                while (ReceiveBuffer.Count < MinimumBytes)
                {
                    result = Driver.Receive(ref driverReceiveArray);

                    // Negative values of result correspond to error codes.
                    if (result < 0)
                    {
                        bytesReceived = result;
                        break;
                    }

                    for (int i = 0; i < result; i++)
                        ReceiveBuffer.Enqueue(driverReceiveArray[i]);

                    // Non-blocking mode tries a single read, and bytes already read stay queued,
                    // so the next call needs fewer. Example: needing 8 bytes with 3 queued, a read
                    // of 2 leaves 5 queued and returns WouldBlock.
                    if (NonBlocking && ReceiveBuffer.Count < MinimumBytes)
                        return (int)QError.WouldBlock;

                    // result >= 0
                    bytesReceived += result;
                }
            }
            else
            {
                //If receive buffer isn't empty, check what's been received and put that in buffer as well
                if (Driver.ReceiveBytesAvailable > 0)
                {
                    result = Driver.Receive(ref driverReceiveArray);

                    // Negative values of result correspond to error codes.
                    if (result < 0)
                    {
                        bytesReceived = result;
                    }
                    else
                    {
                        for (int i = 0; i < result; i++)
                            ReceiveBuffer.Enqueue(driverReceiveArray[i]);
                    }
                }
            }

            return bytesReceived;
        }

        /// <summary>
        /// Waits for Minimum elements' worth of bytes, then decodes as many whole elements as the
        /// queue holds, up to Maximum, and leaves any partial element queued. Example: with Size 4,
        /// Maximum 10 and 18 bytes queued, 4 elements use 16 bytes, 2 bytes remain, and 4 is
        /// returned.
        /// </summary>
        private int Receive<T>(T[] Buffer, int Minimum, int Maximum, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            bytesReceived = Receive(Minimum * Converter.Size); //get data from stream and put into queue
            if (bytesReceived < 0)
                return bytesReceived;

            //fill buffer provided with value from queue
            int numToDequeue = ReceiveBuffer.Count / Converter.Size;
            numToDequeue = numToDequeue > Maximum ? Maximum : numToDequeue;
            byte[] tempBytes = new byte[Converter.Size];
            for (int i = 0; i < numToDequeue; i++)
            {
                for (int j = 0; j < Converter.Size; j++)
                {
                    tempBytes[j] = ReceiveBuffer.Dequeue();
                }

                Buffer[i] = Converter.ConvertFromBytes(tempBytes, 0, Swap);
            }

            return numToDequeue;
        }

        /// <summary>
        /// Value is set to default before any exit, so it is defined even when an error code comes
        /// back. Success returns 1.
        /// </summary>
        private int Receive<T>(out T Value, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            bytesReceived = Receive(Converter.Size);
            Value = default(T);
            if (bytesReceived < 0)
                return bytesReceived;

            if (ReceiveBuffer.Count / Converter.Size < 1)
                return (int)QError.InsufficientData;

            byte[] tempBytes = new byte[Converter.Size];
            for (int i = 0; i < Converter.Size; i++)
            {
                tempBytes[i] = ReceiveBuffer.Dequeue();
            }

            Value = Converter.ConvertFromBytes(tempBytes, 0, Swap);

            return 1;
        }

        /// <summary>
        /// Takes only whole multiples of AtomicBytes from the queue, capped at the buffer length,
        /// and returns the byte count. Example: AtomicBytes 4 with 10 bytes queued takes 8 and
        /// leaves 2; with a 6-byte buffer it takes 6 and logs a warning.
        /// </summary>
        internal int Receive(Byte[] AtomicBuffer, int AtomicBytes)
        {
            bytesReceived = Receive(AtomicBytes);
            if (bytesReceived < 0)
                return bytesReceived;

            bytesReceived = ReceiveBuffer.Count / AtomicBytes * AtomicBytes;

            if (bytesReceived > AtomicBuffer.Length)
            {
                bytesReceived = AtomicBuffer.Length;
                QLog.Write(this, "WARNING: AtomicBuffer provided is smaller than the number of bytes received. This will have a negative impact on stream receive performance.", QLogLevel.Information);
            }

            for (int i = 0; i < bytesReceived; i++)
                AtomicBuffer[i] = ReceiveBuffer.Dequeue();

            return bytesReceived;
        }

        public int ReceiveByte(out sbyte Value) { return Receive(out Value, sbyteConverter); }
        public int ReceiveShort(out Int16 Value) { return Receive(out Value, shortConverter); }
        public int ReceiveInt(out Int32 Value) { return Receive(out Value, intConverter); }
        public int Receive(out Int64 Value) { return Receive(out Value, longConverter); }
        public int ReceiveFloat(out Single Value) { return Receive(out Value, floatConverter); }
        public int ReceiveDouble(out Double Value) { return Receive(out Value, doubleConverter); }

        /// <summary>
        /// These plural forms wait for just one element, then decode whatever whole elements are
        /// queued, up to the array length.
        /// </summary>
        public int ReceiveBytes(sbyte[] Buffer) { return Receive(Buffer, 1, Buffer.Length, sbyteConverter); }
        public int ReceiveShorts(Int16[] Buffer) { return Receive(Buffer, 1, Buffer.Length, shortConverter); }
        public int ReceiveInts(Int32[] Buffer) { return Receive(Buffer, 1, Buffer.Length, intConverter); }
        public int ReceiveLongs(Int64[] Buffer) { return Receive(Buffer, 1, Buffer.Length, longConverter); }
        public int ReceiveFloats(Single[] Buffer) { return Receive(Buffer, 1, Buffer.Length, floatConverter); }
        public int ReceiveDoubles(Double[] Buffer) { return Receive(Buffer, 1, Buffer.Length, doubleConverter); }

        /// <summary>
        /// These Array forms require enough queued bytes to fill the whole array before decoding;
        /// in blocking mode they wait for them.
        /// </summary>
        public int ReceiveByteArray(sbyte[] Buffer) { return Receive(Buffer, Buffer.Length, Buffer.Length, sbyteConverter); }
        public int ReceiveShortArray(Int16[] Buffer) { return Receive(Buffer, Buffer.Length, Buffer.Length, shortConverter); }
        public int ReceiveIntArray(Int32[] Buffer) { return Receive(Buffer, Buffer.Length, Buffer.Length, intConverter); }
        public int ReceiveLongArray(Int64[] Buffer) { return Receive(Buffer, Buffer.Length, Buffer.Length, longConverter); }
        public int ReceiveFloatArray(Single[] Buffer) { return Receive(Buffer, Buffer.Length, Buffer.Length, floatConverter); }
        public int ReceiveDoubleArray(Double[] Buffer) { return Receive(Buffer, Buffer.Length, Buffer.Length, doubleConverter); }

        /// <summary>
        /// Waits through Receive until NumberOfBytes are queued, then drops them from the front. A
        /// non-blocking call can return WouldBlock, and any partial data it read stays queued.
        /// </summary>
        public int Ignore(int NumberOfBytes)
        {
            int result = Receive(NumberOfBytes);
            // The count dequeued and returned is what the queue holds, capped at NumberOfBytes.
            // Negative codes dequeue nothing and are passed back.
            if (result < 0)
                return result;
            int toIgnore = Math.Min(ReceiveBuffer.Count, NumberOfBytes);
            for (int i = 0; i < toIgnore; i++)
                ReceiveBuffer.Dequeue();
            return toIgnore;
        }

        /// <summary>
        /// Opens a group and discards any earlier unfinished one. PokeBuffer exists only after
        /// Connect or Accept have run InitializeBuffers.
        /// </summary>
        public int PokeBegin()
        {
            poking = true;
            bytesPoked = 0;
            PokeBuffer.Clear();
            return 0;
        }

        /// <summary>
        /// Collects the converted bytes in PokeBuffer rather than in the send queue, and returns
        /// the element count. If the send queue lacks room for this many bytes, it first calls
        /// Flush and ignores the result.
        /// </summary>
        private int Poke<T>(T[] Buffer, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            if (!poking)
                throw new QException("Must call PokeBegin() first!");

            int byteLength = Buffer.Length * Converter.Size;

            if (SendBufferSize - SendBuffer.Count < byteLength)
                Flush();

            PokeBuffer.Add(Converter.ConvertToBytes(Buffer, Swap));
            bytesPoked += byteLength;

            return Buffer.Length;
        }

        /// <summary>
        /// Queues the grouped bytes and closes the group. It returns 1, or a negative code when
        /// the bytes could not be queued, leaving the group open.
        /// </summary>
        public int PokeEnd()
        {
            if (!poking)
                throw new QException("Must call PokeBegin() first!");

            // Copies exactly bytesPoked bytes out of PokeBuffer into the array handed to
            // SendArray.
            Byte[] fullBuffer = PokeBuffer.ToArray();
            Byte[] someBuffer = new Byte[bytesPoked];
            Array.Copy(fullBuffer, 0, someBuffer, 0, bytesPoked);

            // The group is queued as one unit and still needs Flush to reach the driver. On a
            // negative result, PokeBuffer, bytesPoked and poking are left unchanged, so PokeEnd
            // can be called again.
            int queued = SendArray(someBuffer);
            if (queued < 0)
                return queued;
            PokeBuffer.Clear();

            poking = false;

            return 1;
        }

        /// <summary>
        /// Returns 1 per value, because the byte count divides evenly by Size.
        /// </summary>
        private int Poke<T>(T Value, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            return Poke(Converter.ConvertToBytes(Value, Swap)) / Converter.Size;
        }

        /// <summary>
        /// Byte-level form used by the single-value pokes, with the same room check and Flush as
        /// the array form.
        /// </summary>
        private int Poke(Byte[] Buffer)
        {
            if (!poking)
                throw new QException("Must call PokeBegin() first!");

            int byteLength = Buffer.Length;

            if (SendBufferSize - SendBuffer.Count < byteLength)
                Flush();

            PokeBuffer.Add(Buffer);
            bytesPoked += byteLength;

            return Buffer.Length;
        }

        public int PokeByte(sbyte Buffer) { return Poke(Buffer, sbyteConverter); }
        public int PokeShort(Int16 Buffer) { return Poke(Buffer, shortConverter); }
        public int PokeInt(Int32 Buffer) { return Poke(Buffer, intConverter); }
        public int PokeLong(Int64 Buffer) { return Poke(Buffer, longConverter); }
        public int PokeFloat(Single Buffer) { return Poke(Buffer, floatConverter); }
        public int PokeDouble(Double Buffer) { return Poke(Buffer, doubleConverter); }

        public int PokeBytes(sbyte[] Buffer) { return Poke(Buffer, sbyteConverter); }
        public int PokeShorts(Int16[] Buffer) { return Poke(Buffer, shortConverter); }
        public int PokeInts(Int32[] Buffer) { return Poke(Buffer, intConverter); }
        public int PokeLongs(Int64[] Buffer) { return Poke(Buffer, longConverter); }
        public int PokeFloats(Single[] Buffer) { return Poke(Buffer, floatConverter); }
        public int PokeDoubles(Double[] Buffer) { return Poke(Buffer, doubleConverter); }

        /// <summary>
        /// Restarts peeking at the queue front. Bytes peeked earlier without a PeekEnd stay in the
        /// queue unconsumed.
        /// </summary>
        public int PeekBegin()
        {
            peeking = true;
            bytesPeeked = 0;
            return 0;
        }

        /// <summary>
        /// Reads elements from the receive queue starting at bytesPeeked without removing them, and
        /// advances bytesPeeked so the next peek continues after them. It returns 1 when the whole
        /// array was filled and 0 when fewer elements were available; partial results are still
        /// written and counted. Example: with Size 4, 10 bytes queued and a 3-element array, 2
        /// elements are read, bytesPeeked becomes 8 and 0 is returned.
        /// </summary>
        private int Peek<T>(T[] Buffer, QConverter.Converter<T> Converter) where T : struct, IComparable<T>, IEquatable<T>, IFormattable, IComparable
        {
            if (!peeking)
                throw new QException("Must call PeekBegin() first!");

            int original = bytesPeeked;

            // Receive(0) does not wait; it only adds bytes the driver already has, so a peek sees
            // only what has arrived.
            bytesReceived = Receive(0);
            if (bytesReceived < 0)
                return bytesReceived;

            int numToPeek = (ReceiveBuffer.Count - bytesPeeked) / Converter.Size;
            numToPeek = numToPeek > Buffer.Length ? Buffer.Length : numToPeek;
            byte[] tempBytes = new byte[Converter.Size];
            for (int i = 0; i < numToPeek; i++)
            {
                for (int j = 0; j < Converter.Size; j++)
                {
                    // Each byte is found by skipping bytesPeeked entries from the queue front,
                    // since Queue has no indexer.
                    tempBytes[j] = ReceiveBuffer.Skip(bytesPeeked).First();
                    bytesPeeked++;
                }

                Buffer[i] = Converter.ConvertFromBytes(tempBytes, 0, Swap);
            }

            if ((Buffer.Length * Converter.Size) != (bytesPeeked - original))
                return 0;

            return 1;
        }

        /// <summary>
        /// Commits the peeks by dequeuing every byte read since PeekBegin.
        /// </summary>
        public int PeekEnd()
        {
            if (!peeking)
                throw new QException("Must call PeekBegin() first!");

            for (int i = 0; i < bytesPeeked; i++)
                ReceiveBuffer.Dequeue();

            peeking = false;
            return 1;
        }

        public int PeekBytes(sbyte[] Buffer) { return Peek(Buffer, sbyteConverter); }
        public int PeekShorts(Int16[] Buffer) { return Peek(Buffer, shortConverter); }
        public int PeekInts(Int32[] Buffer) { return Peek(Buffer, intConverter); }
        public int PeekLongs(Int64[] Buffer) { return Peek(Buffer, longConverter); }
        public int PeekFloats(Single[] Buffer) { return Peek(Buffer, floatConverter); }
        public int PeekDoubles(Double[] Buffer) { return Peek(Buffer, doubleConverter); }

        /// <summary>
        /// Closes the driver and unregisters this stream. Queues and buffers are kept, and a later
        /// Connect reuses and clears them.
        /// </summary>
        public void Close()
        {
            if (Driver != null)
                Driver.Close();

            if ((Streams != null) && (Streams.Contains(this)))
                Streams.Remove(this);
        }

        /// <summary>
        /// Closes every registered stream, not just this one. It walks a copy of the list because
        /// each Close removes its entry from Streams.
        /// </summary>
        public void CloseAll()
        {
            if (Streams != null)
            {
                foreach (QOldStream stream in Streams.ToList())
                {
                    if (stream != null)
                        stream.Close();
                }
            }
        }

        public void Shutdown()
        {
            Close();
        }

        /// <summary>
        /// Poll flag: data is waiting to be received.
        /// </summary>
        public const int POLL_RECEIVE = 1;

        /// <summary>
        /// Poll flag: the send buffer has room.
        /// </summary>
        public const int POLL_SEND = 2;

        /// <summary>
        /// Poll flag: a connection is waiting to be accepted.
        /// </summary>
        public const int POLL_ACCEPT = 4;

        /// <summary>
        /// Checks every DEFAULT_BLOCKING_DELAY_MS for the events asked for in Flags (POLL_RECEIVE,
        /// POLL_SEND, POLL_ACCEPT) until one occurs or TimeOut seconds have passed.
        /// </summary>
        /// <returns>The bitmask of the events that occurred, or 0 on timeout.</returns>
        public int Poll(double TimeOut, int Flags)
        {
            if (Driver == null)
                throw new QStreamException("Must call Listen(URI) or Connect(URI) before calling Poll()!", new NullReferenceException(nameof(Driver)));

            // The deadline is taken once, so a TimeOut of 0 or less gives a single check. Example:
            // Flags 3 with only data waiting returns 1.
            DateTime end = DateTime.UtcNow.AddSeconds(TimeOut);
            while (true)
            {
                int events = 0;
                // The accept test needs only the driver. The receive and send tests check
                // Connected before touching the queues, which exist only after Connect or Accept.
                if ((Flags & POLL_ACCEPT) != 0 && Driver.PendingConnectionsAvailable)
                    events |= POLL_ACCEPT;
                if ((Flags & POLL_RECEIVE) != 0 && Connected && (ReceiveBuffer.Count > 0 || Driver.ReceiveBytesAvailable > 0))
                    events |= POLL_RECEIVE;
                if ((Flags & POLL_SEND) != 0 && Connected && SendBuffer.Count < SendBufferSize)
                    events |= POLL_SEND;

                if (events != 0 || DateTime.UtcNow >= end)
                    return events;

                // Blocks the calling thread between checks, so Poll can run for about TimeOut plus
                // one delay.
                QStaticThread.Sleep(DEFAULT_BLOCKING_DELAY_MS);
            }
        }

        public QCharacterFormat GetCharacterFormat()
        {
            return this.CharacterFormat;
        }

        public void SetCharacterFormat(QCharacterFormat CharacterFormat)
        {
            this.CharacterFormat = CharacterFormat;
        }

        /// <summary>
        /// Takes effect from the next conversion; bytes already queued keep the order they were
        /// converted with.
        /// </summary>
        public void SetSwapBytes(bool Swap)
        {
            this.Swap = Swap;
        }

        /// <summary>
        /// Resolves IQStreamDriverFactory from QContext.Container and asks it for a driver by
        /// Uri.Scheme, the part of the URI before the colon.
        /// </summary>
        private IQOldStreamDriver LoadDriverFrom(Uri URI)
        {
            return QContext.Container.Resolve<IQStreamDriverFactory>().GetDriver(URI.Scheme);
        }

        /// <summary>
        /// Existing queues are cleared and reused; the capacity given to a new Queue is only an
        /// initial size, not a limit. PokeBuffer, PeekBuffer and both driver arrays are reallocated
        /// only when the requested size differs; otherwise they are cleared or reused as they are.
        /// </summary>
        private void InitializeBuffers(int SendBufferSize, int ReceiveBufferSize)
        {
            this.SendBufferSize = SendBufferSize;
            this.ReceiveBufferSize = ReceiveBufferSize;

            if (SendBuffer == null)
                SendBuffer = new Queue<byte>(SendBufferSize);
            else
                SendBuffer.Clear();

            if (ReceiveBuffer == null)
                ReceiveBuffer = new Queue<byte>(ReceiveBufferSize);
            else
                ReceiveBuffer.Clear();

            if ((PokeBuffer == null) || (PokeBuffer.Capacity != SendBufferSize))
                PokeBuffer = new QDataBuffer<byte>(SendBufferSize);
            else
                PokeBuffer.Clear();

            if ((PeekBuffer == null) || (PeekBuffer.Capacity != ReceiveBufferSize))
                PeekBuffer = new QDataBuffer<byte>(ReceiveBufferSize);
            else
                PeekBuffer.Clear();

            // The length of driverSendArray sets the Flush chunk size.
            if ((driverSendArray == null) || (driverSendArray.Length != SendBufferSize))
                driverSendArray = new byte[SendBufferSize];
            if ((driverReceiveArray == null) || (driverReceiveArray.Length != ReceiveBufferSize))
                driverReceiveArray = new byte[ReceiveBufferSize];
        }

        public void PrintSendBuffer()
        {
            byte[] buffer = SendBuffer.ToArray();
        }

        public void PrintReceiveBuffer()
        {
            byte[] buffer = ReceiveBuffer.ToArray();
        }
    }
}
