using System.Collections.Generic;
using System.Linq;

namespace SyreVik
{
    /// <summary>
    /// A cleave at one residue and terminus; each excluded residue stands at the opposite terminus
    /// of the cleave, e.g. trypsin's K at the C-terminus is not cleaved before a P at the N-terminus.
    /// </summary>
    public class CleavingRule
    {
        public CleavingRule(char cleavesAt, PeptideTerminus terminus, string exclusions)
        {
            CleavesAt = new TerminalAminoAcid(cleavesAt, terminus);
            Exclusions = (exclusions ?? string.Empty)
                .Select(aminoAcid => new TerminalAminoAcid(aminoAcid, PeptideTerminus.Opposite(terminus)))
                .ToList();
        }

        public TerminalAminoAcid CleavesAt { get; }

        public IEnumerable<TerminalAminoAcid> Exclusions { get; }
    }
}
