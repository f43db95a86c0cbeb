/*
 * Extension helpers for sequences and lists, covering several areas. They wrap single values as
 * sequences and build Cartesian products of lists of lists. They also provide index ranges, binary
 * searches with lower and upper bound variants, resizing, duplicate removal, a quickselect-style
 * nth_element, and running statistics. Every bound search goes through a BinarySearch that returns
 * a hit index or the complement of the insertion point; LowerBound then walks left over equal
 * items and UpperBound walks right. Unique sorts first and then calls RemoveDuplicates, which only
 * collapses adjacent equal items. Most sequence methods are lazy iterators, so their work and
 * argument checks run only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.Utilities
{
    public static class ListHelper
    {
        /// <summary>
        /// Equality and hashing both come from the supplied delegates, which must agree (equal
        /// items give equal hashes) for hash-based collections to work.
        /// </summary>
        public class KeyEqualityComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> _comparer;
            private readonly Func<T, int> _hasher;
            public KeyEqualityComparer(Func<T, T, bool> comparer, Func<T, int> hasher)
            {
                _comparer = comparer;
                _hasher = hasher;
            }
            public bool Equals(T x, T y)
            {
                return _comparer(x, y);
            }

            public int GetHashCode(T obj)
            {
                return _hasher(obj);
            }
        }
        /// <summary>
        /// Lazily yields exactly one item, even when the element is null.
        /// </summary>
        public static IEnumerable<T> ElementToEnumerable<T>(this T element)
        {
            yield return element;
        }

        /// <summary>
        /// Copies each inner sequence into its own List and the outer sequence into a List, so
        /// later reads never re-run the source sequences.
        /// </summary>
        public static List<List<T>> ToListList<T>(this IEnumerable<IEnumerable<T>> list)
        {
            return InnerToList<T>(list).ToList();
        }

        public static IEnumerable<List<T>> InnerToList<T>(IEnumerable<IEnumerable<T>> list)
        {
            foreach (IEnumerable<T> sublist in list)
                yield return sublist.ToList();
        }

        /// <summary>
        /// Turns each element into a one-item list, e.g. [a, b] becomes [[a], [b]].
        /// </summary>
        public static IEnumerable<IEnumerable<T>> CreateListList<T>(IEnumerable<T> list)
        {
            foreach (T element in list)
                yield return new List<T>(new T[] { element });
        }

        /// <summary>
        /// Pairs every outer item with every inner item, with the outer varying slowest: [1, 2]
        /// with [x, y] gives (1,x), (1,y), (2,x), (2,y).
        /// </summary>
        public static IEnumerable<TResult> CartesianJoin<TResult, TOuter, TInner>(this IEnumerable<TOuter> outer,
            IEnumerable<TInner> inner, Func<TOuter, TInner, TResult> joinFunc)
        {
            // The inner sequence is read once per outer item, so a non-list source is copied once
            // here, at call time, rather than re-run each time.
            if(inner is IList<TInner>)
            {
                return outer.SelectMany(
                    first => inner,
                    (first, second) => joinFunc(first, second));     
            }           
            else
            { 
                List<TInner> innerList = inner.ToList();
                return outer.SelectMany(
                    first => innerList,
                    (first, second) => joinFunc(first, second));
            }
        }

        /// <summary>
        /// Works the same way as KeyEqualityComparer: both members just forward to the supplied
        /// delegates.
        /// </summary>
        public class EqualityComparerFromFunc<T> : IEqualityComparer<T>
        {
            private Func<T, T, bool> _equalCompareFunc;
            private Func<T, int> _hashFunc;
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
       

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Lazily yields the whole series and then the single extra element.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> series, T element)
        {
            foreach (T e in series)
                yield return e;
            yield return element;
        }

        /// <summary>
        /// Builds every way of picking one item from each inner list, in list order. [[1,2],[3,4]]
        /// gives [1,3], [1,4], [2,3], [2,4]. The result count is the product of the list sizes, so
        /// any empty inner list yields nothing.
        /// </summary>
        public static IEnumerable<List<T>> GenerateCombinations<T>(this List<List<T>> collectionOfSeries)
        {
            if ((collectionOfSeries == null) || (collectionOfSeries.Count == 0))
                yield break;
            List<T> first = collectionOfSeries.Take(1).FirstOrDefault();
            if (first == null)
                yield break;
            // Seeds the fold with one single-item sequence per element of the first list.
            IEnumerable<IEnumerable<T>> result = first.Select(x => x.Yield());
            // Each later list extends every partial combination by each of its items through
            // CartesianJoin. The combinations stay nested lazy Concat chains until ToList below
            // copies each one out.
            IEnumerable<IEnumerable<T>> allCombinations = 
                collectionOfSeries.Skip<List<T>>(1).Aggregate(result, (current, series) => current.CartesianJoin<IEnumerable<T>, IEnumerable<T>, T>(series, 
                    (combination, i) => combination.Concat<T>(i)));

            foreach(IEnumerable<T> list in allCombinations)
                yield return list.ToList();
        }

        /// <summary>
        /// Gives the same combinations as GenerateCombinations, but stores every stage as lists, so
        /// each step builds and holds all partial combinations in memory. A null or empty outer
        /// list stops at once, because FirstOrDefault returns null for both.
        /// </summary>
        public static IEnumerable<List<T>> GenerateCombinations2<T>(this List<List<T>> collectionOfSeries)
        {
            if ((collectionOfSeries == null) || (collectionOfSeries.FirstOrDefault() == null))
                yield break;

            List<List<T>> first = new List<List<T>>(collectionOfSeries.Take(1).FirstOrDefault().Select(x => x.Yield<T>().ToList()));
            
            // Each extension copies the prefix before adding i, so sibling combinations never
            // share one list object.
            List<List<T>> allCombinations = collectionOfSeries.Skip<List<T>>(1).Aggregate(first, (current, series) => current.CartesianJoin<List<T>, List<T>, T>(series,
                (combination, i) => new List<T>(combination){i}).ToList());

            foreach (List<T> list in allCombinations)
                yield return list;

        }

        public static IEnumerable<T> ListAdd<T>(this IEnumerable<T> list, T element)
        {
            foreach (T item in list)
                yield return item;
            yield return element;
        }

        /// <summary>
        /// Loops over rhs on the outside, so the results are grouped by rhs item: lhs [[a],[b]]
        /// with rhs [1,2] gives [a,1], [b,1], [a,2], [b,2]. lhs is enumerated once for each rhs
        /// element.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> ListMultiply<T>(this IEnumerable<IEnumerable<T>> lhs,
            IEnumerable<T> rhs)
        {
            foreach (T rhsElement in rhs)
                foreach (IEnumerable<T> lhsElement in lhs)
                    yield return lhsElement.ListAdd(rhsElement);
        }

        /// <summary>
        /// A startIndex at or past Count yields nothing.
        /// </summary>
        public static IEnumerable<T> StartFromIndex<T>(this IList<T> list, int startIndex)
        {
            for (int index = startIndex; index < list.Count; ++index)
                yield return list[index];
        }

        /// <summary>
        /// Yields the half-open range [startIndex, endPlus1Index), cut at Count: with 5 items,
        /// Range(3, 10) yields indices 3 and 4.
        /// </summary>
        public static IEnumerable<T> Range<T>(this IList<T> list, int startIndex, int endPlus1Index)
        {
            int count = list.Count;
            if (startIndex < count)
            {
                if (endPlus1Index > count)
                    endPlus1Index = count;
                for (int index = startIndex; index < endPlus1Index; ++index)
                    yield return list[index];
            }
        }

        /// <summary>
        /// Searches [index, index + length) of a range sorted ascending by mapper under comparer.
        /// With equal keys, any one of them may be the hit. For keys [10,20,30] and 25: mid=1
        /// (20&lt;25) sets lo=2, mid=2 (30&gt;25) sets hi=1, and the loop ends returning ~2 = -3.
        /// The range bounds are not checked.
        /// </summary>
        public static int BinarySearch<T, M>(this IList<T> array, int index, int length, M value, Func<T, M> mapper, IComparer<M> comparer)
        {
            int lo = index;
            int hi = index + length - 1;
            while (lo <= hi)
            {
                // Takes the midpoint as lo + half the width instead of (lo + hi) / 2, so large
                // indices cannot overflow int.
                int mid = lo + (hi - lo >> 1);
                
                int order = comparer.Compare(mapper(array[mid]), value);
         
                if (order == 0)
                    return mid;
                if (order < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }
            // The complement is negative for any lo of 0 or more, and applying ~ again gives back
            // the insertion index.
            return ~lo;
        }

        /// <summary>
        /// Same search, but it compares the elements themselves with no mapper.
        /// </summary>
        public static int BinarySearch<T>(this IList<T> array, int index, int length, T value, IComparer<T> comparer)
        {
            int lo = index;
            int hi = index + length - 1;
            while (lo <= hi)
            {
                int mid = lo + (hi - lo >> 1);
                int order = comparer.Compare(array[mid], value);
                if (order == 0)
                    return mid;
                if (order < 0)
                    lo = mid + 1;
                else
                    hi = mid - 1;
            }
            return ~lo;
        }

        /// <summary>
        /// Returns the first position in the range whose key is not less than searchElement. On
        /// keys [1,2,2,2,3], a search for 2 may hit index 2 and then walk back to 1. The walk is
        /// linear in the number of duplicates.
        /// </summary>
        public static int LowerBound<T, M>(this IList<T> array, int index, int length, M searchElement, Func<T, M> mapper, IComparer<M> comparer)
        {
            int pos = array.BinarySearch<T,M>(index, length, searchElement, mapper, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            // Stops at index so the walk never leaves the searched range.
            while (pos > index && comparer.Compare(searchElement, mapper(array[pos - 1])) == 0)
                --pos;
            return pos;
        }

        public static int LowerBound<T>(this IList<T> array, int index, int length, T searchElement, IComparer<T> comparer)
        {
            int pos = array.BinarySearch(index, length, searchElement, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            while (pos > index && comparer.Compare(searchElement, array[pos - 1]) == 0)
                --pos;
            return pos;
        }


        public static int LowerBound<T>(this IList<T> array, int offset, int length, T searchElement)
        {
            return array.LowerBound(offset, length, searchElement, Comparer<T>.Default);
        }

        /// <summary>
        /// Wraps the delegate in Comparison2Comparer and searches the whole list.
        /// </summary>
        public static int LowerBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper, Comparison<M> comparison)
        {
            ListHelper.Comparison2Comparer<M> comparer = new ListHelper.Comparison2Comparer<M>(comparison);
            return array.LowerBound<T, M>(searchElement, mapper, comparer);
        }

        /// <summary>
        /// Goes to the List overload below, which uses the framework's List&lt;T&gt;.BinarySearch.
        /// </summary>
        public static int LowerBound<T>(this List<T> list, T searchElement, Comparison<T> comparison)
        {
            ListHelper.Comparison2Comparer<T> comparer = new ListHelper.Comparison2Comparer<T>(comparison);
            return list.LowerBound<T>(searchElement, comparer);
        }

         public static int LowerBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper, IComparer<M> comparer)
        {
            return array.LowerBound<T, M>(0, array.Count, searchElement, mapper, comparer);
        }

        public static int LowerBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper)
        {
            IComparer < M > comparer = Comparer<M>.Default;
            return array.LowerBound<T, M>(0, array.Count, searchElement, mapper, comparer);
        }

        /// <summary>
        /// The end of the range is cut at Count. On a hit, the method returns the index of the last
        /// equal element, not one past it: [1,2,2,2,3] with 2 gives 3. When no element is equal, it
        /// returns the insertion point, e.g. 4 for 2.5.
        /// </summary>
        public static int UpperBound<T, M>(this IList<T> array, int index, int count, M searchElement, Func<T, M> mapper, IComparer<M> comparer)
        {
            int end = index + count;
            if (end > array.Count)
                end = array.Count;
            int pos = array.BinarySearch<T, M>(index, end - index, searchElement, mapper, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            // Stops at end - 1 so the walk never reads past the range.
            while (pos < end - 1 && comparer.Compare(searchElement, mapper(array[pos + 1])) == 0)
                ++pos;
            return pos;
        }

        public static int UpperBound<T>(this IList<T> array, int index, int count, T searchElement, IComparer<T> comparer)
        {
            int end = index + count;
            if (end > array.Count)
                end = array.Count;
            int pos = array.BinarySearch<T>(index, end - index, searchElement, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            while (pos < end - 1 && comparer.Compare(searchElement, array[pos + 1]) == 0)
                ++pos;
            return pos;
        }

        public static int UpperBound<T>(this IList<T> array, T searchElement)
        {
            IComparer<T> comparer = Comparer<T>.Default;
            return array.UpperBound<T>(0, array.Count, searchElement, comparer);
        }

        public static int UpperBound<T, M>(this IList<T> array, M searchElement, Func<T, M> mapper)
        {
            IComparer<M> comparer = Comparer<M>.Default;
            return array.UpperBound<T, M>(0, array.Count, searchElement, mapper, comparer);
        }

        /// <summary>
        /// The walk left stops at 0 because this overload searches the whole list.
        /// </summary>
        public static int LowerBound<T>(this List<T> list, T searchElement, IComparer<T> comparer)
        {
            int pos = list.BinarySearch(searchElement, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            while (pos > 0 && comparer.Compare(searchElement, list[pos - 1]) == 0)
                --pos;
            return pos;
        }

        /// <summary>
        /// Wraps the delegate and passes offset and count to the List overload that takes an
        /// IComparer.
        /// </summary>
        public static int LowerBound<T>(this List<T> list, int offset, int count, T searchElement, Comparison<T> comparison)
        {
            ListHelper.Comparison2Comparer<T> comparer = new ListHelper.Comparison2Comparer<T>(comparison);
            return list.LowerBound<T>(offset, count, searchElement, comparer);
        }

        /// <summary>
        /// Same left walk as the other overloads, but it never goes below offset.
        /// </summary>
        public static int LowerBound<T, M>(this List<T> list, int offset, int count, M searchElement, Func<T, M> mapper)
        {
            IComparer<M> comparer = Comparer<M>.Default;
            int pos = ((IList<T>)list).BinarySearch<T,M>(offset, count, searchElement, mapper, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            while (pos > offset && comparer.Compare(searchElement, mapper(list[pos - 1])) == 0)
                --pos;
            return pos;
        }

        public static int LowerBound<T>(this IList<T> list, T searchElement)
        {
            return list.LowerBound<T>(0, list.Count, searchElement, Comparer<T>.Default);
        }

        /// <summary>
        /// Here the framework List&lt;T&gt;.BinarySearch throws when offset and count don't
        /// describe a range inside the list, unlike the IList overloads.
        /// </summary>
        public static int LowerBound<T>(this List<T> list, int offset, int count, T searchElement, IComparer<T> comparer)
        {
            int pos = list.BinarySearch(offset, count, searchElement, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            while (pos > offset && comparer.Compare(searchElement, list[pos - 1]) == 0)
                --pos;
            return pos;
        }

        public static int UpperBound<T>(this List<T> list, T searchElement, IComparer<T> comparer)
        {
            return list.UpperBound<T>(0, list.Count, searchElement, comparer);
        }

        /// <summary>
        /// The third argument here is an end index, not a count. On a List&lt;T&gt; this overload
        /// is picked over the IList one that takes a count. Math.Max keeps the count from going
        /// negative when upperIndex is below lowIndex, and then the result is lowIndex.
        /// </summary>
        public static int UpperBound<T>(this List<T> list, int lowIndex, int upperIndex, T searchElement, IComparer<T> comparer)
        {
            if (upperIndex > list.Count)
                upperIndex = list.Count;
            int pos = list.BinarySearch(lowIndex, Math.Max(0, upperIndex - lowIndex), searchElement, comparer);
            if (pos < 0)
            {
                return ~pos;
            }
            while (pos < upperIndex - 1 && comparer.Compare(searchElement, list[pos + 1]) == 0)
                ++pos;
            return pos;
        }
        /// <summary>
        /// Both ends are included: Range(2, 4) yields 2, 3, 4, and a start above lastIndex yields
        /// nothing.
        /// </summary>
        public static IEnumerable<int> Range(int startIndex, int lastIndex)
        {
            int index = startIndex;
            while (index <= lastIndex)
                yield return index++;
        }

        /// <summary>
        /// Yields values from startIndex up to and including lastIndex: Range(0, 10, 4) yields 0,
        /// 4, 8.
        /// </summary>
        public static IEnumerable<int> Range(int startIndex, int lastIndex, int stepSize)
        {
            int index = startIndex;
            while (index <= lastIndex)
            {
                yield return index;
                index += stepSize;
            }
        }

        /// <summary>
        /// Shrinking removes the tail items. Growing appends default(T) values: a list of 3 resized
        /// to 5 gets two defaults. A null list is ignored.
        /// </summary>
        public static void Resize<T>(this List<T> list, int newSize)
        {
            if (list == null)
                return;
            if (newSize < list.Count)
                list.RemoveRange(newSize, list.Count - newSize);
            else
            {
                // Raising Capacity first lets AddRange grow the list without more reallocations.
                if (newSize > list.Capacity)
                    list.Capacity = newSize;
                int length = newSize - list.Count;
                // A freshly created array holds only default(T) values, so it serves as the
                // padding.
                T[] padding = (T[])Array.CreateInstance(typeof(T), length);
                list.AddRange(padding);
            }
        }

        public static IEnumerable<T> SubSet<T>(this List<T> list, int startIndex)
        {
            for (int index = startIndex; index < list.Count; ++index)
                yield return list[index];
        }

        /// <summary>
        /// The end is cut at Count: with 4 items, SubSet(2, 10) yields indices 2 and 3.
        /// </summary>
        public static IEnumerable<T> SubSet<T>(this List<T> list, int startIndex, int count)
        {
            int endPlus1Index = startIndex + count;
            if (endPlus1Index > list.Count)
                endPlus1Index = list.Count;
            for (int index = startIndex; index < endPlus1Index; ++index)
                yield return list[index];
        }
        /// <summary>
        /// Adapts a Comparison delegate to IComparer&lt;T&gt; for OrderBy, Sort and the bound
        /// searches.
        /// </summary>
        public class Comparison2Comparer<T> : IComparer<T>
        {
            private readonly Comparison<T> _comparison;
            public Comparison2Comparer(Comparison<T> comparison)
            {
                _comparison = comparison;
            }

            public int Compare(T x, T y)
            {
                return _comparison(x, y);
            }
        }

        /// <summary>
        /// Non-generic adapter: both arguments are cast to T, so arguments that are not T fail the
        /// cast.
        /// </summary>
        public class Comparer2IComparer<T> : System.Collections.IComparer
        {
            private readonly Comparison<T> _comparison;
            public Comparer2IComparer(Comparison<T> comparison)
            {
                _comparison = comparison;
            }
            public int Compare(object x, object y)
            {
                return _comparison((T)x, (T)y);
            }
        }

        

        /// <summary>
        /// Serves as an equality test in RemoveDuplicates and as a strict less-than in the sorting
        /// helpers.
        /// </summary>
        public delegate bool BinaryPredicate<T>(T first, T second);

        /// <summary>
        /// Drops an item only when it equals the last kept item, so only adjacent runs collapse:
        /// [1,1,2,1] gives [1,2,1]. The null checks run on the first MoveNext, not at the call,
        /// because this is an iterator.
        /// </summary>
        public static IEnumerable<T> RemoveDuplicates<T>(this IEnumerable<T> collection, BinaryPredicate<T> isEqual)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            if (isEqual == null)
                throw new ArgumentNullException("isEqual");
            T prev = default(T);
            using (IEnumerator<T> enumerator = collection.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    prev = enumerator.Current;
                    yield return prev;
                    T curr;
                    while (enumerator.MoveNext())
                    {
                        curr = enumerator.Current;
                        // Compares against the last kept item rather than the item just before it,
                        // which changes the result for predicates that aren't transitive.
                        if (isEqual(prev, curr))
                            continue;
                        prev = curr;
                        yield return curr;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the source three times (HasElements, First, then Skip(1)). A source that
        /// can't be re-read, or that changes between reads, gives inconsistent output. Keys are
        /// compared with EqualityComparer&lt;K&gt;.Default.
        /// </summary>
        public static IEnumerable<T> RemoveDuplicates<T, K>(this IEnumerable<T> collection, Func<T, K> keySelector)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            if (keySelector == null)
                throw new ArgumentNullException("keySelector");
            if (!collection.HasElements())
                yield break;
            T prev = collection.First();
            yield return prev;
            K prevKey = keySelector(prev);
            EqualityComparer<K> comparer = EqualityComparer<K>.Default;
            Func<K, K, bool> isEqual = comparer.Equals;
            using (IEnumerator<T> enumerator = collection.Skip(1).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    T curr = enumerator.Current;
                    K currKey = keySelector(curr);
                    if (isEqual(prevKey, currKey))
                        continue;
                    prev = curr;
                    yield return curr;
                    prevKey = currKey;
                }
            }

        }

        public static Comparison<T> Comparer2Comparison<T>(IComparer<T> comparer)
        {
            return new Comparison<T>(comparer.Compare);
        }

        public static IEnumerable<T> ToEnumerable<T>(this T record)
        {
            yield return record;
        }
        public static IEnumerable<int> Sequence(int start, int end, int increment)
        {
            for (int i = start; i <= end; i += increment)
                yield return i;
        }

        /// <summary>
        /// Sorts, then copies each item that differs from the last kept one forward, and trims the
        /// tail. [3,1,3,2] sorts to [1,2,3,3] and becomes [1,2,3]. List.Sort is not stable, so it
        /// is not defined which of two equal items stays.
        /// </summary>
        public static void InPlaceUnique<T>(this List<T> list, IComparer<T> orderer)
        {
            list.Sort(orderer);
            int Count = list.Count;
            int newSize = 1;
            // An empty list skips the compaction, so the initial newSize of 1 is never used.
            if (Count > 0)
            {
                T prev = list[0];
                for (int i = 1; i < Count; ++i)
                {
                    if (orderer.Compare(list[i], prev) != 0)
                    {
                        list[newSize++] = list[i];
                        prev = list[i];
                    }
                }
                list.RemoveRange(newSize, Count - newSize);
            }
        }

        /// <summary>
        /// Same in-place sort and compaction as above, using a Comparison delegate.
        /// </summary>
        public static void InPlaceUnique<T>(this List<T> list, Comparison<T> orderer)
        {
            list.Sort(orderer);
            int Count = list.Count;
            int newSize = 1;
            if (Count > 0)
            {
                T prev = list[0];
                for (int i = 1; i < Count; ++i)
                {
                    if (orderer(list[i], prev) != 0)
                    {
                        list[newSize++] = list[i];
                        prev = list[i];
                    }
                }
                list.RemoveRange(newSize, Count - newSize);
            }
        }

        /// <summary>
        /// OrderBy is stable, so among equal items the one first in the input is kept. The work is
        /// lazy and repeats on each enumeration.
        /// </summary>
        public static IEnumerable<T> Unique<T>(this IEnumerable<T> collection, Comparison<T> orderer)
        {
            return collection.OrderBy<T, T>(x => x, new Comparison2Comparer<T>(orderer)).RemoveDuplicates<T>((x, y) => orderer(x, y) == 0);
        }

        /// <summary>
        /// Ordering uses Comparer&lt;K&gt;.Default and equality uses
        /// EqualityComparer&lt;K&gt;.Default, so the two must agree on K. The keyed
        /// RemoveDuplicates enumerates the ordered sequence three times, so the sort can run up to
        /// three times.
        /// </summary>
        public static IEnumerable<T> Unique<T, K>(this IEnumerable<T> collection, Func<T, K> keySelector)
        {
            return collection.OrderBy(keySelector).RemoveDuplicates<T, K>(keySelector);
        }

        public static IEnumerable<T> Unique<T>(this IEnumerable<T> collection, IComparer<T> orderer)
        {
            return collection.OrderBy<T, T>(x => x, orderer).RemoveDuplicates<T>((x, y) => orderer.Compare(x, y) == 0);
        }

        /// <summary>
        /// Reads at most one element and disposes the enumerator.
        /// </summary>
        public static bool HasElements<T>(this IEnumerable<T> collection)
        {
            using (var enumerator = collection.GetEnumerator())
            {
                return enumerator.MoveNext();                
            }
        }

        /// <summary>
        /// Reads at most two elements.
        /// </summary>
        public static bool HasMoreThanOneElement<T>(this IEnumerable<T> collection)
        {
            using (var enumerator = collection.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return false;
                }
                return enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Sorts [first, last) ascending, with predicate as a strict less-than. Items move only
        /// while strictly smaller than their predecessor, so equal items keep their order.
        /// </summary>
        public static void Insertion_sort<T>(List<T> list, int first, int last, BinaryPredicate<T> predicate)
        {
            int i = first;
            while (++i < last)
            {
                T temp = list[i];
                int i2 = i;
                T pred = list[i2 - 1];
                while (predicate(temp, pred))
                {
                    list[i2] = pred;
                    // Stops the shift at first so list[first - 1] is never read.
                    if (first == (i2 - 1))
                    {
                        i2--;
                        break;
                    }
                    pred = list[--i2 - 1];
                }
                list[i2] = temp;
            }
        }

        /// <summary>
        /// Takes the median of the first, middle and last values as the pivot: first 5, middle 1,
        /// last 9 give 5. It then partitions [first, last) from both ends and returns a cut. Items
        /// before the cut are not greater than the pivot, and items from the cut on are not less.
        /// </summary>
        static int QuickPartition<T>(List<T> list, int first , int last, BinaryPredicate<T> predicate)
        // Prerequisite: first<=last
        {
            T temp;
            T first_elem = list[first];
            T last_elem = list[last - 1];
            T med_elem = list[first + (last - first) / 2];
            if (predicate(med_elem, first_elem))
            {
                if (predicate(first_elem, last_elem))
                    med_elem = first_elem;
                else if (predicate(med_elem, last_elem))
                    med_elem = last_elem;
            }
            else if (predicate(last_elem, first_elem))
                med_elem = first_elem;
            else if (predicate(last_elem, med_elem))
                med_elem = last_elem;

          
            // Steps back one place because the scan below pre-increments before reading.
            --first;
            while (true)
            {
                // Strict comparisons stop both scans on items equal to the pivot, so runs of equal
                // values get swapped and split near the middle.
                while (predicate(list[++first], med_elem)) // Can be advanced at least once on "first"                                
                {
                }
                // Artificial barrier at first == last !
                while (predicate(med_elem, list[--last]))
                    ;
                if (first >= last)
                    return first; // first position which is to be discarded in quicksort. 
                else
                {
                    // Swaps the pair that is on the wrong sides; the next scans resume just past
                    // them.
                    temp = list[first];
                    list[first] = list[last];
                    list[last] = temp;
                }
            }
        }


        /// <summary>
        /// Turns the comparer into a strict less-than predicate.
        /// </summary>
        public static void nth_element<T>(this List<T> list, int first, int nth, int last, IComparer<T> comparer)
        {
            nth_element<T>(list, first, nth, last, (x , y) => comparer.Compare(x, y) < 0);                 
        }

        public static void nth_element<T>(this List<T> list, int first, int nth, int last, Comparison<T> comparer)
        {
            nth_element<T>(list, first, nth, last, (x, y) => comparer(x, y) < 0);
        }

        /// <summary>
        /// Afterwards list[nth] holds the value a full sort of [first, last) would put there, with
        /// no greater items before it and no smaller ones after it. Each pass keeps only the side
        /// that holds nth, e.g. a range [0,10) with nth 4 and cut 6 becomes [0,6). Ranges of 3 or
        /// fewer are finished by insertion sort.
        /// </summary>
        public static void nth_element<T>(this List<T> list, int first, int nth, int last, BinaryPredicate<T> predicate)
        {           
            while (last - first > 3)
            {
                int cut = QuickPartition<T>(list, first, last, predicate);
                // A cut at or before nth means nth lies in the right part.
                if (cut <= nth)
                    first = cut;
                else
                    last = cut;
               
            }

            Insertion_sort<T>(list, first, last, predicate);        
        }
        /// <summary>
        /// Keeps count, min, max, mean and a running sum of squared deviations in one pass, using
        /// Welford's update. StdDev divides by the count, giving the population form. Min, Max and
        /// StdDev report 0 until enough values arrive, and Mean is 0 when empty.
        /// </summary>
        public class Statistics
        {
            private double _min = double.MaxValue;
            private double _max = double.MinValue;
            private double _mean = 0.0;
            private double _nVar = 0.0;
            private int _count = 0;

            public double Mean { get { return _mean; } }
            public double Min { get { return _count > 0 ? _min : 0; } }
            public double Max { get { return _count > 0 ? _max : 0; } }
            public double StdDev { get { return _count > 1 ? System.Math.Sqrt(_nVar / _count) : 0; } }

            public Statistics Accumulate(float value)
            {
                if (value < _min)
                    _min = value;
                if (value > _max)
                    _max = value;

                ++_count;
                // For 2 then 4: the first value sets mean 2 and adds 0. The second gives delta 2,
                // mean 3, and adds 2·(4−3)=2, so StdDev is √(2/2)=1.
                var delta = value - _mean;
                _mean += delta / _count;

                _nVar += delta * (value - _mean);
                // Returns itself so Aggregate can chain calls on one instance.
                return this;
            }

            /// <summary>
            /// Same update as the float overload.
            /// </summary>
            public Statistics Accumulate(double value)
            {
                if (value < _min)
                    _min = value;
                if (value > _max)
                    _max = value;

                ++_count;
                var delta = value - _mean;
                _mean += delta / _count;

                _nVar += delta * (value - _mean);
                return this;
            }
        }

        /// <summary>
        /// Folds all values into one new Statistics in a single pass; empty input leaves every
        /// reported value at 0.
        /// </summary>
        public static Statistics CalcStats(this IEnumerable<float> values)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(val));
        }

        public static Statistics CalcStats(this IEnumerable<double> values)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(val));
        }

        /// <summary>
        /// Projects each item to a float and accumulates it.
        /// </summary>
        public static Statistics CalcStats<T>(this IEnumerable<T> values, Func<T,float> func)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(func(val)));
        }

        public static Statistics CalcStats<T>(this IEnumerable<T> values, Func<T, double> func)
        {
            return values.Aggregate(new Statistics(), (stats, val) => stats.Accumulate(func(val)));
        }
    }
}
