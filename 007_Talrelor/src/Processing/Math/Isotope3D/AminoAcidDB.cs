/*
 * Builds an in-memory table of the twenty standard amino acids, keyed by one-letter code, holding
 * for each its formula, atom counts, monoisotopic and average residue masses, terminal masses,
 * hydrophobicity, ESI efficiency, side-chain charge and pK, and residue volume. The constructor
 * fills a 21-slot array and then a 256-entry map from the byte value of a symbol to its slot.
 * Every symbol not in the table maps to slot 20, a zero-mass "Bad AminoAcid" sentinel, so lookups
 * return an entry instead of failing. The indexer, the sequence enumerator and SwapAminoAcid all
 * resolve symbols through that one map, so a swap is seen by every later lookup on the same
 * instance. The nested AminoAcid class is the mutable record stored in each slot and has a copy
 * constructor for making edited variants.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Owns its 21 AminoAcid records and hands out references to them, not copies, so a caller that
    /// edits a returned record changes what every later lookup on this instance returns.
    /// </summary>
    public class AminoAcidDB
    {
        /// <summary>
        /// Sizes the record array (plus one sentinel slot) and bounds the loop that fills the
        /// symbol map. SetupAminoAcidDB fills slots 0 to 19 by hand, so this value and the number
        /// of hand-filled blocks must move together.
        /// </summary>
        const int NUM_AMINO_ACID = 20;  // CAUTION : THIS CHANGES MEMORY ALLOCATION
        /// <summary>
        /// Slot every unknown symbol resolves to. It equals NUM_AMINO_ACID so that it names the
        /// extra last slot holding the sentinel; if the two values diverged, unknown symbols would
        /// land on a real amino acid or past the array.
        /// </summary>
        const int ERR_AMINO_ACID = 20;

        // db of amino acid
        private AminoAcid[] _aminoAcidDB = new AminoAcid[NUM_AMINO_ACID + 1];   // add one for bad amino acid
        /// <summary>
        /// Maps a symbol's byte value (0 to 255) to a slot in _aminoAcidDB. After setup every entry
        /// holds 0 to 19 for a known uppercase code or 20 otherwise, so any value read from here is
        /// a valid array index.
        /// </summary>
        private int[] _aminoAcidIndex = new int[256];

        /// <summary>
        /// All setup happens here, so the indexer and the enumerators can be used as soon as the
        /// object exists, with no separate initialise call.
        /// </summary>
        public AminoAcidDB()
        {
            SetupAminoAcidDB();
        }

        // apply amino acid index
        private int AAcidIndex(char aacid)
        {
            // The char is cast to byte before indexing, which keeps the subscript inside the
            // 256-entry table. For example 'K' (75) gives slot 11 (lysine), 'Z' gives 20 (the
            // sentinel), and a lowercase 'k' also gives 20 because only uppercase codes are
            // registered.
            return _aminoAcidIndex[(byte)aacid];
        }

        /// <summary>AminoAcid for one letter code</summary>
        public AminoAcid this[char aAcid]
        {
            get
            {
                // Never throws for an unknown symbol: it returns the shared sentinel record with
                // zero masses, so a caller that sums masses over a sequence with odd letters gets
                // a smaller total rather than an error.
                return _aminoAcidDB[AAcidIndex(aAcid)];
            }
        }

        /// <summary>Swap amino acid definition</summary>
        public AminoAcid SwapAminoAcid(char aAcid, AminoAcid aa)
        {
            // Looks up the slot twice with the same symbol, which gives the same index both times,
            // so the read and the write address one slot. Swapping an unknown symbol replaces the
            // sentinel at slot 20, and every unknown symbol then resolves to the new record.
            AminoAcid ret = _aminoAcidDB[AAcidIndex(aAcid)];
            // Passing null stores null, and later lookups of that symbol return null, so callers
            // must put back the returned record or a non-null replacement.
            _aminoAcidDB[AAcidIndex(aAcid)] = aa;
            // The previous record is returned so a caller can restore it later by swapping it back
            // in.
            return ret;
        }

        /// <summary>enumerate amino acid rms db</summary>
        /// 
        public IEnumerable<AminoAcid> AminoAcids(IEnumerable<char> sequence)
        {
            // Runs lazily as an iterator: each symbol is resolved only when the consumer asks for
            // the next item, so swaps made between this call and enumeration affect the results. A
            // null sequence fails when enumeration starts, not at the call.
            foreach (char c in sequence)
            {
                // Yields exactly one record per input character, in order, including the sentinel
                // for unknown characters, so the output count always equals the input length.
                yield return _aminoAcidDB[AAcidIndex(c)];
            }
        }

        /// <summary>enumerate amino acid rms db</summary>
        /// 
        public IEnumerable<AminoAcid> AminoAcidsInDB()
        {
            // Stops one short of the array length, so it yields the 20 real slots in table order
            // (A, R, N, D, C, Q, E, G, H, I, L, K, M, F, P, S, T, W, Y, V) and never the sentinel
            // at slot 20, even after a swap has replaced it.
            for (int i = 0; i < _aminoAcidDB.Length - 1; i++) yield return _aminoAcidDB[i];
        }

        /// <summary>setup amino acid DB</summary>
        void SetupAminoAcidDB()
        {
            // The blocks below advance i by one each, so their textual order decides slot numbers
            // and therefore the values written into _aminoAcidIndex. Inserting or reordering a
            // block shifts every later slot.
            int i = 0;

            // clear all db
            for (i = 0; i < NUM_AMINO_ACID + 1; i++)
            {
                // Every slot gets a fresh record before any field is written; without this the
                // array holds nulls and the first field assignment below would throw.
                _aminoAcidDB[i] = new AminoAcid();
            }

            // alanine
            i = 0;
            // Each block writes only fields on the record in slot i; fields that a block leaves
            // out stay at the defaults of the type (null, 0 or an empty list).
            _aminoAcidDB[i].name = "Alanine";
            _aminoAcidDB[i].longSymbol = "Ala";
            _aminoAcidDB[i].shortSymbol = 'A';
            _aminoAcidDB[i].formula = "C3H7N1O2";
            // rFormula is the residue form, the free amino acid minus one water. For alanine,
            // C3H7N1O2 minus H2O gives C3H5N1O1, and the atom counts below follow rFormula, not
            // formula.
            _aminoAcidDB[i].rFormula = "C3H5N1O1";
            _aminoAcidDB[i].carbonCount = 3;
            _aminoAcidDB[i].hydrogenCount = 5;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            // rMonoMW and averageMW are residue masses matching rFormula. For alanine, C3H5NO is 3
            // x 12 + 5 x 1.007825 + 14.003074 + 15.994915 = 71.037114, the value stored here.
            _aminoAcidDB[i].rMonoMW = 71.037114;
            _aminoAcidDB[i].averageMW = 71.0788;
            _aminoAcidDB[i].hydrophobicity = 0.616;
            // The esiEfficiency values in this table are -1, 1 or 2; nothing in this class reads
            // them.
            _aminoAcidDB[i].esiEfficiency = -1;
            // Chained assignment evaluates right to left, so aveNTermMass is set first and
            // proteinAveNTermMass receives the same value. Every block, the sentinel included,
            // starts the peptide and protein terminal masses equal. The N-terminal value is one
            // hydrogen and the C-terminal value is one hydroxyl, so residue sum plus both termini
            // gives the neutral chain mass.
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 67.0f;

            // arginine
            i++;
            _aminoAcidDB[i].name = "Arginine";
            _aminoAcidDB[i].longSymbol = "Arg";
            _aminoAcidDB[i].shortSymbol = 'R';
            _aminoAcidDB[i].formula = "C6H14N4O2";
            _aminoAcidDB[i].rFormula = "C6H12N4O1";
            _aminoAcidDB[i].carbonCount = 6;
            _aminoAcidDB[i].hydrogenCount = 12;
            _aminoAcidDB[i].nitrogenCount = 4;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 156.101111;
            _aminoAcidDB[i].averageMW = 156.1876;
            _aminoAcidDB[i].hydrophobicity = 0;
            _aminoAcidDB[i].esiEfficiency = 2;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 1;
            // charge is the sign of the ionised side chain: +1 for the basic residues and -1 for
            // the acidic ones in this table. Residues with charge 0 also have pKr 0.
            _aminoAcidDB[i].pKr = 12.4;   // pKr is defined as pK of side chain
            _aminoAcidDB[i].residueVolume = 148.0f;

            // asparagine
            i++;
            _aminoAcidDB[i].name = "Asparagine";
            _aminoAcidDB[i].longSymbol = "Asn";
            _aminoAcidDB[i].shortSymbol = 'N';
            _aminoAcidDB[i].formula = "C4H8N2O3";
            _aminoAcidDB[i].rFormula = "C4H6N2O2";
            _aminoAcidDB[i].carbonCount = 4;
            _aminoAcidDB[i].hydrogenCount = 6;
            _aminoAcidDB[i].nitrogenCount = 2;
            _aminoAcidDB[i].oxygenCount = 2;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 114.042927;
            _aminoAcidDB[i].averageMW = 114.1039;
            _aminoAcidDB[i].hydrophobicity = 0.236;
            _aminoAcidDB[i].esiEfficiency = 1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 96.0f;

            // aspartic acid
            i++;
            _aminoAcidDB[i].name = "Aspartic Acid";
            _aminoAcidDB[i].longSymbol = "Asp";
            _aminoAcidDB[i].shortSymbol = 'D';
            _aminoAcidDB[i].formula = "C4H7NO4";
            _aminoAcidDB[i].rFormula = "C4H5N1O3";
            _aminoAcidDB[i].carbonCount = 4;
            _aminoAcidDB[i].hydrogenCount = 5;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 3;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 115.026943;
            _aminoAcidDB[i].averageMW = 115.0886;
            _aminoAcidDB[i].hydrophobicity = 0.028;
            _aminoAcidDB[i].esiEfficiency = 2;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = -1;
            _aminoAcidDB[i].pKr = 3.86;   // pKr is defined as pK of side chain
            _aminoAcidDB[i].residueVolume = 91.0f;

            // cysteine
            i++;
            _aminoAcidDB[i].name = "Cysteine";
            _aminoAcidDB[i].longSymbol = "Cys";
            _aminoAcidDB[i].shortSymbol = 'C';
            _aminoAcidDB[i].formula = "C3H7NO2S";
            _aminoAcidDB[i].rFormula = "C3H5N1O1S1";
            _aminoAcidDB[i].carbonCount = 3;
            _aminoAcidDB[i].hydrogenCount = 5;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 1;
            _aminoAcidDB[i].rMonoMW = 103.009184;
            _aminoAcidDB[i].averageMW = 103.1448;
            _aminoAcidDB[i].hydrophobicity = 0.68;
            _aminoAcidDB[i].esiEfficiency = 1.0;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = -1;
            _aminoAcidDB[i].pKr = 8.33;   // pKr is defined as pK of side chain
            _aminoAcidDB[i].residueVolume = 86.0f;

            // glutamine
            i++;
            _aminoAcidDB[i].name = "Glutamine";
            _aminoAcidDB[i].longSymbol = "Gln";
            _aminoAcidDB[i].shortSymbol = 'Q';
            _aminoAcidDB[i].formula = "C5H10N2O3";
            _aminoAcidDB[i].rFormula = "C5H8N2O2";
            _aminoAcidDB[i].carbonCount = 5;
            _aminoAcidDB[i].hydrogenCount = 8;
            _aminoAcidDB[i].nitrogenCount = 2;
            _aminoAcidDB[i].oxygenCount = 2;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 128.058577;
            _aminoAcidDB[i].averageMW = 128.1308;
            _aminoAcidDB[i].hydrophobicity = 0.251;
            _aminoAcidDB[i].esiEfficiency = 1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 114.0f;

            // glutamic acid
            i++;
            _aminoAcidDB[i].name = "Glutamic Acid";
            _aminoAcidDB[i].longSymbol = "Glu";
            _aminoAcidDB[i].shortSymbol = 'E';
            _aminoAcidDB[i].formula = "C5H9NO4";
            _aminoAcidDB[i].rFormula = "C5H7N1O3";
            _aminoAcidDB[i].carbonCount = 5;
            _aminoAcidDB[i].hydrogenCount = 7;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 3;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 129.042593;
            _aminoAcidDB[i].averageMW = 129.1155;
            _aminoAcidDB[i].hydrophobicity = 0.043;
            _aminoAcidDB[i].esiEfficiency = 2;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = -1;
            _aminoAcidDB[i].pKr = 4.25;   // pKr is defined as pK of side chain
            _aminoAcidDB[i].residueVolume = 109.0f;

            // glycine
            i++;
            _aminoAcidDB[i].name = "Glycine";
            _aminoAcidDB[i].longSymbol = "Gly";
            _aminoAcidDB[i].shortSymbol = 'G';
            _aminoAcidDB[i].formula = "C2H5NO2";
            _aminoAcidDB[i].rFormula = "C2H3N1O1";
            _aminoAcidDB[i].carbonCount = 2;
            _aminoAcidDB[i].hydrogenCount = 3;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 57.021464;
            _aminoAcidDB[i].averageMW = 57.052;
            _aminoAcidDB[i].hydrophobicity = 0.501;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 48.0f;

            // histidine
            i++;
            _aminoAcidDB[i].name = "Histidine";
            _aminoAcidDB[i].longSymbol = "His";
            _aminoAcidDB[i].shortSymbol = 'H';
            _aminoAcidDB[i].formula = "C6H9N3O2";
            _aminoAcidDB[i].rFormula = "C6H7N3O1";
            _aminoAcidDB[i].carbonCount = 6;
            _aminoAcidDB[i].hydrogenCount = 7;
            _aminoAcidDB[i].nitrogenCount = 3;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 137.058912;
            _aminoAcidDB[i].averageMW = 137.1412;
            _aminoAcidDB[i].hydrophobicity = 0.165;
            _aminoAcidDB[i].esiEfficiency = 2;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 1;
            _aminoAcidDB[i].pKr = 6.0;   // pKr is defined as pK of side chain
            _aminoAcidDB[i].residueVolume = 118.0f;

            // isoleucine
            i++;
            _aminoAcidDB[i].name = "Isoleucine";
            _aminoAcidDB[i].longSymbol = "Ile";
            _aminoAcidDB[i].shortSymbol = 'I';
            _aminoAcidDB[i].formula = "C6H13NO2";
            _aminoAcidDB[i].rFormula = "C6H11N1O1";
            _aminoAcidDB[i].carbonCount = 6;
            _aminoAcidDB[i].hydrogenCount = 11;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 113.084064;
            _aminoAcidDB[i].averageMW = 113.1595;
            _aminoAcidDB[i].hydrophobicity = 0.943;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 124.0f;

            // leucine
            i++;
            // Leucine has exactly the same formula, counts and masses as isoleucine in slot 9, so
            // mass-based code cannot tell 'L' from 'I' using this table.
            _aminoAcidDB[i].name = "Leucine";
            _aminoAcidDB[i].longSymbol = "Leu";
            _aminoAcidDB[i].shortSymbol = 'L';
            _aminoAcidDB[i].formula = "C6H13NO2";
            _aminoAcidDB[i].rFormula = "C6H11N1O1";
            _aminoAcidDB[i].carbonCount = 6;
            _aminoAcidDB[i].hydrogenCount = 11;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 113.084064;
            _aminoAcidDB[i].averageMW = 113.1595;
            _aminoAcidDB[i].hydrophobicity = 0.943;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 124.0f;

            // lysine
            i++;
            _aminoAcidDB[i].name = "Lysine";
            _aminoAcidDB[i].longSymbol = "Lys";
            _aminoAcidDB[i].shortSymbol = 'K';
            _aminoAcidDB[i].formula = "C6H14N2O2";
            _aminoAcidDB[i].rFormula = "C6H12N2O1";
            _aminoAcidDB[i].carbonCount = 6;
            _aminoAcidDB[i].hydrogenCount = 12;
            _aminoAcidDB[i].nitrogenCount = 2;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 128.094963;
            _aminoAcidDB[i].averageMW = 128.1742;
            _aminoAcidDB[i].hydrophobicity = 0.283;
            _aminoAcidDB[i].esiEfficiency = 2;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 1;
            _aminoAcidDB[i].pKr = 10.5;   // pKr is defined as pK of side chain
            _aminoAcidDB[i].residueVolume = 135.0f;

            // methionine
            i++;
            _aminoAcidDB[i].name = "Methionine";
            _aminoAcidDB[i].longSymbol = "Met";
            _aminoAcidDB[i].shortSymbol = 'M';
            _aminoAcidDB[i].formula = "C5H11NO2S";
            _aminoAcidDB[i].rFormula = "C5H9N1O1S1";
            _aminoAcidDB[i].carbonCount = 5;
            _aminoAcidDB[i].hydrogenCount = 9;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 1;
            _aminoAcidDB[i].rMonoMW = 131.040485;
            _aminoAcidDB[i].averageMW = 131.1986;
            _aminoAcidDB[i].hydrophobicity = 0.738;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 124.0f;

            // phenylalanine
            i++;
            _aminoAcidDB[i].name = "Phenylalanine";
            _aminoAcidDB[i].longSymbol = "Phe";
            _aminoAcidDB[i].shortSymbol = 'F';
            _aminoAcidDB[i].formula = "C9H11NO2";
            _aminoAcidDB[i].rFormula = "C9H9N1O1";
            _aminoAcidDB[i].carbonCount = 9;
            _aminoAcidDB[i].hydrogenCount = 9;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 147.068414;
            _aminoAcidDB[i].averageMW = 147.1766;
            _aminoAcidDB[i].hydrophobicity = 1;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 135.0f;

            // proline
            i++;
            _aminoAcidDB[i].name = "Proline";
            _aminoAcidDB[i].longSymbol = "Pro";
            _aminoAcidDB[i].shortSymbol = 'P';
            _aminoAcidDB[i].formula = "C5H9NO2";
            _aminoAcidDB[i].rFormula = "C5H7N1O1";
            _aminoAcidDB[i].carbonCount = 5;
            _aminoAcidDB[i].hydrogenCount = 7;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 97.052764;
            _aminoAcidDB[i].averageMW = 97.1167;
            _aminoAcidDB[i].hydrophobicity = 0.711;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 90.0f;

            // serine
            i++;
            _aminoAcidDB[i].name = "Serine";
            _aminoAcidDB[i].longSymbol = "Ser";
            _aminoAcidDB[i].shortSymbol = 'S';
            _aminoAcidDB[i].formula = "C3H7NO3";
            _aminoAcidDB[i].rFormula = "C3H5N1O2";
            _aminoAcidDB[i].carbonCount = 3;
            _aminoAcidDB[i].hydrogenCount = 5;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 2;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 87.032028;
            _aminoAcidDB[i].averageMW = 87.0782;
            _aminoAcidDB[i].hydrophobicity = 0.358;
            _aminoAcidDB[i].esiEfficiency = 1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 73.0f;

            // threonine
            i++;
            _aminoAcidDB[i].name = "Threonine";
            _aminoAcidDB[i].longSymbol = "Thr";
            _aminoAcidDB[i].shortSymbol = 'T';
            _aminoAcidDB[i].formula = "C4H9NO3";
            _aminoAcidDB[i].rFormula = "C4H7N1O2";
            _aminoAcidDB[i].carbonCount = 4;
            _aminoAcidDB[i].hydrogenCount = 7;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 2;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 101.047678;
            _aminoAcidDB[i].averageMW = 101.1051;
            _aminoAcidDB[i].hydrophobicity = 0.45;
            _aminoAcidDB[i].esiEfficiency = 1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 93.0f;

            // tryptophan
            i++;
            _aminoAcidDB[i].name = "Tryptophan";
            _aminoAcidDB[i].longSymbol = "Trp";
            _aminoAcidDB[i].shortSymbol = 'W';
            _aminoAcidDB[i].formula = "C11H12N2O2";
            _aminoAcidDB[i].rFormula = "C11H10N2O1";
            _aminoAcidDB[i].carbonCount = 11;
            _aminoAcidDB[i].hydrogenCount = 10;
            _aminoAcidDB[i].nitrogenCount = 2;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 186.079313;
            _aminoAcidDB[i].averageMW = 186.2133;
            _aminoAcidDB[i].hydrophobicity = 0.878;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 163.0f;

            // tyrosine
            i++;
            _aminoAcidDB[i].name = "Tyrosine";
            _aminoAcidDB[i].longSymbol = "Tyr";
            _aminoAcidDB[i].shortSymbol = 'Y';
            _aminoAcidDB[i].formula = "C9H11NO3";
            _aminoAcidDB[i].rFormula = "C9H9N1O2";
            _aminoAcidDB[i].carbonCount = 9;
            _aminoAcidDB[i].hydrogenCount = 9;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 2;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 163.063329;
            _aminoAcidDB[i].averageMW = 163.176;
            _aminoAcidDB[i].hydrophobicity = 0.88;
            _aminoAcidDB[i].esiEfficiency = 1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = -1;
            _aminoAcidDB[i].pKr = 10;     // pKr is defined as pK of side chain
            _aminoAcidDB[i].residueVolume = 141.0f;

            // valine
            i++;
            _aminoAcidDB[i].name = "Valine";
            _aminoAcidDB[i].longSymbol = "Val";
            _aminoAcidDB[i].shortSymbol = 'V';
            _aminoAcidDB[i].formula = "C5H11NO2";
            _aminoAcidDB[i].rFormula = "C5H9N1O1";
            _aminoAcidDB[i].carbonCount = 5;
            _aminoAcidDB[i].hydrogenCount = 9;
            _aminoAcidDB[i].nitrogenCount = 1;
            _aminoAcidDB[i].oxygenCount = 1;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 99.068414;
            _aminoAcidDB[i].averageMW = 99.1326;
            _aminoAcidDB[i].hydrophobicity = 0.825;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            _aminoAcidDB[i].pKr = 0;
            _aminoAcidDB[i].residueVolume = 105.0f;

            // special one. Must be the last element.
            i = NUM_AMINO_ACID;
            // The sentinel returned for any unregistered symbol. Its zero masses and empty
            // formulas let sequence sums continue past unknown letters.
            _aminoAcidDB[i].name = "Bad AminoAcid";
            _aminoAcidDB[i].longSymbol = "Bad";
            // Its space symbol is never registered in _aminoAcidIndex, because the loop below
            // stops before slot 20. A space still resolves here only because of the default fill
            // with ERR_AMINO_ACID.
            _aminoAcidDB[i].shortSymbol = ' ';
            _aminoAcidDB[i].formula = "";
            _aminoAcidDB[i].rFormula = "";
            _aminoAcidDB[i].carbonCount = 0;
            _aminoAcidDB[i].hydrogenCount = 0;
            _aminoAcidDB[i].nitrogenCount = 0;
            _aminoAcidDB[i].oxygenCount = 0;
            _aminoAcidDB[i].sulferCount = 0;
            _aminoAcidDB[i].rMonoMW = 0;
            _aminoAcidDB[i].averageMW = 0;
            _aminoAcidDB[i].hydrophobicity = 0;
            _aminoAcidDB[i].esiEfficiency = -1;
            _aminoAcidDB[i].proteinAveNTermMass = _aminoAcidDB[i].aveNTermMass = 1.007947;
            _aminoAcidDB[i].proteinNTermMass = _aminoAcidDB[i].NTermMass = 1.0078250321;
            _aminoAcidDB[i].proteinAveCTermMass = _aminoAcidDB[i].aveCTermMass = 17.007377;
            _aminoAcidDB[i].proteinCTermMass = _aminoAcidDB[i].CTermMass = 17.0027396542;
            _aminoAcidDB[i].charge = 0;
            // residueVolume is not written for the sentinel, so it keeps the float default of 0.
            _aminoAcidDB[i].pKr = 0;

            // amino acid index from amino acid symbol
            for (int k = 0; k < 256; k++) _aminoAcidIndex[k] = ERR_AMINO_ACID;
            // Runs after all records are filled, because it reads each shortSymbol. Filling with
            // ERR_AMINO_ACID first means any byte not overwritten here, such as lowercase letters
            // or 'B', 'J', 'O', 'U', 'X', 'Z', resolves to the sentinel. If two records shared a
            // symbol, the later slot would win.
            for (i = 0; i < NUM_AMINO_ACID; i++) _aminoAcidIndex[_aminoAcidDB[i].shortSymbol] = i;
        }

        /// <summary>
        /// A mutable record with public fields. Instances stored in the database are shared with
        /// every caller that looks them up, so changes should go into a copy made with the copy
        /// constructor and be installed through SwapAminoAcid.
        /// </summary>
        public class AminoAcid
        {
            public String name;
            public String longSymbol;
            /// <summary>
            /// This is the key used to register the record in _aminoAcidIndex, but that happens
            /// only during setup. Changing it on a stored record later does not move the record in
            /// the map.
            /// </summary>
            public char shortSymbol;
            public String formula;
            public String rFormula;
            public int carbonCount;
            public int hydrogenCount;
            public int nitrogenCount;
            public int oxygenCount;
            public int sulferCount;
            /// <summary>
            /// Residue monoisotopic mass, without terminal groups; it matches rFormula rather than
            /// formula.
            /// </summary>
            public double rMonoMW;
            public double averageMW;
            /// <summary>
            /// In this table it runs from 0 (arginine) to 1 (phenylalanine).
            /// </summary>
            public double hydrophobicity;
            public double esiEfficiency;
            public double aveCTermMass;
            public double aveNTermMass;
            public double proteinAveCTermMass;
            public double proteinAveNTermMass;
            public double CTermMass;
            public double proteinCTermMass;
            public double NTermMass;
            public double proteinNTermMass;
            public int charge;
            /// <summary>
            /// Side-chain pK. It is 0 wherever charge is 0, so code that uses it can skip residues
            /// with zero charge.
            /// </summary>
            public double pKr;
            /// <summary>
            /// Volume per residue; the sentinel leaves it at 0.
            /// </summary>
            public float residueVolume;

            /// <summary>
            /// Each record starts with its own empty lists, so records made with the parameterless
            /// constructor never share modification lists. The int entries are indices whose
            /// meaning this class does not define.
            /// </summary>
            public List<int> nTermModification = new List<int>();
            public List<int> cTermModification = new List<int>();
            public List<int> nTermProteinModification = new List<int>();
            public List<int> cTermProteinModification = new List<int>();
            public List<int> modification = new List<int>();

            /// <summary>
            /// Copies every scalar field from src and gives the new record its own lists for
            /// N-terminal, C-terminal and residue modifications, so adding to the copy's lists
            /// leaves src unchanged. A null src throws on the first field read.
            /// </summary>
            public AminoAcid(AminoAcid src)
            {
                name = src.name;
                longSymbol = src.longSymbol;
                shortSymbol = src.shortSymbol;
                formula = src.formula;
                rFormula = src.rFormula;
                rMonoMW = src.rMonoMW;
                averageMW = src.averageMW;
                hydrophobicity = src.hydrophobicity;
                esiEfficiency = src.esiEfficiency;
                aveCTermMass = src.aveCTermMass;
                aveNTermMass = src.aveNTermMass;
                CTermMass = src.CTermMass;
                NTermMass = src.NTermMass;
                // The four protein terminal masses are taken from src's peptide terminal fields
                // (aveCTermMass, aveNTermMass, CTermMass, NTermMass), not from src's protein
                // fields. For records built by SetupAminoAcidDB the two sets hold equal values, so
                // the copy matches its source.
                proteinAveCTermMass = src.aveCTermMass;
                proteinAveNTermMass = src.aveNTermMass;
                proteinCTermMass = src.CTermMass;
                proteinNTermMass = src.NTermMass;
                charge = src.charge;
                pKr = src.pKr;
                residueVolume = src.residueVolume;
                carbonCount = src.carbonCount;
                hydrogenCount = src.hydrogenCount;
                nitrogenCount = src.nitrogenCount;
                oxygenCount = src.oxygenCount;
                sulferCount = src.sulferCount;
                // new List<int>(…) copies the integers, so the copy owns independent lists. The
                // two protein modification lists are not copied and keep the empty lists from the
                // field initialisers.
                nTermModification = new List<int>(src.nTermModification);
                cTermModification = new List<int>(src.cTermModification);
                modification = new List<int>(src.modification);
            }

            /// <summary>
            /// Used by SetupAminoAcidDB to make blank records. All scalar fields start at their
            /// defaults and all five modification lists start empty, until the setup code assigns
            /// values.
            /// </summary>
            public AminoAcid()
            {
            }
        }
    }
}
