/*
 * Applies an atom alias from a molfile. After a length check, the property line's first three
 * characters are skipped and the next three give the atom number. The whole next line, read
 * through the caching reader so that it joins the record's cache, becomes that atom's Alias.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Reads an "A  aaa" property line and the alias text on the line after it.
    /// </summary>
    public class AtomAliasReader
    {
        private readonly IList<MolfileAtom> atoms;

        public AtomAliasReader(IList<MolfileAtom> atoms)
        {
            this.atoms = atoms;
        }

        public void Parse(string line, CachingStreamReader streamReader)
        {
            var reader = new FixedLengthLineReader(line);
            reader.CheckLength(null, "Atom alias", 6, 0, streamReader.Line);
            reader.ReadString(3);
            var atomNumber = reader.ReadInt(3, Resources.AtomNumber);
            // Atom numbers are 1-based. With 5 atoms, 0 or 6 throws a CompoundException at column
            // 3 with length 3, tagged with the current line, while 5 sets atoms[4].
            if (atomNumber < 1 || atomNumber > atoms.Count)
            {
                throw new CompoundException(string.Format(CultureInfo.CurrentCulture, Resources.OutOfRangeMessage,
                    Resources.AtomNumber, 1, atoms.Count, atomNumber), 3, 3) { Line = streamReader.Line };
            }
            atoms[atomNumber - 1].Alias = streamReader.ReadLine();
        }
    }
}
