/*
 * Fits a peptide retention-time model in two least-squares stages and stores it as XML or as
 * binary tables. Create counts each peptide's mapped amino-acid codes, scales the counts by 1 -
 * LogLengthCoef·ln(length), and solves an offset plus one coefficient per code with svdfit2. It
 * then fits the first stage's residuals against the first few residues, weighted by the fixed
 * N-terminal weights, with no offset. CalcRTFromModel repeats both sums for one peptide and adds
 * both contributions to the offset. The mapper built in the constructor fixes the vector size that
 * every design-matrix row, coefficient vector and table here shares.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using BinaryFormat;

using Talrelor.Schema;
using Talrelor.Utilities;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Retention time model using linear regression with modified 
    /// amino acid length-scaled coefficient design matrix and around-N-Term weights
    /// </summary>
    public class RTModelAdditiveModifiedLinearNTerm : RTStrategy
    {
        /// <summary>
        /// Intercept of the first fit, taken from design-matrix column 0.
        /// </summary>
        private double _modelOffset;
        /// <summary>
        /// Number of codes the mapper knows; this is the length of both coefficient vectors and of
        /// each row section that the sum helpers fill.
        /// </summary>
        private readonly int _coefVectorSize;
        /// <summary>
        /// Stays null until Create reaches its first fit or Load reads it; ModelOffset and
        /// CoefficientsAreValid test this.
        /// </summary>
        private double[] _modelRcAAVec;
        /// <summary>
        /// Coefficients of the second, N-terminal stage, indexed by the same mapper codes as the
        /// amino-acid vector.
        /// </summary>
        private double[] _modelRcNTVec;
        /// <summary>
        /// Fixed length-scaling constant; it is not fitted, but Load overwrites it, and a missing
        /// attribute there sets it to 0.
        /// </summary>
        private double _modelLogLengthCoef = 0.217;
        /// <summary>
        /// Weights for the first three residues from the N-terminus, in order; Load may replace the
        /// array, which changes how many leading residues CalculateNTSum uses.
        /// </summary>
        private double[] _modelWfNTVec = new double[]{46.6, 18.8, 3.1 };



        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="proteins">Proteins used for training peptides</param>
        /// <param name="isEnriched">Whether or not training peptides had phos-enrichment</param>
        public RTModelAdditiveModifiedLinearNTerm(List<ProteinData> proteins, bool isEnriched)
        {
            ModelType = RTModel.Strategy.AdditiveModLinearNterm;
            // The mapper decides which residue and modification combinations get their own
            // coefficient.
            _mapper = new AminoAcidMapper(isEnriched, ModificationDescription.Modifications, proteins);
            _coefVectorSize = _mapper.NumAminoAcids;
        } // ctor



        /// <summary>
        /// Perform calculations that produce a model
        /// </summary>
        /// <param name="peptides"></param>
        public override void Create(List<PepPrecursorProductMatch> peptides)
        {
            _isOK = false;
            int mCount = peptides.Count;

            // With fewer than 100 matches the method returns with _isOK false and leaves any
            // earlier coefficients in place.
            if (mCount < 100)
            { // not enough data to create a model
                return;
            }
            // Only the first MaxMatches entries, in list order, are used.
            if (mCount > MaxMatches)
            { // limit the number of matches used
                mCount = MaxMatches;
            }
            _numInputMatches = mCount;

            // populate model vectors with corresponding elements of matches
            double[] retentionTimes = new double[mCount];
            // number of columns is 1 (for RC offset) + AA sum length
            int numCoefs = 1 + _coefVectorSize;
            // One row per peptide; column 0 holds a constant 1, so coefficient 0 becomes the
            // offset.
            double[,] designMatrix = new double[mCount, numCoefs];

            for (int m = 0; m < mCount; m++)
            {
                PepPrecursorProductMatch match = peptides[m];
                retentionTimes[m] = match.parentChild.Parent.RetT;
                designMatrix[m, 0] = 1;
                // Fills columns 1.._coefVectorSize with per-code residue counts for this peptide.
                CalculateAASum(match.pepData.sequence, match.pepData.Modifications, designMatrix, m, 1, _coefVectorSize);
                // Example: with coefficient 0.217 and a 10-residue peptide, ln 10 ≈ 2.303, so
                // scaling ≈ 1 - 0.500 = 0.500; above about 100 residues the factor turns negative.
                double pepLenScaling = 1 - LogLengthCoef * Math.Log(match.pepData.sequence.Length);
                // Starts at 1 so the intercept column keeps its value of 1.
                for (int j = 1; j < numCoefs; j++)
                {
                    designMatrix[m, j] *= pepLenScaling;
                }
            }

            // solve with SVD
            double[] modelCoefs = new double[numCoefs];
            double[] fitRetTimes = new double[mCount];
            double stddev;
            LsqFit.svdfit2(designMatrix, retentionTimes, modelCoefs, fitRetTimes, out stddev);
            _modelOffset = modelCoefs[0];
            _modelRcAAVec = new double[_coefVectorSize];
            // Copies coefficients 1..N, dropping the offset in slot 0.
            Array.Copy(modelCoefs, 1, _modelRcAAVec, 0, _coefVectorSize);

            // residuals (adapted from matlab)
            // target - AASum(Rcd)
            double[] nTWFRetTimes = new double[mCount];
            // This matrix has no intercept column, so the second fit passes through the origin.
            double[,] ntWfParamMatrix = new double[mCount, _coefVectorSize];
            for (int m = 0; m < mCount; m++)
            {
                PepPrecursorProductMatch match = peptides[m];
                // Target of the second stage is what the first stage left unexplained.
                nTWFRetTimes[m] = retentionTimes[m] - fitRetTimes[m];
                CalculateNTSum(match.pepData.sequence, match.pepData.Modifications, ntWfParamMatrix, m, 0, _coefVectorSize);
            }
            
            _modelRcNTVec = new double[_coefVectorSize];
            double[] fitNTWFRetTimes = new double[mCount];
            // Solves the N-terminal coefficients and their fitted contributions to each peptide.
            LsqFit.svdfit2(ntWfParamMatrix, nTWFRetTimes, _modelRcNTVec, fitNTWFRetTimes, out stddev);

            double[] deltaRetTimes = new double[mCount];
            for (int m = 0; m < mCount; m++)
            {
                // Combined prediction is the first-stage fit plus the N-terminal fit.
                double calcRetT = fitRetTimes[m] + fitNTWFRetTimes[m];
                deltaRetTimes[m] = retentionTimes[m] - calcRetT;
            }
            // The spread is computed from residuals of both stages together.
            _stdDev = CalcStdDev(deltaRetTimes);

            // Builds _medianDeltaPerRetTime from training times and combined residuals; the next
            // line checks that it is not empty.
            CalcMedianDeltaT(mCount, retentionTimes, deltaRetTimes);

            // A zero standard deviation, as with an exact fit, also leaves the model marked not
            // OK.
            _isOK = (_stdDev != 0.0) && (_medianDeltaPerRetTime.Count > 0);
        }

        /// <summary>
        /// Both vectors are needed; Save and WriteToBinaryFile write the offset or coefficients
        /// only when this holds.
        /// </summary>
        protected override bool CoefficientsAreValid { get { return _modelRcAAVec != null && _modelRcAAVec.Length > 0 && _modelRcNTVec != null && _modelRcNTVec.Length > 0; } }

        #region IXmlPersistable Members

        public override void Save(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("RTModel");
            
            writer.WriteAttributeString("ModelType", ModelType.ToString());
            // Written as lowercase text; Load compares it without regard to case.
            writer.WriteAttributeString("ModelOK", _isOK ? "true" : "false");
            writer.WriteAttributeString("NumTrainingPeptides", _numInputMatches.ToString());
            // Uses the current culture, as does Double.TryParse in Load, unlike the coefficient
            // lists, which are invariant.
            writer.WriteAttributeString("StdDev", _stdDev.ToString("F4"));
            
            writer.WriteStartElement("ScalarCoefficients");
            writer.WriteAttributeString("LogLengthCoef", LogLengthCoef.ToString("E4"));
            if (CoefficientsAreValid)
            {
                // Left out when the coefficients are invalid; Load then gets 0 from TryParse on
                // the missing attribute.
                writer.WriteAttributeString("ModelOffset", ModelOffset.ToString("E4"));
            }
            writer.WriteEndElement();

            writer.WriteStartElement("AACoefficients");
            // Written as a comma-separated list in invariant E4 form; for example 0.217 becomes
            // "2.1700E-001".
            if (RcAA != null && RcAA.Count() > 0)
            {
                StringBuilder coefVector = new StringBuilder();
                coefVector.Append(RcAA[0].ToString("E4", CultureInfo.InvariantCulture));
                for (int i = 1; i < RcAA.Count(); i++)
                    coefVector.AppendFormat(",{0}", RcAA[i].ToString("E4", CultureInfo.InvariantCulture));
                writer.WriteString(coefVector.ToString());
            }
            writer.WriteEndElement();

            writer.WriteStartElement("NTCoefficients");
            if (RcNT != null && RcNT.Count() > 0)
            {
                StringBuilder coefVector = new StringBuilder();
                coefVector.Append(RcNT[0].ToString("E4", CultureInfo.InvariantCulture));
                for (int i = 1; i < RcNT.Count(); i++)
                    coefVector.AppendFormat(",{0}", RcNT[i].ToString("E4", CultureInfo.InvariantCulture));
                writer.WriteString(coefVector.ToString());
            }
            writer.WriteEndElement();

            writer.WriteStartElement("WfNTCoefficients");
            StringBuilder ntWfVector = new StringBuilder();
            // The weights are written even when no model was fitted, because the array is set at
            // construction.
            ntWfVector.Append(_modelWfNTVec[0].ToString("E4", CultureInfo.InvariantCulture));
            for (int i = 1; i < _modelWfNTVec.Count(); i++)
                ntWfVector.AppendFormat(",{0}", _modelWfNTVec[i].ToString("E4", CultureInfo.InvariantCulture));
            writer.WriteString(ntWfVector.ToString());
            writer.WriteEndElement();

            
            // Median delta data goes into the same RTModel element.
            SaveMedianDeltaT(writer);
            
            writer.WriteEndElement(); // RTModel
        }

        public override void Load(System.Xml.XmlReader reader)
        {
            string value = reader.GetAttribute("ModelOK");
            // A missing ModelOK attribute counts as a good model.
            if (value != null)
            { // backwards compatible with XRT
                _isOK = (String.Compare(value, "true", ignoreCase: true) == 0);
            }
            else
            {   // IXmlPersistable-derived reader is responsible for checking io compatibility
                _isOK = true;
            }

            value = reader.GetAttribute("NumTrainingPeptides");
            // A missing or unparsable count leaves 0 in the field.
            Int32.TryParse(value, out _numInputMatches);

            value = reader.GetAttribute("StdDev");
            Double.TryParse(value, out _stdDev);

            // A self-closing RTModel carries only attributes, so the coefficient fields keep their
            // current values.
            if (reader.IsEmptyElement)
            {   // nothing more to read, so be done
                reader.Read();
                return;
            }

            // Remembered so the loop stops at this element's own end tag.
            string elementName = reader.LocalName;
            reader.Read();

            while (!reader.EOF)
            {
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement) && (reader.LocalName == elementName))
                {
                    reader.Read();
                    break;
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "ScalarCoefficients":
                            value = reader.GetAttribute("LogLengthCoef");
                            // A missing attribute sets the length coefficient to 0, which turns
                            // length scaling off in CalcRTFromModel.
                            Double.TryParse(value, out _modelLogLengthCoef);

                            value = reader.GetAttribute("ModelOffset");
                            Double.TryParse(value, out _modelOffset);
                            reader.Read();
                            break;
                        case "AACoefficients":
                            // Passed by ref so the helper can replace the array, with the expected
                            // size given.
                            ReadCoefficients(reader, ref _modelRcAAVec, _coefVectorSize);
                            reader.Read();    // advance past element end
                            break;
                        case "NTCoefficients":
                            ReadCoefficients(reader, ref _modelRcNTVec, _coefVectorSize);
                            reader.Read();    // advance past element end
                            break;
                        case "WfNTCoefficients":
                            // No size is passed, so the stored weight count sets how many leading
                            // residues the N-terminal sum uses.
                            ReadCoefficients(reader, ref _modelWfNTVec);
                            reader.Read();    // advance past element end
                            break;
                        case "MedianDeltaT":
                            ReadMedianDeltaT(reader);
                            break;
                        default:
                            // Skip moves past an unknown element and all of its children.
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    // Text, whitespace and other non-element nodes are stepped over.
                    reader.Read();
                }
            }
        }

        public override void WriteToBinaryFile(BinaryFileWriter writer)
        {
            // Shared counter: amino-acid rows get IDs 0..N-1 and N-terminal rows N..2N-1; ToList
            // runs each lambda at once, so the order holds.
            int sequenceKey = 0;

            // Insert AACoef table

            List<AACoef> aaCoefs = Enumerable.Range(0, _mapper.NumAminoAcids).Select(i => new AACoef
                {
                    ID = sequenceKey++,
                    AAID = i,
                    AminoAcid = _mapper.IndexToAminoAcid(i).ToString(),
                    ModificationTypeID = _mapper.IndexToIMod(i),
                    Coefficient = CoefficientsAreValid ? _modelRcAAVec[i] : 0.0
                }).ToList();

            // Set 0 holds the amino-acid coefficients; for these rows AAID equals ID, since both
            // run 0..N-1.
            int setKey = 0;
            // Insert AACoefSet table
            List<AACoefSet> aaCoefSets = aaCoefs.Select(aaCoef => new AACoefSet
                {
                    SetID = setKey,
                    AACoefID = aaCoef.AAID
                }).ToList();

            // Insert N-Term coefs
            List<AACoef> ntCoefs = Enumerable.Range(0, _mapper.NumAminoAcids).Select(i => new AACoef
            {
                ID = sequenceKey++,
                AAID = i,
                AminoAcid = _mapper.IndexToAminoAcid(i).ToString(),
                ModificationTypeID = _mapper.IndexToIMod(i),
                Coefficient = CoefficientsAreValid ? _modelRcNTVec[i] : 0.0
            }).ToList();

            // Both coefficient lists go into one table, amino-acid rows first.
            aaCoefs.AddRange(ntCoefs);

            // Insert NT AACoefSet Table
            int ntSetKey = setKey + 1;
            // Set 1 points to the N-terminal rows by their shifted IDs; this lazy query runs when
            // AddRange enumerates it.
            IEnumerable<AACoefSet> ntAaCoefSets = ntCoefs.Select(aaCoef => new AACoefSet
            {
                SetID = ntSetKey,
                AACoefID = aaCoef.ID
            });

            aaCoefSets.AddRange(ntAaCoefSets);

            // Row counts are passed as uint to match the count parameter.
            writer.AddFixedTable(aaCoefs, (uint)aaCoefs.Count());
            writer.AddFixedTable(aaCoefSets, (uint)aaCoefSets.Count());

            // The Coef table holds the N-terminal weights in their stored order, IDs from 0.
            int coefKey = 0;
            // Insert Coef Table
            List<Coef> coefs = _modelWfNTVec.Select( wfnt => new Coef {
                ID = coefKey++,
                Coefficient = wfnt
            }).ToList();

            writer.AddFixedTable(coefs, (uint)coefs.Count());

            // Insert RTModelStats table
            int statsKey = 0;
            RTModelStats stats = new RTModelStats
                {
                    ID = statsKey,
                    IsGood = _isOK,
                    NumTrainingPeptides = _numInputMatches,
                    StdDev = _stdDev
                };

            // Stats is a single row with ID 0, which the model row refers to.
            writer.AddFixedTable(stats.ToEnumerable(), 1);

            // Insert RTModelMedianDeltaT Table
            int deltaTSetKey = 0;
            // Without median data an empty table is still written, with a row count of 0.
            if (_medianDeltaPerRetTime != null)
            {
                int deltaTKey = 0;
                List<RTModelMedianDeltaT> deltaTs =
                    _medianDeltaPerRetTime.Select(pair => new RTModelMedianDeltaT
                        {
                            ID = deltaTKey++,
                            MedianDeltaT = pair.Second,
                            RetentionTime = pair.First
                        }).ToList();

                writer.AddFixedTable(deltaTs, (uint)deltaTs.Count);
            }
            else
            {
                writer.AddFixedTable(new RTModelMedianDeltaT().ToEnumerable(), 0);
            }

            // Insert RTModelCalAdditiveModifiedLinearNTerm Table
            int modelKey = 0;
            // The model row ties the tables together: coefficient sets 0 and 1, stats 0, median
            // set 0.
            RTModelCalAdditiveModifiedLinearNTerm model = new RTModelCalAdditiveModifiedLinearNTerm
                {
                    ID = modelKey,
                    LogLengthCoef = LogLengthCoef,
                    ModelOffset = ModelOffset,
                    AACoefSetID = setKey,
                    NTCoefSetID = ntSetKey,
                    StatsID = statsKey,
                    MedianDeltaTSetID = deltaTSetKey
                };

            // The other model tables are written empty, with a row count of 0.
            writer.AddFixedTable(model.ToEnumerable(), 1);
            // Add Stub RTModelCalAdditiveLinear
            writer.AddFixedTable(new RTModelCalAdditiveLinear().ToEnumerable(), 0);
            // Add Stub LinearFit
            writer.AddFixedTable(new LinearFit().ToEnumerable(), 0);
        }

        #endregion
        public override float? CalcRTFromModel(IList<char> pepSequence, IEnumerable<Modification> modifications, double mass)
        {
            // Returns null until Create or Load has marked the model OK.
            if (!_isOK)
                return null;

            // do the peptide aa sum
            var pepSize = _coefVectorSize;
            // One row with no intercept column, so sums start at column 0, unlike in Create.
            double[,] designMatrix = new double[1, pepSize];
            CalculateAASum(pepSequence, modifications, designMatrix, 0, 0, _coefVectorSize);

            // apply length scaling 
            double pepLenScaling = 1 - LogLengthCoef * Math.Log(pepSequence.Count());
            for (int j = 0; j < pepSize; j++)
                designMatrix[0, j] *= pepLenScaling;

            // multiply by coefficient to get score
            double retentionTime = _modelOffset;
            for (int i = 0; i < pepSize; i++)
                retentionTime += designMatrix[0, i] * RcAA[i];

            // nt adjustment
            CalculateNTSum(pepSequence, modifications, designMatrix, 0, 0, _coefVectorSize);

            double ntModRetTime = retentionTime;
            for (int i = 0; i < pepSize; i++)
                ntModRetTime += designMatrix[0, i] * RcNT[i];

            // The double result is narrowed to float.
            return (float)ntModRetTime;
        }

        #region Public Properties
        public double LogLengthCoef { get { return _modelLogLengthCoef; } }

        public double ModelOffset
        {
            // Reports 0 whenever the amino-acid vector is null, whatever the field holds.
            get { return (_modelRcAAVec != null) ? _modelOffset : 0.0; }
        }

        public double[] RcAA { get { return _modelRcAAVec; } }
        public double[] RcNT { get { return _modelRcNTVec; } }
        public double[] WfNT { get { return _modelWfNTVec; } }

        #endregion Public Properties

        /// <summary>
        /// Calculate amino acid sums based on frequencies from known retention times
        /// </summary>
        /// <param name="pepSequence"></param>
        /// <param name="modifications"></param>
        /// <param name="designMatrix"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="sumLength"></param>
        private void CalculateAASum(IList<char> pepSequence, IEnumerable<Modification> modifications, double[,] designMatrix, int row, int col, int sumLength)
        {
            // set our targeted portion of the design matrix row to zero
            for (int cIndex = col + sumLength, c = col; c < cIndex; c++)
                designMatrix[row, c] = 0f;

            // Each residue adds 1 at its code's column; two residues with the same code make that
            // cell 2.
            int numPepCodes = pepSequence.Count();
            AminoAcidMapper.MatchMapper matchMapper = _mapper.GetMatchMapper(pepSequence, modifications);
            // for each amino acid index, increment that matrix cell
            for (int i = 0; i < numPepCodes; i++)
            {
                int aaIndex = matchMapper.GetIndex(i);
                // A code outside 0..NumAminoAcids-1 throws rather than writing outside the row
                // section.
                if (aaIndex < 0 || aaIndex >= _mapper.NumAminoAcids)
                    throw new ArgumentOutOfRangeException("aaIndex", aaIndex, "Invalid amino acid index from peptide sequence mapper");
                designMatrix[row, col + aaIndex] += 1;
            }
        }
        
        /// <summary>
        /// Calculate amino acid sums based on N-terminal rank
        /// </summary>
        /// <param name="pepSequence"></param>
        /// <param name="modifications"></param>
        /// <param name="designMatrix"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="sumLength"></param>
        private void CalculateNTSum(IList<char> pepSequence, IEnumerable<Modification> modifications, double[,] designMatrix, int row, int col, int sumLength)
        {
            // set our targeted portion of the design matrix row to zero
            for (int cIndex = col + sumLength, c = col; c < cIndex; c++)
                designMatrix[row, c] = 0;

            // Only the first min(weight count, length) residues count, read from the N-terminal
            // end.
            int pepLength = pepSequence.Count();
            int ntLength = _modelWfNTVec.Length;

            // Example: a two-residue peptide with three weights uses 46.6 and 18.8 only.
            if (ntLength > pepLength)
                ntLength = pepLength;

            AminoAcidMapper.MatchMapper matchMapper = _mapper.GetMatchMapper(pepSequence, modifications);
            for (int i = 0; i < ntLength; i++)
            {
                int aaIndex = matchMapper.GetIndex(i);
                if (aaIndex < 0 || aaIndex >= _mapper.NumAminoAcids)
                    throw new ArgumentOutOfRangeException("aaIndex", aaIndex, "Invalid amino acid index from peptide sequence mapper");
                // Adds the position weight rather than 1, so a code found at positions 0 and 1
                // gets 46.6 + 18.8 = 65.4.
                designMatrix[row, col + aaIndex] += _modelWfNTVec[i];
            }
        }
    }
}
