/*
 * Builds a command line for an external Apex3D executable and starts it through the injected
 * process runner. Run calls BuildParamString, then hands the argument string, the executable
 * picked by Apex3DExecutable, the working directory and FormatErrorMessage to
 * IProcessRunner.RunProcess, and returns its bool. The string opens with fixed flags and then
 * gains optional flags from the processing parameters, the installed GPU, the feature switch and
 * the compatibility mode. Numbers in the arguments use the invariant culture, while the error
 * message uses the current culture.
 */
using System.Globalization;
using System.Text;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Rothbury.Core;
using SyreVik.Properties;

namespace SyreVik
{
    public class Apex3DRunner : IApex3DRunner
    {
        public Apex3DRunner(IEnvironment environment, IDirectoryInfo talrelorProcessingFolder, IProcessRunner runner, 
            IFeatureSwitches featureSwitches)
        {
            Environment = environment;
            TalrelorProcessingFolder = talrelorProcessingFolder;
            Runner = runner;
            FeatureSwitches = featureSwitches;
        }

        private IEnvironment Environment { get; }
        private IDirectoryInfo TalrelorProcessingFolder { get; }
        private IProcessRunner Runner { get; }
        private IFeatureSwitches FeatureSwitches { get; }

        /// <summary>
        /// Computed again on every read, so the choice follows Environment at the moment of the
        /// call.
        /// </summary>
        public IFileInfo Apex3DExecutable
        {
            get
            {
                // A 64-bit OS selects x64/Apex3D64.exe. Any other OS selects x86/Apex3D.exe. Both
                // live under TalrelorProcessingFolder.
                return Environment.Is64BitOperatingSystem
                ? TalrelorProcessingFolder.CreateChildDirectoryInfo("x64").CreateChildFileInfo("Apex3D64.exe")
                : TalrelorProcessingFolder.CreateChildDirectoryInfo("x86").CreateChildFileInfo("Apex3D.exe");
            }
        }

        public string BuildParamString(IDirectoryInfo workingDirectory, ProcessingParameters parameters,
            IDirectoryInfo rawFolder, PlgsCompatibilityMode plgsCompatibilityMode)
        {
            // Each flag is read once because it drives both a 0/1 value in the fixed prefix and an
            // extra flag further down (-npMultiplier or -lockMassZ2).
            bool doDeadTimeCorrection = parameters.DeadTimeCorrection.DoDeadTimeCorrection;
            bool doLockMassCorrection = parameters.LockMassCorrection.DoCorrection;
            // Invariant culture keeps a dot as the decimal mark, so 12.5 is written
            // "-startingRTMin 12.5" and not "12,5" under a comma-decimal culture.
            var cultureInfo = CultureInfo.InvariantCulture;
            var builder = new StringBuilder();
            // Both output directory flags get the working directory, and the paths sit in double
            // quotes so spaces survive; with dead time on and lock mass off this writes
            // "-bEnableDeadTime 1 -bEnableLockMass 0".
            builder.AppendFormat(cultureInfo ,
                "-pRawDirName \"{0}\" -outputDirName \"{1}\" " +
                "-outputUserDirName \"{2}\" -bEnableDeadTime {3} -bEnableLockMass {4} " +
                "-bCSVOutput 0 -bRawCSVOutput 0 -writeBinary 1 -writeXML 0 -bEnableCuda 1",
                rawFolder.FullName,
                workingDirectory.FullName,
                workingDirectory.FullName,
                doDeadTimeCorrection ? 1 : 0,
                doLockMassCorrection ? 1 : 0);

            // A new GpuFinder is made on every call; when the IsNullOrEmpty check holds for its
            // result, no -preferredGPU flag is added.
            var gpuFinder = new GpuFinder();
            string gpuName = gpuFinder.BestInstalledGpu();
            if (!gpuName.IsNullOrEmpty())
                builder.AppendFormat(cultureInfo, " -preferredGPU {0}", gpuName);

            // The rollback switch is read here and again below, each read going through the
            // FeatureSwitches property.
            if (FeatureSwitches.PlgsRollbackEnabled)
                builder.Append(" -bEnableUnsupportedGPUs 0");

            if (plgsCompatibilityMode == PlgsCompatibilityMode.Enabled)
                builder.Append(" -PLGS");

            // With dead time correction on, a fixed multiplier of 0.7 is also passed.
            if (doDeadTimeCorrection)
                builder.Append(" -npMultiplier 0.7");
            // The expected m/z goes in with the invariant culture, so 785.8426 becomes "
            // -lockMassZ2 785.8426".
            if (doLockMassCorrection)
                builder.AppendFormat(cultureInfo, " -lockMassZ2 {0}", parameters.LockMassCorrection.ExpectedMz);

            // Each elution bound and each threshold is written only when it has a value; an unset
            // one leaves its flag out of the string entirely.
            if (parameters.ApexParameters.ElutionParameters.ElutionStart.HasValue)
                builder.AppendFormat(cultureInfo, " -startingRTMin {0}", parameters.ApexParameters.ElutionParameters.ElutionStart.Value);
            if (parameters.ApexParameters.ElutionParameters.ElutionEnd.HasValue)
                builder.AppendFormat(cultureInfo, " -endingRTMin {0}", parameters.ApexParameters.ElutionParameters.ElutionEnd.Value);
            
            if (parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold.HasValue)
                builder.AppendFormat(cultureInfo, " -le3DThresholdCounts {0}", parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold.Value);
            if (parameters.ApexParameters.ThresholdParameters.ElevatedEnergyThreshold.HasValue)
                builder.AppendFormat(cultureInfo, " -he3DThresholdCounts {0}", parameters.ApexParameters.ThresholdParameters.ElevatedEnergyThreshold.Value);

            // The intensity threshold is passed only while the rollback switch is on; with the
            // switch off a set value is ignored.
            if (FeatureSwitches.PlgsRollbackEnabled)
            {
                if (parameters.ApexParameters.ThresholdParameters.IntensityThreshold.HasValue)
                    builder.AppendFormat(cultureInfo, " -binIntenThreshold {0}",
                        parameters.ApexParameters.ThresholdParameters.IntensityThreshold.Value); 
            }
            // Example: dead time on, lock mass off, no GPU, switch off, compatibility disabled and
            // no Apex values give the fixed prefix followed only by " -npMultiplier 0.7".
            return builder.ToString();
        }

        /// <summary>
        /// Passed to RunProcess as a callback; it places the exit code into the resource template
        /// using the current culture.
        /// </summary>
        private static string FormatErrorMessage(int exitCode)
        {
            return string.Format(CultureInfo.CurrentCulture, Resources.ApexErrorMessage, exitCode);
        }

        public bool Run(ProcessingParameters parameters, IDirectoryInfo rawFolder,
            IDirectoryInfo workingDirectory, PlgsCompatibilityMode plgsCompatibilityMode)
        {
            // The arguments are built afresh on each run, so the GPU lookup and the feature switch
            // are evaluated again every time.
            string argumentString = BuildParamString(workingDirectory, parameters, rawFolder, plgsCompatibilityMode);
            return Runner.RunProcess(argumentString, Apex3DExecutable, workingDirectory, FormatErrorMessage);
        }
    }
}
