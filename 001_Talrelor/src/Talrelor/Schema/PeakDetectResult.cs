/*
 * Fixed-width, unkeyed row of the values the peak detector settled on. Besides the 3D thresholds
 * that PeakDetectParameter also holds, it records 4D thresholds and a drift FWHM given as a start
 * and an end value.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Peak widths, resolution and intensity thresholds that the peak detector found or applied.
    /// </summary>
    [TableName("PeakDetectResult")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class PeakDetectResult
    {
        [ColumnName("NominalChromFWHM")]
        public float nominalChromFWHM;
        [ColumnName("MsResolution")]
        public double msResolution;
        [ColumnName("DriftFwhmStart")]
        public double driftFwhmStart;
        [ColumnName("DriftFwhmEnd")]
        public double driftFwhmEnd;
        [ColumnName("LeThreshold3D")]
        public float leThreshold3D;
        [ColumnName("HeThreshold3D")]
        public float heThreshold3D;
        [ColumnName("LeThreshold4D")]
        public float leThreshold4D;
        [ColumnName("HeThreshold4D")]
        public float heThreshold4D;
    }
}
