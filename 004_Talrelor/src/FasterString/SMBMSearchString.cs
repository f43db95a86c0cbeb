using System;
using System.Collections.Generic;
using System.Linq;

namespace FasterString
{
    /// <summary>
    /// Implements a Boyer-Moore style text search using Sunday's bad char algorithm.
    /// Reference: A Very Fast String Search Algorithm, R. Sunday.  Available from:
    /// http://portal.acm.org/citation.cfm?id=359681&amp;dl=ACM&amp;coll=portal
    /// 
    /// The pattern is compared from its end towards its start, and a skip table is kept
    /// for every position of the pattern.
    /// </summary>
    public class SMBMSearchString
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SMBMSearchString"/> class.
        /// </summary>
        /// <param name="value">The subsequence to search for.</param>
        public SMBMSearchString(Talrelor.IADBs.ProteinData.SubSequence value)
        {
            _pattern = value;
            Initialize();
        }
        private Talrelor.IADBs.ProteinData.SubSequence _pattern;
        private const int AlphabetSize = 256;
        private int[,] _state;

        /// <summary>
        /// Returns a 0-based index of where the compiled pattern begins in the specified string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int IndexOf(string text)
        {
            int p = 0;
            // pmax is the pattern position being checked, moving from the last character toward
            // the first while characters keep matching.
            int pmax = _pattern.Length - 1;
            // tmax is one past the last start where the whole pattern still fits, so text[p +
            // pmax] stays inside the text.
            int tmax = text.Length - _pattern.Length + 1;
            while (p < tmax)
            {
                char c = text[p + pmax];
                // k counts how many pattern characters from the end have already matched, and
                // picks the row of the skip table.
                int k = _pattern.Length - 1 - pmax;
                // The table has 256 columns, so a text character with code 256 or higher would
                // index outside it.
                int d = _state[k, (int)c];
                if (d == 0)
                {
                    // All characters down to position zero matched, so p is the match start.
                    if (pmax == 0) return p;
                    pmax--;
                }
                else
                {
                    p += d;
                    // After a shift, comparison restarts from the last pattern character.
                    pmax = _pattern.Length - 1;
                }
            }
            return -1;
        }

        private SMBMSearchString() { }

        #region collapse SearchStringSMBMStateInitialize()
        /// <summary>
        /// Calculates a two-dimensional int array [Length, AlphabetSize] in two passes: (1) initalize each row
        /// to the smallest shift that keeps its matched suffix aligned with a pattern prefix, (2) reset those
        /// values for the characters of the pattern (the stored minimum skip amount)
        /// </summary>
        private void Initialize()
        {
            // Every row starts at the smallest shift past the mismatched position that keeps the
            // matched suffix aligned with a prefix of the pattern, or the pattern length if none.
            _state = new int[_pattern.Length, AlphabetSize];
            int j;
            for (int k = 0; k < _pattern.Length; k++)
            {
                int f = SuffixShift(k);
                for (int i = 0; i < AlphabetSize; i++)
                    _state[k, i] = f;
            }

            IEnumerable<char> chars = from x in _pattern select x;
            // Only distinct pattern characters need their own entries; the rest keep the
            // row's starting skip.
            HashSet<char> charEnum = new HashSet<char>(chars);

            for (int n = _pattern.Length, k = 0; k < n; k++)
            {
                foreach (char c in charEnum)
                {
                    int m;
                    // A zero entry means this character matches at this position counting from the
                    // end, and the search goes on comparing.
                    if (_pattern[n - 1 - k] == c)
                        m = 0;
                    else
                    {
                        m = _state[k, (int)c];
                        for (j = k + 1; j < n; j++)
                        {
                            if (_pattern[n - 1 - j] == c)
                            {
                                // m is the shift that would line up an earlier occurrence of c
                                // under the mismatched text character.
                                m = j - k;
                                int i;
                                for (i = 0; i < k; i++)
                                {
                                    // The shift is kept only if the k characters already matched
                                    // would still line up after it; otherwise the row's starting
                                    // skip is used.
                                    if (_pattern[n - (j - i)] != _pattern[n - (k - i)])
                                    {
                                        m = _state[k, (int)c];
                                        break;
                                    }
                                }
                                if (i == k)
                                    break;
                            }
                        }
                    }
                    _state[k, (int)c] = m;
                }
            }
        }

        private int SuffixShift(int k)
        {
            int n = _pattern.Length;
            for (int s = n - k; s < n; s++)
            {
                int i = 0;
                while (i < n - s && _pattern[i] == _pattern[s + i]) i++;
                if (i == n - s) return s;
            }
            return n;
        }
        #endregion
    }
}
