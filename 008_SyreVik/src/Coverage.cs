/*
 * Three-step coverage scale with explicit values 0 to 2; default is None.
 */
namespace SyreVik
{
    public enum Coverage
    {
        None = 0,
        Some = 1,
        All = 2
    }
}
