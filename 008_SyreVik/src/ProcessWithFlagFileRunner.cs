/*
 * Decorates another process runner so that a flag file in the processing folder marks a successful
 * run. The flag is removed before the run and recreated only when the inner runner reports
 * success, and a null flag name disables both steps.
 */
using System;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class ProcessWithFlagFileRunner : IProcessRunner
    {
        private readonly IProcessRunner processRunner;
        private readonly IDirectoryInfo processingFolder;
        private readonly string flagFilename;

        public ProcessWithFlagFileRunner(IProcessRunner processRunner, IDirectoryInfo processingFolder, string flagFilename)
        {
            this.processRunner = processRunner;
            this.processingFolder = processingFolder;
            this.flagFilename = flagFilename;
        }

        public bool RunProcess(string arguments, IFileInfo executable, IDirectoryInfo workingDirectory, Func<int, string> formatErrorMessage = null)
        {
            // Delete any pre-existing finished processing flag file.
            if (flagFilename != null && processingFolder.CreateChildFileInfo(flagFilename).Exists)
            {
                processingFolder.CreateChildFileInfo(flagFilename).Delete();
            }

            bool successful = processRunner.RunProcess(arguments, executable, workingDirectory, formatErrorMessage);

            // If successful, then create a flag file.
            if (successful && flagFilename != null)
            {
                // Create returns an open stream; closing it at once leaves an empty file and
                // releases the handle.
                processingFolder.CreateChildFileInfo(flagFilename).Create().Close();
            }

            return successful;
        }

        public void SetProcessMonitor(Action<IProcessFacade> monitorFn, TimeSpan monitorFrequency)
        {
            processRunner.SetProcessMonitor(monitorFn, monitorFrequency);
        }
    }
}
