/*
 * Runs an external executable found in a given folder, passing it a command-line string that names
 * a parameters XML file, a peptide 3D output file, a protein FASTA database and a working
 * directory. Run first builds that string with BuildParamString, then hands it, the executable and
 * the working directory to the injected process runner. FormatErrorMessage goes along as a
 * callback so the runner can turn a failing exit code into a resource-based message, and Run
 * returns whatever the runner reports.
 */
using System.Globalization;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class IonAccountingRunner : IIonAccountingRunner
    {
        public IonAccountingRunner(IDirectoryInfo talrelorIdentificationFolder, IProcessRunner runner)
        {
            TalrelorIdentificationFolder = talrelorIdentificationFolder;
            Runner = runner;
        }

        private IDirectoryInfo TalrelorIdentificationFolder { get; }
        private IProcessRunner Runner { get; }
        /// <summary>
        /// Computed on every access from the folder, so it always points at the file of that name
        /// inside the current folder.
        /// </summary>
        public IFileInfo IonAccountingExecutable => TalrelorIdentificationFolder.CreateChildFileInfo("IADBs.exe");

        public static string BuildParamString(IFileInfo proteinDatabaseFile,
                                              IFileInfo parametersXmlFile,
                                              IFileInfo peptide3DOutput,
                                              IDirectoryInfo workingDirectory)
        {
            // Every path is quoted so spaces survive on the command line; the working directory
            // fills both output options through the repeated {3}, and invariant culture keeps the
            // format free of locale effects.
            return string.Format(CultureInfo.InvariantCulture,
                                 "-paraXMLFileName \"{0}\" " +
                                 "-pep3DFileName \"{1}\" " +
                                 "-proteinFASTAFileName \"{2}\" " +
                                 "-outPutDirName \"{3}\" " +
                                 "-outputUserDirName \"{3}\" " +
                                 "-WriteBinary 0 " +
                                 "-WriteXML 1",
                                 parametersXmlFile.FullName,
                                 peptide3DOutput.FullName,
                                 proteinDatabaseFile.FullName,
                                 workingDirectory.FullName);
        }

        private static string FormatErrorMessage(int exitCode)
        {
            // Current culture is used because this text is shown to the user, unlike the invariant
            // command line.
            return string.Format(CultureInfo.CurrentCulture,
                                 Properties.Resources.IonAccountingErrorMessage,
                                 exitCode);
        }

        public bool Run(IFileInfo proteinDatabaseFile,
                        IFileInfo parametersXmlFile,
                        IFileInfo peptide3DOutput,
                        IDirectoryInfo workingDirectory)
        {
            string paramString = BuildParamString(proteinDatabaseFile, parametersXmlFile, peptide3DOutput, workingDirectory);
            return Runner.RunProcess(paramString, IonAccountingExecutable, workingDirectory, FormatErrorMessage);
        }
    }
}
