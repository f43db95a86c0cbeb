/*
 * Models a named digest reagent with a list of cleaving rules, built either from rule objects or
 * from an encoded rule string parsed by CleavingRules.FromString. A read-only reagent rejects
 * changes to its name or rules with InvalidOperationException. Equivalence compares names and the
 * rules re-encoded with CleavingRules.ToString.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyreVik
{
    public class DigestReagent
    {
        private readonly bool readOnly;
        private string name;
        private IEnumerable<CleavingRule> cleavingRules;

        public DigestReagent(string name, IEnumerable<CleavingRule> cleavingRules, bool readOnly)
        {
            Name = name;
            CleavingRules = cleavingRules.ToList();
            // This field is assigned only after the property setters have run. Until then
            // IsReadOnly is still false, so the setters don't throw while a read-only reagent is
            // being built.
            this.readOnly = readOnly;
        }

        public DigestReagent(string name, string encodedRules, bool readOnly)
            : this(name, SyreVik.CleavingRules.FromString(encodedRules), readOnly)
        {
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (IsReadOnly)
                {
                    throw new System.InvalidOperationException("Can't change the name of a read-only digest reagent.");
                }

                name = value;
            }
        }

        public IEnumerable<CleavingRule> CleavingRules
        {
            get
            {
                return cleavingRules;
            }

            set
            {
                if (IsReadOnly)
                {
                    throw new System.InvalidOperationException();
                }

                cleavingRules = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return readOnly;
            }
        }

        public bool IsEquivalentTo(DigestReagent other)
        {
            // Rules count as equal when their encoded strings match, so the comparison depends on
            // CleavingRules.ToString producing the same text for the same rules.
            return Name == other.Name && SyreVik.CleavingRules.ToString(CleavingRules) == SyreVik.CleavingRules.ToString(other.CleavingRules);
        }
    }
}
