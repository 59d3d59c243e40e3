/*
 * Fixed-capacity ring buffer that keeps items in a backing array between head (the oldest item)
 * and tail (the next write slot). Once Count reaches Capacity, each new write overwrites the
 * oldest item instead of being rejected. Mutators hold the shared sync lock for the whole change.
 * Unless their name ends in Silently, they raise a Cleared or Modified update event after the lock
 * is released. ToArray, GetValue and RawCopyTo take the same lock, so each sees a consistent head,
 * tail and Count.
 */
using System.Collections.Generic;
using System;

namespace Cyvator.qdex.Core.Data
{
  public class QCircularBuffer<T> : QDataBufferBase<T>, IQCircularBuffer<T>, IQDataBuffer<T>
  {
    private int head;
    private int tail;

    public override bool Empty
    {
      get
      {
        return Count == 0;
      }
    }

    /// <summary>
    /// Reports false in every state, because writes past capacity overwrite old items rather than
    /// block.
    /// </summary>
    public override bool Full
    {
      get
      {
        return false;
      }
    }

    public QCircularBuffer(int capacity = 5000) : base(capacity)
    {
      head = tail = Count = 0;
    }

    public override void Add(T data)
    {
      Enqueue(data);
    }

    public override void AddSilently(T data)
    {
      EnqueueSilently(data);
    }

    public override void Add(IEnumerable<T> data)
    {
      Enqueue(data);
    }

    public override void AddSilently(IEnumerable<T> data)
    {
      EnqueueSilently(data);
    }

    public override void Clear()
    {
      ClearSilently();
      FireUpdated(QDataBufferEventType.Cleared);
    }

    public override void ClearSilently()
    {
      lock (sync)
      {
        head = tail = Count = 0;
        // Resetting every slot to default, not just the cursors, drops the references the buffer
        // held to earlier items.
        for (int i = 0; i < Capacity; ++i)
          array[i] = default(T);
      }
    }

    public override T[] ToArray()
    {
      T[] result;
      lock (sync)
      {
        result = new T[Count];
        CopyUnlockedTo(result);
      }
      return result;
    }

    public override void CopyUnlockedTo(T[] copy, int index = 0)
    {
      if (Count == 0)
        return;

      // index is the offset into copy, so copy needs at least Count free slots from index onward.
      if (copy.Length - index < Count)
        throw new QDataBufferException($"Not enough space in supplied array to make the copy. Supplied size was {copy.Length - index} but space required is {Count}.");

      // When head < tail the items are contiguous. Otherwise they wrap, and a full buffer (head
      // equals tail) also takes this path. For example, Capacity 5, head 3, tail 1 and Count 3
      // copies slots 3 and 4, then slot 0.
      if (head < tail)
      {
        Array.Copy(array, head, copy, index, (tail - head));
      }
      else
      {
        Array.Copy(array, head, copy, index, (Capacity - head));
        Array.Copy(array, 0, copy, index + (Capacity - head), tail);
      }
    }

    public void Enqueue(T item)
    {
      EnqueueSilently(item);
      FireUpdated(QDataBufferEventType.Modified);
    }

    public void Enqueue(IEnumerable<T> items)
    {
      EnqueueSilently(items);
      FireUpdated(QDataBufferEventType.Modified);
    }

    public void EnqueueSilently(T item)
    {
      lock (sync)
      {
        EnqueueUnlocked(item);
      }
    }

    public void EnqueueSilently(IEnumerable<T> items)
    {
      lock (sync)
      {
        items.ForEach(EnqueueUnlocked);
      }
    }

    protected virtual void EnqueueUnlocked(T data)
    {
      // Example with Capacity 3, full, head 0 and tail 0: the item goes to slot 0 and tail becomes
      // 1. Head also moves to 1, so slot 1 now holds the oldest item and Count stays 3.
      array[tail] = data;
      tail = ((tail + 1) % Capacity);
      if (Count == Capacity)
        head = ((head + 1) % Capacity);
      else
        ++Count;
    }

    public T Dequeue()
    {
      T result = DequeueSilently();
      FireUpdated(QDataBufferEventType.Modified);
      return result;
    }

    public T DequeueSilently()
    {
      T result;
      lock (sync)
      {
        result = DequeueUnlocked();
      }
      return result;
    }

    private T DequeueUnlocked()
    {
      if (Count == 0)
        throw new QDataBufferEmptyException();

      T oldest = array[head];
      // Clearing the vacated slot drops the buffer's reference to the dequeued item.
      array[head] = default(T);
      head = ((head + 1) % Capacity);
      --Count;

      return oldest;
    }

    public void RawCopyTo(T[] array, ref int head, ref int tail)
    {
      if (array == null)
        throw new ArgumentNullException(nameof(array));

      if (array.Length != Capacity)
        throw new QDataBufferException("Array size must match the capacity of this buffer");

      // Both cursors and the whole backing array, unused slots included, are copied under one
      // lock. The caller can then rebuild the item order with the same head and tail arithmetic.
      lock (sync)
      {
        head = this.head;
        tail = this.tail;
        this.array.CopyTo(array, 0);
      }
    }

    public T GetValue(int index)
    {
      lock (sync)
      {
        // index counts from the oldest item, so 0 is the head and Count - 1 is the newest item. An
        // index at or above Count falls through to the exception.
        if (index < Count)
          return array[(head + index) % Capacity];
      }

      throw new QDataBufferException(string.Format(CoreResources.ArgumentOutOfRange_Name_Value, nameof(index), index));
    }
  }
}
