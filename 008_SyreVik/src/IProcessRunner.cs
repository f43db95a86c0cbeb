/*
 * Runs an executable with arguments in a working directory and returns success. The optional
 * message formatter, null by default, maps an int to text.
 */
using System;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IProcessRunner
    {
        bool RunProcess(
            string arguments,
            IFileInfo executable,
            IDirectoryInfo workingDirectory,
            Func<int, string> formatErrorMessage = null);

        void SetProcessMonitor(Action<IProcessFacade> monitorFn, TimeSpan monitorFrequency);
    }
}
