/*
 * Fits, for each charge state, a straight line of ppm mass error against m/z from matched peptide
 * precursors and their matched fragments, then uses that line to correct ion masses. CreateModel
 * makes two passes over the matches: the first counts qualifying ions per charge to size the
 * arrays, and the second fills them. It then scores each charge by the spread of its m/z values
 * and fits only the charges that pass. The per-charge accessors index by charge minus one and fall
 * back to neutral values when the model is not flagged good or the charge is out of range.
 * ApplyMassCalibration writes MassCal on ions, and Save and Load keep the per-charge flags and
 * coefficients in XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Talrelor.IADBs
{
    // This class calibrates masses observed in MS1 and MS2 spectra against the masses of matched peptides
    // and fragments.  There is a calibration for each charge state.
    public class MassCalibration
    {
        // Data members
        private double[] _rms_error_in_slope;
        /// <summary>
        /// Indexed by charge minus one; [0] multiplies m/z and [1] is the constant, so ppm =
        /// [0]*m/z + [1] as evaluated in ApplyMassCalibration.
        /// </summary>
        private double[][] _ppmCoefficientsPerZ;
        /// <summary>
        /// True for a charge whose fit passed the count and spread test in CreateModel, or whose
        /// Charge element said IsGood in Load.
        /// </summary>
        private bool[] _bCalGoodPerZ;
        /// <summary>
        /// Set only at the end of a CreateModel that got past its early returns, or from Load; it
        /// gates the accessors and ApplyMassCalibration.
        /// </summary>
        private bool _bMassCalibrationGood;
        private List<ProteinData> _proteins;
        /// <summary>
        /// Number of qualifying precursor and fragment ions per charge index, padded with zeros up
        /// to the highest charge seen.
        /// </summary>
        private List<int> _countPerCharge = new List<int>();

        /// <summary>
        /// Returns 0 for a charge never seen, and does not consult the good flags.
        /// </summary>
        public int InputMassesPerZ(int charge) {
            int zIndex = charge - 1;
            if (zIndex >= 0 && zIndex < this._countPerCharge.Count) {
                return this._countPerCharge[zIndex];
            }
            return 0;
        }

        public double[] Rms_error_in_slope { get { return _rms_error_in_slope; } }
        public double[][] PpmCoefficientsPerZ { get { return _ppmCoefficientsPerZ; } }

        /// <summary>
        /// Does not check the per-charge flag, but a charge that failed holds 1.0/0.0 after
        /// CreateModel, and after a Load whose Charge element was not good, so it then matches the
        /// out-of-range default.
        /// </summary>
        public double SlopePerZ(int charge) {
            int zIndex = charge - 1;
            if (_bMassCalibrationGood && zIndex >= 0 && zIndex < _bCalGoodPerZ.Length) {
                return _ppmCoefficientsPerZ[zIndex][0];
            }
            return 1.0;
        }

        /// <summary>
        /// After Load this returns 0 even for good charges, since the spread values are not saved
        /// and Load leaves them zero.
        /// </summary>
        public double RmsErrorPerZ(int charge) {
            int zIndex = charge - 1;
            if (_bMassCalibrationGood && zIndex >= 0 && zIndex < _bCalGoodPerZ.Length && _bCalGoodPerZ[zIndex]) {
                return this._rms_error_in_slope[zIndex];
            }
            return 0;
        }

        public double OffsetPerZ(int charge) {
            int zIndex = charge - 1;
            if (_bMassCalibrationGood && zIndex >= 0 && zIndex < _bCalGoodPerZ.Length) {
                return _ppmCoefficientsPerZ[zIndex][1];
            }
            return 0.0;
        }

        public bool IsZGood(int charge) {
            int zIndex = charge - 1;
            return _bMassCalibrationGood && zIndex >= 0 && zIndex < _bCalGoodPerZ.Length && _bCalGoodPerZ[zIndex];
        }

        /// <summary>
        /// Reads the array directly, so CreateModel must have built it or Load must have run.
        /// </summary>
        public int MaxZCal { get { return _bCalGoodPerZ.Length; } }

        public MassCalibration(List<ProteinData> proteins) {
            _proteins = proteins;
        }

        /// <summary>
        /// With fewer than 50 matches it returns without touching any state. Both passes must apply
        /// the same filters (Counts &gt;= 1500 and Matched status), or the row counters would
        /// overrun or underfill the arrays sized in the first pass.
        /// </summary>
        public void CreateModel(List<PepPrecursorProductMatch> goodMatches) {
            int nmatches = goodMatches.Count;
            if (nmatches < 50)
                return;
            this._countPerCharge.Clear();
            if (_countPerCharge.Capacity < 7) {
                _countPerCharge.Capacity = 7;
            }

            foreach (PepPrecursorProductMatch pm in goodMatches) {
                AmrtData parent = pm.parentChild.Parent;
                // Fragments are only considered when their precursor also has Counts >= 1500.
                if (parent.Counts >= 1500f) {
                    int zCharge = parent.FidZ;
                    int zIndex = zCharge - 1;
                    // If charge 4 is seen first, slots for charges 1 to 4 are created and the
                    // unseen ones stay 0.
                    while (zIndex >= _countPerCharge.Count) {
                        _countPerCharge.Add(0);
                    }
                    _countPerCharge[zIndex] = _countPerCharge[zIndex] + 1;
                    foreach (PepPrecursorProductMatch.ProductMatch pm1 in pm.products) {
                        if (pm1.Status == PepPrecursorProductMatch.State.Matched) {
                            AmrtData product = pm1.product;
                            if (product.Counts >= 1500f) {
                                zCharge = product.FidZ;
                                zIndex = zCharge - 1;
                                while (zIndex >= _countPerCharge.Count) {
                                    _countPerCharge.Add(0);
                                }
                                _countPerCharge[zIndex] = _countPerCharge[zIndex] + 1;
                            }
                        }
                    }
                }
            }
            // Equals the highest charge seen, because the list is padded from charge 1 upward.
            int nCharges = _countPerCharge.Count;
            if (nCharges < 1) {
                return;
            }
            // Per charge, a count-by-2 design matrix with m/z in column 0 and 1.0 in column 1 for
            // the intercept, plus the ppm targets. Charges with no ions stay null.
            double[][,] calMassPoints = new double[nCharges][,];
            double[][] measuredPpmErrors = new double[nCharges][];
            for (int zIndex = 0; zIndex < nCharges; ++zIndex) {
                int count = _countPerCharge[zIndex];
                if (count > 0) {
                    calMassPoints[zIndex] = new double[count, 2];
                    measuredPpmErrors[zIndex] = new double[count];
                }
            }
            double[] sum_masses = new double[nCharges];
            int[] counts = new int[nCharges];
            foreach (PepPrecursorProductMatch pm in goodMatches) {
                AmrtData parent = pm.parentChild.Parent;
                if (parent.Counts >= 1500f) {
                    double observedMHPlus, modelMHPlus;
                    int zCharge;
                    double m_z, ppm;
                    observedMHPlus = pm.pepData.Mass;
                    modelMHPlus = parent.MassOrig;
                    // GetIonParams converts its first mass to m/z and returns the ppm difference
                    // relative to its second mass.
                    GetIonParams(parent, modelMHPlus, observedMHPlus, out zCharge, out m_z, out ppm);
                    int zIndex = parent.FidZ - 1;
                    // Post-increment yields the next free row; after the loop each counts entry
                    // equals the matching _countPerCharge entry.
                    int point = counts[zIndex]++;
                    sum_masses[zIndex] += m_z;
                    calMassPoints[zIndex][point, 0] = m_z;
                    calMassPoints[zIndex][point, 1] = 1.0;
                    measuredPpmErrors[zIndex][point] = ppm;
                    foreach (PepPrecursorProductMatch.ProductMatch pmatch in pm.products) {
                        AmrtData product = pmatch.product;
                        if (pmatch.Status == PepPrecursorProductMatch.State.Matched && product.Counts >= 1500f) {
                            observedMHPlus = pmatch.fragment.Mass;
                            modelMHPlus = product.MassOrig;
                            GetIonParams(product, modelMHPlus, observedMHPlus, out zCharge, out m_z, out ppm);
                            zIndex = product.FidZ - 1;
                            point = counts[zIndex]++;
                            sum_masses[zIndex] += m_z;
                            calMassPoints[zIndex][point, 0] = m_z;
                            calMassPoints[zIndex][point, 1] = 1.0;
                            measuredPpmErrors[zIndex][point] = ppm;
                        }
                    }
                }
            }
            _rms_error_in_slope = new double[nCharges];
            int maxlen = 0;

            //  Determine the spread of the m/z values for each charge state.  We use this
            //  to determine which individual charge states to use for the mass calibration.
            for (int i = 0; i < nCharges; ++i) {
                // MaxValue makes the threshold at the fitting step fail for charges with no ions
                // or zero m/z spread.
                _rms_error_in_slope[i] = double.MaxValue;
                int icount = _countPerCharge[i];
                if (icount > 0) {
                    if (icount > maxlen) {
                        maxlen = icount;
                    }
                    // Create a variance for each charge state
                    double sum_error_slope_squared = 0.0;
                    // The mean and population standard deviation of m/z for this charge.
                    double avgM_Z = sum_masses[i] / icount;
                    for (int j = 0; j < icount; ++j) {
                        double delta = calMassPoints[i][j, 0] - avgM_Z;
                        sum_error_slope_squared += delta * delta;
                    }
                    double rms_error = Math.Sqrt(sum_error_slope_squared / icount);
                    if (rms_error > Double.Epsilon) {
                        // Score = 3 / sqrt(n) / sd. For example, n=100 and sd=200 gives 0.0015,
                        // which scaled by 1000 is 1.5 and passes; n=16 and sd=30 gives 0.025,
                        // which scaled is 25 and fails. A charge therefore needs many points
                        // spread over a wide m/z range.
                        _rms_error_in_slope[i] = 3.0 / Math.Sqrt(icount) / rms_error;
                    }
                }
            }
            //
            //  Now calculate a model of the mass error vs. m/z
            //
            _ppmCoefficientsPerZ = new double[nCharges][];
            _bCalGoodPerZ = new bool[nCharges];
            // Scratch buffer sized to the largest count and shared by every fit.
            var coefficients = new double[maxlen];
            for (int charge = 0; charge < nCharges; charge++) {
                int count = _countPerCharge[charge];
                _ppmCoefficientsPerZ[charge] = new double[2];
                // A charge is fitted only with more than 3 points and a scaled spread score of at
                // most 5.
                if (count > 3 && 1000.0 * _rms_error_in_slope[charge] <= 5.0) {
                    _bCalGoodPerZ[charge] = true;
                    double chi_square;
                    // The per-charge coefficient array is passed as the output for slope and
                    // intercept.
                    LsqFit.svdfit2(calMassPoints[charge], measuredPpmErrors[charge],
                                   _ppmCoefficientsPerZ[charge],
                                   coefficients, out chi_square);
                } else {
                    // Neutral pair: a slope of 1.0 and an offset of 0.
                    _ppmCoefficientsPerZ[charge][0] = 1.0;
                    _ppmCoefficientsPerZ[charge][1] = 0.0;
                }
            }
            // Set even if no charge passed; the per-charge flags then decide what gets corrected.
            _bMassCalibrationGood = true;
        }

        public bool IsGood { get { return _bMassCalibrationGood; } }

        /// <summary>
        /// For z &gt; 1 it adds z-1 proton masses and divides by z; for example, MH+ 1001.0073 at
        /// z=2 gives (1001.0073 + 1.0073) / 2 = 501.0073. The ppm is (first - second) * 1e6 /
        /// second, so a difference of 0.01 on a second mass of 1000 gives 10 ppm.
        /// </summary>
        private void GetIonParams(AmrtData amrt, double observedMHPlus, double modelMHPlus, out int zCharge, out double m_z, out double ppm) {
            zCharge = amrt.FidZ;
            m_z = observedMHPlus;
            if (amrt.FidZ > 1) {
                m_z = (observedMHPlus + (zCharge - 1.0) * 1.007276466) / zCharge;
            }
            double delta = observedMHPlus - modelMHPlus;
            ppm = delta * 1.0e6 / modelMHPlus;
        }

        /// <summary>
        /// Does nothing unless the model is flagged good.
        /// </summary>
        public void ApplyMassCalibration(Dictionary<int, AmrtData> leIons, Dictionary<int, AmrtData> heIons) {
            if (!_bMassCalibrationGood) {
                return;
            }
            ApplyMassCalibration(leIons);
            ApplyMassCalibration(heIons);
        }

        /// <summary>
        /// Ions whose charge is out of range or not good keep their existing MassCal. For example,
        /// coefficients 0.01/2 at m/z 500 give 7 ppm, so MassOrig 999 becomes 999 * (1 - 7e-6) ≈
        /// 998.993.
        /// </summary>
        private void ApplyMassCalibration(Dictionary<int, AmrtData> amrts) {
            int imax = this._ppmCoefficientsPerZ.Length;
            foreach (var amrt in amrts.Values) {
                if (amrt != null) {
                    double fZcharge = amrt.FidZ;
                    int zIndex = amrt.FidZ - 1;
                    double M_z = amrt.MassOrig;
                    if (zIndex > 0) {
                        M_z = (amrt.MassOrig + (fZcharge - 1.0) * 1.007276466) / fZcharge;
                    }
                    if (zIndex < imax && this._bCalGoodPerZ[zIndex]) {
                        double ppm = this._ppmCoefficientsPerZ[zIndex][0] * M_z + this._ppmCoefficientsPerZ[zIndex][1];
                        amrt.MassCal = amrt.MassOrig * (1.0 - ppm / 1.0e6);
                    }
                }
            }
        }

        /// <summary>
        /// Expects the reader on the MassCal element. An unparsable MaxZ becomes 0, which leaves
        /// empty arrays. A Charge element that is not good gets 1.0/0.0 whatever values it stores.
        /// </summary>
        public void Load(XmlReader reader) {
            string goodbit = reader.GetAttribute("IsGood");
            _bMassCalibrationGood = (string.Compare(goodbit, "true", true) == 0);
            string smaxZ = reader.GetAttribute("MaxZ");
            int maxZ;
            int.TryParse(smaxZ, out maxZ);
            _ppmCoefficientsPerZ = new double[maxZ][];
            _bCalGoodPerZ = new bool[maxZ];
            _rms_error_in_slope = new double[maxZ];
            // An empty element is consumed before returning, so the reader ends up past it as in
            // the other path.
            if (reader.IsEmptyElement) {
                reader.Read();
                return;
            }
            string lname = reader.LocalName;
            reader.Read();
            // Reads until the matching end tag, consumes it, and skips unknown child elements
            // whole.
            while (!reader.EOF) {
                if (reader.NodeType == XmlNodeType.EndElement) {
                    if (reader.LocalName == lname) {
                        reader.Read();
                        break;      // found match
                    }
                }
                if (reader.NodeType == XmlNodeType.Element) {
                    string name1 = reader.LocalName;
                    switch (name1) {
                        case "Charge":
                            string zText = reader.GetAttribute("Z");
                            int z;
                            if (int.TryParse(zText, out z)) {
                                int zIndex = z - 1;
                                if (zIndex >= 0) {
                                    goodbit = reader.GetAttribute("IsGood");
                                    string sscale = reader.GetAttribute("Scale");
                                    string soffset = reader.GetAttribute("Offset");
                                    bool isGood = (string.Compare(goodbit, "true", true) == 0);
                                    double scale = 1.0;
                                    double offset = 0.0;
                                    if (isGood) {
                                        if (!double.TryParse(sscale, out scale)) {
                                            scale = 1.0;
                                        }
                                        if (!double.TryParse(soffset, out offset)) {
                                            offset = 0.0;
                                        }
                                    }
                                    _bCalGoodPerZ[zIndex] = isGood;
                                    _ppmCoefficientsPerZ[zIndex] = new double[] { scale, offset };
                                }
                            }
                            // Read moves past the Charge start tag, which Save writes as an empty
                            // element.
                            reader.Read();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                } else {
                    reader.Read();  // read the next item
                }
            }
        }

        /// <summary>
        /// Writes one Charge child per slot. The E4 format keeps five significant digits, so
        /// coefficients come back rounded after Load. With no arrays, MaxZ is written as 0.
        /// </summary>
        public void Save(XmlWriter writer) {
            writer.WriteStartElement("MassCal");
            writer.WriteAttributeString("IsGood", _bMassCalibrationGood ? "true" : "false");
            if (_bCalGoodPerZ != null) {
                writer.WriteAttributeString("MaxZ", _bCalGoodPerZ.Count().ToString());
                for (int i = 0; i < _bCalGoodPerZ.Count(); i++) {
                    writer.WriteStartElement("Charge");
                    writer.WriteAttributeString("Z", (i + 1).ToString());
                    writer.WriteAttributeString("IsGood", _bCalGoodPerZ[i] ? "true" : "false");
                    writer.WriteAttributeString("Scale", _ppmCoefficientsPerZ[i][0].ToString("E4"));
                    writer.WriteAttributeString("Offset", _ppmCoefficientsPerZ[i][1].ToString("E4"));
                    writer.WriteEndElement();
                }
            } else {
                writer.WriteAttributeString("MaxZ", "0");
            }
            writer.WriteEndElement();
        }
    }
}
