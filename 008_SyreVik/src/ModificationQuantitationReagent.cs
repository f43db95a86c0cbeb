/*
 * Quantitation reagent kind for a modification; an unassigned value defaults to No.
 */
namespace SyreVik
{
    public enum ModificationQuantitationReagent
    {
        No,
        Isobaric,
        Isotopic
    }
}
