using System;
using System.Collections.Generic;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Keeps one flag per character code, so each search step is a single array lookup. Every
    /// searched character and every character in a sequence must have a code below 256, or the
    /// lookup throws.
    /// </summary>
    public class AminoAcidSearcher
    {
        public AminoAcidSearcher(IEnumerable<char> aminoAcidsToSearch)
        {
            foreach (char aa in aminoAcidsToSearch)
            {
                // Both cases are flagged, so searches ignore case. Searching for 'k' also matches
                // 'K'.
                _aaPresent[char.ToLower(aa)] = true;
                _aaPresent[char.ToUpper(aa)] = true;
            }
        }
        private readonly bool[] _aaPresent = new bool[256];
        /// <summary>
        /// Returns a lazy enumerable of the indexes of the sequence where any of the searched for
        /// amino acids are present.
        /// </summary>
        public IEnumerable<int> IndexesOf(IList<char> sequence)
        {
            for (int pos = 0, seqLen = sequence.Count; pos < seqLen; pos++)
            {
                // This jumps pos to the next hit. The loop's pos++ then steps past it, so no index
                // is yielded twice. Searching "AKCK" for K yields 1, then 3.
                pos = IndexOfAny(sequence, pos);

                if (pos == -1)
                {
                    // no more found
                    break;
                }

                yield return pos;
            }
        }
        /// <summary>
        /// Returns a lazy enumerable of the indexes of the sequence where any of the searched for
        /// amino acids are present.
        /// </summary>
        public IEnumerable<int> IndexesOf(string sequence)
        {
            for (int pos = 0, seqLen = sequence.Length; pos < seqLen; pos++)
            {
                pos = IndexOfAny(sequence, pos);

                if (pos == -1)
                {
                    // no more found
                    break;
                }

                yield return pos;
            }
        }

        /// <summary>
        /// Find the index of the first searched for amino acid starting a the beginning of the
        /// sequence and continuing to the end.
        /// </summary>
        /// <returns>
        /// The index of the character in the sequence within the range, and -1 if none are
        /// found.
        /// </returns>
        public int IndexOfAny(IList<char> sequence)
        {
            return IndexOfAny(sequence, 0, sequence.Count);
        }

        /// <summary>
        /// Find the index of the first searched for amino acid in the sequence, starting at the
        /// specified position.
        /// </summary>
        /// <returns>
        /// The index of the character in the sequence within the range, and -1 if none are
        /// found.
        /// </returns>
        public int IndexOfAny(IList<char> sequence, int startPos)
        {
            return IndexOfAny(sequence, startPos, sequence.Count - startPos);
        }

        /// <summary>
        /// Find the index of the first searched for amino acid in the sequence, starting at the
        /// specified position and continuing for the specified range.
        /// </summary>
        /// <returns>
        /// The index of the character in the sequence within the range, and -1 if none are
        /// found.
        /// </returns>
        public int IndexOfAny(IList<char> sequence, int startPos, int length)
        {
            // startPos + length must not pass the end of the sequence. A length of zero or less
            // returns -1.
            for (int i = startPos, endPos = startPos + length; i < endPos; i++)
            {
                if (_aaPresent[sequence[i]])
                {
                    return i;
                }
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
            for (int i = startPos, endPos = startPos + length; i < endPos; i++)
            {
                if (_aaPresent[sequence[i]])
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Find the index of the last searched for amino acid in the sequence.
        /// </summary>
        /// <returns>
        /// The index of the character in the sequence within the range, and -1 if none are
        /// found.
        /// </returns>
        public int LastIndexOfAny(IList<char> sequence)
        {
            // This scans from the end. An empty sequence returns -1.
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                if (_aaPresent[sequence[i]])
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns if the given AA is in the list of amino acids being searched for.
        /// </summary>
        public bool Contains(char aa)
        {
            return _aaPresent[aa];
        }
    }
}
