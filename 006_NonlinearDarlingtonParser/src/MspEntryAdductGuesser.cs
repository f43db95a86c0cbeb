/*
 * Guesses an MSP entry's adduct by searching its fields in a fixed order: synon, precursor_type,
 * precursor type, name and comments. Within each field it takes the first value that
 * AdductNameParser recognises. The first field with a match wins, and its value goes to
 * ExtractAdductName; with no match the result is an empty string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nonlinear.Darlington.Parser
{
    public static class MspEntryAdductGuesser
    {
        private static readonly IEnumerable<string> fieldsThatMightContainAdductName = new[] {"synon", "precursor_type", "precursor type", "name", "comments"};
        private static readonly AdductNameParser adductNameParser = new AdductNameParser();

        public static string GuessAdduct(this MspEntry supplement)
        {
            var containsAdductName = fieldsThatMightContainAdductName.Select(x => supplement.GetField(x).FirstOrDefault(ContainsAdductName)).FirstOrDefault(x => x != null);
            return containsAdductName != null ? ExtractAdductName(containsAdductName) : string.Empty;
        }

        private static bool ContainsAdductName(string input)
        {
            return adductNameParser.ContainsAdductName(input);
        }

        private static string ExtractAdductName(string input)
        {
            return adductNameParser.ExtractAdductName(input);
        }
    }
}
