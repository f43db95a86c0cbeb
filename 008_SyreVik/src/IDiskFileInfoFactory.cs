/*
 * Turns a path string into an IFileInfo, keeping file access behind an interface.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IDiskFileInfoFactory
    {
        IFileInfo GetFileInfo(string path);
    }
}
