using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Bindings
{
    /// A QSenderSet contains a list of propertyName strings of property binding read/write
    /// operations by sender object reference.
    ///
    /// In other words, it's a map of object-reference to string set for determining what
    /// properties each sender object is setting during binding dispatch operations.
    /// This is used to avoid cyclic dependencies where an object triggering a property
    /// change event also has the same property bound to its own view or model.

    /// <summary>
    /// A structure allowing thread-static object references to list of property names
    /// which are currently being set by each object. It is used to avoid recursive sets and gets.
    /// </summary>
    public class QSenderSet
    {
        /// Thread-static setter table during dispatch
        [ThreadStatic] public static QSenderSet Senders;

        // A map of binding senders to property-name string sets
        Dictionary<object, HashSet<string>> hashmap;

        /// <summary>
        /// Must be called on the dispatching thread, since Senders is per thread; pair it with
        /// Terminate on that same thread.
        /// </summary>
        public static void Initialize()
        {
            Senders = QSenderSetPool.GetSet();
            if (Senders == null) 
                throw new NullReferenceException("Unable to get a QSenderSet from the QSenderSetPool, null was returned.");
        }

        /// <summary>
        /// Throws if Initialize was not called first on this thread, because Senders would be null.
        /// </summary>
        public static void Terminate() 
        {
            Senders.Clear();
            QSenderSetPool.PutSet(Senders);
            Senders = null;
        }

        public QSenderSet() => hashmap = new Dictionary<object, HashSet<string>>();

        /// <returns>True if the property name was not yet set for the sender</returns>
        public bool AddSender(object sender, string propertyName)
        {
            // Lazy instantiation
            if (hashmap == null) hashmap = new Dictionary<object, HashSet<string>>();

            // A sender seen for the first time always returns true.
            if (!hashmap.TryGetValue(sender, out HashSet<string> set))
            {
                set = new HashSet<string>();
                set.Add(propertyName);
                hashmap.Add(sender, set);
                return true;
            }
            if (set == null)
                throw new ArgumentNullException("The QSenderSet property set is null.");
            return set.Add(propertyName);
        }

        /// <summary>
        /// Empty sets stay in the map until Clear, so a sender can be added again later.
        /// </summary>
        public void RemoveSender(object sender, string propertyName)
        {
            if (hashmap != null && hashmap.TryGetValue(sender, out HashSet<string> set))
                set.Remove(propertyName);
        }

        public void Clear() { if (hashmap != null) hashmap.Clear(); }
    }

    /// The QSenderSetPool is a simple object pool allowing the reuse of
    /// bindingSender sets.

    /// <summary>
    /// An object pool for allocating and deallocating sets for binding senders.
    /// </summary>
    public static class QSenderSetPool
    {
        /// <summary>
        /// A simple object pool backed by a concurrent bag.
        /// </summary>
        class ObjectPool<T>
        {
            System.Collections.Concurrent.ConcurrentBag<T> _objects;
            Func<T> _objectGenerator;

            public ObjectPool(Func<T> objectGenerator)
            {
                if (objectGenerator == null) throw new ArgumentNullException("objectGenerator");
                _objects = new System.Collections.Concurrent.ConcurrentBag<T>();
                _objectGenerator = objectGenerator;
            }

            /// <summary>
            /// Reuses a pooled instance when there is one, otherwise creates a new one; the pool
            /// has no size limit.
            /// </summary>
            public T GetObject()
            {
                T item;
                if (_objects.TryTake(out item))
                    return item;
                return _objectGenerator();
            }

            public void PutObject(T item) { _objects.Add(item); }
        }

        static ObjectPool<QSenderSet> pool;

        static QSenderSetPool() { pool = new ObjectPool<QSenderSet>(() => new QSenderSet()); }

        /// <summary>
        /// Clears again on take, so a set returned without Terminate still comes back empty.
        /// </summary>
        public static QSenderSet GetSet() { var set = pool.GetObject(); set.Clear(); return set; }

        public static void PutSet(QSenderSet senders) { if (senders != null) pool.PutObject(senders); }
    }
}
