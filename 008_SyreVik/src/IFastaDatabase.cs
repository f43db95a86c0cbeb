/*
 * Describes a FASTA database entry and the rules for parsing its file.
 */
namespace SyreVik
{
    public interface IFastaDatabase
    {
        string Name { get; }
        FastaParsingRules ParsingRules { get; }
        string Filename { get; }
        bool IsBuiltin { get; }
    }
}
