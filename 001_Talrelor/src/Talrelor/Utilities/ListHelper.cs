/*
 * Groups extension and helper methods for sequences and lists: lazy builders (single items,
 * appends, product-style combinations, index ranges), lower and upper bound lookups on sorted
 * lists, removal of duplicates from sorted data, a selection routine that places one element in
 * sorted position, adapters from delegates to comparer interfaces, and a running statistics
 * accumulator. Most sequence methods are iterators, so their loops and argument checks run only
 * when the result is enumerated. Every bound lookup goes through either the generic BinarySearch
 * with a mapper or List<T>.BinarySearch and then walks across neighbours that compare equal.
 * Unique sorts first and then relies on RemoveDuplicates, which drops only adjacent equal items.
 * nth_element splits the range with QuickPartition until it is small and then finishes with
 * Insertion_sort.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.Utilities
{
    public static class ListHelper
    {
        // -----------------------------------------------------------------------
        public static IEnumerable<T> ElementToEnumerable<T>( this T element )
        {
            // Gives a sequence of exactly one item, even when the element is null.
            yield return element;
        }
        // -----------------------------------------------------------------------
        public static List<List<T>> ToListList<T>(this IEnumerable<IEnumerable<T>> list)
        {
            // Each inner sequence becomes its own list, and then the outer sequence is collected,
            // so nothing stays lazy afterwards.
            return InnerToList(list).ToList();
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<List<T>> InnerToList<T>(IEnumerable<IEnumerable<T>> list)
        {
            foreach (var innerList in list)
            {
                // ToList runs on each inner sequence as it is reached, so that inner sequence is
                // enumerated at this point.
                yield return innerList.ToList();
            }
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<IEnumerable<T>> CreateListList<T>(IEnumerable<T> list)
        {
            // Wraps every element in its own one-item list, e.g. [a, b] gives [[a], [b]], which is
            // a starting set that ListMultiply can extend.
            foreach (T element in list)
            {
                List<T> elementList = new List<T>();
                elementList.Add(element);
                yield return elementList;
            }
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<T> ListAdd<T>(this IEnumerable<T> list, T element)
        {
            // Lazy append: the source is left unchanged, and the result reads the source again
            // each time it is enumerated.
            foreach (T listElement in list)
            {
                yield return listElement;
            }
            yield return element;
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<IEnumerable<T>> ListMultiply<T>(this IEnumerable<IEnumerable<T>> lhs, IEnumerable<T> rhs)
        {
            // The outer loop runs over rhs, so lhs [[a],[b]] with rhs [1,2] yields [a,1], [b,1],
            // [a,2], [b,2]: lhs count times rhs count results, and lhs is enumerated once per rhs
            // element.
            foreach (T element in rhs)
            {
                foreach (IEnumerable<T> list in lhs)
                {
                    // Each result is a lazy ListAdd wrapper over an lhs list, so it shows that
                    // list's contents at the time the result is enumerated.
                    yield return list.ListAdd(element);
                }
            }
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<T> StartFromIndex<T>(this IList<T> list, int startIndex)
        {
            // Count is read on every pass, so items added or removed during enumeration change
            // where the loop stops.
            for (int i = startIndex; i < list.Count; ++i)
            {
                yield return list[i];
            }
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<T> Range<T>(this IList<T> list, int startIndex, int endPlus1Index)
        {
            int count = list.Count;
            // A start at or past the end yields nothing. A larger end is clamped: with 5 items,
            // Range(3, 10) yields indices 3 and 4.
            if (startIndex < count)
            {
                if (endPlus1Index > count)
                {
                    endPlus1Index = count;
                }
                for (int i = startIndex; i < endPlus1Index; ++i)
                {
                    yield return list[i];
                }
            }
        }

        // -----------------------------------------------------------------------
        #region BinarySearch on IList<T>

        public static int BinarySearch<T, M>( this IList<T> array, int index, int length, M value,
                                              Func<T, M> mapper, IComparer<M> comparer )
        {
            int lo = index;
            int hi = index + length - 1;
            while ( lo <= hi )
            {
                // Halving the difference keeps the midpoint from overflowing, which adding lo and
                // hi could do.
                int i = lo + ( ( hi - lo ) >> 1 );
                // Any match may be returned when several elements map to equal keys. The bound
                // methods walk from it to find the first or last match.
                int order = comparer.Compare( mapper( array[i] ), value );

                if ( order == 0 )
                    return i;
                if ( order < 0 )
                {
                    lo = i + 1;
                }
                else
                {
                    hi = i - 1;
                }
            }

            // Example: keys [1,3,5], value 4. The first probe at 1 sees 3, so lo becomes 2. The
            // next probe at 2 sees 5, so hi becomes 1. The result is ~2 = -3, and ~(-3) gives back
            // insertion point 2.
            return ~lo;
        }

        #endregion

        #region LowerBound, UpperBound on IList<T>

        /// <summary>
        /// Returns the first index whose key equals searchElement, or the insertion point when
        /// there is none.
        /// </summary>
        public static int LowerBound<T, M>( this IList<T> array, int index, int length, M searchElement,
                                            Func<T, M> mapper, IComparer<M> comparer )
        {
            int i = BinarySearch( array, index, length, searchElement, mapper, comparer );
            if ( i < 0 )
            {
                i = ~i;
            }
            else
            {
                // Example: keys [1,2,2,2,5], search 2. BinarySearch hits index 2, and the walk
                // steps left to 1, where the key before it is 1. This walk is linear in the number
                // of equal keys, and it stops at index so it never leaves the range.
                while ( i > index && comparer.Compare( searchElement, mapper( array[i - 1] ) ) == 0 )
                {
                    --i;
                }
            }
            return i;
        }

        public static int LowerBound<T, M>(this IList<T> array, M searchElement,
                                           Func<T, M> mapper, Comparison<M> comparison)
        {
            // Wraps the delegate so the IComparer overload can do the work.
            Comparison2Comparer<M> comparer = new Comparison2Comparer<M>(comparison);
            return LowerBound(array, searchElement, mapper, comparer);
        }

        public static int LowerBound<T>( this List<T> list, T searchElement, Comparison<T> comparison )
        {
            // Calls the List<T> overload that takes an IComparer<T>, which searches the whole list
            // with List<T>.BinarySearch.
            var comparer = new Comparison2Comparer<T>( comparison );
            return LowerBound( list, searchElement, comparer );
        }

        public static int LowerBound<T, M>( this IList<T> array, M searchElement, Func<T, M> mapper,
                                            IComparer<M> comparer )
        {
            // Searches the whole list.
            return LowerBound( array, 0, array.Count, searchElement, mapper, comparer );
        }

        public static int LowerBound<T, M>( this IList<T> array, M searchElement, Func<T, M> mapper )
        {
            // Uses the default ordering of M, e.g. IComparable<M>.
            IComparer<M> comparer = Comparer<M>.Default;
            return LowerBound( array, 0, array.Count, searchElement, mapper, comparer );
        }

        /// <summary>
        /// count is clamped so the searched range never runs past the list. When a match exists,
        /// the result is the index of the last equal element, not one past it. Otherwise it is the
        /// insertion point.
        /// </summary>
        public static int UpperBound<T, M>(this IList<T> array, int index, int count, M searchElement,
                                           Func<T, M> mapper, IComparer<M> comparer)
        {
            int upper = index + count;
            if( upper > array.Count )
            {
                upper = array.Count;
            }
            int i = BinarySearch(array, index, upper - index, searchElement, mapper, comparer);
            if (i < 0)
            {
                i = ~i;
            }
            else
            {
                // Example: keys [1,2,2,2,5], search 2. The walk goes from the hit at 2 to index 3
                // and stops because key 5 differs, so it returns 3. Searching 4 returns insertion
                // point 4.
                while (i < upper - 1 && comparer.Compare(searchElement, mapper(array[i + 1])) == 0)
                {
                    ++ i;
                }
            }
            return i;
        }

        public static int UpperBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper)
        {
            IComparer<M> comparer = Comparer<M>.Default;
            return UpperBound(array, 0, array.Count, searchElement, mapper, comparer);
        }

        public static int LowerBound<T>(this List<T> list, T searchElement, IComparer<T> comparer)
        {
            // List<T>.BinarySearch over the whole list returns a match index, or the complement of
            // the index of the next larger element.
            int i = list.BinarySearch(searchElement, comparer);
            if (i < 0)
            {
                i = ~i;
            }
            else
            {
                // Steps left past equal elements, stopping at 0, to reach the first of them.
                while (i > 0 && comparer.Compare(searchElement, list[i - 1]) == 0)
                {
                    --i;
                }
            }
            return i;
        }

        public static int LowerBound<T>( this List<T> list, int offset, int count, T searchElement,
                                         Comparison<T> comparison )
        {
            var comparer = new Comparison2Comparer<T>( comparison );
            return LowerBound( list, offset, count, searchElement, comparer );
        }

        /// <summary>
        /// offset and count have the same meaning as in List&lt;T&gt;.BinarySearch. The walk left
        /// stops at offset, so it stays inside the range.
        /// </summary>
        public static int LowerBound<T>( this List<T> list, int offset, int count, T searchElement,
                                         IComparer<T> comparer )
        {
            int i = list.BinarySearch(offset, count, searchElement, comparer);
            if (i < 0)
            {
                i = ~i;
            }
            else
            {
                while (i > offset && comparer.Compare(searchElement, list[i - 1]) == 0)
                {
                    --i;
                }
            }
            return i;
        }

        public static int UpperBound<T>(this List<T> list, T searchElement, IComparer<T> comparer)
        {
            // The third argument of this call is an exclusive end index, not a count.
            return UpperBound(list, 0, list.Count, searchElement, comparer);
        }

        /// <summary>
        /// upperIndex is an exclusive end index. It is clamped to the list length, and Math.Max
        /// keeps the count passed to BinarySearch from going negative when upperIndex is below
        /// lowIndex.
        /// </summary>
        public static int UpperBound<T>( this List<T> list, int lowIndex, int upperIndex, T searchElement,
                                         IComparer<T> comparer )
        {
            if( upperIndex > list.Count )
            {
                upperIndex = list.Count;
            }
            int i = list.BinarySearch( lowIndex, Math.Max( 0, upperIndex - lowIndex ), searchElement, comparer );
            if (i < 0)
            {
                i = ~i;
            }
            else
            {
                // Steps right past equal elements, up to upperIndex - 1, so the result is the last
                // matching index.
                while (i < upperIndex - 1 && comparer.Compare(searchElement, list[i + 1]) == 0)
                {
                    ++ i;
                }
            }
            return i;
        }

        // -----------------------------------------------------------------------
        public static IEnumerable<int> Range(int startIndex, int lastIndex)
        {
            int curIndex = startIndex;
            // Both ends are included: Range(2, 4) yields 2, 3, 4. A start above the end yields
            // nothing.
            while( curIndex <= lastIndex )
            {
                yield return curIndex++;
            }
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<int> Range(int startIndex, int lastIndex, int stepSize )
        {
            int curIndex = startIndex;
            // Ends included. The step has to be positive for the loop to finish: Range(0, 10, 4)
            // yields 0, 4, 8.
            while( curIndex <= lastIndex )
            {
                yield return curIndex;
                curIndex += stepSize;
            }
        }

        /// <summary>
        /// Cuts the tail when shrinking. When growing, it pads with default(T) values, e.g. 0 or
        /// null. A null list is left as it is.
        /// </summary>
        public static void Resize<T>( this List<T> list, int newSize )
        {
            if( list != null )
            {
                if( newSize < list.Count )
                {
                    list.RemoveRange( newSize, list.Count - newSize );
                    return;
                }
                if( newSize > list.Capacity )
                {
                    // best case, we need one allocation
                    list.Capacity = newSize;
                }
                // this is wasting some time
                int newEntries = newSize - list.Count;
                // A new array holds default values in every slot, so AddRange appends newEntries
                // default items and brings Count to newSize.
                T[] tmp = (T[])Array.CreateInstance( typeof(T), newEntries );
                list.AddRange( tmp );
            }
        }
        #endregion
        // -----------------------------------------------------------------------
        public static IEnumerable<T> SubSet<T>( this List<T> list, int startIndex )
        {
            // Reads the list from startIndex to its current end.
            for( int i = startIndex; i < list.Count; ++i )
            {
                yield return list[i];
            }
        }

        public static IEnumerable<T> SubSet<T>( this List<T> list, int startIndex, int count )
        {
            // The end is clamped to the list length, so a count that runs past the end just yields
            // fewer items.
            int maxIndex = startIndex + count;
            if( maxIndex > list.Count )
            {
                maxIndex = list.Count;
            }
            for( int i = startIndex; i < maxIndex; ++i )
            {
                yield return list[i];
            }
        }
        // -----------------------------------------------------------------------
        #region Equality comparers
        public class KeyEqualityComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> _comparer;
            private readonly Func<T, int> _hasher;

            public KeyEqualityComparer( Func<T, T, bool> comparer, Func<T, int> hasher )
            {
                _comparer = comparer;
                _hasher = hasher;
            }

            public bool Equals( T x, T y )
            {
                return _comparer( x, y );
            }

            public int GetHashCode( T obj )
            {
                return _hasher( obj );
            }
        }

        /// <summary>
        /// Does the same job as KeyEqualityComparer, with the same rule that the hash must agree
        /// with the equality delegate.
        /// </summary>
        public class EqualityComparerFromFunc<T> : IEqualityComparer<T>
        {
            Func<T, T, bool> _equalCompareFunc;
            Func<T, int> _hashFunc;
            public EqualityComparerFromFunc(Func<T, T, bool> equalCompareFunc, Func<T, int> hashFunc)
            {
                _equalCompareFunc = equalCompareFunc;
                _hashFunc = hashFunc;
            }

            public bool Equals(T x, T y)
            {
                return _equalCompareFunc(x, y);
            }

            public int GetHashCode(T obj)
            {
                return _hashFunc(obj);
            }
        }
        #endregion
        // -----------------------------------------------------------------------
        #region Comparer converter
        public class Comparison2Comparer<T> : IComparer<T>
        {
            private readonly Comparison<T> _comparison;

            public Comparison2Comparer( Comparison<T> comparison )
            {
                _comparison = comparison;
            }

            public int Compare( T x, T y )
            {
                return _comparison( x, y );
            }
        }

        /// <summary>
        /// Non-generic adapter. Each argument is cast to T, so an object of another type throws
        /// InvalidCastException.
        /// </summary>
        public class Comparer2IComparer<T> : IComparer
        {
            private readonly Comparison<T> _comparison;

            public Comparer2IComparer( Comparison<T> comparison )
            {
                _comparison = comparison;
            }

            public int Compare( object x, object y )
            {
                return _comparison( (T)x, (T)y );
            }
        }
        #endregion
        // -----------------------------------------------------------------------
        #region RemoveSorted from list
        // sorted list, first entry before 2nd
        public delegate bool BinaryPredicate<T>( T first, T second );
        /// <summary>
        /// Keeps an item only when isEqual says it differs from the last kept item. Equal items
        /// therefore have to be adjacent, as they are in sorted input. Because this is an iterator,
        /// the null checks throw on the first MoveNext, not at the call.
        /// </summary>
        public static IEnumerable<T> RemoveDuplicates<T>( this IEnumerable<T> collection, BinaryPredicate<T> isEqual )
        {
            if( collection == null )
            {
                throw new ArgumentNullException( "collection" );
            }
            if( isEqual == null )
            {
                throw new ArgumentNullException( "isEqual" );
            }
            T current = default( T );
            bool atBeginning = true;
            foreach( T item in collection )
            {
                // atBeginning makes sure the first item is always kept without comparing it to
                // default(T). Comparison is against the last kept item, not the previous one: with
                // isEqual as |x-y| <= 1, input 1,2,3 keeps 1, drops 2 and keeps 3.
                if( atBeginning || !isEqual( current, item ) )
                {
                    current = item;
                    yield return item;
                }
                atBeginning = false;
            }
        }

        // -----------------------------------------------------------------------
        public static IEnumerable<T> RemoveDuplicates<T, K>( this IEnumerable<T> collection, Func<T, K> keySelector )
        {
            if( collection == null )
            {
                throw new ArgumentNullException( "collection" );
            }
            if( keySelector == null )
            {
                throw new ArgumentNullException( "keySelector" );
            }

            // The source is enumerated three times here: once by HasElements, once by First and
            // once by Skip. It has to produce the same items each time.
            if( collection.HasElements() )
            {
                T val = collection.First();
                yield return val;
                // HAVING A COPY OF THE KEY DOESN'T WORK
                // KEY AND ELEMENT REFER TO THE SAME OBJECT!!!

                K prev = keySelector( val );
                // Keys are compared with the default equality of K, e.g. Equals, not with an
                // ordering.
                Func<K, K, bool> keysAreEqual = EqualityComparer<K>.Default.Equals;

                foreach( T current in collection.Skip( 1 ) )
                {
                    K key = keySelector( current );
                    // prev advances only when an item is kept, so each key is compared against the
                    // key of the last kept item.
                    if( !keysAreEqual( prev, key ) )
                    {
                        val = current;
                        yield return current;
                        prev = key;
                    }
                }
            }
        }
        #endregion
        // -----------------------------------------------------------------------
        #region Copying and Sorting
        public static Comparison<T> Comparer2Comparison<T>( IComparer<T> comparer )
        {
            // Method-group conversion that turns the comparer's Compare method into a
            // Comparison<T> delegate.
            return comparer.Compare;
        }
        #endregion
        // -----------------------------------------------------------------------
        #region Create enumerables
        public static IEnumerable<T> ToEnumerable<T>( this T record )
        {
            yield return record;
        }

        /// <summary>
        /// end is included, and increment must be positive for the loop to finish, as in Range with
        /// a step.
        /// </summary>
        public static IEnumerable<int> Sequence( int start, int end, int increment )
        {
            for ( int i = start; i <= end; i += increment )
            {
                yield return i;
            }
        }
        #endregion
        // -----------------------------------------------------------------------
        #region InPlaceUnique
        public static void InPlaceUnique<T>( this List<T> list, IComparer<T> orderer )
        {
            // Sorting first brings equal elements next to each other, so one pass can drop the
            // repeats.
            list.Sort( orderer );
            int N = list.Count;
            // Slot 0 always holds a kept element, so writing starts at slot 1. uniqueIndex is the
            // next free slot.
            int uniqueIndex = 1;
            if( N > 0 )
            {
                T prev = list[0];
                for( int it = 1; it < N; ++it )
                {
                    if( orderer.Compare( list[it], prev ) != 0 )
                    {
                        // Kept elements are moved forward over dropped ones. Example: sorted
                        // [1,1,2,3,3] becomes [1,2,3,...], uniqueIndex ends at 3, and the tail is
                        // removed.
                        list[uniqueIndex++] = list[it];
                        prev = list[it];
                    }
                }
                list.RemoveRange( uniqueIndex, N - uniqueIndex );
            }
        }
        #endregion
        // -----------------------------------------------------------------------
        #region Unique
        public static IEnumerable<T> Unique<T>( this IEnumerable<T> collection, Comparison<T> orderer )
        {
            IComparer<T> comp = new Comparison2Comparer<T>( orderer );
            // OrderBy is a stable sort, so in each group of equal elements the first one from the
            // input is kept. The output comes back sorted.
            IEnumerable<T> orderedCol = collection.OrderBy( x => x, comp );
            IEnumerable<T> unique = orderedCol.RemoveDuplicates( ( x, y ) => orderer( x, y ) == 0 );
            foreach( var it in unique )
            {
                yield return it;
            }
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<T> Unique<T, K>( this IEnumerable<T> collection, Func<T, K> keySelector )
        {
            // Sorting uses the default ordering of K, while RemoveDuplicates compares keys with
            // the default equality of K.
            IEnumerable<T> orderedCol = collection.OrderBy( keySelector );
            IEnumerable<T> unique = orderedCol.RemoveDuplicates( keySelector );
            foreach( var it in unique )
            {
                yield return it;
            }
        }
        // -----------------------------------------------------------------------
        public static IEnumerable<T> Unique<T>( this IEnumerable<T> collection, IComparer<T> orderer )
        {
            IComparer<T> comp = orderer;
            // The whole source is buffered and sorted when enumeration begins.
            IEnumerable<T> orderedCol = collection.OrderBy( x => x, comp );
            // compare equality via CompareTo(..) == 0
            IEnumerable<T> unique = orderedCol.RemoveDuplicates( ( x, y ) => comp.Compare( x, y ) == 0 );
            foreach( var it in unique )
            {
                yield return it;
            }
        }
        #endregion
        // -----------------------------------------------------------------------

        #region Collection Helpers

        /// <summary>Returns whether the collection has any elements in it</summary>
        /// <typeparam name="T">Type of enumerable to act on</typeparam>
        /// <param name="collection">The enumerable instance that this method works on</param>
        /// <returns>True if the enumerable contains any elements</returns>
        public static bool HasElements<T>(this IEnumerable<T> collection)
        {
            // Calls MoveNext at most once, so only the first element is read, not the whole
            // sequence.
            IEnumerator<T> e = collection.GetEnumerator();
            return e.MoveNext();
        }

        /// <summary>Returns whether the enumeration has more than 1 element or not</summary>
        /// <typeparam name="T">Type of enumerable to act on</typeparam>
        /// <param name="collection">The enumerable instance that this method works on</param>
        /// <returns>True if the collection has more than one element</returns>
        public static bool HasMoreThanOneElement<T>(this IEnumerable<T> collection)
        {
            // Calls MoveNext at most twice, which is enough to tell zero, one or several elements
            // apart.
            IEnumerator<T> e = collection.GetEnumerator();

            if (e.MoveNext() == false)
            {
                return false;
            }

            return e.MoveNext();
        }
        #endregion Collection Helpers
        // -----------------------------------------------------------------------
        #region quicksort stuff
        /// <summary>
        /// Sorts a section of the list instead of the whole list (similar to Array.Sort )
        /// operates on [first,last)
        /// </summary>
        public static void Insertion_sort<T>( List<T> list, int first, int last, BinaryPredicate<T> predicate )
        {
            int i = first;
            while( ++i < last )
            {
                T val = list[i];
                int j = i;
                T val2 = list[j - 1];
                // Larger elements are shifted one slot right until val is no longer less than its
                // left neighbour.
                while( predicate( val, val2 ) )
                {
                    list[j] = val2;
                    // Stops at the left edge of the range: j drops to first, and val is written
                    // there.
                    if( first == j - 1 )
                    {
                        --j;
                        break;
                    }
                    val2 = list[--j - 1];
                }
                list[j] = val;
            }
        }
        /// <summary>
        /// takes the median of the first, middle and last element as pivot and executes
        /// a partition step. returns the index at which the section is split.
        /// </summary>
        private static int QuickPartition<T>( List<T> list, int first, int last, BinaryPredicate<T> predicate )
        {
            T tmp;

            T val1 = list[first];
            T val2 = list[last - 1];

            T val3 = list[first + ( last - first ) / 2];

            // we need the median element to obtain a balanced split scheme
            if( predicate( val3, val1 ) )
            {
                if( predicate( val1, val2 ) )
                {
                    val3 = val1;
                }
                else if( predicate( val3, val2 ) )
                {
                    val3 = val2;
                }
            }
            else
            {
                if( predicate( val2, val1 ) )
                {
                    val3 = val1;
                }
                else if( predicate( val2, val3 ) )
                {
                    val3 = val2;
                }
            }

            //we have the pivot element that we work on

            first--;
            while( true )
            {
                // Neither scan checks bounds. They stop because values from the range are no
                // smaller or no larger than the pivot, starting with the median itself.
                if( !predicate( list[++first], val3 ) ) // found value to swap at low side 
                {
                    do // find value to swap at high side 
                    {
                        --last;
                    }
                    while( predicate( val3, list[last] ) );

                    // Once the scans meet or cross, the left index is the split point.
                    if( first >= last )
                    {
                        return first;
                    }
                    // now swap the 2 elements at low and high iterators
                    tmp = list[first];
                    list[first] = list[last];
                    list[last] = tmp;
                }
            }
        }
        // -----------------------------------------------------------------------
        /// <summary>
        /// first and last indices + partition predicate as operator to split the vector
        /// rearranges the elements, so that the nth element will eventually be placed in nth place.
        /// all elements previous to nth are smaller, all after are greater equal, but no sort within partitions
        /// </summary>
        public static void nth_element<T>( this List<T> list, int first, int nth, int last, IComparer<T> comparer )
        {
            // Turns the comparer into a strict less-than predicate, which is what the partition
            // and insertion code expect.
            nth_element( list, first, nth, last, ( x, y ) => comparer.Compare( x, y ) < 0 );
        }

        public static void nth_element<T>( this List<T> list, int first, int nth, int last, Comparison<T> comparer )
        {
            // Uses the same strict less-than conversion for a Comparison<T> delegate.
            nth_element( list, first, nth, last, ( x, y ) => comparer(x, y) < 0 );
        }
        // -----------------------------------------------------------------------
        public static void nth_element<T>( this List<T> list, int first, int nth, int last, BinaryPredicate<T> predicate )
        {
            while( last - first > 3 )
            {
                int cutPoint = QuickPartition( list, first, last, predicate );
                // Keeps only the side that contains nth. A cut at or before nth moves first up,
                // and otherwise last moves down.
                if( cutPoint <= nth )
                {
                    first = cutPoint;
                }
                else
                {
                    last = cutPoint;
                }
            } // while
            // Ranges of three or fewer elements, plus whatever remains around nth, are finished by
            // sorting directly.
            Insertion_sort( list, first, last, predicate );
        }
        #endregion

        /// <summary>
        /// Running minimum, maximum, mean and population standard deviation, updated one value at a
        /// time with Welford's method, so the values are never stored.
        /// </summary>
        public class Statistics 
        {
            /// <summary>
            /// Starting at the extremes lets the first value replace both min and max.
            /// Double.MinValue is the most negative double.
            /// </summary>
            private double _min = Double.MaxValue;
            private double _max = Double.MinValue;
            private double _mean;
            /// <summary>
            /// Sum of squared deviations from the running mean. It is divided by the count only in
            /// StdDev.
            /// </summary>
            private double _nVar;
            private int _count;
            /// <summary>
            /// Mean reads 0 when nothing has been accumulated, because _mean starts at 0.
            /// </summary>
            public double Mean { get { return _mean; } }
            public double Min { get { return _count>0 ? _min : 0.0; } }
            public double Max { get { return _count>0 ? _max : 0.0; } }
            /// <summary>
            /// StdDev divides by the count, not count - 1, and reads 0 for fewer than two values.
            /// </summary>
            public double StdDev { get { return _count > 1 ? Math.Sqrt(_nVar / _count) : 0.0; } }
            public Statistics Accumulate(float value)
            {
                // The float is widened to double for every comparison and calculation below.
                if (value < _min)
                {
                    _min = value;
                }
                if (value > _max)
                {
                    _max = value;
                }
                ++_count;
                // Example: values 2 then 4. After 2, mean is 2 and _nVar is 0. For 4, delta is 2
                // and mean becomes 3, so _nVar grows by 2 * 1 to 2, and StdDev is sqrt(2 / 2) = 1.
                double delta = value - _mean;
                _mean += (delta / _count);
                _nVar += delta*(value - _mean);
                // Returning the same instance lets Aggregate pass one accumulator along the whole
                // sequence.
                return this;
            }
            public Statistics Accumulate(double value)
            {
                if (value < _min)
                {
                    _min = value;
                }
                if (value > _max)
                {
                    _max = value;
                }
                ++_count;
                double delta = value - _mean;
                _mean += (delta / _count);
                _nVar += delta*(value - _mean);
                return this;
            }
        }

        public static Statistics CalcStats(this IEnumerable<float> values)
        {
            // A fresh Statistics object is the seed and is updated in place for each value.
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(val));
        }

        public static Statistics CalcStats(this IEnumerable<double> values)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(val));
        }

        public static Statistics CalcStats<T>(this IEnumerable<T> values, Func<T, float> func)
        {
            // func maps each element to the value that is accumulated.
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(func(val)));
        }

        public static Statistics CalcStats<T>(this IEnumerable<T> values, Func<T, double> func)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(func(val)));
        }
    }
}
