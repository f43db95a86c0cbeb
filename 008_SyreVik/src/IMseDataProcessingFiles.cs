/*
 * Tracks the files of an MSe processing pipeline under one output folder: flag files and outputs
 * for Apex3D, Peptide3D, Select3D and ion accounting, plus a deletion marker. The Need queries
 * tell callers whether Apex3D or Peptide3D must run, for MSe processing or for threshold
 * automation. Threshold pairs are written into the Apex flag file.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public interface IMseDataProcessingFiles
    {
        void UpdateThresholdsInApexFlagFile(ThresholdPair thresholds);
        bool NeedToRunApex3DForThresholdAutomation(ThresholdPair thresholds);
        bool NeedToRunPeptide3DForMseProcessing();
        bool NeedToRunApex3DForMseProcessing();
        IDirectoryInfo OutputFolder { get; }
        string Apex3DFlagFilename { get; }
        string Peptide3DFlagFilename { get; }
        IFileInfo Apex3DOutput { get; }
        IFileInfo Peptide3DOutput { get; }
        IFileInfo IonAccountingOutput { get; }
        IFileInfo IonAccountingProteinOutput { get; }
        IFileInfo Select3DOutput { get; }
        IFileInfo IonAccountingPeptideOutput { get; }
        IFileInfo IonAccountingFragmentOutput { get; }
        IFileInfo DeletionMarkerFile { get; }
    }
}
