/*
 * Holds one record's values as public fields with no behavior of its own. ChargeClusters stays
 * null until a caller assigns a list.
 */
using System.Collections.Generic;
using Talrelor.Processing.Math.Isotope3D;

namespace Talrelor.Select3D
{
    // ReSharper disable InconsistentNaming
    public class Amrt
    {
        public uint Id;
        public double MhPlus;
        public float RetTime;
        public double Intensity;
        public double Counts;
        public float AverageCharge;
        public int FidZ;
        public float FidDrift;
        public float ChromeFwhm;
        public double DriftFwhm;
        public List<ChargeCluster> ChargeClusters;
    }
    // ReSharper restore InconsistentNaming
}
