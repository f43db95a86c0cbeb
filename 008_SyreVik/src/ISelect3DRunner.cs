/*
 * Runs Select3D on Apex3D output for one threshold pair.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface ISelect3DRunner
    {
        void Run(ThresholdPair thresholdPair, IFileInfo apex3DOutput, IDirectoryInfo outputFolder);
    }
}
