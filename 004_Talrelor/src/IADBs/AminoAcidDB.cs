/*
 * Holds a lookup table of the twenty standard amino acids, plus one placeholder entry that is
 * returned for any character that is not a known one-letter symbol. Each entry carries its
 * formula, element counts, residue masses, terminal masses, acid constants and other per-residue
 * values. The constructor fills a 21-slot entry array and a 256-slot table indexed by byte that
 * maps each one-letter code to its slot, so every character lookup is one array read and never
 * fails. ApplyModifications then shifts residue or terminal masses in place for a list of
 * modification ids, and builds a searcher over the residues that carry side-chain modifications;
 * until then the searcher is null. Entries are shared mutable objects, so a change made through
 * the indexer, the enumerators or SwapAminoAcid is seen by every later lookup.
 */
using System;
using System.Collections.Generic;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Each instance creates its own 21 AminoAcid objects, so two separately built instances share
    /// no entries, and modifications applied to one leave the other untouched.
    /// </summary>
    public class AminoAcidDB
    {
        /// <summary>
        /// Count of real entries. Slots 0 through 19 hold them, and AminoAcidsInDB stops at this
        /// bound.
        /// </summary>
        private const Int32 NUM_AMINO_ACID = 20;
        /// <summary>
        /// Slot of the placeholder entry. It equals NUM_AMINO_ACID, so the placeholder sits
        /// directly after the real entries, and the array is sized ERR_AMINO_ACID + 1 = 21 to hold
        /// it.
        /// </summary>
        private const Int32 ERR_AMINO_ACID = 20;

        /// <summary>
        /// Built only by ApplyModifications, from the residues that carry side-chain modifications
        /// at that point; before that call the property returns null.
        /// </summary>
        private AminoAcidSearcher _modifiedAminoAcidsSearcher = null;

        /// <summary>
        /// Slots 0..19 hold the amino acids in the order SetupAminoAcidDB writes them, and slot 20
        /// holds the placeholder; each slot holds a distinct object.
        /// </summary>
        private AminoAcid[] _aminoAcidDB = new AminoAcid[ERR_AMINO_ACID + 1];
        /// <summary>
        /// Maps a character's low byte to a slot in _aminoAcidDB. Its 256 entries cover every byte
        /// value, so a lookup never goes out of range; unregistered bytes hold ERR_AMINO_ACID.
        /// </summary>
        private Int32[] _aminoAcidIndex = new Int32[256];

        /// <summary>
        /// Both tables are ready as soon as construction returns; no modification is applied until
        /// ApplyModifications is called.
        /// </summary>
        public AminoAcidDB() 
        {
            this.SetupAminoAcidDB();
        }

        /// <summary>
        /// Turns a character into a slot number with one read of the byte-indexed table.
        /// </summary>
        private Int32 AAcidIndex(char aacid)
        {
            // The cast to Byte keeps only the low eight bits, because C# conversions are unchecked
            // by default, so the index is always 0..255. Matching is case-sensitive: 'A' gives 0,
            // while 'a' gives 20 because only the upper-case symbols are registered.
            return this._aminoAcidIndex[(Byte)aacid];
        }

        /// <summary>
        /// Returns the shared entry itself, not a copy, so setting a field on the result changes it
        /// for all later lookups. An unregistered character such as '*' or a space returns the
        /// placeholder entry rather than throwing.
        /// </summary>
        public AminoAcid this [char aAcid]
        {
            get { return this._aminoAcidDB[AAcidIndex(aAcid)]; }
        }

        /// <summary>
        /// Replaces the object in the slot that aAcid maps to and returns the object that was
        /// there. The symbol table is not touched, so the new object is found under aAcid whatever
        /// its own shortSymbol holds.
        /// </summary>
        public AminoAcid SwapAminoAcid(char aAcid, AminoAcid aa)
        {
            // Read before the write so the caller gets back the replaced entry and can put it back
            // later with a second swap.
            AminoAcid retVal = this._aminoAcidDB[this.AAcidIndex(aAcid)];
            // If aAcid is unregistered, this overwrites the placeholder slot, and every
            // unregistered character then returns aa.
            this._aminoAcidDB[this.AAcidIndex(aAcid)] = aa;
            return retVal;
        }

        /// <summary>
        /// Maps each character of sequence to its entry, one entry per character and in the same
        /// order. Unregistered characters yield the placeholder instead of being skipped, so "AXC"
        /// gives Alanine, the placeholder, then Cysteine.
        /// </summary>
        public IEnumerable<AminoAcid> AminoAcids(IEnumerable<Char> sequence)
        {
            // As an iterator, this does its lookups while the caller enumerates, not when the
            // method is called, so a swap made in between is visible to the enumeration. A null
            // sequence throws only when enumeration starts.
            foreach (Char c in sequence)
                yield return this._aminoAcidDB[this.AAcidIndex(c)];
        }

        /// <summary>
        /// Yields the twenty real entries in slot order, Alanine first and Valine last, and never
        /// the placeholder.
        /// </summary>
        public IEnumerable<AminoAcid> AminoAcidsInDB()
        {
            // The bound is NUM_AMINO_ACID, so slot 20 is excluded.
            for (Int32 aaIndex = 0; aaIndex < NUM_AMINO_ACID; ++aaIndex)
                yield return this._aminoAcidDB[aaIndex];
        }

        /// <summary>
        /// Null until ApplyModifications has run; each call of that method replaces it.
        /// </summary>
        public AminoAcidSearcher ModifiedAminoAcidSearcher { get { return this._modifiedAminoAcidsSearcher; } }

        /// <summary>
        /// Fills every entry field by field and then builds the character table. The entry blocks
        /// must run before the table loops, because the table reads each entry's shortSymbol.
        /// </summary>
        private void SetupAminoAcidDB()
        {
            Int32 i = 0;

            // Creates all 21 objects, the placeholder included, so the field writes below never
            // hit a null slot and no two slots share an object.
            for(i=0; i<ERR_AMINO_ACID+1; ++i)
                this._aminoAcidDB[i] = new AminoAcid();

            // i is reused as the slot cursor: each block below writes slot i and then advances it
            // by one, so the order of the blocks fixes each residue's slot.
            i = 0;
            // The element counts below follow rFormula, not formula. Alanine's formula C3H7N1O2
            // becomes rFormula C3H5N1O1, two hydrogens and one oxygen fewer, and its counts are C
            // 3, H 5, N 1, O 1.
            this._aminoAcidDB[i].name = "Alanine";
            this._aminoAcidDB[i].longSymbol = "Ala";
            this._aminoAcidDB[i].shortSymbol = 'A';
            this._aminoAcidDB[i].formula = "C3H7N1O2";
            this._aminoAcidDB[i].rFormula = "C3H5N1O1";
            this._aminoAcidDB[i].carbonCount = 3;
            this._aminoAcidDB[i].hydrogenCount = 5;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 71.037114;
            this._aminoAcidDB[i].averageMW = 71.0788;
            this._aminoAcidDB[i].hydrophobicity = 0.616;
            // Across the twenty real entries, esiEfficiency takes only the values -1, 1 and 2; the
            // placeholder also holds -1.
            this._aminoAcidDB[i].esiEfficiency = -1;
            // Each chained assignment gives the peptide and protein variants of a terminal mass
            // the same starting value. All entries start with identical terminal values, and
            // ApplyModifications later shifts them per entry and per kind.
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            // Charge is nonzero for exactly seven of the twenty entries, and pKr is nonzero for
            // exactly those same seven; the rest hold 0 and 0.00.
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.34;
            this._aminoAcidDB[i].pKn = 9.69;
            this._aminoAcidDB[i].residueVolume = 67f;
            i++;
            // Arginine has the highest nitrogenCount in the table, 4, and is one of three entries
            // with charge +1, together with Histidine and Lysine.
            this._aminoAcidDB[i].name = "Arginine";
            this._aminoAcidDB[i].longSymbol = "Arg";
            this._aminoAcidDB[i].shortSymbol = 'R';
            this._aminoAcidDB[i].formula = "C6H14N4O2";
            this._aminoAcidDB[i].rFormula = "C6H12N4O1";
            this._aminoAcidDB[i].carbonCount = 6;
            this._aminoAcidDB[i].hydrogenCount = 12;
            this._aminoAcidDB[i].nitrogenCount = 4;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 156.101111;
            this._aminoAcidDB[i].averageMW = 156.1876;
            this._aminoAcidDB[i].hydrophobicity = 0.00;
            this._aminoAcidDB[i].esiEfficiency = 2;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 1;
            this._aminoAcidDB[i].pKr = 12.48;
            this._aminoAcidDB[i].pKc = 2.17;
            this._aminoAcidDB[i].pKn = 9.04;
            this._aminoAcidDB[i].residueVolume = 148f;
            i++;
            this._aminoAcidDB[i].name = "Asparagine";
            this._aminoAcidDB[i].longSymbol = "Asn";
            this._aminoAcidDB[i].shortSymbol = 'N';
            this._aminoAcidDB[i].formula = "C4H8N2O3";
            this._aminoAcidDB[i].rFormula = "C4H6N2O2";
            this._aminoAcidDB[i].carbonCount = 4;
            this._aminoAcidDB[i].hydrogenCount = 6;
            this._aminoAcidDB[i].nitrogenCount = 2;
            this._aminoAcidDB[i].oxygenCount = 2;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 114.042927;
            this._aminoAcidDB[i].averageMW = 114.1039;
            this._aminoAcidDB[i].hydrophobicity = 0.236;
            this._aminoAcidDB[i].esiEfficiency = 1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.02;
            this._aminoAcidDB[i].pKn = 8.80;
            this._aminoAcidDB[i].residueVolume = 96f;
            i++;
            // This formula omits the 1 after N, while Alanine's writes N1, so the formula strings
            // are not written uniformly; every rFormula writes its 1s.
            this._aminoAcidDB[i].name = "Aspartic Acid";
            this._aminoAcidDB[i].longSymbol = "Asp";
            this._aminoAcidDB[i].shortSymbol = 'D';
            this._aminoAcidDB[i].formula = "C4H7NO4";
            this._aminoAcidDB[i].rFormula = "C4H5N1O3";
            this._aminoAcidDB[i].carbonCount = 4;
            this._aminoAcidDB[i].hydrogenCount = 5;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 3;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 115.026943;
            this._aminoAcidDB[i].averageMW = 115.0886;
            this._aminoAcidDB[i].hydrophobicity = 0.028;
            this._aminoAcidDB[i].esiEfficiency = 2;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = -1;
            this._aminoAcidDB[i].pKr = 3.86;
            this._aminoAcidDB[i].pKc = 2.09;
            this._aminoAcidDB[i].pKn = 9.82;
            this._aminoAcidDB[i].residueVolume = 91f;
            i++;
            // Cysteine and Methionine are the only entries with sulferCount 1 and an rFormula
            // ending in S1; every other residue has 0.
            this._aminoAcidDB[i].name = "Cysteine";
            this._aminoAcidDB[i].longSymbol = "Cys";
            this._aminoAcidDB[i].shortSymbol = 'C';
            this._aminoAcidDB[i].formula = "C3H7NO2S";
            this._aminoAcidDB[i].rFormula = "C3H5N1O1S1";
            this._aminoAcidDB[i].carbonCount = 3;
            this._aminoAcidDB[i].hydrogenCount = 5;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 1;
            this._aminoAcidDB[i].rMonoMW = 103.009184;
            this._aminoAcidDB[i].averageMW = 103.1448;
            this._aminoAcidDB[i].hydrophobicity = 0.68;
            this._aminoAcidDB[i].esiEfficiency = 1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = -1;
            this._aminoAcidDB[i].pKr = 8.33;
            this._aminoAcidDB[i].pKc = 1.71;
            this._aminoAcidDB[i].pKn = 10.78;
            this._aminoAcidDB[i].residueVolume = 86f;
            i++;
            // Glutamine and Lysine share the whole-number residue mass 128 but differ in rMonoMW,
            // 128.058577 against 128.094963, a gap of 0.036386.
            this._aminoAcidDB[i].name = "Glutamine";
            this._aminoAcidDB[i].longSymbol = "Gln";
            this._aminoAcidDB[i].shortSymbol = 'Q';
            this._aminoAcidDB[i].formula = "C5H10N2O3";
            this._aminoAcidDB[i].rFormula = "C5H8N2O2";
            this._aminoAcidDB[i].carbonCount = 5;
            this._aminoAcidDB[i].hydrogenCount = 8;
            this._aminoAcidDB[i].nitrogenCount = 2;
            this._aminoAcidDB[i].oxygenCount = 2;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 128.058577;
            this._aminoAcidDB[i].averageMW = 128.1308;
            this._aminoAcidDB[i].hydrophobicity = 0.251;
            this._aminoAcidDB[i].esiEfficiency = 1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.17;
            this._aminoAcidDB[i].pKn = 9.13;
            this._aminoAcidDB[i].residueVolume = 114f;
            i++;
            this._aminoAcidDB[i].name = "Glutamic Acid";
            this._aminoAcidDB[i].longSymbol = "Glu";
            this._aminoAcidDB[i].shortSymbol = 'E';
            this._aminoAcidDB[i].formula = "C5H9NO4";
            this._aminoAcidDB[i].rFormula = "C5H7N1O3";
            this._aminoAcidDB[i].carbonCount = 5;
            this._aminoAcidDB[i].hydrogenCount = 7;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 3;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 129.042593;
            this._aminoAcidDB[i].averageMW = 129.1155;
            this._aminoAcidDB[i].hydrophobicity = 0.043;
            this._aminoAcidDB[i].esiEfficiency = 2;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = -1;
            this._aminoAcidDB[i].pKr = 4.25;
            this._aminoAcidDB[i].pKc = 2.19;
            this._aminoAcidDB[i].pKn = 9.67;
            this._aminoAcidDB[i].residueVolume = 109f;
            i++;
            // Glycine has the lowest rMonoMW in the table, 57.021464, and the smallest
            // residueVolume, 48.
            this._aminoAcidDB[i].name = "Glycine";
            this._aminoAcidDB[i].longSymbol = "Gly";
            this._aminoAcidDB[i].shortSymbol = 'G';
            this._aminoAcidDB[i].formula = "C2H5NO2";
            this._aminoAcidDB[i].rFormula = "C2H3N1O1";
            this._aminoAcidDB[i].carbonCount = 2;
            this._aminoAcidDB[i].hydrogenCount = 3;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 57.021464;
            this._aminoAcidDB[i].averageMW = 57.052;
            this._aminoAcidDB[i].hydrophobicity = 0.501;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.34;
            this._aminoAcidDB[i].pKn = 9.60;
            this._aminoAcidDB[i].residueVolume = 48f;
            i++;
            // Histidine is the only entry with nitrogenCount 3.
            this._aminoAcidDB[i].name = "Histidine";
            this._aminoAcidDB[i].longSymbol = "His";
            this._aminoAcidDB[i].shortSymbol = 'H';
            this._aminoAcidDB[i].formula = "C6H9N3O2";
            this._aminoAcidDB[i].rFormula = "C6H7N3O1";
            this._aminoAcidDB[i].carbonCount = 6;
            this._aminoAcidDB[i].hydrogenCount = 7;
            this._aminoAcidDB[i].nitrogenCount = 3;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 137.058912;
            this._aminoAcidDB[i].averageMW = 137.1412;
            this._aminoAcidDB[i].hydrophobicity = 0.165;
            this._aminoAcidDB[i].esiEfficiency = 2;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 1;
            this._aminoAcidDB[i].pKr = 6.04;
            this._aminoAcidDB[i].pKc = 1.82;
            this._aminoAcidDB[i].pKn = 9.17;
            this._aminoAcidDB[i].residueVolume = 118f;
            i++;
            // Isoleucine and Leucine share identical formulas, masses, hydrophobicity, pK values
            // and volume, and differ only in name, longSymbol and shortSymbol. Any comparison
            // based on mass therefore cannot tell 'I' from 'L'.
            this._aminoAcidDB[i].name = "Isoleucine";
            this._aminoAcidDB[i].longSymbol = "Ile";
            this._aminoAcidDB[i].shortSymbol = 'I';
            this._aminoAcidDB[i].formula = "C6H13NO2";
            this._aminoAcidDB[i].rFormula = "C6H11N1O1";
            this._aminoAcidDB[i].carbonCount = 6;
            this._aminoAcidDB[i].hydrogenCount = 11;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 113.084064;
            this._aminoAcidDB[i].averageMW = 113.1595;
            this._aminoAcidDB[i].hydrophobicity = 0.943;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.36;
            this._aminoAcidDB[i].pKn = 9.60;
            this._aminoAcidDB[i].residueVolume = 124f;
            i++;
            this._aminoAcidDB[i].name = "Leucine";
            this._aminoAcidDB[i].longSymbol = "Leu";
            this._aminoAcidDB[i].shortSymbol = 'L';
            this._aminoAcidDB[i].formula = "C6H13NO2";
            this._aminoAcidDB[i].rFormula = "C6H11N1O1";
            this._aminoAcidDB[i].carbonCount = 6;
            this._aminoAcidDB[i].hydrogenCount = 11;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 113.084064;
            this._aminoAcidDB[i].averageMW = 113.1595;
            this._aminoAcidDB[i].hydrophobicity = 0.943;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.36;
            this._aminoAcidDB[i].pKn = 9.60;
            this._aminoAcidDB[i].residueVolume = 124f;
            i++;
            this._aminoAcidDB[i].name = "Lysine";
            this._aminoAcidDB[i].longSymbol = "Lys";
            this._aminoAcidDB[i].shortSymbol = 'K';
            this._aminoAcidDB[i].formula = "C6H14N2O2";
            this._aminoAcidDB[i].rFormula = "C6H12N2O1";
            this._aminoAcidDB[i].carbonCount = 6;
            this._aminoAcidDB[i].hydrogenCount = 12;
            this._aminoAcidDB[i].nitrogenCount = 2;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 128.094963;
            this._aminoAcidDB[i].averageMW = 128.1742;
            this._aminoAcidDB[i].hydrophobicity = 0.283;
            this._aminoAcidDB[i].esiEfficiency = 2;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 1;
            this._aminoAcidDB[i].pKr = 10.79;
            this._aminoAcidDB[i].pKc = 2.18;
            this._aminoAcidDB[i].pKn = 8.95;
            this._aminoAcidDB[i].residueVolume = 135f;
            i++;
            this._aminoAcidDB[i].name = "Methionine";
            this._aminoAcidDB[i].longSymbol = "Met";
            this._aminoAcidDB[i].shortSymbol = 'M';
            this._aminoAcidDB[i].formula = "C5H11NO2S";
            this._aminoAcidDB[i].rFormula = "C5H9N1O1S1";
            this._aminoAcidDB[i].carbonCount = 5;
            this._aminoAcidDB[i].hydrogenCount = 9;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 1;
            this._aminoAcidDB[i].rMonoMW = 131.040485;
            this._aminoAcidDB[i].averageMW = 131.1986;
            this._aminoAcidDB[i].hydrophobicity = 0.738;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.28;
            this._aminoAcidDB[i].pKn = 9.21;
            this._aminoAcidDB[i].residueVolume = 124f;
            i++;
            // A hydrophobicity of 1.00 is the highest in the table; Arginine's 0.00 is the lowest.
            this._aminoAcidDB[i].name = "Phenylalanine";
            this._aminoAcidDB[i].longSymbol = "Phe";
            this._aminoAcidDB[i].shortSymbol = 'F';
            this._aminoAcidDB[i].formula = "C9H11NO2";
            this._aminoAcidDB[i].rFormula = "C9H9N1O1";
            this._aminoAcidDB[i].carbonCount = 9;
            this._aminoAcidDB[i].hydrogenCount = 9;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 147.068414;
            this._aminoAcidDB[i].averageMW = 147.1766;
            this._aminoAcidDB[i].hydrophobicity = 1.00;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 1.83;
            this._aminoAcidDB[i].pKn = 9.13;
            this._aminoAcidDB[i].residueVolume = 135f;
            i++;
            this._aminoAcidDB[i].name = "Proline";
            this._aminoAcidDB[i].longSymbol = "Pro";
            this._aminoAcidDB[i].shortSymbol = 'P';
            this._aminoAcidDB[i].formula = "C5H9NO2";
            this._aminoAcidDB[i].rFormula = "C5H7N1O1";
            this._aminoAcidDB[i].carbonCount = 5;
            this._aminoAcidDB[i].hydrogenCount = 7;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 97.052764;
            this._aminoAcidDB[i].averageMW = 97.1167;
            this._aminoAcidDB[i].hydrophobicity = 0.711;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 1.99;
            this._aminoAcidDB[i].pKn = 10.60;
            this._aminoAcidDB[i].residueVolume = 90f;
            i++;
            this._aminoAcidDB[i].name = "Serine";
            this._aminoAcidDB[i].longSymbol = "Ser";
            this._aminoAcidDB[i].shortSymbol = 'S';
            this._aminoAcidDB[i].formula = "C3H7NO3";
            this._aminoAcidDB[i].rFormula = "C3H5N1O2";
            this._aminoAcidDB[i].carbonCount = 3;
            this._aminoAcidDB[i].hydrogenCount = 5;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 2;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 87.032028;
            this._aminoAcidDB[i].averageMW = 87.0782;
            this._aminoAcidDB[i].hydrophobicity = 0.358;
            this._aminoAcidDB[i].esiEfficiency = 1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.21;
            this._aminoAcidDB[i].pKn = 9.15;
            this._aminoAcidDB[i].residueVolume = 73f;
            i++;
            this._aminoAcidDB[i].name = "Threonine";
            this._aminoAcidDB[i].longSymbol = "Thr";
            this._aminoAcidDB[i].shortSymbol = 'T';
            this._aminoAcidDB[i].formula = "C4H9NO3";
            this._aminoAcidDB[i].rFormula = "C4H7N1O2";
            this._aminoAcidDB[i].carbonCount = 4;
            this._aminoAcidDB[i].hydrogenCount = 7;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 2;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 101.047678;
            this._aminoAcidDB[i].averageMW = 101.1051;
            this._aminoAcidDB[i].hydrophobicity = 0.450;
            this._aminoAcidDB[i].esiEfficiency = 1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.63;
            this._aminoAcidDB[i].pKn = 10.43;
            this._aminoAcidDB[i].residueVolume = 93f;
            i++;
            // Tryptophan has the largest rMonoMW, 186.079313, and the largest residueVolume, 163.
            this._aminoAcidDB[i].name = "Tryptophan";
            this._aminoAcidDB[i].longSymbol = "Trp";
            this._aminoAcidDB[i].shortSymbol = 'W';
            this._aminoAcidDB[i].formula = "C11H12N2O2";
            this._aminoAcidDB[i].rFormula = "C11H10N2O1";
            this._aminoAcidDB[i].carbonCount = 11;
            this._aminoAcidDB[i].hydrogenCount = 10;
            this._aminoAcidDB[i].nitrogenCount = 2;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 186.079313;
            this._aminoAcidDB[i].averageMW = 186.2133;
            this._aminoAcidDB[i].hydrophobicity = 0.878;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.83;
            this._aminoAcidDB[i].pKn = 9.39;
            this._aminoAcidDB[i].residueVolume = 163f;
            i++;
            this._aminoAcidDB[i].name = "Tyrosine";
            this._aminoAcidDB[i].longSymbol = "Tyr";
            this._aminoAcidDB[i].shortSymbol = 'Y';
            this._aminoAcidDB[i].formula = "C9H11NO3";
            this._aminoAcidDB[i].rFormula = "C9H9N1O2";
            this._aminoAcidDB[i].carbonCount = 9;
            this._aminoAcidDB[i].hydrogenCount = 9;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 2;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 163.063329;
            this._aminoAcidDB[i].averageMW = 163.176;
            this._aminoAcidDB[i].hydrophobicity = 0.88;
            this._aminoAcidDB[i].esiEfficiency = 1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = -1;
            this._aminoAcidDB[i].pKr = 10.07;
            this._aminoAcidDB[i].pKc = 2.20;
            this._aminoAcidDB[i].pKn = 9.11;
            this._aminoAcidDB[i].residueVolume = 141f;
            i++;
            // Valine is the last real block and has no increment after it, so i is left at 19.
            this._aminoAcidDB[i].name = "Valine";
            this._aminoAcidDB[i].longSymbol = "Val";
            this._aminoAcidDB[i].shortSymbol = 'V';
            this._aminoAcidDB[i].formula = "C5H11NO2";
            this._aminoAcidDB[i].rFormula = "C5H9N1O1";
            this._aminoAcidDB[i].carbonCount = 5;
            this._aminoAcidDB[i].hydrogenCount = 9;
            this._aminoAcidDB[i].nitrogenCount = 1;
            this._aminoAcidDB[i].oxygenCount = 1;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 99.068414;
            this._aminoAcidDB[i].averageMW = 99.1326;
            this._aminoAcidDB[i].hydrophobicity = 0.825;
            this._aminoAcidDB[i].esiEfficiency = -1;
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;
            this._aminoAcidDB[i].pKc = 2.32;
            this._aminoAcidDB[i].pKn = 9.62;
            this._aminoAcidDB[i].residueVolume = 105f;

            // Jumps to the placeholder slot. Since i stopped at 19 and 19 + 1 equals
            // ERR_AMINO_ACID, the real slots and the placeholder slot meet with no gap.
            i = ERR_AMINO_ACID;
            // The placeholder has zero residue masses, empty formulas and a space as its
            // shortSymbol. Fields not written here, such as pKc, pKn and residueVolume, keep their
            // default 0.
            this._aminoAcidDB[i].name = "Bad AminoAcid";
            this._aminoAcidDB[i].longSymbol = "Bad";
            this._aminoAcidDB[i].shortSymbol = ' ';
            this._aminoAcidDB[i].formula = "";
            this._aminoAcidDB[i].rFormula = "";
            this._aminoAcidDB[i].carbonCount = 0;
            this._aminoAcidDB[i].hydrogenCount = 0;
            this._aminoAcidDB[i].nitrogenCount = 0;
            this._aminoAcidDB[i].oxygenCount = 0;
            this._aminoAcidDB[i].sulferCount = 0;
            this._aminoAcidDB[i].rMonoMW = 0;
            this._aminoAcidDB[i].averageMW = 0;
            this._aminoAcidDB[i].hydrophobicity = 0;
            this._aminoAcidDB[i].esiEfficiency = -1;
            // Unlike its residue masses, the placeholder's terminal masses start at the same
            // values as the real entries'.
            this._aminoAcidDB[i].proteinNTermMass = this._aminoAcidDB[i].NTermMass = 1.0078250321;
            this._aminoAcidDB[i].proteinAveNTermMass = this._aminoAcidDB[i].aveNTermMass = 1.007947;
            this._aminoAcidDB[i].proteinCTermMass = this._aminoAcidDB[i].CTermMass = 17.0027396542;
            this._aminoAcidDB[i].proteinAveCTermMass = this._aminoAcidDB[i].aveCTermMass = 17.007377;
            this._aminoAcidDB[i].charge = 0;
            this._aminoAcidDB[i].pKr = 0.00;

            // Every byte value first points at the placeholder, so any character that the next
            // loop does not register resolves to slot 20, including the placeholder's own space.
            for (i = 0; i < 256; ++i)
                this._aminoAcidIndex[i] = ERR_AMINO_ACID;

            // Each real entry's shortSymbol then overwrites its byte with its slot, giving 'A' to
            // 0, 'R' to 1 and so on up to 'V' to 19. If the two loops ran in the other order, the
            // fill would erase these entries.
            for(i=0; i<NUM_AMINO_ACID; ++i)
                this._aminoAcidIndex[this._aminoAcidDB[i].shortSymbol] = i;
        }

        /// <summary>
        /// Applies each modification id in list order: adds its MassDifference to the mass fields
        /// chosen by its Type, records the id in the matching list, then rebuilds the searcher.
        /// Changes build up in place, so calling this twice with the same list adds each shift
        /// twice. An empty list changes no masses but still replaces the searcher, and a null list
        /// throws at Count.
        /// </summary>
        public void ApplyModifications(List<Int32> fixedModifications)
        {   
            Int32 fixIdx = 0;
            for (fixIdx = 0; fixIdx < fixedModifications.Count; ++fixIdx)
            {
                Int32 modIdx = fixedModifications[fixIdx];
                // GetMod resolves the id to its description; the per-entry lists store the id
                // itself, not the description.
                ModificationDescription pd = ModificationDescription.GetMod(modIdx);

                // AppliesToAll modifications reach every slot directly; the others reach only the
                // residues named in AacidsAppliesTo.
                if (pd.AppliesToAll)
                {
                    // The bound is <= ERR_AMINO_ACID, so all 21 slots, the placeholder included,
                    // receive the shift.
                    for (Int32 aaIdx = 0; aaIdx <= ERR_AMINO_ACID; ++aaIdx)
                    {
                        switch (pd.Type)
                        {
                        case ModificationDescription.ModPositionType.N_TERM:
                            this._aminoAcidDB[aaIdx].nTermModification.Add(modIdx);
                            // The monoisotopic and average variants get the same MassDifference.
                            // For example, a shift of 42.0 turns NTermMass 1.0078250321 into
                            // 43.0078250321 and aveNTermMass 1.007947 into 43.007947.
                            this._aminoAcidDB[aaIdx].NTermMass += pd.MassDifference;
                            this._aminoAcidDB[aaIdx].aveNTermMass += pd.MassDifference;
                            break;
                        // Only the protein pair moves here; NTermMass and aveNTermMass keep their
                        // values, so the peptide and protein N-terminal values can differ
                        // afterward.
                        case ModificationDescription.ModPositionType.PROTEIN_NTERM:
                            this._aminoAcidDB[aaIdx].nTermProteinModification.Add(modIdx);
                            this._aminoAcidDB[aaIdx].proteinNTermMass += pd.MassDifference;
                            this._aminoAcidDB[aaIdx].proteinAveNTermMass += pd.MassDifference;
                            break;
                        case ModificationDescription.ModPositionType.C_TERM:
                            this._aminoAcidDB[aaIdx].cTermModification.Add(modIdx);
                            this._aminoAcidDB[aaIdx].CTermMass += pd.MassDifference;
                            this._aminoAcidDB[aaIdx].aveCTermMass += pd.MassDifference;
                            break;
                        case ModificationDescription.ModPositionType.PROTEIN_CTERM:
                            this._aminoAcidDB[aaIdx].cTermProteinModification.Add(modIdx);
                            this._aminoAcidDB[aaIdx].proteinCTermMass += pd.MassDifference;
                            this._aminoAcidDB[aaIdx].proteinAveCTermMass += pd.MassDifference;
                            break;
                        // Side-chain shifts go into the residue masses themselves. With a
                        // MassDifference of 16.0, Methionine's rMonoMW 131.040485 becomes
                        // 147.040485 and its averageMW 131.1986 becomes 147.1986.
                        case ModificationDescription.ModPositionType.SIDE_CHAIN:
                            this._aminoAcidDB[aaIdx].modification.Add(modIdx);
                            this._aminoAcidDB[aaIdx].rMonoMW += pd.MassDifference;
                            this._aminoAcidDB[aaIdx].averageMW += pd.MassDifference;
                            break;
                        // Any other Type value leaves this entry unchanged.
                        default:
                            break;
                        }
                    }
                }
                else
                {
                    // Each character is resolved through the indexer, so a repeated letter such as
                    // "CC" shifts Cysteine twice, and an unregistered letter shifts the
                    // placeholder entry.
                    String aas = pd.AacidsAppliesTo;
                    for (Int32 aaIndex = 0, aaLength = aas.Length; aaIndex < aaLength; ++aaIndex)
                    {
                        // aa is the shared entry, so the changes below land directly in
                        // _aminoAcidDB.
                        AminoAcid aa = this[aas[aaIndex]];
                        switch (pd.Type)
                        {
                        case ModificationDescription.ModPositionType.N_TERM:
                            aa.nTermModification.Add(modIdx);
                            aa.NTermMass += pd.MassDifference;
                            aa.aveNTermMass += pd.MassDifference;
                            break;
                        case ModificationDescription.ModPositionType.PROTEIN_NTERM:
                            aa.nTermModification.Add(modIdx);
                            aa.proteinNTermMass += pd.MassDifference;
                            aa.proteinAveNTermMass += pd.MassDifference;
                            break;
                        case ModificationDescription.ModPositionType.C_TERM:
                            aa.cTermModification.Add(modIdx);
                            aa.CTermMass += pd.MassDifference;
                            aa.aveCTermMass += pd.MassDifference;
                            break;
                        case ModificationDescription.ModPositionType.PROTEIN_CTERM:
                            aa.cTermModification.Add(modIdx);
                            aa.proteinCTermMass += pd.MassDifference;
                            aa.proteinAveCTermMass += pd.MassDifference;
                            break;
                        // Residues whose modification list gains an id here are the ones the
                        // searcher built after these loops will include.
                        case ModificationDescription.ModPositionType.SIDE_CHAIN:
                            aa.modification.Add(modIdx);
                            aa.rMonoMW += pd.MassDifference;
                            aa.averageMW += pd.MassDifference;
                            break;
                        default:
                            break;
                        }
                    }
                }
            }

            // Collects, in slot order, the shortSymbol of each entry whose modification list is
            // non-empty, counting ids from this call and from any earlier one.
            List<Char> modifiedAAs = new List<char>();
            // All 21 slots are scanned, so once an AppliesToAll side-chain modification has run,
            // the placeholder's space symbol is in the list too.
            foreach (AminoAcid aa in this._aminoAcidDB)
            {
                if (aa.modification.Count > 0)
                    modifiedAAs.Add(aa.shortSymbol);
            }

            // Replaces any searcher built by an earlier call.
            this._modifiedAminoAcidsSearcher = new AminoAcidSearcher(modifiedAAs);
        }

        /// <summary>
        /// A record for one residue with public mutable fields. AminoAcidDB keeps one instance per
        /// slot and changes those instances in place when modifications are applied.
        /// </summary>
        public class AminoAcid
        {
            public String name;
            public String longSymbol;
            public Char shortSymbol;
            public String formula;
            /// <summary>
            /// The residue form of the formula; as the entries in SetupAminoAcidDB show, the five
            /// count fields below hold its element counts.
            /// </summary>
            public String rFormula;
            public Int32 carbonCount;
            public Int32 hydrogenCount;
            public Int32 nitrogenCount;
            public Int32 oxygenCount;
            public Int32 sulferCount;
            /// <summary>
            /// Residue masses; side-chain modifications add their MassDifference to both.
            /// </summary>
            public Double rMonoMW;
            public Double averageMW;
            public Double hydrophobicity;
            public Double esiEfficiency;


            /// <summary>
            /// Within each pair these start equal. N_TERM and C_TERM modifications shift the
            /// peptide values, while PROTEIN_NTERM and PROTEIN_CTERM shift the protein values.
            /// </summary>
            public Double aveCTermMass;
            public Double aveNTermMass;
            public Double proteinAveCTermMass;
            public Double proteinAveNTermMass;
            public Double CTermMass;
            public Double proteinCTermMass;
            public Double NTermMass;
            public Double proteinNTermMass;

            /// <summary>
            /// In the built-in entries charge is -1, 0 or +1; pKr, pKc and pKn are stored as given.
            /// </summary>
            public Int32 charge;
            public Double pKr;
            public Double pKc;
            public Double pKn;
            /// <summary>
            /// Stored as Single rather than Double; the built-in real entries hold whole numbers
            /// from 48 to 163.
            /// </summary>
            public Single residueVolume;
            /// <summary>
            /// Each instance starts with its own empty lists, so ApplyModifications can call Add
            /// with no null check, and ids added to one entry never show up in another.
            /// </summary>
            public List<Int32> nTermModification = new List<Int32>();
            public List<Int32> cTermModification = new List<Int32>();
            public List<Int32> nTermProteinModification = new List<Int32>();
            public List<Int32> cTermProteinModification = new List<Int32>();
            public List<Int32> modification = new List<Int32>();

            /// <summary>
            /// Leaves every scalar field at its default of 0, null or the zero character until
            /// SetupAminoAcidDB or a caller sets it.
            /// </summary>
            public AminoAcid() { }
            /// <summary>
            /// Copies values from src and gives the copy its own lists, so adding ids to the copy
            /// leaves src's lists unchanged; the string fields refer to the same immutable strings.
            /// </summary>
            public AminoAcid(AminoAcid src)
            {
                this.name = src.name;
                this.longSymbol = src.longSymbol;
                this.shortSymbol = src.shortSymbol;
                this.formula = src.formula;
                this.rFormula = src.rFormula;
                this.rMonoMW = src.rMonoMW;
                this.averageMW = src.averageMW;
                this.hydrophobicity = src.hydrophobicity;
                this.esiEfficiency = src.esiEfficiency;
                this.aveCTermMass = src.aveCTermMass;
                this.aveNTermMass = src.aveNTermMass;
                this.CTermMass = src.CTermMass;
                this.NTermMass = src.NTermMass;
                this.proteinAveCTermMass = src.aveCTermMass;
                this.proteinAveNTermMass = src.aveNTermMass;
                this.proteinCTermMass = src.CTermMass;
                this.proteinNTermMass = src.NTermMass;
                this.charge = src.charge;
                this.pKr = src.pKr;
                this.pKc = src.pKc;
                this.pKn = src.pKn;
                this.residueVolume = src.residueVolume;
                this.carbonCount = src.carbonCount;
                this.hydrogenCount = src.hydrogenCount;
                this.nitrogenCount = src.nitrogenCount;
                this.oxygenCount = src.oxygenCount;
                this.sulferCount = src.sulferCount;
                // Passing the source list to the List constructor copies its ids into a new list
                // instead of sharing src's list object.
                this.nTermModification = new List<Int32>(src.nTermModification);
                this.cTermModification = new List<Int32>(src.cTermModification);
                this.modification = new List<Int32>(src.modification);
            }

        }
    }
}
