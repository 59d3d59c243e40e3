using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// A circular buffer of type <see cref="T"/> used for data passing between the front end and back end, where there is only
    /// one producer or consumer, and one consumer or producer, respectively.
    ///
    /// To use, initialize the circular buffer with a given capacity. Subscribe events to the click, manual reset
    /// event and relaxed events.
    ///
    /// The simulation thread needs to be able to produce up to two items when it initializes itself, so initialize these objects as empty,
    /// and let the simulation thread fill them up.
    ///
    /// The simulation thread must set the input device with input device values during intitaliazation.
    ///
    /// During intialization, all input data structures must be primed with enough data so that the simulation thread can push one set of
    /// simulation points. These consist of inputs, computed parameters, states, outputs and derivatives.
    /// </summary>
    public interface IQCircularBuffer<T> : IQDataBuffer<T>
    {
        /// <summary>
        /// Adds an item to the buffers head and adds the items size to the buffer's size.
        /// </summary>
        /// <param name="item">The item to add to the list.</param>
        void Enqueue(T item);

        /// <summary>
        /// Converts a series of input items to an array and enqueues them using the standard <see cref="Enqueue(T)"/>.
        /// </summary>
        void Enqueue(IEnumerable<T> items);

        /// <summary>
        /// Mainly used as an accessor for <see cref="QDataBuffer{T}.AddSilently(T)"/>, but also synchronizes the head
        /// position in the buffer.
        /// </summary>
        /// <param name="item">The item to add to the list.</param>
        void EnqueueSilently(T item);

        /// <summary>
        /// Converts a series of input items to an array and enqueues them silently using the standard <see cref="EnqueueSilently(T)"/>.
        /// </summary>
        void EnqueueSilently(IEnumerable<T> items);

        /// <summary>
        /// Return and remove an item from the list.
        /// </summary>
        /// <returns>The item.</returns>
        T Dequeue();

        /// <summary>
        /// Return and remove an item from the list without any event notification.
        /// </summary>
        /// <returns>The item.</returns>
        T DequeueSilently();

        /// <summary>
        /// Copies the raw storage into the array and reports the head and tail positions through
        /// the ref parameters. The returned positions index that raw layout, so they do not
        /// describe item order.
        /// </summary>
        void RawCopyTo(T[] array, ref int head, ref int tail);
    }
}
