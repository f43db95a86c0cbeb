/*
 * Groups the user-adjustable Apex3D settings: elution bounds and threshold settings, each starting
 * as a new empty object, plus an MSe workflow flag.
 */
using System.Linq;

namespace SyreVik
{
    public class ApexParameters
    {
        public ApexElutionParameters ElutionParameters { get; set; } = new ApexElutionParameters();
        public ApexThresholdParameters ThresholdParameters { get; set; } = new ApexThresholdParameters();

        /// <summary>
        /// True when any of the three thresholds or either elution bound has a value; the casts to
        /// double? let all five share one array, and PerformMseWorkflow plays no part.
        /// </summary>
        public bool IsCustomised =>
            new[]
            {
                (double?)ThresholdParameters.LowEnergyThreshold,
                (double?)ThresholdParameters.ElevatedEnergyThreshold,
                (double?)ThresholdParameters.IntensityThreshold, ElutionParameters.ElutionStart,
                ElutionParameters.ElutionEnd
            }.Any(p => p.HasValue);

        public bool PerformMseWorkflow { get; set; }
    }

    public class ApexElutionParameters
    {
        public double? ElutionStart { get; set; }
        public double? ElutionEnd { get; set; }
    }
}
