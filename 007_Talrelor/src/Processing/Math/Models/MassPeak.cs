/*
 * Holds one detected mass peak's mass, intensity, retention-time, drift and signal-to-noise values
 * as mutable properties. The setters for retention time and MS peak width raise matching "has"
 * flags. Drift time is kept nullable so that it can read as unset. A new peak starts with every
 * value zero or false, except IsMonoisotopic, which starts true.
 */
namespace Talrelor.Processing.Math.Models
{
    /// <summary>
    /// Mass Peak.
    /// </summary>
    public class MassPeak
    {
        private double retentionTime;

        /// <summary>
        /// Null means no drift time has been assigned; both HasDriftTime and the -1 from DriftTime
        /// are derived from this field.
        /// </summary>
        private double? driftTime;

        private double driftFWHM;

        private double msPeakWidth;

        private bool hasRetentionTime;

        private bool hasMSPeakWidth;
		
		/// <summary>
		/// Starts true, so a new peak reports itself as monoisotopic until this is set otherwise.
		/// </summary>
		private bool isMonoisotopic = true;

        public MassPeak()
        {
        }

        /// <summary>
        /// Copies every public value, including the HasDriftTime, HasRetentonTime and
        /// HasMSPeakWidth states, which are taken from the source so that a value the source
        /// never set stays unset in the copy.
        /// </summary>
        public MassPeak(MassPeak other)
        {
            MassPeakID = other.MassPeakID;
            accurateM_z = other.accurateM_z;
            uncalibratedM_z = other.uncalibratedM_z;
            MassIndex = other.MassIndex;
            MassIndexSD = other.MassIndexSD;
            Mass = other.Mass;
            MassSD = other.MassSD;
            Intensity = other.Intensity;
            IntensitySD = other.IntensitySD;
            Counts = other.Counts;
            CountsSD = other.CountsSD;
            RetentionTime = other.RetentionTime;
            RetentionTimeSD = other.RetentionTimeSD;
            RetentionTimeFWHM = other.RetentionTimeFWHM;
            RetentionTimeStart = other.RetentionTimeStart;
            RetentionTimeEnd = other.RetentionTimeEnd;
            RetentionTimeClusterStart = other.RetentionTimeClusterStart;
            RetentionTimeClusterEnd = other.RetentionTimeClusterEnd;
            RetentionTimeInflectionDown = other.RetentionTimeInflectionDown;
            RetentionTimeInflectionUp = other.RetentionTimeInflectionUp;
            Mobility = other.Mobility;
            // The setters for RetentionTime and MSPeakWidth always raise their "has" flags, so
            // both flags are restored from the source once those values are copied.
            filterFlags = other.filterFlags;
            // Copies the backing field rather than the DriftTime property. Going through the
            // property would read -1 from an unset source and store it, which would make
            // HasDriftTime true in the copy.
            driftTime = other.driftTime;
            DriftTimeSD = other.DriftTimeSD;
            DriftFWHM = other.DriftFWHM;
            DriftTimeStart = other.DriftTimeStart;
            DriftTimeEnd = other.DriftTimeEnd;
            IsAccurate = other.IsAccurate;
            IsSaturated = other.IsSaturated;
            IsMonoisotopic = other.IsMonoisotopic;
            IsLockMassCorrected = other.IsLockMassCorrected;
            MSPeakWidth = other.MSPeakWidth;
            HasRetentonTime = other.HasRetentonTime;
            HasMSPeakWidth = other.HasMSPeakWidth;
            ChrSNR = other.ChrSNR;
            MsSNR = other.MsSNR;
            DrSNR = other.DrSNR;
        }

        public uint MassPeakID { get; set; }
        public double accurateM_z { get; set; }
        public double uncalibratedM_z { get; set; }
        public double MassIndex { get; set; }
        public double MassIndexSD { get; set; }
        public double Mass { get; set; }
        public double MassSD { get; set; }
        public double Intensity { get; set; }
        public double IntensitySD { get; set; }
        public double Counts { get; set; }
        public double CountsSD { get; set; }


        //Define getter and setter for HasRetentionTime.
        public bool HasRetentonTime
        {
            get { return hasRetentionTime; }
            set { hasRetentionTime = value; }
        }

        //Define getter and setter for RetentionTime.
        public double RetentionTime
        {
            // Any assignment, including 0, marks the retention time as present.
            set
            {
                retentionTime = value;
                hasRetentionTime = true;
            }
            get { return retentionTime; }
        }


        public double RetentionTimeSD { get; set; }
        public double RetentionTimeFWHM { get; set; }
        public double RetentionTimeStart { get; set; }
        public double RetentionTimeEnd { get; set; }
        public double RetentionTimeClusterStart { get; set; }
        public double RetentionTimeClusterEnd { get; set; }
        public double RetentionTimeInflectionUp { get; set; }
        public double RetentionTimeInflectionDown { get; set; }

        public double Mobility { get; set; }
        public uint filterFlags { get; set; }
        /// <summary>
        /// Becomes true once DriftTime has been assigned any value, even -1. A peak with drift time
        /// -1 can therefore be told apart from a peak with no drift time only through this
        /// property.
        /// </summary>
        public bool HasDriftTime { get { return driftTime == null ? false : true; } }

        //Define getter and setter for DriftTime.
        public double DriftTime
        {
            set { driftTime = value; }
            get { return driftTime == null ? -1 : driftTime.Value; }
        }


        //Define getter and setter for DriftFWHM.
        public double DriftFWHM { set { driftFWHM = value; } get { return driftFWHM; } }

        public double DriftTimeSD { get; set; }
        public double DriftTimeStart { get; set; }
        public double DriftTimeEnd { get; set; }

        public bool IsAccurate { get; set; }
        public bool IsSaturated { get; set; }
        public bool IsLockMassCorrected { get; set; }

        /// <summary>
        /// Define getter and setter for IsMonoisotopic.
        /// </summary>
        public bool IsMonoisotopic { set { isMonoisotopic = value; } get { return isMonoisotopic; } }

        public double ChrSNR { get; set; }
        public double MsSNR { get; set; }
        public double DrSNR { get; set; }


        //Define getter and setter for HasMSPeakWidth.
        public bool HasMSPeakWidth
        {
            get { return hasMSPeakWidth; }
            set { hasMSPeakWidth = value; }
        }

        //Define getter and setter for MSPeakWidth.
        public double MSPeakWidth
        {
            // Any assignment, including 0, raises HasMSPeakWidth.
            set
            {
                msPeakWidth = value;
                hasMSPeakWidth = true;
            }
            get { return msPeakWidth; }
        }
    }
}
