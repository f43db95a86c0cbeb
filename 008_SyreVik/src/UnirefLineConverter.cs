/*
 * Reorders a UniRef header: ">UniRef90_P12345 Cluster X RepID=ENTRY_1" becomes ">gnl|db|P12345
 * ENTRY_1 Cluster X".
 */
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace SyreVik
{
    public class UnirefLineConverter : FastaLineConverter
    {
        protected override string DoLineConversion(string line)
        {
            return Regex.Replace(line, @">UniRef[^_]*_(?<accession>[^\s]*)\s(?<description>.*)\sRepID=(?<entry>.*)", @">gnl|db|${accession} ${entry} ${description}");
        }
    }
}
