/*
 * Runs Apex3D on a raw folder into a working directory, returning success.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IApex3DRunner
    {
        bool Run(
            ProcessingParameters parameters,
            IDirectoryInfo rawFolder,
            IDirectoryInfo workingDirectory,
            PlgsCompatibilityMode plgsCompatibilityMode);
    }
}
