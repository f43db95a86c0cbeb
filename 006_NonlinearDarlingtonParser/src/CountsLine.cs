using System.Collections.Generic;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// The counts line of a molfile: atoms in columns 1-3 and bonds in columns 4-6.
    /// </summary>
    public class CountsLine
    {
        public CountsLine(List<Warning> warnings, string line, int lineNo)
        {
            var reader = new FixedLengthLineReader(line);
            reader.CheckLength(warnings, "Counts line", 6, 39, lineNo);
            AtomCount = reader.ReadInt(3, "the number of atoms");
            BondCount = reader.ReadInt(3, "the number of bonds");
        }

        public int AtomCount { get; private set; }

        public int BondCount { get; private set; }
    }
}
