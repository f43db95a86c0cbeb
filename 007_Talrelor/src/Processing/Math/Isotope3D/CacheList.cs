/*
 * Wraps an array that grows on demand, so reading or writing an index past the end first enlarges
 * the backing array. Growth replaces the array with a larger copy, under a lock that the indexer
 * setter and Grow share. The Capacity setter can only enlarge the array.
 */
using System;

namespace Talrelor.Processing.Math.Isotope3D
{
    public class CacheList<T>    
    {
        #region  properties
        private T[] _items = new T[0];
        public int Capacity
        {
            get
            {
                
                return _items.Length;
            }
            set
            {
                // Smaller or non-positive values are ignored, so capacity never shrinks.
                if (value > _items.Length && value > 0)
                {
                    Grow(value);
                }
            }
        }
        #endregion

        #region constructors
        public CacheList( int capacity )
        {
            Grow( capacity );
        }
        public CacheList()
        {
        }
        #endregion

        public T this[ int index ]
        {
            get
            {
                // Reading past the end also grows the array and returns the element type's default
                // value.
                EnsureCapacity( index + 1 );
                return _items[ index ];
            }
            set
            {
                lock ( _syncObj )
                {
                    EnsureCapacity( index + 1 );
                    _items[ index ] = value;
                }
            }
        }

        #region helper methods
        private void EnsureCapacity( int min )
        {
            if ( min > _items.Length )
            {
                // Growth doubles, starting at 4, unless min is larger. For example, length 4 and
                // index 9 give min 10; doubling gives only 8, so 10 is used.
                int size = ( _items.Length == 0 ) ? 4 : 2 * _items.Length;
                if ( size < min )
                {
                    size = min;
                }
                Grow( size );
            }
        }        
        private object _syncObj = new object();
        private void Grow( int size )
        {
            T[] newItems;
            lock ( _syncObj )
            {
                // Checked again inside the lock so that a size another caller has already reached
                // never leads to a smaller copy.
                if ( size > _items.Length )
                {
                    //create a new array
                    newItems = new T[ size ];
                    //if we already have a copy,
                    if ( _items.Length > 0 )
                    {
                        Array.Copy( _items, 0, newItems, 0, _items.Length );
                    }
                    //do the old switcheroo, like ketchup for candy
                    _items = newItems;
                }
            }
        }
        #endregion
    }
}
