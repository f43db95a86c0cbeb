/*
 * Acts as a fixed set of named FASTA parsing rules. There are eight static instances, each
 * identified by a description string, exposed as properties and through All, and Lookup maps a
 * description back to its instance. Neither Equals nor == is overridden, so rules compare by
 * reference, and code testing a rule must use these shared instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyreVik
{
    public class FastaParsingRules
    {
        private readonly string description;

        /// <summary>
        /// The constructor is public, and IonAccountingCompatibleDatabase makes its own instance;
        /// such instances are not in All and never equal any of the static rules.
        /// </summary>
        public FastaParsingRules(string description)
        {
            this.description = description;
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public static FastaParsingRules StandardSpaced
        {
            get
            {
                return standardSpaced;
            }
        }

        public static FastaParsingRules NcbiGeneral
        {
            get
            {
                return ncbiGeneral;
            }
        }

        public static FastaParsingRules Uniprot
        {
            get
            {
                return uniprot;
            }
        }

        public static FastaParsingRules LongDescription
        {
            get
            {
                return longDescription;
            }
        }

        public static FastaParsingRules UniRef
        {
            get
            {
                return uniref;
            }
        }

        public static FastaParsingRules NcbiExpasyStandard
        {
            get
            {
                return ncbiExpasyStandard;
            }
        }

        public static FastaParsingRules IPI
        {
            get
            {
                return ipi;
            }
        }

        public static FastaParsingRules Ensembl
        {
            get
            {
                return ensembl;
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so these eight must stay above the array that
        /// lists them, or it would hold nulls.
        /// </summary>
        private static readonly FastaParsingRules standardSpaced = new FastaParsingRules("STANDARD_SPACED");
        private static readonly FastaParsingRules ncbiGeneral = new FastaParsingRules("NCBI_GENERAL");
        private static readonly FastaParsingRules uniprot = new FastaParsingRules("UNIPROT");
        private static readonly FastaParsingRules longDescription = new FastaParsingRules("LONG_DESCRIPTION");
        private static readonly FastaParsingRules uniref = new FastaParsingRules("UNIREF");
        private static readonly FastaParsingRules ncbiExpasyStandard = new FastaParsingRules("NCBI_EXPASY_STANDARD");
        private static readonly FastaParsingRules ipi = new FastaParsingRules("IPI");
        private static readonly FastaParsingRules ensembl = new FastaParsingRules("ENSEMBL");
        /// <summary>
        /// This order is the order that All enumerates and that Lookup searches.
        /// </summary>
        private static readonly IEnumerable<FastaParsingRules> all = new[]
        {
            standardSpaced, ncbiGeneral, uniprot, longDescription, uniref, ncbiExpasyStandard, ipi, ensembl
        };

        public static IEnumerable<FastaParsingRules> All
        {
            get
            {
                return all;
            }
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, and an unknown or null description gives null:
        /// Lookup("UNIREF") returns UniRef, while Lookup("uniref") returns null.
        /// </summary>
        public static FastaParsingRules Lookup(string description)
        {
            return all.FirstOrDefault(p => p.Description == description);
        }
    }
}
