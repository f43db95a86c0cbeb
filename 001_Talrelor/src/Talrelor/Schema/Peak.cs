using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// Record layout for the Peak table: one 3D/4D ion peak found by Apex3D. Sequential layout
    /// with Pack = 1 makes the record length equal the sum of the column widths.
    /// </summary>
    [TableName("Peak")]
    [TableVersion(3, 1)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Peak
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("PeakID")]
        public int PeakID;
        /// <summary>
        /// Func.  1 for the low-energy function, 2 for the elevated-energy function.
        /// </summary>
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("Func")]
        public int function;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("IsLE")]
        public bool isLE;
        /// <summary>
        /// Non-zero when the peak detector flagged the peak.
        /// </summary>
        [ColumnName("filterReason")]
        public uint filterReason;
        [ColumnName("m_z")]
        public double m_z;
        [ColumnName("m_zUnCal")]
        public double m_zUnCal;
        [ColumnName("fractionalIndex")]
        public double fractionalIndex;
        [ColumnName("errMzPpm")]
        public float errMzPpm;
        [ColumnName("sigmaAmu")]
        public double sigmaAmu;
        [ColumnName("msLiftOff")]
        public double msLiftOff;
        [ColumnName("msTouchDown")]
        public double msTouchDown;
        [ColumnName("response")]
        public float response;
        [ColumnName("errIntensity")]
        public float errIntensity;
        [MarshalAs(UnmanagedType.I1)]
        [ColumnName("isSaturated")]
        public bool isSaturated;
        /// <summary>
        /// Retention times are in minutes.
        /// </summary>
        [ColumnName("retTime")]
        public float retTime;
        [ColumnName("errRetTime")]
        public float errRetTime;
        [ColumnName("fwhm")]
        public float fwhm;
        [ColumnName("liftOffRt")]
        public float liftOffRt;
        [ColumnName("infUpRt")]
        public float infUpRt;
        [ColumnName("infDownRt")]
        public float infDownRt;
        [ColumnName("touchDownRt")]
        public float touchDownRt;
        /// <summary>
        /// Drift values are in drift bins.
        /// </summary>
        [ColumnName("drift")]
        public double drift;
        [ColumnName("errDrift")]
        public double errDrift;
        [ColumnName("driftFwhm")]
        public double driftFwhm;
        [ColumnName("driftLiftOff")]
        public double driftLiftOff;
        [ColumnName("driftTouchDown")]
        public double driftTouchDown;
        [ColumnName("chrSNR")]
        public float chrSNR;
        [ColumnName("msSNR")]
        public float msSNR;
        [ColumnName("drSNR")]
        public float drSNR;
    }
}
