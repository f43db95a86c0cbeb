/*
 * Finds the positions in a peptide sequence of any character from a fixed set, ignoring letter
 * case. The constructor marks each requested letter in both cases in a 256-entry table indexed by
 * character code, and every search method tests characters against that table. The IndexOfAny
 * overloads scan forward over a range, IndexesOf repeats that scan to yield each hit in turn, and
 * LastIndexOfAny scans backward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    public class AminoAcidSearcher
    {
        /// <summary>
        /// Indexed directly by character code, so only codes below 256 can be looked up.
        /// </summary>
        private readonly bool[] _aaPresent = new bool[256];

        public AminoAcidSearcher(IEnumerable<char> aminoAcidsToSearch)
        {
            foreach (char aa in aminoAcidsToSearch)
            {
                _aaPresent[(int)Char.ToLower(aa)] = true;
                _aaPresent[(int)Char.ToUpper(aa)] = true;
            }
        }

        /// <summary>
        /// Lazy: each hit is found only when the caller asks for the next one, and the scan resumes
        /// one past the previous hit; an empty sequence yields nothing.
        /// </summary>
        public IEnumerable<int> IndexesOf(IList<char> sequence)
        {
            int i = 0;
            int length = sequence.Count;
            while (i < length)
            {
                i = IndexOfAny(sequence, i);
                if (i == -1)
                    break;
                yield return i;
                i++;
            }
        }

        public IEnumerable<int> IndexesOf(string sequence)
        {
            int i = 0;
            int length = sequence.Length;
            while (i < length)
            {
                i = IndexOfAny(sequence, i);
                if (i == -1)
                    break;
                yield return i;
                i++;
            }
        }

        public int IndexOfAny(IList<char> sequence)
        {
            return IndexOfAny(sequence, 0, sequence.Count);
        }
        public int IndexOfAny(IList<char> sequence, int startPos)
        {
            return IndexOfAny(sequence, startPos, sequence.Count - startPos);
        }
        /// <summary>
        /// Scans the half-open range from startPos to startPos + length and returns the absolute
        /// position of the first hit, or -1; a length of 0 returns -1 at once.
        /// </summary>
        public int IndexOfAny(IList<char> sequence, int startPos, int length)
        {
            for (int i = startPos; i < startPos + length; i++)
            {
                if (_aaPresent[sequence[i]])
                    return i;
            }
            return -1;
        }

        public int IndexOfAny(string sequence)
        {
            return IndexOfAny(sequence, 0, sequence.Length);
        }

        public int IndexOfAny(string sequence, int startPos)
        {
            return IndexOfAny(sequence, startPos, sequence.Length - startPos);
        }

        public int IndexOfAny(string sequence, int startPos, int length)
        {
            for (int i = startPos; i < startPos + length; i++)
            {
                if (_aaPresent[sequence[i]])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the highest matching position, or -1 when nothing matches or the list is empty.
        /// </summary>
        public int LastIndexOfAny(IList<char> sequence)
        {
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                if (_aaPresent[sequence[i]])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// True for either case of any letter given to the constructor.
        /// </summary>
        public bool Contains(char aa)
        {
            return _aaPresent[aa];
        }
    }
}
