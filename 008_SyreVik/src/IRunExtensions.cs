/*
 * Reports whether a run's source folder holds drift-time files by wrapping the folder in a
 * RawFolder and asking it.
 */
using Nonlinear.Lcms.Search;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public static class IRunExtensions
    {
        public static bool HasDriftTimeData(this IRun run)
        {
            var rawFolder = new RawFolder(run.Source.FullName);
            return rawFolder.ContainsDriftTimeFiles();
        }
    }
}
