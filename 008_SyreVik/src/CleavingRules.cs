/*
 * Converts digest reagent rules between a compact text form and CleavingRule objects, and checks
 * whether such text parses. FromString matches the trimmed text with RulesRegEx, rejects it unless
 * the matches cover every character, then lazily yields one rule per match. ToString writes rules
 * back through AppendTerminalEncoding with the same marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SyreVik
{
    public class CleavingRules
    {
        public static bool IsValidString(string encodedRules)
        {
            try
            {
                // FromString is an iterator, so its ArgumentException only surfaces during
                // enumeration; ToList forces the whole parse. Null or blank text yields nothing
                // and so counts as valid.
                FromString(encodedRules).ToList();
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public static IEnumerable<CleavingRule> FromString(string encodedRules)
        {
            if (string.IsNullOrWhiteSpace(encodedRules))
            {
                yield break;
            }
            string trimmedRules = encodedRules.Trim();
            IList<Match> ruleMatches = RulesRegEx.Matches(trimmedRules).Cast<Match>().ToList();

            // Matches never overlap, so a total equal to the text length means every character
            // belongs to a rule; in "/K-\P x" the stray " x" leaves the sum at 5 of 7.
            int totalRuleLength = ruleMatches.Sum(match => match.Length);
            if (totalRuleLength != trimmedRules.Length)
            {
                throw new ArgumentException("String is not a valid digest reagent", "encodedRules");
            }

            foreach (Match ruleMatch in ruleMatches)
            {
                bool isNTerm = ruleMatch.Groups["NTermCleavePoint"].Success;
                PeptideTerminus terminus = isNTerm ? PeptideTerminus.NTerm : PeptideTerminus.CTerm;

                // Each cleave point group captures exactly one letter, so Single cannot throw
                // here.
                char cleavesAt = ruleMatch.Groups[isNTerm ? "NTermCleavePoint" : "CTermCleavePoint"].Value.Single();

                // A C-terminal cleave point keeps its exclusions in NTermExclusions (each "-\X"),
                // an N-terminal one in CTermExclusions (each "\X"); ExclusionsRegex takes both
                // because its '-' is optional, so "/K-\P" gives K with exclusions "P".
                string exclusions = ruleMatch.Groups[isNTerm ? "CTermExclusions" : "NTermExclusions"].Value;

                IEnumerable<Match> exclusionMatches = ExclusionsRegex.Matches(exclusions).Cast<Match>();
                var exclusionBuilder = new StringBuilder();
                foreach (Match exMatch in exclusionMatches)
                {
                    exclusionBuilder.Append(exMatch.Groups["Exclusion"].Value);
                }

                yield return new CleavingRule(cleavesAt, terminus, exclusionBuilder.ToString());

            }
        }


        public static string ToString(IEnumerable<CleavingRule> rules)
        {
            if (rules == null)
            {
                throw new ArgumentNullException("rules");
            }

            var sb = new StringBuilder();
            foreach (CleavingRule rule in rules)
            {
                AppendTerminalEncoding(sb, rule.CleavesAt, RulePart.CleavePoint);

                foreach (TerminalAminoAcid exclusion in rule.Exclusions)
                {
                    AppendTerminalEncoding(sb, exclusion, RulePart.Exclusion);
                }
            }
            return sb.ToString();
        }

        private static void AppendTerminalEncoding(StringBuilder encoding, TerminalAminoAcid terminalAminoAcid, RulePart part)
        {
            if (terminalAminoAcid.Terminus == PeptideTerminus.NTerm)
            {
                encoding.Append('-');
            }
            // A C-terminal cleave point K writes "/K"; an N-terminal exclusion P writes "-\P".
            encoding.Append(part == RulePart.CleavePoint ? '/' : '\\');
            encoding.Append(terminalAminoAcid.AminoAcid);
        }

        private enum RulePart
        {
            CleavePoint,
            Exclusion
        }

        private static readonly Regex RulesRegEx = new Regex(@"(?:\/(?<CTermCleavePoint>[ACDEFGHIKLMNPQRSTVWY])(?<NTermExclusions>(?:\-\\[ACDEFGHIKLMNPQRSTVWY])*))|(?:\-\/(?<NTermCleavePoint>[ACDEFGHIKLMNPQRSTVWY])(?<CTermExclusions>(?:\\[ACDEFGHIKLMNPQRSTVWY])*))");
        private static readonly Regex ExclusionsRegex = new Regex(@"\-?\\(?<Exclusion>[ACDEFGHIKLMNPQRSTVWY])");
    }
}
