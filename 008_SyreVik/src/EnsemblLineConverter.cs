/*
 * Rewrites an Ensembl header such as ">ENSP0001 desc" into ">gnl|db|ENSP0001 ENSP0001 desc",
 * keeping the accession as text too.
 */
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace SyreVik
{
    public class EnsemblLineConverter : FastaLineConverter
    {
        protected override string DoLineConversion(string line)
        {
            return Regex.Replace(line, @">(?<accession>ENS[^\s]*)", @">gnl|db|${accession} ${accession}");
        }
    }
}
