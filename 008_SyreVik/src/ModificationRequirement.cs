/*
 * Marks a modification Fixed, Variable or None; an unassigned value defaults to Fixed.
 */
namespace SyreVik
{
    public enum ModificationRequirement
    {
        Fixed,
        Variable,
        None
    }
}
