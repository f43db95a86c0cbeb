/*
 * Pairs an amino acid letter with the peptide terminus it sits at; both are fixed at construction.
 */
using System.Diagnostics;

namespace SyreVik
{
    [DebuggerDisplay("{AminoAcid}, {Terminus}")]
    public class TerminalAminoAcid
    {
        private readonly char aminoAcid;
        private readonly PeptideTerminus terminus;

        public TerminalAminoAcid(char aminoAcid, PeptideTerminus terminus)
        {
            this.aminoAcid = aminoAcid;
            this.terminus = terminus;
        }

        public PeptideTerminus Terminus { get { return terminus; } }

        public char AminoAcid { get { return aminoAcid; } }
    }
}
