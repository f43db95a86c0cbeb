/*
 * Holds the four values that describe a FASTA database: its display name, parsing rules, file path
 * and whether it is built in. They are fixed at construction and exposed read-only.
 */
namespace SyreVik
{
    public class FastaDatabase : IFastaDatabase
    {
        private readonly bool isBuiltin;
        private readonly string name;
        private readonly FastaParsingRules parsingRules;
        private readonly string filename;

        /// <summary>
        /// No argument is checked, so null values are stored and returned as given.
        /// </summary>
        public FastaDatabase(string name, FastaParsingRules parsingRules, string filename, bool isBuiltin)
        {
            this.name = name;
            this.parsingRules = parsingRules;
            this.filename = filename;
            this.isBuiltin = isBuiltin;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public FastaParsingRules ParsingRules
        {
            get
            {
                return parsingRules;
            }
        }

        public string Filename
        {
            get
            {
                return filename;
            }
        }

        public bool IsBuiltin
        {
            get
            {
                return isBuiltin;
            }
        }
    }
}
