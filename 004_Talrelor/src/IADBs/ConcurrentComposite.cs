/*
 * Stores items once each, as judged by the supplied comparer, keeping the order they were added.
 * One lock on the list guards both the list and the membership set, so the check-and-add in Add is
 * atomic. Enumeration walks a copy taken under the lock, so Add may run while another thread
 * enumerates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    /// <summary>
    /// A thread-safe collection that keeps the order of insertion and refuses an item equal to
    /// one it holds.
    /// </summary>
    public class ConcurrentComposite<T> : IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly HashSet<T> _present;

        public ConcurrentComposite(IEqualityComparer<T> comparer)
        {
            _present = new HashSet<T>(comparer);
        }

        public bool Add(T item)
        {
            lock (_items)
            {
                // HashSet.Add returns false for an item already held, so duplicates are rejected
                // without touching _items.
                if (!_present.Add(item))
                {
                    return false;
                }
                _items.Add(item);
                return true;
            }
        }

        public int Count
        {
            get
            {
                lock (_items)
                {
                    return _items.Count;
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> snapshot;
            lock (_items)
            {
                snapshot = _items.ToList();
            }
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
