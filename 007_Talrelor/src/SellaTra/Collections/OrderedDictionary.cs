/*
 * Keeps entries in two parallel lists, _keys and _values, for order and position, plus _indexByKey
 * mapping each key to its position for lookups. Add appends and records the new position directly;
 * Insert and RemoveAt shift later positions, so they rebuild the whole map through Reindex, at a
 * cost that grows with Count. The explicit generic and non-generic interface members cast their
 * arguments and route to the public members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SellaTra.Collections
{
    /// <summary>
    /// A dictionary that keeps its entries in insertion order, so they can be reached by key or by
    /// position. Reading a missing key gives default(TValue).
    /// </summary>
    public class OrderedDictionary<TKey, TValue> : IOrderedDictionary<TKey, TValue>
    {
        /// <summary>
        /// Invariant: _keys[i] and _values[i] form one entry and _indexByKey[_keys[i]] == i for
        /// every i; each change must keep all three in step.
        /// </summary>
        private readonly List<TKey> _keys = new List<TKey>();
        private readonly List<TValue> _values = new List<TValue>();
        private readonly Dictionary<TKey, int> _indexByKey = new Dictionary<TKey, int>();

        public int Count
        {
            get { return _keys.Count; }
        }

        public IList<TKey> Keys
        {
            // A read-only wrapper over the live list: it shows later changes and throws
            // NotSupportedException on any attempt to modify it.
            get { return _keys.AsReadOnly(); }
        }

        public IList<TValue> Values
        {
            get { return _values.AsReadOnly(); }
        }

        public TValue this[TKey key]
        {
            get
            {
                int index;
                // A stored default(TValue) and a missing key read the same, for example 0 for int;
                // use TryGetValue or ContainsKey to tell them apart.
                return _indexByKey.TryGetValue(key, out index) ? _values[index] : default(TValue);
            }
            set
            {
                int index;
                // An existing key keeps its position and only its value changes; a new key is
                // appended at the end.
                if (_indexByKey.TryGetValue(key, out index))
                {
                    _values[index] = value;
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        public TValue this[int index]
        {
            get { return _values[index]; }
            // Only the value at that position changes; its key stays, so the key map needs no
            // update.
            set { _values[index] = value; }
        }

        public int Add(TKey key, TValue value)
        {
            // The map is updated first so a duplicate key throws before either list changes; the
            // new position is the old count, so the third entry gets 2.
            _indexByKey.Add(key, _keys.Count);
            _keys.Add(key);
            _values.Add(value);
            return _keys.Count - 1;
        }

        public void Insert(int index, TKey key, TValue value)
        {
            // Checked up front because a duplicate would otherwise reach the lists and make
            // Reindex throw part way, leaving the map incomplete.
            if (_indexByKey.ContainsKey(key))
            {
                throw new ArgumentException("An item with the same key has already been added.", "key");
            }
            _keys.Insert(index, key);
            _values.Insert(index, value);
            // Every entry from index on moved up by one, so all positions are rebuilt.
            Reindex();
        }

        public int IndexOfKey(TKey key)
        {
            int index;
            return _indexByKey.TryGetValue(key, out index) ? index : -1;
        }

        public bool ContainsKey(TKey key)
        {
            return _indexByKey.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int index;
            if (_indexByKey.TryGetValue(key, out index))
            {
                value = _values[index];
                return true;
            }
            value = default(TValue);
            return false;
        }

        public bool Remove(TKey key)
        {
            int index;
            if (!_indexByKey.TryGetValue(key, out index))
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            // Entries after index move down by one, so the map is rebuilt; an index out of range
            // throws from _keys before anything changes.
            _keys.RemoveAt(index);
            _values.RemoveAt(index);
            Reindex();
        }

        public void Clear()
        {
            _keys.Clear();
            _values.Clear();
            _indexByKey.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            for (int i = 0; i < _keys.Count; ++i)
            {
                yield return new KeyValuePair<TKey, TValue>(_keys[i], _values[i]);
            }
        }

        private void Reindex()
        {
            // Rebuilds positions from the key list; Add and Insert reject duplicate keys, so every
            // Add here succeeds.
            _indexByKey.Clear();
            for (int i = 0; i < _keys.Count; ++i)
            {
                _indexByKey.Add(_keys[i], i);
            }
        }

        #region Generic dictionary and collection

        ICollection<TKey> IDictionary<TKey, TValue>.Keys
        {
            get { return Keys; }
        }

        ICollection<TValue> IDictionary<TKey, TValue>.Values
        {
            get { return Values; }
        }

        void IDictionary<TKey, TValue>.Add(TKey key, TValue value)
        {
            Add(key, value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return false; }
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            // A pair is contained only if the key exists and its value is equal under the default
            // comparer.
            return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Copies a snapshot of the entries in order.
            this.ToList().CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when the value matches too, so a pair with the right key but another
            // value leaves the entry in place.
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
        }

        #endregion

        #region Non-generic ordered dictionary

        object System.Collections.Specialized.IOrderedDictionary.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (TValue)value; }
        }

        void System.Collections.Specialized.IOrderedDictionary.Insert(int index, object key, object value)
        {
            Insert(index, (TKey)key, (TValue)value);
        }

        IDictionaryEnumerator System.Collections.Specialized.IOrderedDictionary.GetEnumerator()
        {
            return ((IDictionary)this).GetEnumerator();
        }

        object IDictionary.this[object key]
        {
            // A key of the wrong type reads as null instead of throwing; a missing key of the
            // right type reads as its boxed default.
            get { return key is TKey ? (object)this[(TKey)key] : null; }
            set { this[(TKey)key] = (TValue)value; }
        }

        ICollection IDictionary.Keys
        {
            get { return _keys.AsReadOnly(); }
        }

        ICollection IDictionary.Values
        {
            get { return _values.AsReadOnly(); }
        }

        bool IDictionary.IsReadOnly
        {
            get { return false; }
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        void IDictionary.Add(object key, object value)
        {
            Add((TKey)key, (TValue)value);
        }

        bool IDictionary.Contains(object key)
        {
            return key is TKey && ContainsKey((TKey)key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            // Copies the entries into a framework OrderedDictionary in position order to obtain an
            // IDictionaryEnumerator; the enumerator runs over that copy, so later changes do not
            // show.
            var table = new System.Collections.Specialized.OrderedDictionary();
            for (int i = 0; i < _keys.Count; ++i)
            {
                table.Add(_keys[i], _values[i]);
            }
            return table.GetEnumerator();
        }

        void IDictionary.Remove(object key)
        {
            // A key of the wrong type is ignored rather than throwing.
            if (key is TKey)
            {
                Remove((TKey)key);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)this.ToList()).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
