/*
 * Runs Peptide3D on Apex3D output; SetProcessMonitor registers a callback with a TimeSpan
 * frequency.
 */
using System;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IPeptide3DRunner
    {
        void SetProcessMonitor(Action<IProcessFacade> monitorFn, TimeSpan monitorFrequency);
        bool Run(IDirectoryInfo rawFolder, IFileInfo apexOutput, IDirectoryInfo workingDirectory);
    }
}
