/*
 * Provides a synchronization context that runs posted callbacks at once on the posting thread.
 * Also provides a priority queue kept as a list sorted by ascending priority value. Because the
 * queue sorts on insertion, Dequeue just takes the front entry, the one with the lowest priority
 * number. Entries of equal priority leave in the order they arrived.
 */
using System;
using System.Security;
using System.Threading;

namespace Obtanix.Utility
{
    public class TestSynchContext : SynchronizationContext
    {
        /// <summary>
        /// Runs the callback synchronously instead of queuing it, with this context current, so
        /// code inside the callback that captures the current context gets this one.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            SynchronizationContext oldSynchronizationContext = Current;
            SetSynchronizationContext(this);
            try
            {
                callback(state);
            }
            finally
            {
                // Restores the previous context, also when the callback throws.
                SetSynchronizationContext(oldSynchronizationContext);
            }
        }
    }

    public sealed class PriorityQueue<T>
    {
        /// <summary>
        /// Sets only the list's starting capacity; the list grows past it.
        /// </summary>
        private const int Capacity = 31;
        private readonly System.Collections.Generic.List<Entry> _entries;

        public PriorityQueue()
        {
            _entries = new System.Collections.Generic.List<Entry>(Capacity);
        }

        public int Count
        {
            get
            {
                return _entries.Count;
            }
        }

        public T Dequeue()
        {
            if (_entries.Count < 1)
            {
                throw new InvalidOperationException("PriorityQueue is empty");
            }
            T item = _entries[0].Item;
            _entries.RemoveAt(0);
            return item;
        }

        public void Enqueue(T item, int priority)
        {
            // Scans from the back for the last entry whose priority is not above the new one and
            // inserts after it. With priorities 1, 3, 3, a new 3 goes to index 3 and a new 2 goes
            // to index 1.
            for (int i = _entries.Count - 1; i >= 0; i--)
            {
                if (_entries[i].Priority <= priority) 
                {
                    _entries.Insert(i + 1, new Entry(item, priority));
                    return;
                }
            }
            // Reached when the queue is empty or when every stored priority is higher than the new
            // one.
            _entries.Insert(0, new Entry(item, priority));
        }

        public void Clear()
        {
            _entries.Clear();
        }

        public void Remove(T item)
        {
            // Removes only the first matching entry.
            int index = _entries.FindIndex(entry => object.Equals(entry.Item, item));

            if (index < 0)
            {
                return;
            }

            _entries.RemoveAt(index);
        }

        public void RemoveAll(Predicate<T> predicate)
        {
            _entries.RemoveAll(entry => predicate(entry.Item));
        }

        public struct Entry : IComparable<Entry>
        {
            private readonly T _item;
            private readonly int _priority;

            public Entry(T item, int priority)
            {
                _item = item;
                _priority = priority;
            }

            public T Item
            {
                get
                {
                    return _item;
                }
            }

            public int Priority
            {
                get
                {
                    return _priority;
                }
            }

            /// <summary>
            /// Orders entries by priority alone; the item plays no part.
            /// </summary>
            public int CompareTo(Entry other)
            {
                return _priority.CompareTo(other._priority);
            }
        }
    }
}
