/*
 * Replaces the first two |-delimited fields of a Uniprot header, so ">sp|P12345|NAME desc" becomes
 * ">gnl|db|P12345 NAME desc".
 */
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace SyreVik
{
    public class UniprotLineConverter : FastaLineConverter
    {
        protected override string DoLineConversion(string line)
        {
            return Regex.Replace(line, @">[^|]*\|(?<accession>[^|]*)\|", @">gnl|db|${accession} ");
        }
    }
}
