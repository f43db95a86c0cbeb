/*
 * Prints the CV name and accession of each Unimod term named on the command line, and exits with
 * code 1 if any name is not a term.
 */
using System;
using ControlledVocabulary;

namespace CvLookup
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int missing = 0;
            foreach (string name in args)
            {
                Unimod term;
                // Enum.TryParse also accepts numeric strings, which parse to any value at all;
                // IsDefined rejects those that match no named member.
                if (Enum.TryParse(name, out term) && Enum.IsDefined(typeof(Unimod), term))
                {
                    Console.WriteLine("{0} {1}", term.ToCvName(), term.ToAccessionString());
                }
                else
                {
                    Console.WriteLine("{0}: no such term", name);
                    missing++;
                }
            }
            return missing == 0 ? 0 : 1;
        }
    }
}
