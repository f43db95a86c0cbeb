/*
 * Enumerates the k-element choices of a list as ascending index tuples in lexicographic order.
 * Each step advances the rightmost index that can still grow and resets those after it. For items
 * a, b, c and k=2 it yields ab, ac, bc without repetition, and aa, ab, ac, bb, bc, cc with
 * repetition. Each result is a fresh array, so callers may keep it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Every choice of k items from a list, in list order, with or without repeating an item.
    /// </summary>
    public class Combinations<T> : IEnumerable<IEnumerable<T>>
    {
        private readonly IList<T> _items;
        private readonly int _k;
        private readonly bool _withRepetition;

        public Combinations(IList<T> items, int k, bool withRepetition)
        {
            _items = items;
            _k = k;
            _withRepetition = withRepetition;
        }

        public IEnumerator<IEnumerable<T>> GetEnumerator()
        {
            int n = _items.Count;
            // Yields nothing for k of zero or less, an empty list, or k larger than the list when
            // items may not repeat.
            if (_k <= 0 || n == 0 || (!_withRepetition && _k > n))
            {
                yield break;
            }
            var indices = new int[_k];
            for (int i = 0; i < _k; i++)
            {
                indices[i] = _withRepetition ? 0 : i;
            }
            while (true)
            {
                var combination = new T[_k];
                for (int i = 0; i < _k; i++)
                {
                    combination[i] = _items[indices[i]];
                }
                yield return combination;

                int pos = _k - 1;
                // The largest value index pos may hold: n-1 with repetition, else n-k+pos so later
                // positions still have room.
                while (pos >= 0 && indices[pos] == (_withRepetition ? n - 1 : n - _k + pos))
                {
                    pos--;
                }
                if (pos < 0)
                {
                    yield break;
                }
                indices[pos]++;
                for (int i = pos + 1; i < _k; i++)
                {
                    // Later indices restart as low as allowed: equal to the stepped index with
                    // repetition, one more than their left neighbour without.
                    indices[i] = _withRepetition ? indices[pos] : indices[i - 1] + 1;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
