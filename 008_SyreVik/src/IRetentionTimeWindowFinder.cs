/*
 * Finds a retention time window of the requested size in minutes.
 */
namespace SyreVik
{
    public interface IRetentionTimeWindowFinder
    {
        RetentionTimeWindow FindWindow(double windowSizeInMinutes);
    }
}
