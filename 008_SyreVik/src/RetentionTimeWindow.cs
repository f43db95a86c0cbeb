/*
 * Holds a start and an end value as two public mutable fields.
 */
namespace SyreVik
{
    public class RetentionTimeWindow
    {
        public double Start;
        public double End;
    }
}
