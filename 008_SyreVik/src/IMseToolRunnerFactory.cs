/*
 * Builds a runner for each processing tool. The Apex3D, Peptide3D and ion accounting runners wrap
 * a supplied IProcessRunner, the threshold workflow takes a runner factory instead, and Select3D
 * takes no arguments.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IMseToolRunnerFactory
    {
        IDirectoryInfo TalrelorIdentificationFolder { get; }
        IIonAccountingRunner CreateIonAccountingRunner(IProcessRunner processRunner);
        IPeptide3DRunner CreatePeptide3DRunner(IProcessRunner processRunner);
        IApex3DRunner CreateApex3DRunner(IProcessRunner processRunner);

        IThresholdAutomationWorkflow CreateThresholdAutomationWorkflow(
            ICancellableProcessRunnerFactory processRunner,
            string sampleName,
            IDirectoryInfo analysisFolder);

        ISelect3DRunner CreateSelect3DRunner();
    }
}
