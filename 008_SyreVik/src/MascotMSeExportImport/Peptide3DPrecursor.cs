/*
 * Immutable value holding one precursor's identifier, mass and charge, reference spectrum index,
 * drift bin and sample retention time.
 */
using System;

namespace MascotMSeExportImport
{
    public struct Peptide3DPrecursor
    {
        /// <summary>
        /// The whole MassCharge is kept privately, but only its MZ is exposed.
        /// </summary>
        private readonly MsmsImportExport.MassCharge mass;

        /// <summary>
        /// Chaining to this() first sets every field to its default before the assignments below.
        /// </summary>
        public Peptide3DPrecursor(int amrtID, MsmsImportExport.MassCharge mass, double referenceSpectrumIndex, double driftBin, TimeSpan sampleRetentionTime) : this()
        {
            this.AmrtID = amrtID;
            this.mass = mass;
            this.ReferenceSpectrumIndex = referenceSpectrumIndex;
            this.DriftBin = driftBin;
            this.SampleRetentionTime = sampleRetentionTime;
        }

        public int AmrtID { get; }

        public double MZ => mass.MZ;

        public double ReferenceSpectrumIndex { get; }
        public double DriftBin { get; }
        public TimeSpan SampleRetentionTime { get; }
    }
}
