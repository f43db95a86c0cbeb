/*
 * Reports whether the operating system is 64-bit, through an interface.
 */
namespace SyreVik
{
    public interface IEnvironment
    {
        bool Is64BitOperatingSystem { get; }
    }
}
