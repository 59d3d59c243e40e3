using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// A byte ring buffer for stream I/O. The lock covers only the length and oldest bookkeeping.
    /// Copies happen outside it, so one producer and one consumer can work at the same time without
    /// blocking each other.
    /// </summary>
    public class QCommunicationBuffer
    {
        /// <summary>
        /// buffer is also the lock object, and it is never replaced after construction.
        /// </summary>
        byte[] buffer;
        volatile int length;
        volatile int oldest;

        List<ArraySegment<byte>> readBufferList;
        List<ArraySegment<byte>> writeBufferList;

        public QCommunicationBuffer(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentException("The circular buffer capacity must be strictly positive.", "capacity");

            this.buffer = new byte[capacity];
            this.length = 0;
            this.oldest = 0;

            this.readBufferList = new List<ArraySegment<byte>>(2);
            this.writeBufferList = new List<ArraySegment<byte>>(2);
        }

        public QByteOrder ByteOrder { get; set; }

        public int Capacity { get { return buffer.Length; } }
        public int Length { get { lock (buffer) { return length; } } }

        /// <summary>
        /// Adds an array of items to the buffer.  If the data does not fit in the empty space in the buffer
        /// nothing is added.
        /// </summary>
        /// <typeparam name="T"> The type of the items being added to the buffer </typeparam>
        /// <param name="values"> The array of items to add to the buffer </param>
        /// <param name="unitSize"> The stride of each unit.  If this is not equal to the actual
        /// stride, it is used to reorder data as needed (i.e. in big eindian to little endian conversions) </param>
        /// <returns> True if the data was added to the buffer, false if it would have overflown </returns>
        public bool Enqueue<T>(T[] values, int unitSize)
        {
            var itemSize = Buffer.ByteLength(values);
            int index;

            lock (buffer)
            {
                // Adding is all or nothing. If the whole array does not fit, nothing is copied and
                // length is unchanged.
                if (itemSize + length > buffer.Length)
                    return false;

                // The write position is the end of the live data, wrapped. With capacity 10,
                // oldest 7 and length 5, it is index 2.
                index = (oldest + length) % buffer.Length;
            }

            // A straight copy is used when the stream order matches the host order or the units
            // are single bytes. Otherwise each unit is reversed byte by byte.
            if (ByteOrder == QContext.ByteOrder || unitSize == 1)
            {
                if (index + itemSize <= buffer.Length)
                {
                    Buffer.BlockCopy(values, 0, buffer, index, itemSize);
                }
                else // partial block copy
                {
                    // cut is the room left before the end of the array. The rest of the data wraps
                    // to the front.
                    var cut = buffer.Length - index;
                    Buffer.BlockCopy(values, 0, buffer, index, cut);
                    Buffer.BlockCopy(values, cut, buffer, 0, itemSize - cut);
                }
            }
            else
            {
                // Reverses each unitSize-byte group. For unitSize 8, source bytes 7..0 become
                // destination bytes 0..7. itemSize is assumed to be a multiple of unitSize.
                for (int s = 0; s < itemSize; s += unitSize)
                {
                    for (int u = 0; u < unitSize; u++)
                    {
                        buffer[index] = Buffer.GetByte(values, s + unitSize - 1 - u);
                        index = (index + 1) % buffer.Length;
                    }
                }
            }

            // length is raised only after the bytes are in place, so a reader never sees space
            // counted as data before it has been written.
            lock (buffer)
            {
                length += itemSize;
                return true;
            }
        }

        /// <summary>
        /// Removes an array of items of the specified size from the buffer.  If not enough data is available,
        /// no data is removed from the buffer and no data is copied into the specified array.
        /// </summary>
        /// <typeparam name="T"> The type of the items in the array to copy into </typeparam>
        /// <param name="values"> The array to copy the data into </param>
        /// <param name="unitSize"> The stride of each unit.  If this is not equal to the actual
        /// stride, it is used to reorder data as needed (i.e. in big eindian to little endian conversions) </param>
        /// <returns> True if the data was copied into the array, false if there was not enough data available in the buffer </returns>
        public bool Dequeue<T>(T[] values, int unitSize)
        {
            var itemSize = Buffer.ByteLength(values);
            int index;

            lock (buffer)
            {
                // Removal is all or nothing. If fewer bytes are stored than the array holds,
                // nothing is copied or consumed.
                if (itemSize > length)
                    return false;

                index = oldest;
            }

            if (ByteOrder == QContext.ByteOrder || unitSize == 1)
            {
                if (index + itemSize <= buffer.Length)
                {
                    Buffer.BlockCopy(buffer, index, values, 0, itemSize);
                }
                else // partial block copies
                {
                    var cut = buffer.Length - index;
                    Buffer.BlockCopy(buffer, index, values, 0, cut);
                    Buffer.BlockCopy(buffer, 0, values, cut, itemSize - cut);
                }
            }
            else
            {
                for (int s = 0; s < itemSize; s += unitSize)
                {
                    for (int u = 0; u < unitSize; u++)
                    {
                        Buffer.SetByte(values, s + unitSize - 1 - u, buffer[index]);
                        index = (index + 1) % buffer.Length;
                    }
                }
            }

            // The space is released only after the copy is complete, so a writer cannot overwrite
            // bytes that are still being read.
            lock (buffer)
            {
                length -= itemSize;
                oldest = (oldest + itemSize) % buffer.Length;
                return true;
            }
        }

        /// <summary>
        /// Only length is reset. oldest stays where it is, and new data continues from that
        /// position.
        /// </summary>
        public void Clear()
        {
            lock (buffer)
            {
                length = 0;
            }
        }

        /// <summary>
        /// Adds an array of double items to the buffer.  If the data does not fit in the empty space in the buffer
        /// nothing is added.
        /// </summary>
        /// <param name="values"> The array of items to add to the buffer </param>
        /// <returns> True if the data was added to the buffer, false if it would have overflown </returns>
        public bool Enqueue(double[] values)
        {
            return Enqueue(values, 8);
        }

        /// <summary>
        /// Adds an array of byte items to the buffer.  If the data does not fit in the empty space in the buffer
        /// nothing is added.
        /// </summary>
        /// <param name="values"> The array of items to add to the buffer </param>
        /// <returns> True if the data was added to the buffer, false if it would have overflown </returns>
        public bool Enqueue(byte[] values)
        {
            return Enqueue(values, 1);
        }

        /// <summary>
        /// Removes an array of double items from the buffer.  If not enough data is available,
        /// no data is removed from the buffer and no data is copied into the specified array.
        /// </summary>
        /// <param name="values"> The array to copy the data into </param>
        /// <returns> True if the data was copied into the array, false if there was not enough data available in the buffer </returns>
        public bool Dequeue(double[] values)
        {
            return Dequeue(values, 8);
        }

        /// <summary>
        /// Removes an array of byte items from the buffer.  If not enough data is available,
        /// no data is removed from the buffer and no data is copied into the specified array.
        /// </summary>
        /// <param name="values"> The array to copy the data into </param>
        /// <returns> True if the data was copied into the array, false if there was not enough data available in the buffer </returns>
        public bool Dequeue(byte[] values)
        {
            return Dequeue(values, 1);
        }

        /// <summary>
        /// Reads new data into the buffer.
        /// </summary>
        /// <param name="read"> 
        /// The action to execute to read data into the buffer.
        /// It is only executed if there is free space in the buffer and receives the array segments
        /// that represent the section of the buffer where new data can be placed.
        /// </param>
        /// <param name="token"> A cancellation token that can be used to cancel the read at any time </param>
        /// <returns> The numer of bytes read into the buffer or -1 if no data was read </returns>
        public int Read(
            Func<IList<ArraySegment<byte>>, CancellationToken, int> read,
            CancellationToken token)
        {
            int bytes, index, lng;

            lock (buffer)
            {
                // bytes is the free space. A full buffer returns -1 without calling the delegate.
                bytes = buffer.Length - length;
                if (bytes <= 0) return -1;
                index = (oldest + length) % buffer.Length;
            }

            // The segment lists are reused on every call. They are valid only during the delegate
            // call, and concurrent Read calls would share them.
            readBufferList.Clear();
            if (index + bytes <= buffer.Length)
            {
                readBufferList.Add(new ArraySegment<byte>(buffer, index, bytes));
            }
            else
            {
                // When the free space wraps, it is passed as two segments: the tail of the array,
                // then the start.
                var cut = buffer.Length - index;
                readBufferList.Add(new ArraySegment<byte>(buffer, index, cut));
                readBufferList.Add(new ArraySegment<byte>(buffer, 0, bytes - cut));
            }

            // The delegate must return how many bytes it placed, filling the segments in order and
            // not exceeding their total.
            lng = read(readBufferList, token);

            lock (buffer)
            {
                length += lng;
            }

            return lng;
        }

        /// <summary>
        /// Reads new data into the buffer.
        /// </summary>
        /// <param name="readAsync"> 
        /// The asynchronous action to execute to read data into the buffer.
        /// It is only executed if there is free space in the buffer and receives the array segments
        /// that represent the section of the buffer where new data can be placed.
        /// </param>
        /// <param name="token"> A cancellation token that can be used to cancel the read at any time </param>
        /// <returns> The numer of bytes read into the buffer or -1 if no data was read </returns>
        public async Task<int> ReadAsync(
            Func<IList<ArraySegment<byte>>, CancellationToken, Task<int>> readAsync,
            CancellationToken token)
        {
            int bytes, index, lng;

            lock (buffer)
            {
                // Same as Read: a full buffer returns -1 before the delegate is awaited.
                bytes = buffer.Length - length;
                if (bytes <= 0) return -1;
                index = (oldest + length) % buffer.Length;
            }

            readBufferList.Clear();
            if (index + bytes <= buffer.Length)
            {
                readBufferList.Add(new ArraySegment<byte>(buffer, index, bytes));
            }
            else
            {
                var cut = buffer.Length - index;
                readBufferList.Add(new ArraySegment<byte>(buffer, index, cut));
                readBufferList.Add(new ArraySegment<byte>(buffer, 0, bytes - cut));
            }

            // The free-space snapshot is assumed to stay valid across the await. Only the consumer
            // side can grow it in the meantime.
            lng = await readAsync(readBufferList, token);

            lock (buffer)
            {
                length += lng;
            }

            return lng;
        }

        /// <summary>
        /// Writes the data stored in the buffer.
        /// </summary>
        /// <param name="write"> 
        /// The action to execute to write the contents of the buffer.
        /// This action is only executed if there is data in the buffer (i.e. Length > 0)
        /// and receives the array segments that hold the data to write.
        /// </param>
        /// <param name="token"> A cancellation token that can be used to cancel the write at any time </param>
        /// <returns> The number of bytes written from the buffer </returns>
        public int Write(
            Func<IList<ArraySegment<byte>>, CancellationToken, int> write,
            CancellationToken token)
        {
            int index, lng;

            lock (buffer)
            {
                index = oldest;
                // Takes one snapshot of the data range. Bytes added after this point go out on a
                // later call.
                lng = length;
            }

            if (lng > 0)
            {
                writeBufferList.Clear();
                if (index + lng <= buffer.Length)
                {
                    writeBufferList.Add(new ArraySegment<byte>(buffer, index, lng));
                }
                else
                {
                    var cut = buffer.Length - index;
                    writeBufferList.Add(new ArraySegment<byte>(buffer, index, cut));
                    writeBufferList.Add(new ArraySegment<byte>(buffer, 0, lng - cut));
                }

                // count may be less than lng. Only that many bytes are consumed, and the rest stay
                // queued for the next call.
                int count = write(writeBufferList, token);

                lock (buffer)
                {
                    length -= count;
                    oldest = (oldest + count) % buffer.Length;
                }

                return count;
            }

            // An empty buffer returns 0 without calling the delegate.
            return 0;
        }

        /// <summary>
        /// Writes the data stored in the buffer.
        /// </summary>
        /// <param name="writeAsync"> 
        /// The asynchronous action to execute to write the contents of the buffer.
        /// This action is only executed if there is data in the buffer (i.e. Length > 0)
        /// and receives the array segments that hold the data to write.
        /// </param>
        /// <param name="token"> A cancellation token that can be used to cancel the write at any time </param>
        /// <returns> The number of bytes written from the buffer </returns>
        public async Task<int> WriteAsync(
            Func<IList<ArraySegment<byte>>, CancellationToken, Task<int>> writeAsync,
            CancellationToken token)
        {
            int index, lng;

            lock (buffer)
            {
                index = oldest;
                lng = length;
            }

            if (lng > 0)
            {
                writeBufferList.Clear();
                if (index + lng <= buffer.Length)
                {
                    writeBufferList.Add(new ArraySegment<byte>(buffer, index, lng));
                }
                else
                {
                    var cut = buffer.Length - index;
                    writeBufferList.Add(new ArraySegment<byte>(buffer, index, cut));
                    writeBufferList.Add(new ArraySegment<byte>(buffer, 0, lng - cut));
                }

                // Partial writes are handled the same way as in Write: only the count the delegate
                // returns is consumed.
                int count = await writeAsync(writeBufferList, token);

                lock (buffer)
                {
                    length -= count;
                    oldest = (oldest + count) % buffer.Length;
                }

                return count;
            }

            return 0;
        }

        /// <summary>
        /// Creats copy of the data currently stored in the buffer.
        /// </summary>
        /// <returns> A byte array containing a copy of the data currently in the buffer.
        /// </returns>
        public byte[] ToArray()
        {
            int index;
            int count;

            lock (buffer)
            {
                index = oldest;
                count = length;
            }

            // An empty buffer gives a zero-length array, not null.
            byte[] copy = new byte[count];

            if (count > 0)
            {
                if (index + count <= buffer.Length)
                {
                    Array.Copy(buffer, index, copy, 0, count);
                }
                else // partial block copies
                {
                    var cut = buffer.Length - index;
                    Array.Copy(buffer, index, copy, 0, cut);
                    Array.Copy(buffer, 0, copy, cut, count - cut);
                }
            }

            return copy;
        }
    }
}
