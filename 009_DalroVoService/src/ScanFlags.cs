/*
 * Tests scan flag bits. Saturation is the bit of value 2, so flags 3 or 6 give true and 5 gives
 * false.
 */
namespace DalroVoService
{
    public static class ScanFlags
    {
        public static bool IsSaturated(int flags)
        {
            return ((flags & 2) != 0);
        }
    }
}
