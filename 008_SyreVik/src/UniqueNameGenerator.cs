/*
 * Returns startingName if no existing name equals it, using case-sensitive comparison. Otherwise
 * it returns the first free name of the form 'base (n)', counting up from the starting name's own
 * suffix or from 2.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SyreVik
{
    public class UniqueNameGenerator
    {
        public string UniqueName(IEnumerable<string> existingNames, string startingName)
        {
            var existingNameSet = new HashSet<string>(existingNames);
            // The regex splits off a trailing ' (n)'. For example, 'Run (3)' gives base 'Run' and
            // starts at 3, while 'Run' starts at 2, so with 'Run' and 'Run (2)' taken the result
            // is 'Run (3)'. A suffix too large for int throws OverflowException.
            var match = regex.Match(startingName);
            var nameWithoutNumberSuffix = match.Groups[1].Value;
            var startingNumberSuffix = match.Groups[2].Success ? int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) : 2;
            var nameToTry = startingName;
            var numberSuffix = startingNumberSuffix;
            while (existingNameSet.Contains(nameToTry))
            {
                nameToTry = string.Format("{0} ({1})", nameWithoutNumberSuffix, numberSuffix);
                ++numberSuffix;
            }

            return nameToTry;
        }

        private readonly Regex regex = new Regex(@"^(.*?)(?: \((\d+)\))?$", RegexOptions.Compiled);
    }
}
