/*
 * Wraps one digest reagent for editing. Its name and its rules, encoded as one string, sit in
 * validated text view models. ToModel rebuilds a DigestReagent from their values and the original
 * read-only flag.
 */
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public class DigestReagentViewModel : BindableObject
    {
        public DigestReagentViewModel(DigestReagent reagent)
        {
            Name = new NonEmptyUniqueNameViewModel() { Text = reagent.Name };
            CleavingRules = new CleavingRulesViewModel() { Text = SyreVik.CleavingRules.ToString(reagent.CleavingRules) };
            IsReadOnly = reagent.IsReadOnly;
        }

        public NonEmptyUniqueNameViewModel Name { get; private set; }
        public CleavingRulesViewModel CleavingRules { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsEditable
        {
            get
            {
                return !IsReadOnly;
            }
        }

        public DigestReagent ToModel()
        {
            // Uses the string constructor, so the rules text is parsed again by
            // CleavingRules.FromString.
            return new DigestReagent(Name.Value, CleavingRules.Value, IsReadOnly);
        }
    }
}
