/*
 * A List<T> whose indexer grows the list on demand: reading or writing past the end first appends
 * new elements made by a generator delegate, or default(T) when none is given, so the index
 * becomes valid. Resize grows the same way or truncates. Growth goes through the private
 * GrowClass, a read-only ICollection<T> that produces the requested number of generated values for
 * a single AddRange.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.Utilities
{
    public class AutoGrowList<T> : List<T>
    {
        public AutoGrowList(int capacity, Generator<T> generator)
        {
            Capacity = capacity;
            _generator = generator;
        }

        public AutoGrowList(int capacity)
            : this(capacity, () => default(T))
        {
        }

        public AutoGrowList(Generator<T> generator)
        {
            _generator = generator;
        }

        public AutoGrowList()
            : this(() => default(T))
        {
        }

        /// <summary>
        /// Declared with new, so it applies only through an AutoGrowList reference; indexing
        /// through a List&lt;T&gt; reference gets the base indexer and no growth. Example: on an
        /// empty list, this[3] = x first appends four generated items, then overwrites slot 3;
        /// reading this[5] on a list of 2 appends four and returns the generated value. Negative
        /// indexes are not grown and reach the base indexer.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                CheckSize(index);
                return base[index];
            }
            set
            {
                CheckSize(index);
                base[index] = value;
            }
        }

        public void Resize(int size)
        {
            // Shrinking removes from the end; a size equal to Count goes to Grow and adds nothing.
            if (size < Count)
                RemoveRange(size, Count - size);
            else
                Grow(size);
        }

        private void CheckSize(int index)
        {
            if (index >= Count)
                Grow(index + 1);
        }

        private void Grow(int size)
        {
            // Raising Capacity first makes room for all new items in one allocation.
            if (size > Capacity)
                Capacity = size;
            
            int numberToAdd = size - Count;
            AddRange(new GrowClass(numberToAdd, _generator));
        }

        private readonly Generator<T> _generator;

        private class GrowClass : ICollection<T>
        {
            public GrowClass(int count, Generator<T> generator)
            {
                _count = count;
                _generator = generator;
            }

            public IEnumerator<T> GetEnumerator()
            {
                // A null generator, possible through the generator constructors, falls back to
                // default(T).
                if (_generator != null)
                {
                    for (int i = 0; i < _count; i++)
                        yield return _generator();
                }
                else
                {
                    for (int i = 0; i < _count; i++)
                        yield return default(T);
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            
            public void Add(T item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(T item)
            {
                throw new NotSupportedException();
            }

            public void CopyTo(T[] array, int arrayIndex)
            {
                // Calls the generator once per element, so each new slot gets its own value when
                // AddRange copies from this collection.
                if (_generator != null)
                {
                    for (int i = 0; i < Count; i++)
                        array[i + arrayIndex] = _generator();
                }
                else
                {
                    for (int i = 0; i < Count; i++)
                        array[i + arrayIndex] = default(T);
                }
            }

            public int Count 
            { 
                get { return _count; } 
            }

            public bool IsReadOnly 
            { 
                get { return true; } 
            }

            public bool Remove(T item)
            {
                throw new NotSupportedException();
            }

            private int _count;
            private Generator<T> _generator;
        }
    }
}
