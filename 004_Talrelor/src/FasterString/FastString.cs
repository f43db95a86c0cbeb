/*
 * Finds where a pattern first occurs in a string by ordinal comparison. The pattern can be a plain
 * string or a subsequence read in place from its protein's sequence. Each candidate start comes
 * from a search for the pattern's first character, and the remaining characters are then compared.
 */
using System;
using Talrelor.IADBs;

namespace FasterString
{
    static class FastString
    {
        public static int FastIndexOf(this string str, string value)
        {
            int max = str.Length - value.Length;
            if (max < 0) return -1;
            // max becomes the number of possible starts: for a 5-character str and a 2-character
            // value, starts 0 through 3 are searched.
            max++;
            int index = 0;
            while (true)
            {
                index = str.IndexOf(value[0], index, max - index);
                if (index == -1 || String.CompareOrdinal(str, (1 + index), value, 1, value.Length - 1) == 0) break;
                index++;
            }
            return index;
        }

        public static int FastIndexOf(this string str, ProteinData.SubSequence value)
        {
            int max = str.Length - value.Length;
            if (max < 0) return -1;
            max++;
            int index = 0;
            while (true)
            {
                index = str.IndexOf(value[0], index, max - index);
                if (index == -1 ||
                    String.CompareOrdinal(str, (1 + index), value.Protein.Sequence, (1 + value.Start), value.Length - 1) == 0) break;
                index++;
            }
            return index;
        }
    }
}
