/*
 * Wraps one retention-time strategy and forwards training, prediction, saving and loading to it,
 * starting with the N-terminal modified strategy. Predictions for a match fall back to the
 * observed retention time of its parent, and the median error is held at or above the narrowest
 * chromatographic peak width. Loading reads the model type from the XML and swaps in the matching
 * strategy before reading its values.
 */
using System.Collections.Generic;
using System.Xml;
using BinaryFormat;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Retention-time prediction for peptide matches through the chosen strategy.
    /// </summary>
    public class RTModel
    {
        public enum Strategy
        {
            AdditiveLinear,
            AdditiveModLinearNterm
        }

        private readonly bool _isEnriched;
        private readonly List<ProteinData> _proteins;
        private readonly float _chromFWHMMin;
        private RTStrategy _strategy;

        public RTModel(bool isEnriched, List<ProteinData> proteins, float chromFWHMMin)
        {
            _isEnriched = isEnriched;
            _proteins = proteins;
            _chromFWHMMin = chromFWHMMin;
            // Each call to SetStrategy builds a fresh strategy, so any model created or loaded
            // before is dropped.
            SetStrategy(Strategy.AdditiveModLinearNterm);
        }

        public bool IsOK { get { return _strategy.IsOK; } }

        public void SetStrategy(Strategy strategy)
        {
            if (strategy == Strategy.AdditiveLinear)
            {
                _strategy = new RTModelAdditiveLinear(_proteins, _isEnriched);
            }
            else
            {
                _strategy = new RTModelAdditiveModifiedLinearNTerm(_proteins, _isEnriched);
            }
        }

        public void CreateModel(List<PepPrecursorProductMatch> goodMatches)
        {
            _strategy.Create(goodMatches);
        }

        public float? CalcRTFromModel(IList<char> sequence, IEnumerable<Modification> modifications, double mass)
        {
            return _strategy.CalcRTFromModel(sequence, modifications, mass);
        }

        /// <summary>
        /// The predicted retention time of a match, or its precursor's when there is no model.
        /// </summary>
        public float CalcRTFromModel(PepPrecursorProductMatch match)
        {
            float? rt = _strategy.CalcRTFromModel(match.pepData.sequence, match.pepData.Modifications, match.pepData.Mass);
            // With no prediction, the match gets the observed retention time of its parent, so the
            // result is never null.
            return rt ?? match.parentChild.Parent.RetT;
        }

        /// <summary>
        /// The median prediction error near retTime, never below the narrowest peak width; 0
        /// without a model.
        /// </summary>
        public float MedianDetaT(float retTime)
        {
            // Without a usable model there is no error estimate, and 0 is returned rather than the
            // peak-width floor.
            if (!IsOK)
            {
                return 0.0f;
            }
            float delta = _strategy.MedianDeltaT(retTime);
            // For example, a median error of 0.1 with chromFWHMMin 0.2 returns 0.2.
            return delta < _chromFWHMMin ? _chromFWHMMin : delta;
        }

        public void Save(XmlWriter writer)
        {
            _strategy.Save(writer);
        }

        public void Load(XmlReader reader)
        {
            string type = reader.GetAttribute("ModelType");
            // The strategy is only rebuilt when the stored type differs from the current one. An
            // unknown or missing type keeps the current strategy and loads into it.
            if (type == Strategy.AdditiveLinear.ToString() && _strategy.ModelType != Strategy.AdditiveLinear)
            {
                SetStrategy(Strategy.AdditiveLinear);
            }
            else if (type == Strategy.AdditiveModLinearNterm.ToString() && _strategy.ModelType != Strategy.AdditiveModLinearNterm)
            {
                SetStrategy(Strategy.AdditiveModLinearNterm);
            }
            _strategy.Load(reader);
        }

        public void WriteToBinaryFile(BinaryFileWriter writer)
        {
            _strategy.WriteToBinaryFile(writer);
        }
    }
}
