/*
 * Names the processing files for one sample inside an output folder and uses flag files to decide
 * which pipeline steps must run again. Each output file name is the sample name plus a fixed
 * suffix. The Apex3D flag file records the two thresholds used, one integer per line:
 * UpdateThresholdsInApexFlagFile writes them, and NeedToRunApex3DForThresholdAutomation reads them
 * back to compare.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class MseDataProcessingFiles : IMseDataProcessingFiles
    {
        private readonly string sampleName;

        public string Apex3DFlagFilename { get; } = "Apex3D.done";
        public string Peptide3DFlagFilename { get; } = "Peptide3D.done";
        public IFileInfo Apex3DOutput => ProcessingFile("_Apex3D.bin");
        public IFileInfo Peptide3DOutput => ProcessingFile("_Pep3D_Spectrum.bin");
        public IFileInfo IonAccountingOutput => ProcessingFile("_IA_workflow.xml");
        public IFileInfo IonAccountingProteinOutput => ProcessingFile("_IA_final_protein.csv");
        public IFileInfo IonAccountingPeptideOutput => ProcessingFile("_IA_final_peptide.csv");
        public IFileInfo IonAccountingFragmentOutput => ProcessingFile("_IA_final_fragment.csv");
        public IDirectoryInfo OutputFolder { get; }
        /// <summary>
        /// The marker name is fixed and shared by all samples in the folder, unlike the
        /// sample-prefixed files.
        /// </summary>
        public IFileInfo DeletionMarkerFile => OutputFolder.CreateChildFileInfo("ProcessingDataDeletionPending");
        public IFileInfo Select3DOutput => ProcessingFile("_ApexFilter.bin");

        public MseDataProcessingFiles(IDirectoryInfo outputFolder, string sampleName)
        {
            this.sampleName = sampleName;
            OutputFolder = outputFolder;
        }


        /// <summary>
        /// For example, sample "S1" with suffix "_Apex3D.bin" gives S1_Apex3D.bin inside
        /// OutputFolder.
        /// </summary>
        private IFileInfo ProcessingFile(string suffix)
        {
            return OutputFolder.CreateChildFileInfo(sampleName + suffix);
        }

        private bool ThresholdsMatchApexFlagFile(ThresholdPair thresholds)
        {
            // int.Parse throws on any line that is not an integer, including a blank trailing
            // line.
            var recordedThresholds = File.ReadAllLines(OutputFolder.CreateChildFileInfo(Apex3DFlagFilename).FullName)
                                         .Select(s => int.Parse(s, CultureInfo.InvariantCulture))
                                         .ToList();
            // Exactly two lines must match in order, low first: a file holding 200 and 50 matches
            // Low 200, Elevated 50, while a third line makes it a mismatch.
            return recordedThresholds.Count == 2 &&
                   recordedThresholds[0] == thresholds.LowEnergyThreshold &&
                   recordedThresholds[1] == thresholds.ElevatedEnergyThreshold;
        }

        public void UpdateThresholdsInApexFlagFile(ThresholdPair thresholds)
        {
            File.WriteAllLines(OutputFolder.CreateChildFileInfo(Apex3DFlagFilename).FullName,
                               new[] { thresholds.LowEnergyThreshold.ToString(CultureInfo.InvariantCulture),
                                       thresholds.ElevatedEnergyThreshold.ToString(CultureInfo.InvariantCulture) });
        }

        public bool NeedToRunApex3DForThresholdAutomation(ThresholdPair thresholds)
        {
            // The short-circuit order matters: the flag file is read only after its existence and
            // the output's existence are confirmed, so a missing file forces a rerun instead of
            // throwing.
            if (!OutputFolder.CreateChildFileInfo(Apex3DFlagFilename).Exists ||
                !Apex3DOutput.Exists ||
                !ThresholdsMatchApexFlagFile(thresholds))
            {
                return true;
            }
            return false;
        }

        public bool NeedToRunPeptide3DForMseProcessing()
        {
            return !OutputFolder.CreateChildFileInfo(Peptide3DFlagFilename).Exists ||
                   !Peptide3DOutput.Exists;
        }

        public bool NeedToRunApex3DForMseProcessing()
        {
            // When the peptide flag and output both exist, Apex3D is reported as not needed even
            // if its own output is gone, since its result is only an input to Peptide3D.
            if (!NeedToRunPeptide3DForMseProcessing())
            {
                return false;
            }
            return !OutputFolder.CreateChildFileInfo(Apex3DFlagFilename).Exists || !Apex3DOutput.Exists;
        }
    }
}
