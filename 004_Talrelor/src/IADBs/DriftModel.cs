namespace Talrelor.IADBs
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Predicts peptide drift times, using a per-charge linear mass model when one is usable.
    /// </summary>
    public class DriftModel
    {
        /// <summary>
        /// Stays false until a model is marked usable; every prediction checks it first.
        /// </summary>
        private bool _modelOK;
        private AminoAcidDB _aaDB = new AminoAcidDB();
        /// <summary>
        /// A charge without fitted coefficients reads as intercept 0 and slope 1.
        /// </summary>
        private AutoGrowList<double[]> _coefficientsPerZ = new AutoGrowList<double[]>(() => { return new double[] { 0.0, 1.0 }; });
        private AutoGrowList<double> _minSlopePerZ = new AutoGrowList<double>();
        private AutoGrowList<double> _maxSlopePerZ = new AutoGrowList<double>();
        private AutoGrowList<bool> _isGoodPerZ = new AutoGrowList<bool>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DriftModel"/> class.
        /// </summary>
        public DriftModel()
        {
        }

        /// <summary>
        /// Resets the model; it is left marked as not usable.
        /// </summary>
        /// <param name="goodMatches">List of good peptide identifications.</param>
        public void CreateModel(List<PepPrecursorProductMatch> goodMatches)
        {
            // No fit is made here, so every later prediction takes the sequence-based path and
            // every window keeps its defaults.
            this._modelOK = false;
        }

        /// <summary>
        /// Computes a Drift value based on a peptide mass and charge.
        /// </summary>
        /// <param name="matchedPep">peptide match.</param>
        /// <returns>
        /// predicted drift value.
        /// </returns>
        public double ModelDrift(PepPrecursorProductMatch matchedPep)
        {
            ProteinData.SubSequence pepSequence = matchedPep.pepData.sequence;
            Peptide pep = new Peptide(pepSequence, this._aaDB, false);
            int z = matchedPep.parentChild.Parent.FidZ;

            // Falls back to the sequence-based estimate when the model is unusable or the charge
            // has no entry marked good; the bounds check comes before indexing.
            if (!this._modelOK || z >= this._isGoodPerZ.Count || !this._isGoodPerZ[z])
            {
                return pep.ModelDriftTime(matchedPep.parentChild.Parent.FidZ);
            }

            // These values are read but do not enter the linear prediction below.
            int pepLen = pepSequence.Length;
            double pepSurfaceArea = pep.CrossSectionalArea;
            double isoElectricPoint = pep.IsoElectricPoint;
            double pepMass = matchedPep.pepData.Mass;

            // The per-charge model is linear in drift, mass = c0 + c1 * drift, so drift = (mass -
            // c0) / c1; with the default coefficients {0, 1} the drift equals the mass.
            double drift = (pepMass - this._coefficientsPerZ[z][0]) / this._coefficientsPerZ[z][1];
            
            return drift;
        }

        /// <summary>
        /// Determines whether the model has been created.
        /// </summary>
        /// <returns>
        /// indicator of the model being able to be used, or whether to use old method.
        /// </returns>
        public bool IsModelOK()
        {
            return this._modelOK;
        }

        /// <summary>
        /// Calculates Drift.
        /// </summary>
        /// <param name="pepSequence">the peptide sequence.</param>
        /// <param name="modifications">the peptide modifications.</param>
        /// <param name="z">the charge.</param>
        /// <param name="mass">the peptide mass.</param>
        /// <returns>the modelled drift, or null when no usable model exists for the charge.</returns>
        public Nullable<double> CalcDriftFromModel(ProteinData.SubSequence pepSequence, IEnumerable<Modification> modifications, int z, double mass)
        {
            Nullable<double> ret = null;

            // Returns null rather than an estimate, so callers choose their own fallback.
            if (this._modelOK && z < this._isGoodPerZ.Count && this._isGoodPerZ[z])
            {
                double drift = (mass - this._coefficientsPerZ[z][0]) / this._coefficientsPerZ[z][1];

                ret = drift;
            }

            return ret;
        }

        /// <summary>
        /// Computes a min and max drift for a drift value and charge.
        /// </summary>
        /// <param name="driftIn">the drift by which to calcalate the min max.</param>
        /// <param name="z">the charge.</param>
        /// <param name="lowDrift">the low end of the drift range.</param>
        /// <param name="highDrift">the high end of drift range.</param>
        /// <returns>
        /// indication as to whether the method has any usable data.
        /// </returns>
        public bool MinMax(Double driftIn, Int32 z, out Double lowDrift, out Double highDrift)
        {
            Boolean ret = false;
            // When no usable model exists for the charge, the window stays at 0 to 200 and false
            // is returned.
            lowDrift = 0;
            highDrift = 200;

            if (this._modelOK && z < this._isGoodPerZ.Count && this._isGoodPerZ[z])
            {
                // Maps the drift back to the mass the model predicts, so the window below is built
                // from the same mass.
                double predictedMass = driftIn * this._coefficientsPerZ[z][1] + this._coefficientsPerZ[z][0];
                // The smallest slope gives the largest drift, so the minimum slope sets the upper
                // edge of the window.
                highDrift = (predictedMass - this._coefficientsPerZ[z][0]) / this._minSlopePerZ[z];
                lowDrift = (predictedMass - this._coefficientsPerZ[z][0]) / this._maxSlopePerZ[z];
                ret = true;
            }

            return ret;
        }
    }
}
