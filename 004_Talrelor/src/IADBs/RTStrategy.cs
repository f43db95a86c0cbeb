/*
 * Base of the retention-time strategies: subclasses fit coefficients in Create and predict with
 * CalcRTFromModel, while this class holds the shared state and helpers. After fitting, a subclass
 * can pass retention times and prediction errors to CalcMedianDeltaT, which bins them by time into
 * a table of median absolute errors. MedianDeltaT interpolates in that table. The table and the
 * coefficient arrays are written to and read back from XML in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using BinaryFormat;

namespace Talrelor.IADBs
{
    /// <summary>
    /// A way of predicting peptide retention times from their sequences, trained on confident
    /// matches. It also keeps the median prediction error along the gradient.
    /// </summary>
    public abstract class RTStrategy
    {
        /// <summary>
        /// Width in minutes of the retention-time bins of the median-error table.
        /// </summary>
        private const float MedianBinWidth = 5.0f;

        protected AminoAcidMapper _mapper;
        protected bool _isOK;
        protected double _stdDev;
        protected int _numInputMatches;
        /// <summary>
        /// Holds pairs of mean retention time and median absolute error, one per bin.
        /// CalcMedianDeltaT writes them in ascending time order, and MedianDeltaT relies on that
        /// order.
        /// </summary>
        protected List<Pair<float, float>> _medianDeltaPerRetTime = new List<Pair<float, float>>();

        public RTModel.Strategy ModelType { get; protected set; }
        public int MaxMatches { get { return 5000; } }
        public bool IsOK { get { return _isOK; } }

        public abstract void Create(List<PepPrecursorProductMatch> goodMatches);
        public abstract void Save(XmlWriter writer);
        public abstract void Load(XmlReader reader);
        public abstract void WriteToBinaryFile(BinaryFileWriter writer);
        public abstract float? CalcRTFromModel(IList<char> pepSequence, IEnumerable<Modification> modifications, double mass);
        protected abstract bool CoefficientsAreValid { get; }

        protected static double CalcStdDev(double[] deltas)
        {
            // Fewer than two values give 0, since the sample formula divides by n - 1.
            if (deltas.Length < 2)
            {
                return 0.0;
            }
            double mean = deltas.Average();
            return Math.Sqrt(deltas.Sum(d => (d - mean) * (d - mean)) / (deltas.Length - 1));
        }

        /// <summary>
        /// Fills the table of median absolute prediction errors per retention-time bin.
        /// </summary>
        protected void CalcMedianDeltaT(int count, double[] retTimes, double[] deltas)
        {
            _medianDeltaPerRetTime.Clear();
            // Only the first count entries of both arrays are used. Each entry goes into bin
            // floor(retTime / 5), so 12.3 goes to bin 2, which covers 10 up to 15.
            var bins = Enumerable.Range(0, count)
                .GroupBy(i => (int)Math.Floor(retTimes[i] / MedianBinWidth))
                .OrderBy(g => g.Key);
            foreach (var bin in bins)
            {
                var abs = bin.Select(i => Math.Abs(deltas[i])).OrderBy(d => d).ToArray();
                // Takes the middle element of the sorted errors. With an even number of errors
                // this is the upper of the two middle values, so errors 1, 2, 3 and 4 give 3.
                float median = (float)abs[abs.Length / 2];
                float rt = (float)bin.Average(i => retTimes[i]);
                _medianDeltaPerRetTime.Add(new Pair<float, float>(rt, median));
            }
        }

        /// <summary>
        /// The median prediction error at retTime, interpolated between bins; 0 when there is no
        /// table.
        /// </summary>
        public float MedianDeltaT(float retTime)
        {
            var table = _medianDeltaPerRetTime;
            if (table.Count == 0)
            {
                return 0.0f;
            }
            // Times before the first point or after the last take the nearest end value instead of
            // extrapolating.
            if (retTime <= table[0].First)
            {
                return table[0].Second;
            }
            for (int i = 1; i < table.Count; i++)
            {
                if (retTime <= table[i].First)
                {
                    // Linear interpolation: with points (10, 0.5) and (20, 1.0), a time of 15
                    // gives f = 0.5 and a result of 0.75.
                    float f = (retTime - table[i - 1].First) / (table[i].First - table[i - 1].First);
                    return table[i - 1].Second + f * (table[i].Second - table[i - 1].Second);
                }
            }
            return table[table.Count - 1].Second;
        }

        protected void SaveMedianDeltaT(XmlWriter writer)
        {
            writer.WriteStartElement("MedianDeltaT");
            foreach (var pair in _medianDeltaPerRetTime)
            {
                writer.WriteStartElement("Bin");
                // Invariant culture means the file parses back the same on any locale; four
                // decimals are kept.
                writer.WriteAttributeString("RetT", pair.First.ToString("F4", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Delta", pair.Second.ToString("F4", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        protected void ReadMedianDeltaT(XmlReader reader)
        {
            _medianDeltaPerRetTime.Clear();
            // An empty MedianDeltaT element has no end tag, so one Read steps past it and the
            // table stays empty.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "MedianDeltaT"))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Bin")
                {
                    _medianDeltaPerRetTime.Add(new Pair<float, float>(
                        float.Parse(reader.GetAttribute("RetT"), CultureInfo.InvariantCulture),
                        float.Parse(reader.GetAttribute("Delta"), CultureInfo.InvariantCulture)));
                }
                reader.Read();
            }
            // Steps past the closing MedianDeltaT tag so the caller continues at the next node.
            reader.Read();
        }

        protected static void ReadCoefficients(XmlReader reader, ref double[] coefficients, int expectedSize)
        {
            double[] values = null;
            ReadCoefficients(reader, ref values);
            // An empty element or a count other than expectedSize leaves the existing coefficients
            // unchanged.
            if (values != null && values.Length == expectedSize)
            {
                coefficients = values;
            }
        }

        /// <summary>
        /// Reads the comma-separated values of the current element; an empty element leaves the
        /// array as it is.
        /// </summary>
        protected static void ReadCoefficients(XmlReader reader, ref double[] coefficients)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }
            string text = reader.ReadElementContentAsString();
            if (!string.IsNullOrWhiteSpace(text))
            {
                coefficients = text.Split(',').Select(v => double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            }
        }
    }
}
