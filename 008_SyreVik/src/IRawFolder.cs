/*
 * Reads a raw data folder: its name and hash, per-function drift-time files and lock-mass flags,
 * and streams for the header and, when HasExternInf, extern.inf.
 */
using System.IO;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IRawFolder
    {
        bool ContainsDriftTimeFiles();
        string FullName { get; }
        string Hash { get; }
        IFileInfo GetDriftTimeFile(int functionNumber);
        bool FunctionHasDriftTimeData(int functionNumber);
        bool IsLockMassFunciton(int functionNumber);
        Stream OpenHeaderFile();
        bool HasExternInf { get; }
        Stream OpenExternDotInf();
    }
}
