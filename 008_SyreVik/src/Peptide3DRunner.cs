using System;
using System.Globalization;
using System.Text;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class Peptide3DRunner : IPeptide3DRunner
    {
        public Peptide3DRunner(IDirectoryInfo talrelorProcessingFolder, IProcessRunner runner)
        {
            TalrelorProcessingFolder = talrelorProcessingFolder;
            Runner = runner;
        }

        private IDirectoryInfo TalrelorProcessingFolder { get; }

        private IProcessRunner Runner { get; }

        /// <summary>
        /// The executable is expected directly inside the processing folder; its existence is not
        /// checked here.
        /// </summary>
        public IFileInfo Peptide3DExecutable => TalrelorProcessingFolder.CreateChildFileInfo("Peptide3D.exe");

        public static string BuildParamString(IDirectoryInfo rawFolder, IFileInfo apexOutput, IDirectoryInfo workingDirectory)
        {
            StringBuilder sb = new StringBuilder();
            // Parameters for coarseClusterer (which often has more total FWHM than amrtClusterer, hence 14.28% vs. 21.90%,
            // and we are twiddling only mz FWHM here)
            sb.AppendFormat(CultureInfo.CurrentCulture, "-inputFileName \"{0}\" -outputDirName \"{1}\" -WriteBinary 1 -WriteXML 0 -clusMzFwhmFraction \"{2}\" -amrtMzFwhmFraction \"{3}\" -amrtChFWHMFraction \"{4}\" ", apexOutput.FullName, workingDirectory.FullName, 0.1428, 0.2190, 0.25);
            // Only SONAR data adds the -calcDriftSlope 0 option; all other runs leave the option
            // at the tool's own setting.
            if (TypesInfHandling.ContainsSonarData(rawFolder))
            {
                sb.Append(" -calcDriftSlope 0");
            }

            return sb.ToString();
        }

        private static String FormatErrorMessage(int exitCode)
        {
            return string.Format(
                CultureInfo.CurrentCulture,
                Properties.Resources.PeptideErrorMessage,
                exitCode);
        }

        /// <summary>
        /// Runs Peptide3D.exe on the track file supplied by apexOutput, producing output in the folder
        /// designated by workingDirectory.  Note that apexOutput should be the output from the Apex Tracks step
        /// and not from Rawconverter (i.e. Rawconvert files).
        /// </summary>
        /// <param name="rawFolder">The raw folder from which the track file submitted was generated</param>
        /// <param name="apexOutput">The name of the track file to operate on.  It should be an output from the Apex Tracks step.</param>
        /// <param name="workingDirectory">The folder in which to place output, i.e. the peptide folder </param>
        /// <returns>True if successfully ran, false if an error occurred.</returns>
        public bool Run(IDirectoryInfo rawFolder, IFileInfo apexOutput, IDirectoryInfo workingDirectory)
        {
            var paramsString = BuildParamString(rawFolder, apexOutput, workingDirectory);
            // FormatErrorMessage turns a nonzero exit code into the user-facing error message.
            return Runner.RunProcess(paramsString, Peptide3DExecutable, workingDirectory, FormatErrorMessage);
        }

        public void SetProcessMonitor(Action<IProcessFacade> monitorFn, TimeSpan monitorFrequency)
        {
            Runner.SetProcessMonitor(monitorFn, monitorFrequency);
        }
    }
}
