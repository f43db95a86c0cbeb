using System.Text.RegularExpressions;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Finds an adduct written in bracket notation, such as "[M+H]+", "[2M+Na]+", "[M-H2O+H]+" or
    /// "[M+2H]2+", within a text.
    /// </summary>
    public class AdductNameParser
    {
        private static readonly Regex adductName = new Regex(@"\[\d*M(?:[+-]\d*[A-Za-z][A-Za-z0-9]*)*\]\d*[+-]+");

        public bool ContainsAdductName(string input)
        {
            return input != null && adductName.IsMatch(input);
        }

        public string ExtractAdductName(string input)
        {
            var match = adductName.Match(input);
            return match.Success ? match.Value : string.Empty;
        }
    }
}
