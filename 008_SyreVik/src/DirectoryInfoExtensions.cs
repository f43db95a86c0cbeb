/*
 * Returns a directory's name with its extension removed through Path.GetFileNameWithoutExtension,
 * so "run.d" becomes "run".
 */
using System.IO;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public static class DirectoryInfoExtensions
    {
        public static string NameWithoutExtension(this IDirectoryInfo directory)
        {
            return Path.GetFileNameWithoutExtension(directory.Name);
        }
    }
}
