using System;
using System.Collections;
using System.Collections.Generic;

namespace Talrelor.IADBs
{
    /// <summary>
    /// One protein of the search database: its FASTA header fields, its sequence and the values
    /// the search gathers for it.
    /// </summary>
    public class ProteinData
    {
        public enum DBType
        {
            Regular,
            Reverse,
            Random
        }

        /// <summary>
        /// When set, leucine and isoleucine compare as the same residue, so peptides that differ
        /// only there are homologs.
        /// </summary>
        public static bool LeuIsoHomologs = true;

        public ProteinData(int key, string sequence)
            : this(key, string.Empty, sequence)
        {
        }

        public ProteinData(int key, string header, string sequence)
        {
            // Entry, Accession and Description start empty rather than null, and Type starts as
            // Regular. Mass, PI and the counts stay 0 until the search sets them.
            Key = key;
            Header = header;
            Sequence = sequence;
            Entry = string.Empty;
            Accession = string.Empty;
            Description = string.Empty;
            Type = DBType.Regular;
        }

        /// <summary>
        /// Key and Sequence can only be set in the constructor, so Length and every SubSequence
        /// built on this protein stay consistent.
        /// </summary>
        public int Key { get; private set; }
        public string Header { get; set; }
        public string Sequence { get; private set; }
        public string Entry { get; set; }
        public string Accession { get; set; }
        public string Description { get; set; }
        public DBType Type { get; set; }
        public int Length { get { return Sequence.Length; } }
        public double Mass { get; set; }
        public double PI { get; set; }
        public int NumRawTargets { get; set; }
        public int NumTotalPotentialFrags { get; set; }

        public SubSequence GetPepSequence(int start, int length)
        {
            return new SubSequence(this, start, length);
        }

        public override string ToString()
        {
            return Accession;
        }

        /// <summary>
        /// A stretch of a protein sequence, read in place without copying the residues.
        /// </summary>
        public class SubSequence : IList<char>, IComparable<SubSequence>
        {
            public SubSequence(ProteinData protein)
                : this(protein, 0, protein.Sequence.Length)
            {
            }

            public SubSequence(ProteinData protein, int start, int length)
            {
                Protein = protein;
                Start = start;
                Length = length;
            }

            public ProteinData Protein { get; private set; }
            public int Start { get; private set; }
            public int Length { get; private set; }
            public int Count { get { return Length; } }
            public bool IsReadOnly { get { return true; } }

            public char this[int index]
            {
                get { return Protein.Sequence[Start + index]; }
                set { throw new NotSupportedException(); }
            }

            /// <summary>
            /// Start is counted from the start of this stretch.
            /// </summary>
            public SubSequence GetSubSequence(int start, int length)
            {
                // For example, a stretch starting at 10 asked for start 2 and length 4 gives
                // residues 12 to 15 of the protein.
                return new SubSequence(Protein, Start + start, length);
            }

            public int IndexOf(char item)
            {
                return IndexOf(item, 0, Length);
            }

            public int IndexOf(char item, int startIndex, int count)
            {
                // The search runs on the whole protein string from Start + startIndex over count
                // characters. A hit is shifted back by Start so the result is relative to this
                // stretch; -1 means not found.
                int index = Protein.Sequence.IndexOf(item, Start + startIndex, count);
                return index < 0 ? -1 : index - Start;
            }

            private static char Normalize(char c)
            {
                return LeuIsoHomologs && c == 'I' ? 'L' : c;
            }

            public int CompareTo(SubSequence other)
            {
                int count = Math.Min(Length, other.Length);
                for (int i = 0; i < count; i++)
                {
                    // Residues are compared by character code, so the first differing residue
                    // decides the order.
                    int diff = Normalize(this[i]) - Normalize(other[i]);
                    if (diff != 0)
                    {
                        return diff;
                    }
                }
                // On a shared prefix the shorter stretch sorts first; for example, PEP against
                // PEPT gives 3 - 4 = -1.
                return Length - other.Length;
            }

            public override int GetHashCode()
            {
                int hash = Length;
                for (int i = 0; i < Length; i++)
                {
                    // Normalized residues keep the hash in step with Equals: LK and IK both give
                    // (2*31+76)*31+75 = 4353.
                    hash = hash * 31 + Normalize(this[i]);
                }
                return hash;
            }

            public override bool Equals(object obj)
            {
                var other = obj as SubSequence;
                // CompareTo only returns 0 for equal lengths, so the length test is a shortcut
                // that skips the residue loop.
                return other != null && Length == other.Length && CompareTo(other) == 0;
            }

            public override string ToString()
            {
                return Protein.Sequence.Substring(Start, Length);
            }

            public bool Contains(char item)
            {
                return IndexOf(item) >= 0;
            }

            public void CopyTo(char[] array, int arrayIndex)
            {
                Protein.Sequence.CopyTo(Start, array, arrayIndex, Length);
            }

            public IEnumerator<char> GetEnumerator()
            {
                for (int i = 0; i < Length; i++)
                {
                    yield return Protein.Sequence[Start + i];
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Like the indexer's setter, these mutators throw because the view is read-only.
            /// </summary>
            public void Add(char item) { throw new NotSupportedException(); }
            public void Clear() { throw new NotSupportedException(); }
            public void Insert(int index, char item) { throw new NotSupportedException(); }
            public bool Remove(char item) { throw new NotSupportedException(); }
            public void RemoveAt(int index) { throw new NotSupportedException(); }
        }
    }
}
