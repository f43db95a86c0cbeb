/*
 * Runs ion accounting from Peptide3D output, a database and a parameter XML file, returning
 * success.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IIonAccountingRunner
    {
        bool Run(
            IFileInfo proteinDatabaseFile,
            IFileInfo parametersXmlFile,
            IFileInfo peptide3DOutput,
            IDirectoryInfo workingDirectory);
    }
}
