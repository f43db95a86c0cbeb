/*
 * Chooses automatic or manual apex thresholds; an unassigned value defaults to Automatic.
 */
namespace SyreVik
{
    public enum ApexThresholdMode
    {
        Automatic,
        Manual
    }
}
