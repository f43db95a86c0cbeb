/*
 * Declares an empty internal class with no members.
 */
namespace SyreVik
{
    internal class FileSystem
    {
    }
}
