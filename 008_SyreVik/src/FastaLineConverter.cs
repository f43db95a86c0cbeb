/*
 * Header-rewriting template: ConvertLineToDefline passes only lines starting with '>' to the
 * subclass's DoLineConversion and returns all other lines untouched, so subclasses need not test
 * for headers.
 */
using System;
using JetBrains.Annotations;

namespace SyreVik
{
    public abstract class FastaLineConverter
    {
        protected abstract string DoLineConversion([NotNull] string line);

        public string ConvertLineToDefline([NotNull] string line)
        {
            if (!IsDescriptionLine(line))
            {
                return line;
            }

            return DoLineConversion(line);
        }

        private bool IsDescriptionLine([NotNull] string line)
        {
            // Ordinal comparison keeps the prefix test independent of culture.
            return line.StartsWith(">", StringComparison.Ordinal);
        }
    }
}
