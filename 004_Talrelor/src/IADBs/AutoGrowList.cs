using System.Collections.Generic;

namespace Talrelor.IADBs
{
    /// <summary>
    /// A list class that auto grows to the largest item assigned rather than requiring and explicit grow call.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AutoGrowList<T> : List<T>
    {
        /// <summary>
        /// Used to create every slot added by a grow; the parameterless and capacity-only
        /// constructors supply one that yields default(T).
        /// </summary>
        private readonly Generator<T> _generator;

        /// <summary>
        /// Private class to assist in the auto sizing.
        /// </summary>
        private class GrowClass : ICollection<T>
        {
            private int _count;
            private Generator<T> _generator;


            public GrowClass(int count, Generator<T> generator)
            {
                _count = count;
                _generator = generator;
            }


            public IEnumerator<T> GetEnumerator()
            {
                // Return an iterator that iterates the right count
                if (_generator != null)
                    for (int i = 0; i < _count; ++i)
                        yield return _generator();
                else
                    for (int i = 0; i < _count; ++i)
                        yield return default(T);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #region ICollection<T> Members

            public void Add(T item)
            {
                throw new System.NotImplementedException();
            }

            public void Clear()
            {
                throw new System.NotImplementedException();
            }

            public bool Contains(T item)
            {
                throw new System.NotImplementedException();
            }

            /// <summary>
            /// Writes Count fresh generator results starting at arrayIndex, so each new slot gets
            /// its own value instead of a shared instance.
            /// </summary>
            public void CopyTo(T[] array, int arrayIndex)
            {
                if (_generator != null)
                    for (int i = 0; i < Count; i++)
                        array[i + arrayIndex] = _generator();
                else
                    for (int i = 0; i < Count; i++)
                        array[i + arrayIndex] = default(T);
            }

            public bool Remove(T item)
            {
                throw new System.NotImplementedException();
            }

            public int Count
            {
                get { return _count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            #endregion
        }


        /// <summary>
        /// Constructor that takes an initial capacity a defines a generator function used when growing.
        /// The generator should return a default value for the types chosen.
        /// </summary>
        /// <param name="capacity"></param>
        /// <param name="generator"></param>
        public AutoGrowList(int capacity, Generator<T> generator)
            : base()
        {
            this.Capacity = capacity;
            _generator = generator;
        }

        /// <summary>
        /// Hides the normal list indexer so that if necessary the list is grown
        /// to allow the assignment.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public new T this[int index]
        {
            // Reading past the end also grows the list, so a read at index 9 on an empty list
            // leaves Count at 10.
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

        public AutoGrowList(int capacity)
            : this(capacity, () => default(T))
        {
        }

        public AutoGrowList(Generator<T> generator)
            : this(0, generator)
        {
        }

        public AutoGrowList()
            : this(() => default(T))
        {
        }

        /// <summary>
        /// Resize the list to match the size specified. This can grow or shrink the list
        /// depending on the original size and the size requested.
        /// </summary>
        /// <param name="size"></param>
        public void Resize(int size)
        {
            // Resize(Count) falls through to Grow with a count of zero, which adds nothing.
            if (size < Count)
                RemoveRange(size, Count-size);
            else
                Grow(size);
        }

        /// <summary>
        /// A utility function used to check to see if the current list is large enough to 
        /// handle the index value specified.
        /// </summary>
        /// <param name="index"></param>
        private void CheckSize(int index)
        {
            // A negative index is not grown here and still throws from the base indexer.
            if ( index >= Count )
                Grow(index+1);
        }

        /// <summary>
        /// Grow the list by adding enough extra items to guarantee the list size is large enough
        /// to hold a total of (size) items.
        /// </summary>
        /// <param name="size"></param>
        private void Grow(int size)
        {
            // Raises capacity to the exact target so the following AddRange needs at most one
            // reallocation.
            if ( size > Capacity )
                this.Capacity = size;

            // Only ever called with size at least Count, so this is zero or positive; for example
            // Count 3 and size 8 adds 5 items.
            int count = size - Count;
            this.AddRange(new GrowClass(count,_generator));
        }
    }
}
