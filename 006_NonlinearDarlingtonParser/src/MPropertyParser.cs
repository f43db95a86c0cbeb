/*
 * Parses the property lines of a V2000 molfile that start with "M  ". It reads fixed-width fields
 * through a FixedLengthLineReader and writes the results either onto the shared atom list or into
 * Sgroup objects kept in Sgroups. Parse reads the three-character property code after the prefix
 * and passes the reader, now positioned after that code, to one handler; codes other than CHG,
 * RAD, ISO, STY, SAL, SDI and SMT are ignored. Counted lines go through ReadCount, which checks
 * the line length against the count before any entry is read. The first CHG or RAD line and the
 * first ISO line each reset the matching atom values, and this happens once per parser instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Parser for line(s) that begin with "M  "
    /// </summary>
    public class MPropertyParser
    {
        /// <summary>
        /// Sgroups keyed by the number read from the line. Whichever STY, SAL, SDI or SMT line
        /// mentions a number first creates the entry, so these lines may come in any order and
        /// later lines add to the same object.
        /// </summary>
        public IDictionary<int, Sgroup> Sgroups { get; private set; }
        /// <summary>
        /// Atoms of the molecule, addressed 1-based by the atom numbers in CHG, RAD and ISO lines;
        /// its Count is also passed to SAL reads as the number of atoms.
        /// </summary>
        private readonly IList<MolfileAtom> atoms;
        public MPropertyParser(IList<MolfileAtom> atoms)
        {
            this.atoms = atoms;
            Sgroups = new Dictionary<int, Sgroup>();
        }

        /// <summary>
        /// Set by the first CHG or RAD line. The two properties share this flag, so with a RAD line
        /// followed by a CHG line the reset happens only once, before the RAD values are written.
        /// </summary>
        private Boolean chargeEncountered;
        /// <summary>
        /// Set by the first ISO line so that mass differences from the atom block are cleared only
        /// once.
        /// </summary>
        private Boolean isotopeEncountered;

        /// <summary>
        /// Parse an M-line. 
        /// </summary>
        /// <param name="warnings"></param>
        /// <param name="line">Line to parse.</param>
        /// <param name="lineNo">Line number of line that is being parsed.</param>
        public void Parse(List<Warning> warnings, String line, int lineNo)
        {
            var reader = new FixedLengthLineReader(line);
            reader.CheckLength(warnings, "Atom property", 6, 0, lineNo);
            reader.ReadString(3);   // skip the first 3 chars

            string propType = reader.ReadString(3);
            // Each case returns after its handler; an unknown code matches no case and the line is
            // dropped without a warning.
            switch (propType)
            {
                case "CHG":
                    Charge(warnings, reader, lineNo);
                    return;
                case "RAD":
                    Radical(warnings, reader, lineNo);
                    return;
                case "ISO":
                    Isotope(warnings, reader, lineNo);
                    return;
                case "STY":
                    SgroupType(warnings, reader, lineNo);
                    return;
                case "SAL":
                    // SAL entries take 4 characters each; that width is used only for the length
                    // reported on error.
                    SgroupRepeater(reader, (s, c) => s.ReadAtoms(reader, c, lineNo, atoms.Count), 4);
                    return;
                case "SDI":
                    // SDI entries take 10 characters each, again only for the reported length.
                    SgroupRepeater(reader, (s, c) => s.ReadLine(reader, c), 10);
                    return;
                case "SMT":
                    SgroupSubscript(reader);
                    return;
            }
        }
        /// <summary>
        /// Reads the 3-character entry count and checks the line against it: the expected length is
        /// the current position plus 3 plus count times repeatLength. For "M  CHG  2   1  -1   3
        /// 1" the count starts at 6, so the expected length is 9 + 2*8 = 25. A shorter line throws
        /// FileFormatException, while a longer one only adds a warning whose offset is the expected
        /// length and whose extent is the surplus. A count of zero expects exactly 9 characters.
        /// </summary>
        private static int ReadCount(ICollection<Warning> warnings, FixedLengthLineReader reader, string textualName, int lineNo, int repeatLength)
        {
            var expectedLength = reader.Position + 3;
            if (reader.Input.Length < expectedLength)
            {
                throw new FileFormatException(String.Format(CultureInfo.CurrentCulture, Resources.LineTooShort, 
                    Resources.AtomPropertyLine, expectedLength, reader.Input.Length));
            }
            var count = reader.ReadInt(3, textualName, 0);
            expectedLength += count*repeatLength;
            if (reader.Input.Length < expectedLength)
            {
                throw new FileFormatException(String.Format(CultureInfo.CurrentCulture, Resources.LineTooShort, 
                    Resources.AtomPropertyLine, expectedLength, reader.Input.Length));
            }
            if (reader.Input.Length != expectedLength)
            {
                warnings.Add(new Warning(lineNo, expectedLength, reader.Input.Length-expectedLength, String.Format(CultureInfo.CurrentCulture, 
                    Resources.LineLengthUnexpected, Resources.AtomPropertyLine, expectedLength, reader.Input.Length)));
            }
            return count;
        }

        /// <summary>
        /// Parse a STY line. The format of the line is defined in section A.1.21.8 of V2000 specification.
        /// </summary>
        /// <param name="warnings"></param>
        /// <param name="reader">The reader.</param>
        private void SgroupType(ICollection<Warning> warnings, FixedLengthLineReader reader, int lineNo)
        {
            var count = ReadCount(warnings, reader, Resources.EntryCount, lineNo, 8);
            for (var i = 0; i < count; i++)
            {
                // The 8-character entry width given to ReadCount covers this 4-character number
                // plus whatever ReadType consumes.
                var sgroupNumber = reader.ReadInt(4, Resources.SgroupNumber, 0);
                if (!Sgroups.ContainsKey(sgroupNumber)) Sgroups.Add(sgroupNumber, new Sgroup());
                Sgroups[sgroupNumber].ReadType(reader);
            }
        }

        /// <summary>
        /// Parse a line in which an attribute could repeat. I.e. SAL and SDI lines.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="action">Action which indicates what should be done when the attribute repeats.</param>
        /// <param name="repeatLength">Length of the portion that will repeat. This is used for error reporting.</param>
        private void SgroupRepeater(FixedLengthLineReader reader, Action<Sgroup, int> action, int repeatLength)
        {
            var repeatCount = 0;
            // An ArgumentException from any read here or from the action is reported as a
            // too-short line. The expected length is 13 (a 6-character prefix, a 4-character
            // Sgroup number and a 3-character count) plus repeatCount*repeatLength, so a SAL line
            // listing 3 atoms should have 13 + 3*4 = 25 characters. If the failure comes before
            // the count is read, repeatCount is still 0 and 13 is reported.
            try
            {
                var sId = reader.ReadInt(4, Resources.SgroupNumber, 0);
                if (!Sgroups.ContainsKey(sId)) Sgroups.Add(sId, new Sgroup());
                repeatCount = reader.ReadInt(3, Resources.EntryCount, 0);
                action(Sgroups[sId], repeatCount);
            }
            catch (ArgumentException)
            {
                var expectedLength = 13 + repeatCount*repeatLength;
                throw new FileFormatException(String.Format(CultureInfo.CurrentCulture, Resources.LineTooShort, Resources.SgroupPropertyLine, 
                    expectedLength, reader.Input.Length));
            }
        }

        /// <summary>
        /// Read SMT line.
        /// </summary>
        /// <param name="reader">The reader.</param>
        private void SgroupSubscript(FixedLengthLineReader reader)
        {
            // The length is checked up front because no count follows the Sgroup number on this
            // line, so ReadCount does not apply.
            if (reader.Input.Length < 11)
                throw new FileFormatException(String.Format(CultureInfo.CurrentCulture, Resources.LineTooShort, Resources.SgroupPropertyLine, 11, 
                    reader.Input.Length));

            var sId = reader.ReadInt(4, Resources.SgroupNumber, 0);
            if (!Sgroups.ContainsKey(sId)) Sgroups.Add(sId, new Sgroup());
            Sgroups[sId].ReadSubscript(reader);
        }
   
        /// <summary>
        /// Write all atomic charges to 0 if charge was not encountered previously. 
        /// </summary>
        private void EncounterChargeOrRadical()
        {
            // Atom block values are discarded once, so only charges and radicals listed on M lines
            // remain; an atom named on no CHG or RAD line ends with 0 for both.
            if (!chargeEncountered)
            {
                foreach (var atom in atoms)
                    atom.Charge = atom.Radical = 0;
                chargeEncountered = true;
            }
        }

        /// <summary>
        /// Reads a 4-character, 1-based atom number and returns the matching atom. Values outside
        /// 1..atoms.Count throw a CompoundException that points back at the 4 characters just read;
        /// with no atoms, every number is out of range.
        /// </summary>
        private MolfileAtom ReadAtomIndex(FixedLengthLineReader reader)
        {
            var atomNumber = reader.ReadInt(4, Resources.AtomNumber, 0);
            if (atomNumber < 1 || atomNumber > atoms.Count)
            {
                throw new CompoundException(String.Format(CultureInfo.CurrentCulture, Resources.OutOfRangeMessage, 
                    Resources.AtomNumber, 1, atoms.Count, atomNumber), reader.Position - 4, 4);
            }
            return atoms[atomNumber - 1];
        }
        private void Charge(ICollection<Warning> warnings, FixedLengthLineReader reader, int lineNo)
        {
            // Runs before the count is read, so the reset also happens when the line then fails
            // its length check.
            EncounterChargeOrRadical();
            var count = ReadCount(warnings, reader, "the number of charge entries on this line", lineNo, 8);
            for (var i = 0; i < count; i++)
            {
                var atom = ReadAtomIndex(reader);
                atom.Charge = reader.ReadInt(4, "the charge key (see FAQ)", 0);
            }
        }

        private void Radical(ICollection<Warning> warnings, FixedLengthLineReader reader, int lineNo)
        {
            EncounterChargeOrRadical();
            var count = ReadCount(warnings, reader, Resources.EntryCount, lineNo, 8);
            for (var i = 0; i < count; i++)
            {
                var atom = ReadAtomIndex(reader);
                atom.Radical = reader.ReadInt(4, "the radical key (see spec)", 0);
            }
        }

        private void Isotope(ICollection<Warning> warnings, FixedLengthLineReader reader, int lineNo)
        {
            if (!isotopeEncountered)
            {
                foreach (var atom in atoms)
                    atom.MassDifference = 0;
                isotopeEncountered = true;
            }
            var count = ReadCount(warnings, reader, Resources.EntryCount, lineNo, 8);
            for (var i = 0; i < count; i++)
            {
                var atom = ReadAtomIndex(reader);
                atom.MassDifference = reader.ReadInt(4, "the mass difference", 0);
                // The value read is an absolute mass number, and subtracting AtomicMassNumber
                // stores a difference: 13 on an atom whose element has AtomicMassNumber 12 is
                // stored as 1.
                var element = Element.FromSymbol(atom.Atom);
                // If not a valid element then mass number will become the relative atomic mass
                if (element != null) atom.MassDifference -= element.AtomicMassNumber;
            }
        }
    }
}
