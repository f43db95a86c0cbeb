/*
 * Gives each amino acid, plain or carrying a variable modification, one index in a single flat
 * alphabet, and turns each residue of a modified peptide into that index. The constructor lays the
 * alphabet out as the 20 plain residues followed by one block per non-fixed modification. It fills
 * the letter string, the per-index modification list and the per-modification start offsets in the
 * same modification order, so an index from GetIndex reads back through IndexToAminoAcid and
 * IndexToIMod. MatchMapper shares the mapper's mod-string and offset arrays and holds one
 * peptide's modification id for each position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
    public class AminoAcidMapper
    {
        public class MatchMapper
        {
            /// <summary>
            /// Modification description id for each residue of the peptide, or -1 where the residue
            /// is unmodified.
            /// </summary>
            private int[] _modIndices;
            private IList<char> _pepSequence;

            private string[] _modStrings = new string[0];
            private int[] _modOffsets = new int[0];

            public MatchMapper(IList<char> pepSequence, IEnumerable<Modification> modifications, string[] modStrings, int[] modOffsets)
            {
                _modStrings = modStrings;
                _modOffsets = modOffsets;
                int len = pepSequence.Count;
                _modIndices = new int[len];
                for (int i = 0; i < len; i++)
                    _modIndices[i] = -1;
                foreach (Modification m in modifications)
                {
                    int p = m.position;
                    // Negative positions are stored complemented, so -1 maps to residue 0 and -3
                    // to residue 2; when two modifications name the same residue, the later one
                    // wins.
                    if (p < 0) p = ~p;
                    _modIndices[p] = m.iModDescription;
                }
                _pepSequence = pepSequence;
            }

            /// <summary>
            /// Returns the mod's offset plus the residue's place in the mod's letter string: with
            /// mod "ST" at offset 20, residue 'T' gives 20 + 1 = 21, which is the 'T' at index 21
            /// of the alphabet. A residue gets the plain index from DBConstants.IndexOfAA when it
            /// has no mod id, when its id lies past the mod-string array (every id when the mapper
            /// was not built enriched), or when its mod string is null.
            /// </summary>
            public int GetIndex (int iIndex)
            {
                char aa = _pepSequence[iIndex];
                int modId = _modIndices[iIndex];
                int modOffset = 0;
                int aaIndex = -1;
                if (modId < 0 || modId >= _modStrings.Length || _modStrings[modId]== null)
                {
                    aaIndex = DBConstants.IndexOfAA(aa);
                }
                else
                {
                    modOffset = _modOffsets[modId];
                    aaIndex = _modStrings[modId].IndexOf(aa);
                }
                return modOffset + aaIndex;
            }
        }


        private List<ProteinData> _proteins;

        private string[] _modStrings = new string[0];
        private int[] _modOffsets = new int[0];

        /// <summary>
        /// Stays 20 unless the constructor runs with enrichment.
        /// </summary>
        private int _numAA = 20;
        private string _aminoAcids = "ACDEFGHIKLMNPQRSTVWY";
        /// <summary>
        /// Maps each index of the flat alphabet to the id of the modification whose block holds it.
        /// </summary>
        private List<int> _modPerAA = new List<int>();

        public int NumAminoAcids
        {
            get { return _numAA; } 
        }
        public char IndexToAminoAcid(int index)
        {
            if (index < _aminoAcids.Length)
            {
                return _aminoAcids[index];
            }
            else return '?';
        }
        /// <summary>
        /// Indexes past the list give 0.
        /// </summary>
        public int IndexToIMod(int index)
        {
            if (index < _modPerAA.Count)
            {
                return _modPerAA[index];
            }
            else return 0;
        }

        public AminoAcidMapper(bool bIsEnriched, ModificationDescription[] modifications, List<ProteinData> proteins)
        {
            int i;
            int numAA = 20; // Number of unmodified amino acids.
            ListHelper.Resize(_modPerAA, numAA);
            _proteins = proteins;

            // Without enrichment the mod arrays stay empty, so every MatchMapper index falls back
            // to the 20 plain residues.
            if (bIsEnriched)
            {
                _modStrings = new string[ModificationDescription.NumMods()];
                _modOffsets = new int[ModificationDescription.NumMods()];
                
                for (i = 0; i < ModificationDescription.NumMods(); i++)
                {
                    ModificationDescription m = ModificationDescription.GetMod(i);

                    // Fixed modifications add no letters and keep a null mod string.
                    if (!m.IsFixed)
                    {
                        if (m.AppliesToAll)
                        {
                            // A mod that applies to all residues adds a full block of 20 letters
                            // here, and reserves the same block of offset space below.
                            numAA += 20;
                            _modStrings[i] = null;
                            _aminoAcids += "ACDEFGHIKLMNPQRSTVWY";
                        }
                        else
                        {
                            numAA += m.AacidsAppliesTo.Length;
                            _modStrings[i] = m.AacidsAppliesTo;
                            _aminoAcids += m.AacidsAppliesTo;
                        }
                        // The entries of the new block all point at mod i, so IndexToIMod can name
                        // the modification behind any index above the plain range.
                        int j = _modPerAA.Count;
                        ListHelper.Resize(_modPerAA, numAA);
                        for (; j < numAA; j++)
                            _modPerAA[j] = i;
                    }
                    else
                    {
                       _modStrings[i] = null;
                    }

                }

                // Offsets start after the 20 plain amino acids and grow by each non-null mod
                // string, or by 20 for a variable mod that applies to all residues; mods "ST"
                // then "M" get offsets 20 and 22.
                int iOffset = 20;
                // Fixed mods receive the current offset but do not advance it; a variable mod for
                // all residues followed by "ST" gives offsets 20 and 40.
                for (i = 0; i < ModificationDescription.NumMods(); i++)
                {
                    _modOffsets[i] = iOffset;
                    if (_modStrings[i] != null)
                        iOffset += _modStrings[i].Length;
                    else if (!ModificationDescription.GetMod(i).IsFixed)
                        iOffset += 20;
                }
            }
            _numAA = numAA;

        }

        /// <summary>
        /// The arrays are handed over by reference, so every MatchMapper reads this mapper's
        /// offsets and mod strings.
        /// </summary>
        public MatchMapper GetMatchMapper(IList<char> pepSequence, IEnumerable<Modification> modifications)
        {
            return new MatchMapper(pepSequence, modifications, _modStrings, _modOffsets);
        }
    }
}
