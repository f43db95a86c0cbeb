/*
 * Holds the apex threshold settings: a FASTA file, digest reagent, parsing rules, three optional
 * thresholds and a mode that starts as Automatic.
 */
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class ApexThresholdParameters
    {
        /// <summary>
        /// Only Automatic mode needs a FASTA file that exists on disk; any other mode, including
        /// null, counts as valid.
        /// </summary>
        public bool IsValid { get { return ThresholdMode != ApexThresholdMode.Automatic || (FastaFile != null && new DiskFileInfo(FastaFile).Exists); } }
        public string FastaFile { get; set; }
        public DigestReagent DigestReagent { get; set; }
        public FastaParsingRules FastaParsingRules { get; set; }
        public int? LowEnergyThreshold { get; set; }
        public int? ElevatedEnergyThreshold { get; set; }
        public int? IntensityThreshold { get; set; }
        public ApexThresholdMode? ThresholdMode { get; set; } = ApexThresholdMode.Automatic;
    }
}
