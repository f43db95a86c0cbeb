/*
 * Validates cleaving-rule text, supplying an error message when CleavingRules.IsValidString
 * rejects it and string.Empty otherwise.
 */
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public class CleavingRulesViewModel : ValidatedStringViewModel
    {
        public CleavingRulesViewModel()
        {
            AddValidationRule(text => CleavingRules.IsValidString(text) ? string.Empty : "Please enter valid cleaving rules.");
        }
    }
}
