/*
 * Represents the two peptide ends as two shared instances with private construction, so termini
 * can be compared by reference.
 */
using System.Diagnostics;

namespace SyreVik
{
    [DebuggerDisplay("{Description}")]
    public class PeptideTerminus {
        private static readonly PeptideTerminus cTerm = new PeptideTerminus("C-TERM");
        private static readonly PeptideTerminus nTerm = new PeptideTerminus("N-TERM");
        private readonly string description;

        private PeptideTerminus(string description)
        {
            this.description = description;
        }

        public string Description
        {
            get { return description; }
        }

        public static PeptideTerminus CTerm
        {
            get { return cTerm; }
        }
        
        public static PeptideTerminus NTerm
        {
            get { return nTerm; }
        }

        public static PeptideTerminus Opposite(PeptideTerminus terminus)
        {
            // Reference comparison: CTerm gives NTerm, and anything else, including NTerm or null,
            // gives CTerm.
            return terminus == CTerm ? NTerm : CTerm;
        }
    }
}
