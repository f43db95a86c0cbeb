using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talrelor.Utilities;
using Talrelor.Schema;

namespace Talrelor.IADBs
{
    /// <summary>
    /// This retention time model is the Additive Linear strategy.
    /// </summary>
    public class RTModelAdditiveLinear : RTStrategy
    {
        private const int NumPolyRT = 2;
        private double[] _aaCoefficients = null;
        private readonly int _logMassCoefIdx;
        private double _linearOffset = 0.0;
        private double _linearScale = 1.0;
        private readonly int _numAACoef = 22;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proteins"></param>
        /// <param name="isEnriched"></param>
        public RTModelAdditiveLinear(List<ProteinData> proteins, bool isEnriched)
        {
            ModelType = RTModel.Strategy.AdditiveLinear;

            _mapper = new AminoAcidMapper(isEnriched, ModificationDescription.Modifications, proteins);

            // One extra column goes to the constant bias term at index 0 and one to the log mass
            // term at the end. With 20 mapped residues the coefficient array has 22 entries and
            // the log-mass index is 21.
            _numAACoef = _mapper.NumAminoAcids + 2;
            _logMassCoefIdx = _numAACoef - 1;
            _aaCoefficients = null;
        }

        /// <summary>
        /// Creates the retention time model using the given list of peptide matches.
        /// </summary>
        /// <param name="goodMatches">The list of peptide matches</param>
        public override void Create(List<PepPrecursorProductMatch> goodMatches)
        {
            // The model stays marked unusable if the method returns early for too few matches or
            // the fit gives no usable spread.
            _isOK = false;  // set temporarily to false

            int numTraining = goodMatches.Count();
            // Fewer than 100 matches is treated as too little data to fit all coefficients, and
            // the model is left unusable.
            if (numTraining < 100) { return; }

            // Only the first MaxMatches entries of goodMatches are used when the list is longer.
            if (numTraining > MaxMatches) { numTraining = MaxMatches; }

            _numInputMatches = numTraining;

            double[] aRtData = new double[numTraining];

            // --- Obtain dependent data (absRT) ---
            double[,] aPeptideSeq = new double[numTraining, _numAACoef];

            // --- Obtain independent data (aRtCall) ---
            double[,] aaRtsLinearlyDependentOnAbsoluteRTs = new double[numTraining, NumPolyRT];
            for (int m = 0; m < numTraining; ++m)
            {
                PepPrecursorProductMatch pepMatchData = goodMatches[m];
                aRtData[m] = pepMatchData.parentChild.Parent.RetT;

                CalculateAAFrequency(
                    pepMatchData.pepData.sequence,
                    pepMatchData.pepData.Modifications,
                    aPeptideSeq,
                    m
                    );

                // --- Add peptide log mass. ---
                aPeptideSeq[m, _numAACoef - 1] = Math.Log(pepMatchData.pepData.Mass);

                // --- Calculate linear least squares to fit two coefficients m_PolyRT[0] and m_PolyRT[1] that
                //	   describe the linear dependence of aPeptideSeq on aRtData.
                aaRtsLinearlyDependentOnAbsoluteRTs[m, 0] = 1.0;
                aaRtsLinearlyDependentOnAbsoluteRTs[m, 1] = aRtData[m];
            }

            // --- Solve A x C = T for C (where T_i = RT values, C_j = model coefficients, A_ij = peptideseq, x = convolution operator) ---
            _aaCoefficients = new double[_numAACoef];

            double[] aCalculatedAbsRt = new double[numTraining];
            double modelError1;

            // The coefficient layout is index 0 for the constant bias, 1..NumAminoAcids for
            // per-residue counts, and the last index for the log of the peptide mass.
            // CalculateAAFrequency and CalcRTFromModel must keep this same layout.
            LsqFit.svdfit2(aPeptideSeq, aRtData, _aaCoefficients, aCalculatedAbsRt, out modelError1);

            // --- Now find the linear relationship Absolute RTs to the estimated RT. ---
            double[] means = new double[NumPolyRT];
            double[] aTempRet = new double[numTraining];
            double modelError2;
            // The fit regresses the model output on the observed RT rather than the other way
            // round. Its inverse, applied by CorrectRTFromModel, then maps model output back onto
            // the observed time scale.
            LsqFit.svdfit2(aaRtsLinearlyDependentOnAbsoluteRTs, aCalculatedAbsRt, means, aTempRet, out modelError2);

            // The second fit models the predicted RT as means[0] + means[1] * observedRT, so
            // inverting it gives observedRT = (predicted - means[0]) / means[1]. For example,
            // means = {2, 0.5} gives offset -4 and scale 2, so a prediction of 10 maps back to 16.
            // A zero slope makes both values infinite.
            _linearOffset = -means[0] / means[1];
            _linearScale = 1.0 / means[1];

            double[] deltaCalVsApriori = new double[numTraining];
            for (int i = 0; i < numTraining; i++)
            {
                double modelRT = CorrectRTFromModel(aCalculatedAbsRt[i]);
                deltaCalVsApriori[i] = aRtData[i] - modelRT;
            }

            _stdDev = CalcStdDev(deltaCalVsApriori);
            // This must follow CalcStdDev, because _isOK below depends on both the spread and the
            // median-delta table.
            CalcMedianDeltaT(numTraining, aRtData, deltaCalVsApriori);

            // A zero spread or an empty median-delta table leaves the model unusable, and
            // CalcRTFromModel then returns null.
            _isOK = (_stdDev != 0 && _medianDeltaPerRetTime.Count > 0);
        }

        /// <summary>
        /// Saves the retention model to the XML writer.
        /// </summary>
        /// <param name="writer">The XML writer</param>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement("RTModel"); //RTModel
            writer.WriteAttributeString("ModelType", ModelType.ToString()); // RTModel:ModelType
            writer.WriteAttributeString("ModelOK", _isOK ? "true" : "false"); // RTModel:ModelOK
            writer.WriteAttributeString("NumInputPeptides", _numInputMatches.ToString()); // RTModel:NumInputPeptides
            writer.WriteAttributeString("StdDev", _stdDev.ToString("F4")); // RTModel:StdDev

            // Coefficients for the dependence of RT on the number of each AA
            writer.WriteStartElement("AACoefficients"); //RTModel:AACoefficients
            // When no fit was made, an empty element is written, and on load this leaves the
            // coefficients as they are.
            if (CoefficientsAreValid)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(_aaCoefficients[0].ToString("E4", CultureInfo.InvariantCulture));
                for (int i = 1; i < _aaCoefficients.Count(); i++)
                {
                    sb.AppendFormat(",{0}", _aaCoefficients[i].ToString("E4", CultureInfo.InvariantCulture));
                }
                writer.WriteString(sb.ToString());
            }
            writer.WriteEndElement(); //RTModel:AACoefficients

            // Coefficients for the linear readjustment of the chromatography positions
            writer.WriteStartElement("LinearCoefficients"); // RTModel:LinearCoefficients
            writer.WriteAttributeString("Offset", _linearOffset.ToString("E4")); // RTModel:LinearCoefficients:Offset
            writer.WriteAttributeString("Scale", _linearScale.ToString("E4")); // RTModel:LinearCoefficients:Scale
            writer.WriteEndElement(); // RTModel:LinearCoefficients

            SaveMedianDeltaT(writer);

            writer.WriteEndElement(); //RTModel
        }

        /// <summary>
        /// Loads the specified XML model, putting the data into member variables
        /// </summary>
        /// <param name="reader">The XML reader</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override void Load(XmlReader reader)
        {
            string strValue;

            // RTModel: ModelOK
            strValue = reader.GetAttribute("ModelOK");
            if (strValue != null)
            {
                // The comparison ignores case, so "True" and "TRUE" are also accepted.
                _isOK = (String.Compare(strValue, "true", true) == 0);
            }
            else
            {
                // A file without ModelOK is treated as a usable model.
                _isOK = true;
            }

            // RTModel: NumInputPeptides
            strValue = reader.GetAttribute("NumInputPeptides");
            // A missing or unparsable attribute sets the field to 0 through TryParse.
            Int32.TryParse(strValue, out _numInputMatches);

            // RTModel: StdDev
            strValue = reader.GetAttribute("StdDev") ?? reader.GetAttribute("StdDev_Delta");
            // This reads StdDev, as Save writes it, and falls back to StdDev_Delta when StdDev is
            // absent.
            Double.TryParse(strValue, out _stdDev);

            // An element with no children has no coefficients to read. Reading past it leaves the
            // reader on the next node.
            if (reader.IsEmptyElement) 
            { 
                reader.Read();
                return; 
            }
            string sectionName = reader.LocalName;
  
            reader.Read();
            while (!reader.EOF)
            {
                // Loading stops at the matching end tag of the section it started in, and the
                // reader moves past it so the caller continues after this model.
                if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == sectionName)
                {
                    reader.Read(); 
                    return;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "AACoefficients":
                            // The AA Coefficients
                            ReadCoefficients(reader, ref _aaCoefficients, _numAACoef);
                            reader.Read();
                            break;
                        case "LinearCoefficients":
                            // The linear offset
                            strValue = reader.GetAttribute("Offset");
                            // A missing or unparsable attribute sets the offset to 0.0, not back
                            // to the default.
                            Double.TryParse(strValue, out _linearOffset);

                            // The linear scale factor
                            strValue = reader.GetAttribute("Scale");
                            // A missing or unparsable attribute sets the scale to 0.0, which would
                            // make every corrected prediction equal the offset.
                            Double.TryParse(strValue, out _linearScale);
                            reader.Read(); 
                            break;
                        case "MedianDeltaT":
                            ReadMedianDeltaT(reader);
                            break;
                        default:
                            // Unknown elements are skipped whole, including their children, so
                            // nested content cannot be mistaken for a known section.
                            reader.Skip();
                            break;
                    };
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Writes the retention time model to the specified db file been written, closed, and disposed.
        /// </summary>
        /// <param name="writer">The db file writer.</param>
        public override void WriteToBinaryFile(BinaryFormat.BinaryFileWriter writer)
        {
            // create fixed ids
            int linFitKey = 0;
            var linFit = new LinearFit()
            {
                ID = linFitKey,
                Offset = _linearOffset,
                Scale = _linearScale,
            };
            writer.AddFixedTable<LinearFit>(linFit.ToEnumerable<LinearFit>(), 1);  // add fixed table to file.

            // create dynamic ids
            int aaCoefKey = 0;
            // The coefficient row for a mapped residue i sits at i + 1, because index 0 of
            // _aaCoefficients holds the bias. The bias and the log-mass coefficient are therefore
            // not part of this table; log mass is stored separately on the model row.
            var aaCoefs = Enumerable.Range(0, _mapper.NumAminoAcids).Select(i => new AACoef()
            {
                ID = aaCoefKey++,
                AAID = i,
                AminoAcid = _mapper.IndexToAminoAcid(i).ToString(),
                ModificationTypeID = _mapper.IndexToIMod(i),
                Coefficient = (CoefficientsAreValid) ? _aaCoefficients[i + 1] : 0.0,
            }).ToList();
            writer.AddFixedTable<AACoef>(aaCoefs, (uint)aaCoefs.Count());  // add fixed table to file

            int aaCoefSetKey = 0;
            // All entries share set 0, and each points at its coefficient through AAID. AAID
            // equals the sequential ID here because both start at 0 and step by one.
            var aaCoefSet = aaCoefs.Select(aaCoef => new AACoefSet()
            {
                SetID = aaCoefSetKey,
                AACoefID = aaCoef.AAID
            }).ToList();
            writer.AddFixedTable<AACoefSet>(aaCoefSet, (uint)aaCoefSet.Count());  // add fixed table to file

            int statsID = 0; // use fixed ids for stats
            var rtModelStats = new RTModelStats()
            {
                ID = statsID,
                IsGood = _isOK,
                NumTrainingPeptides = _numInputMatches,
                StdDev = _stdDev,
            };
            writer.AddFixedTable<RTModelStats>(rtModelStats.ToEnumerable<RTModelStats>(), 1);  // add fixed table to file

            // setIDs identical to primary key, so we can use primary key directly instead of creating another
            int medianDeltaTSetKey = 0;
            if (_medianDeltaPerRetTime != null) // Don't think _medianDeltaPerRetTime can be null, but check anyway
            {
                int deltaTKey = 0; // create dynamic ids

                // write medianDeltaTVals
                var medianDeltaTVals = _medianDeltaPerRetTime.Select(pair => new RTModelMedianDeltaT()
                {
                    ID = deltaTKey++,
                    MedianDeltaT = pair.Second,
                    RetentionTime = pair.First,
                }).ToList();
                writer.AddFixedTable<RTModelMedianDeltaT>(medianDeltaTVals, (uint)medianDeltaTVals.Count());  // add fixed table to file

                // write medianDeltaTSets
                var medianDeltaTSets = medianDeltaTVals.Select(deltaTVal => new RTModelMedianDeltaTSet()
                {
                    SetID = medianDeltaTSetKey,
                    MedianDeltaTID = deltaTVal.ID
                });
                writer.AddFixedTable<RTModelMedianDeltaTSet>(medianDeltaTSets, (uint)medianDeltaTSets.Count());  // add fixed table to file
            }
            else
            {
                // also need to write empty tables
                writer.AddFixedTable<RTModelMedianDeltaTSet>(new List<RTModelMedianDeltaTSet>(), 0);  // add empty fixed table to file
            }

            // finally time to write the model
            int modelKey = 0;
            var model = new RTModelCalAdditiveLinear()
            {
                ID = modelKey,
                LogMassCoef = LogMassCoef,
                LinearFitID = linFitKey,
                AACoefSetID = aaCoefSetKey,
                StatsID = statsID,
                MedianDeltaTSetID = medianDeltaTSetKey,
            };
            writer.AddFixedTable<RTModelCalAdditiveLinear>(model.ToEnumerable<RTModelCalAdditiveLinear>(), 1);  // add fixed table to file
            // write empty tables for things this model doesn't use
            writer.AddFixedTable<RTModelCalAdditiveModifiedLinearNTerm>(new List<RTModelCalAdditiveModifiedLinearNTerm>(), 0);
            writer.AddFixedTable<CoefSet>(new List<CoefSet>(), 0);
            writer.AddFixedTable<Coef>(new List<Coef>(), 0);
        }

        /// <summary>
        /// Calculates the predicted RT from a peptide sequence and its modifications
        /// </summary>
        ///
        /// <param name="pepSequence">The peptide sequence.</param>
        /// <param name="modifications">The modifications.</param>
        /// <returns>The predicted RT.  If the predicted RT is not valid, returns null.</returns>
        public override Nullable<float> CalcRTFromModel(IList<char> pepSequence, IEnumerable<Modification> modifications, double mass)
        {
            if (!_isOK) { return null; }

            // A single-row matrix lets the same frequency routine be used for training and
            // prediction.
            double[,] aPeptideSeq = new double[1, _numAACoef];
            CalculateAAFrequency(pepSequence, modifications, aPeptideSeq, 0);
            aPeptideSeq[0, _numAACoef - 1] = Math.Log(mass); // Add peptide log mass.

            double estRet = 0.0;
            for (int j = 0; j < _numAACoef; ++j)
            {
                // This assumes _aaCoefficients has _numAACoef entries. _isOK can be true after
                // Load without coefficients, which makes this index fail.
                estRet += aPeptideSeq[0, j] * _aaCoefficients[j];
            }
            double correctedRet = CorrectRTFromModel(estRet);

            return (float)correctedRet;
        }

        /// <summary>
        /// Are the coefficients valid?
        /// </summary>
        /// <value></value>
        protected override bool CoefficientsAreValid
        {
            get
            {
                return (_aaCoefficients != null && _aaCoefficients.Length > 0);
            }
        }

        private double LogMassCoef
        {
            get
            {
                if (!CoefficientsAreValid) { return 0.0; }
                return _aaCoefficients[_logMassCoefIdx];
            }
        }

        private void CalculateAAFrequency(IList<char> pepSequence, IEnumerable<Modification> modifications, double[,] frequency, int row)
        {
            // Every position, including the terminal entries, must map to a valid index or an
            // exception is thrown.
            int count = pepSequence.Count;		// Includes NTT and CTT

            // Column 0 is always 1 so that coefficient 0 acts as a constant bias. Columns are
            // cleared first because the array may be reused.
            frequency[row, 0] = 1.0;
            for (int i = 1; i < frequency.GetLength(1); ++i)
            {
                frequency[row, i] = 0.0;
            }

            AminoAcidMapper.MatchMapper mapper = _mapper.GetMatchMapper(pepSequence, modifications);

            for (int col = 0; col < count; ++col)
            {
                int aaIndex = mapper.GetIndex(col);

                // Check for invalid input, essentially this means the peptide was not mapped to an amino acid.
                if (aaIndex < 0 || aaIndex >= _mapper.NumAminoAcids)
                {
                    // The exception aborts the whole Create or prediction call, not just this
                    // peptide.
                    throw new ArgumentOutOfRangeException("aaIndex", aaIndex, "Invalid amino acid index from peptide sequence mapper");
                }

                // add 1 to the inner dimension because the first coefficient is the peptide bias
                frequency[row, aaIndex + 1] = frequency[row, aaIndex + 1] + 1.0;
            }
        }

        private double CorrectRTFromModel(double modelRT)
        {
            return _linearOffset + modelRT * _linearScale;
        }
    }
}
