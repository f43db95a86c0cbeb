/*
 * Checks the exact command lines that Apex3DRunner, Peptide3DRunner and IonAccountingRunner build,
 * without starting any process, because a recording IProcessRunner captures the arguments and
 * executable and reports success. Each test creates its folders under a fresh GUID-named temporary
 * root, which Dispose deletes with its contents; xUnit creates a new class instance per test, so
 * no two tests share a root.
 */
using System;
using System.IO;
using Nonlinear.Rothbury.Core;
using Xunit;

namespace SyreVik.Tests
{
    public class ToolCommandLineTests : IDisposable
    {
        private readonly DirectoryInfo root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Keeps the last arguments and executable passed to RunProcess and always returns true, so
        /// a runner's Run result depends only on its own checks; the working directory and error
        /// formatter are ignored.
        /// </summary>
        private class RecordingRunner : IProcessRunner
        {
            public string Arguments;
            public IFileInfo Executable;

            public bool RunProcess(string arguments, IFileInfo executable, IDirectoryInfo workingDirectory, Func<int, string> formatErrorMessage = null)
            {
                Arguments = arguments;
                Executable = executable;
                return true;
            }

            public void SetProcessMonitor(Action<IProcessFacade> monitorFn, TimeSpan monitorFrequency)
            {
            }
        }

        /// <summary>
        /// Creates the named subfolder on disk under root, so the expected paths can be built from
        /// root.FullName.
        /// </summary>
        private IDirectoryInfo Folder(string name)
        {
            return new DiskDirectoryInfo(root.CreateSubdirectory(name));
        }

        [Fact]
        public void Apex3D_CommandLineCarriesTheCorrectionsAndTheSetThresholds()
        {
            var runner = new RecordingRunner();
            var tools = Folder("Processing");
            var parameters = new ProcessingParameters(new DeadTimeCorrectionFolderParameters { UserHasRequestedDeadTimeCorrection = true },
                new LockMassCorrectionParameters { DoCorrection = true, ExpectedMz = 785.8426 }, new ApexParameters());
            parameters.ApexParameters.ThresholdParameters.LowEnergyThreshold = 150;
            parameters.ApexParameters.ElutionParameters.ElutionEnd = 40.5;

            Assert.True(new Apex3DRunner(new SystemEnvironment(), tools, runner, new FeatureSwitches())
                .Run(parameters, Folder("S1.raw"), Folder("S1.msE"), PlgsCompatibilityMode.On));

            // The expected executable depends on the machine running the test: x64/Apex3D64.exe on
            // a 64-bit OS, x86/Apex3D.exe otherwise.
            Assert.Equal(Path.Combine(tools.FullName, Environment.Is64BitOperatingSystem ? "x64/Apex3D64.exe" : "x86/Apex3D.exe"), runner.Executable.FullName);
            // Only the start and end of the arguments are pinned; slot 1 appears twice because the
            // output folder is passed as both the output and the user output directory.
            Assert.StartsWith(string.Format("-pRawDirName \"{0}\" -outputDirName \"{1}\" -outputUserDirName \"{1}\" -bEnableDeadTime 1 -bEnableLockMass 1 ",
                Path.Combine(root.FullName, "S1.raw"), Path.Combine(root.FullName, "S1.msE")), runner.Arguments);
            // The tail carries the values set above: ExpectedMz as -lockMassZ2, ElutionEnd as
            // -endingRTMin and LowEnergyThreshold as -le3DThresholdCounts, while -npMultiplier 0.7
            // comes from no setting in this test.
            Assert.EndsWith(" -PLGS -npMultiplier 0.7 -lockMassZ2 785.8426 -endingRTMin 40.5 -le3DThresholdCounts 150", runner.Arguments);
        }

        [Fact]
        public void Peptide3D_CommandLineAddsNoDriftSlopeForSonarData()
        {
            var runner = new RecordingRunner();
            var rawFolder = Folder("S2.raw");
            // Writes a _types.inf into the raw folder, and with this content the runner is
            // expected to end with -calcDriftSlope 0.
            File.WriteAllText(Path.Combine(rawFolder.FullName, "_types.inf"), "#function 1 : 1\n");
            var output = Folder("S2.msE");

            Assert.True(new Peptide3DRunner(Folder("Processing"), runner).Run(rawFolder, output.CreateChildFileInfo("S2_Apex3D.bin"), output));

            Assert.Equal("Peptide3D.exe", runner.Executable.Name);
            // Compared for exact equality, so the double space before -calcDriftSlope is part of
            // what is checked.
            Assert.Equal(string.Format("-inputFileName \"{0}\" -outputDirName \"{1}\" -WriteBinary 1 -WriteXML 0 -clusMzFwhmFraction \"0.1428\" " +
                "-amrtMzFwhmFraction \"0.219\" -amrtChFWHMFraction \"0.25\"  -calcDriftSlope 0",
                Path.Combine(output.FullName, "S2_Apex3D.bin"), output.FullName), runner.Arguments);
        }

        [Fact]
        public void IonAccounting_CommandLineNamesTheParametersPeptidesAndDatabase()
        {
            var runner = new RecordingRunner();
            var output = Folder("S3.msE");
            // The FASTA file is never written; only its full path reaches the command line.
            var database = new DiskFileInfo(Path.Combine(root.FullName, "db.fasta"));

            Assert.True(new IonAccountingRunner(Folder("Identification"), runner)
                .Run(database, output.CreateChildFileInfo("params.xml"), output.CreateChildFileInfo("S3_Pep3D_Spectrum.bin"), output));

            Assert.Equal("IADBs.exe", runner.Executable.Name);
            // Child files are expected as the output folder, the platform separator and the file
            // name, with the output folder again given twice.
            Assert.Equal(string.Format("-paraXMLFileName \"{0}{1}params.xml\" -pep3DFileName \"{0}{1}S3_Pep3D_Spectrum.bin\" " +
                "-proteinFASTAFileName \"{2}\" -outPutDirName \"{0}\" -outputUserDirName \"{0}\" -WriteBinary 0 -WriteXML 1",
                output.FullName, Path.DirectorySeparatorChar, database.FullName), runner.Arguments);
        }

        public void Dispose()
        {
            root.Delete(true);
        }
    }
}
