/*
 * Two FASTA databases count as equivalent when their name and file name match and both hold the
 * very same parsing-rules object.
 */
using System.Windows;

namespace SyreVik
{
    public static class IFastaDatabaseExtensions
    {
        public static bool IsEquivalentTo(this IFastaDatabase self, IFastaDatabase other)
        {
            return self.Name == other.Name && (object)self.ParsingRules == (object)other.ParsingRules && self.Filename == other.Filename;
        }
    }
}
