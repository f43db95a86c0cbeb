/*
 * Runs a peptide and protein database search against one spectrum file. Setup reads the proteins
 * and builds the amino-acid tables, and ReadSpectrum loads the precursor (LE) and product (HE)
 * ions and their precursor/product bins. Process then makes a model-optimization pass, calibrates,
 * and applies the mass calibration when it is good. It frees all ions again, runs the full
 * sequence of matching passes, scores and filters the proteins, and writes the results. Ions are
 * claimed through the Status of their AmrtData in _le and _he, so passes that run later see only
 * what earlier passes left free. Matches are gathered per protein in _sortedProts and
 * _protDictionary, and decoy matches of the raw pass feed shared random-match counters. Matching
 * binary-searches arrays sorted by calibrated mass, so SortIons must run again whenever those
 * masses change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BinaryFormat;
using Talrelor.GarviLia;

namespace Talrelor.IADBs
{
    /// <summary>
    /// The ion-accounting database search: digests the proteins, matches peptides to the
    /// precursor/product bins of a Peptide3D run, depletes the ions in passes and reports the
    /// proteins found within the false-positive rate of the decoys.
    /// </summary>
    public partial class IonAccounting
    {
        /// <summary>
        /// Bounds the per-position random-match model: the position arrays below have this length
        /// plus one, so positions 1 to 50 index them directly, and longer positions add to the
        /// totals only.
        /// </summary>
        private const int MaxFragmentationModelLen = 50;
        private const float ScoreNormalizationFactor = 8.0f;
        /// <summary>
        /// Seeds every default probability field below, for the single, complementary and loss
        /// matches and for each b and y position.
        /// </summary>
        private const double DefaultProbabilityOfMatch = 0.05;

        private readonly InputParams _params;
        private readonly InputParams.ProcessingParameters _processingParams;
        private readonly InputParams.InputOutputParameters _ioParams;
        /// <summary>
        /// Wraps the caller's reporter; all progress text and log lines of the search go through
        /// it.
        /// </summary>
        private readonly StatusReporterAdapter _progReporter;
        private readonly ParallelOptions _parallelOptions = new ParallelOptions();
        /// <summary>
        /// Set in the constructor when any variable modification is described as enriched; enriched
        /// samples skip the ratio tests in PassesRawMatchRules and are passed to Calibration.
        /// </summary>
        private readonly bool _bIsEnriched;
        private readonly bool _isLabeled;
        private readonly bool _bHasPhosphoVarmod;

        /// <summary>
        /// The reader the ion tables were built from; it is also handed to WorkflowXMLWriter.
        /// </summary>
        private ISpectrumReader _reader;
        /// <summary>
        /// Set only for binary input and passed to the binary result writer; for XML input it stays
        /// null.
        /// </summary>
        private BinaryFileReader _binaryReader;
        /// <summary>
        /// Precursor ions keyed by ID, built by ReadSpectrum without the null entries; the Status
        /// of each entry records whether some match has claimed it.
        /// </summary>
        private Dictionary<int, AmrtData> _le;
        private Dictionary<int, AmrtData> _he;
        /// <summary>
        /// All product ions in ascending calibrated mass, rebuilt by each SortIons call.
        /// </summary>
        private AmrtData[] _heByMass;
        private ParentChild[] _parentChildren;
        private ParentChild[] _inSourceParentChildren;
        private ChildParent[] _childParents;
        /// <summary>
        /// Maps a precursor ID to its bin by direct indexing; the length is the highest precursor
        /// ID plus one, and a slot stays null when no bin has that precursor as parent.
        /// </summary>
        private ParentChild[] _leIDToPC;

        /// <summary>
        /// Indexed by protein Key in GroupByProtein, so the Key of each protein must equal its
        /// position in this list.
        /// </summary>
        private List<ProteinData> _proteins;
        private List<ProteinMatched> _sortedProts = new List<ProteinMatched>();
        /// <summary>
        /// Protein key to its matched protein; GroupByProtein replaces it, and WriteMatchToPPM
        /// looks up and locks the current instance.
        /// </summary>
        private Dictionary<int, ProteinMatched> _protDictionary = new Dictionary<int, ProteinMatched>();
        private List<PepPrecursorProductMatch> _rawMatch = new List<PepPrecursorProductMatch>();
        private readonly List<PepPrecursorProductMatch> _matchedRawPeps = new List<PepPrecursorProductMatch>();
        private Dictionary<int, Set<int>> _homologListPerProteinKey = new Dictionary<int, Set<int>>();
        private readonly Dictionary<int, List<int>> _homologsPerLeID = new Dictionary<int, List<int>>();
        private readonly Dictionary<int, List<PepPrecursorProductMatch>> _homologMatchesPerLeID = new Dictionary<int, List<PepPrecursorProductMatch>>();
        private readonly HomologMatches _homologMatch = new HomologMatches();

        private AminoAcidDB _aaDB;
        private AminoAcidDB _labeledAaDB;
        private AminoAcidDB.AminoAcid _unModifiedCystein;
        private Digest _digest;
        private Calibration _calibration;
        /// <summary>
        /// Fragment position limits handed to Calibrate along with the proteins of the
        /// model-optimization pass.
        /// </summary>
        private readonly Peptide.FragLimits _fragLimits = new Peptide.FragLimits { nTermFragStart = 1, nTermFragEnd = -1, cTermFragStart = 1, cTermFragEnd = -1 };

        private readonly Func<List<PepPrecursorProductMatch>> ppmListFactory = () => new List<PepPrecursorProductMatch>();
        /// <summary>
        /// One fragment buffer per thread, cleared and reused by each MatchFragments call, so
        /// peptides matched at once on several threads never share a list.
        /// </summary>
        private readonly ThreadLocal<List<Fragment>> tempFragmentsTLS = new ThreadLocal<List<Fragment>>(() => new List<Fragment>());
        private readonly List<Fragment> tempBuddyFragments = new List<Fragment>();
        private readonly IEqualityComparer<AmrtData> idComparer = new AmrtIDComparer();
        private bool[] bFragsTemp = new bool[64];
        private bool[] yFragsTemp = new bool[64];

        private int _iDisulfideMod;
        private int _iNTermAcetylationMod;
        private int _iCTermAmidationMod;
        private int _nLinkedGlycoModIndex = -1;
        private Modification _ntermAcetylation;
        private List<Modification> _ntermAcetylationList = new List<Modification>();

        // Random-match model gathered from the decoy proteins of the raw pass.
        private readonly long[] _countRandomBMatches = new long[MaxFragmentationModelLen + 1];
        private readonly long[] _countRandomYMatches = new long[MaxFragmentationModelLen + 1];
        private readonly long[] _potentialRandomBMatches = new long[MaxFragmentationModelLen + 1];
        private readonly long[] _potentialRandomYMatches = new long[MaxFragmentationModelLen + 1];
        /// <summary>
        /// Totals over all decoy peptides, including positions beyond the per-position limit;
        /// AccumulateRandomMatches adds to them with Interlocked, since several threads may add at
        /// once.
        /// </summary>
        private long _lTotalRandFragsMatched;
        private long _lTotalRandPotentialFragsMatched;
        private long _countRandomComplementaryMatches;
        private long _potentialRandomComplementaryMatches;
        private long _countRandomLossMatches;
        private long _potentialLossMatches;
        private long _lNumRandomPeptides;
        private readonly double _defaultProbabilityOfSingleMatch = DefaultProbabilityOfMatch;
        private readonly double _defaultProbabilityOfComplementaryMatch = DefaultProbabilityOfMatch;
        private readonly double _defaultProbabilityOfLossMatch = DefaultProbabilityOfMatch;
        private readonly double[] _defaultProbabilityOfBMatch = Enumerable.Repeat(DefaultProbabilityOfMatch, MaxFragmentationModelLen + 1).ToArray();
        private readonly double[] _defaultProbabilityOfYMatch = Enumerable.Repeat(DefaultProbabilityOfMatch, MaxFragmentationModelLen + 1).ToArray();
        /// <summary>
        /// The working probabilities and their logarithms start empty or zero and are filled from
        /// the random-match counts above.
        /// </summary>
        private double _probabilityOfSingleMatch;
        private double _probabilityOfComplementaryMatch;
        private double _probabilityOfLossMatch;
        private double _logP, _logQ;
        private double _logPofComplementarymatch, _logQofComplementarymatch;
        private double _logPofLosses, _logQofLosses;
        private double[] _probabilityOfBMatch = new double[0];
        private double[] _probabilityOfYMatch = new double[0];
        private double[] _logPOfBMatch = new double[0];
        private double[] _logQOfBMatch = new double[0];
        private double[] _logPOfYMatch = new double[0];
        private double[] _logQOfYMatch = new double[0];
        private readonly double[] _cachedfactLn = new double[200];
        /// <summary>
        /// Holds 1/n! for n from 1 to 5: index 0 is 1/1!, index 4 is 1/120.
        /// </summary>
        private readonly List<double> _factorialFrac = new List<double> { 1.0, 1.0 / 2, 1.0 / 6, 1.0 / 24, 1.0 / 120 };

        /// <summary>
        /// Stores the parameter groups, marks the search as labeled when there is at least one
        /// labeled modification, and ORs the enriched and phospho flags over all variable
        /// modifications. For example, one enriched mod among three is enough to set _bIsEnriched.
        /// </summary>
        public IonAccounting(InputParams inparams, IStatusReporter reporter)
        {
            _params = inparams;
            _processingParams = inparams.Parameters;
            _ioParams = inparams.InputOutputParams;
            _progReporter = new StatusReporterAdapter(reporter);
            _isLabeled = _processingParams.LabeledModifications.Count > 0;
            foreach (int mod in _processingParams.VariableModifications)
            {
                var description = ModificationDescription.GetMod(mod);
                _bIsEnriched |= description.IsEnriched;
                _bHasPhosphoVarmod |= description.IsPhosphoMod;
            }
        }

        /// <summary>
        /// The order of these calls is fixed by their shared state: Setup creates _calibration and
        /// the digest that the passes use, and ReadSpectrum fills the ion tables that everything
        /// else reads.
        /// </summary>
        public void Process()
        {
            Setup();
            ReadSpectrum();

            _progReporter.LogOutputMessage("Model Optimization");
            // With the flag true, matching and depletion serve only the model optimization;
            // Calibrate then learns from the proteins this first pass sorted.
            RawMatch(true);
            Deplete(true);
            _calibration.Calibrate(_sortedProts, _fragLimits, MaxFragmentationModelLen);
            // ApplyMassCalibration changes MassCal on the precursors and products, so the
            // mass-sorted arrays are rebuilt before any further binary search.
            if (_calibration.MassCal.IsGood)
            {
                _calibration.MassCal.ApplyMassCalibration(_le, _he);
                SortIons();
            }
            // Every ion claimed by the calibration pass is freed, and the match containers are
            // emptied, so the search proper starts over with the new models.
            ResetSearch();

            RawMatch(false);
            Deplete(false);
            Pass2Depletion();
            VariableMods();
            ProcessedPeptides();
            PartialDigestPeptides();
            FindDiSulfides();
            FindGlycosylations();
            SweepPass();

            // The remaining steps work on the final depleted set of matches in turn: conversion of
            // the match type, removal of depleted matches and weak proteins, then scoring,
            // filtering, unique-peptide marking and hit counting.
            var matched = DepleteInternal();
            ConvertPepFrag2ToPepFrag1(matched);
            RemoveDepletedMatches();
            RemoveBadProteins(ref _sortedProts);
            CalculateProteinScores();
            FilterProteins();
            MarkProtWithUniquePeptides();
            int numHits = MarkHits();
            _progReporter.LogOutputMessage("{0} proteins identified", numHits);

            WriteResults();
        }

        private void Setup()
        {
            _aaDB = new AminoAcidDB();
            // The cysteine entry is read before ApplyModifications runs, so it does not carry the
            // fixed modifications applied next.
            _unModifiedCystein = new AminoAcidDB.AminoAcid(_aaDB['C']);
            _aaDB.ApplyModifications(_processingParams.FixedModifications);
            if (_isLabeled)
            {
                _labeledAaDB = new AminoAcidDB();
                // The labeled table carries the fixed modifications plus the labeled ones, in that
                // order, in one list.
                _labeledAaDB.ApplyModifications(_processingParams.FixedModifications.Concat(_processingParams.LabeledModifications).ToList());
            }

            _progReporter.ReportDescription("Reading {0}", _ioParams.ProteinReaderParams.ProteinFastAFile);
            var fasReader = new FasFileReader(_ioParams.ProteinReaderParams);
            _proteins = fasReader.Proteins;
            // Every protein whose Type is not Regular is counted as a decoy in this log line.
            _progReporter.LogOutputMessage("{0} proteins read, {1} of them {2} decoys", _proteins.Count,
                _proteins.Count(p => p.Type != ProteinData.DBType.Regular), _ioParams.ProteinReaderParams.dbType);

            _digest = new Digest(_processingParams.Digests, _aaDB);
            _digest.SetVariableMods(_processingParams.VariableModifications);
            _digest.MaxVarMods = _processingParams.MaxVarMods;
            // Calibration gets the enriched flag and the full protein list, decoys included.
            _calibration = new Calibration(_bIsEnriched, _proteins, _processingParams);
        }

        private void ReadSpectrum()
        {
            _progReporter.ReportDescription("Reading {0}", _ioParams.SpectrumFile);
            // Binary input keeps a handle on the underlying BinaryFileReader for the binary result
            // writer; both kinds of input are then read through the same ISpectrumReader
            // interface.
            if (_ioParams.IsBinary)
            {
                var binaryReader = new BinarySpectrumReader(_ioParams.SpectrumFile, _params);
                _binaryReader = binaryReader.Reader;
                _reader = binaryReader;
            }
            else
            {
                _reader = new SpectrumXMLReader(_ioParams.SpectrumFile);
            }
            // The mobility flag is written back into the shared processing parameters, so later
            // code reads it from there.
            _processingParams.HasMobilityData = _reader.HasMobilityData;
            // ToDictionary throws on a duplicate ID, so each ion ID must be unique among its kind;
            // null entries are dropped first.
            _le = _reader.LE.Where(a => a != null).ToDictionary(a => a.ID);
            _he = _reader.HE.Where(a => a != null).ToDictionary(a => a.ID);
            _parentChildren = _reader.Bins;
            _inSourceParentChildren = _reader.InSourceBins;
            _childParents = _reader.ChildParentTable;
            // With precursor IDs 0, 3 and 7 the array has length 8; an empty precursor table gives
            // length 0.
            _leIDToPC = new ParentChild[_le.Count == 0 ? 0 : _le.Keys.Max() + 1];
            foreach (var pc in _parentChildren)
            {
                _leIDToPC[pc.Parent.ID] = pc;
            }
            // The first sort happens here, before any matching, because every mass search depends
            // on it.
            SortIons();
            _progReporter.LogOutputMessage("{0} precursors, {1} products, {2} precursor/product bins", _le.Count, _he.Count, _parentChildren.Length);
        }

        private void SortIons()
        {
            // A fresh array each call, so it reflects MassCal values as they are after any
            // calibration.
            _heByMass = _he.Values.OrderBy(a => a.MassCal).ToArray();
            // Both bin arrays are sorted in place by their precursor's mass.
            Array.Sort(_parentChildren, new SortParentChildLEMass());
            Array.Sort(_inSourceParentChildren, new SortParentChildLEMass());
            var sorter = new SortIonDataLEMass();
            // The children of every bin are sorted too, since MatchFragments scans them upward
            // from a binary-search start and stops at the first child above its window.
            foreach (var pc in _parentChildren.Concat(_inSourceParentChildren))
            {
                Array.Sort(pc.Children, sorter);
            }
        }

        /// <summary>
        /// Forgets the matches of the calibration pass, so the search starts again on free ions.
        /// </summary>
        private void ResetSearch()
        {
            // Every precursor and product goes back to Free, including those claimed during
            // calibration.
            ClearMatchedAmrts();
            _homologMatch.Clear();
            // The protein list and dictionary are replaced rather than cleared, which leaves the
            // list object passed to Calibrate untouched.
            _sortedProts = new List<ProteinMatched>();
            _protDictionary = new Dictionary<int, ProteinMatched>();
            _matchedRawPeps.Clear();
            _rawMatch.Clear();
        }

        #region Matching
        private static double GetMuWindowFromPPM(double mass, float ppm)
        {
            // Converts a ppm tolerance to daltons: 1000 Da at 10 ppm gives a window of 0.01 Da.
            return mass * ppm / 1000000.0;
        }

        private IEnumerable<AmrtData> FindMatchingAmrts(AmrtData[] data, int start, int length, double mass, float ppmTolerance)
        {
            // The ion, delta-mass and glycan searches below all delegate to GetMassMatched
            // overloads with the same tolerance in ppm.
            return GetMassMatched(data, start, length, mass, ppmTolerance);
        }

        private IEnumerable<DeltaMassPair> FindMatchingByDeltaMass(List<DeltaMassPair> data, double deltaMass, float ppmTolerance)
        {
            return GetMassMatched(data, deltaMass, ppmTolerance);
        }

        private IEnumerable<PolySaccharide> FindMatchingGlyco(List<PolySaccharide> data, double deltaMass, double totalMass,
            float ppmTolerance, IComparer<PolySaccharide> comparer)
        {
            return GetMassMatched(data, deltaMass, totalMass, ppmTolerance, comparer);
        }

        private void GetFragments(IEnumerable<Modification> modifications, ProteinData.SubSequence sequence, Fragment.Type enabledTypes,
            Peptide.FragLimits limits, List<Fragment> fragments)
        {
            // Fragments are always built from the base amino-acid table, never the labeled one,
            // and are appended to the caller's list.
            new Peptide(sequence, _aaDB, false).GetFragments(modifications, enabledTypes, fragments, limits);
        }

        /// <summary>
        /// Matches the theoretical fragments of a peptide to the product ions of one bin. Each
        /// fragment takes the closest free product within prodMuWindowPPM, and each product is
        /// used by one fragment at most. The matches are added to products; numN and numC count
        /// the distinct N- and C-terminal positions matched, numNLoss and numCLoss those with a
        /// neutral loss.
        /// </summary>
        private void MatchFragments(ParentChild parentChild, ProteinData.SubSequence sequence, IEnumerable<Modification> modifications,
            Fragment.Type enabledTypes, float prodMuWindowPPM, Peptide.FragLimits limits, ref List<PepPrecursorProductMatch.ProductMatch> products,
            out int numMatched, out int numN, out int numC, out int numNLoss, out int numCLoss)
        {
            numMatched = numN = numC = numNLoss = numCLoss = 0;
            // A null list is created here, and because it is passed by ref, the caller gets it
            // back.
            if (products == null)
            {
                products = new List<PepPrecursorProductMatch.ProductMatch>();
            }
            // The thread-local buffer still holds the previous call's fragments, so it is cleared
            // before the new ones are generated.
            var fragments = tempFragmentsTLS.Value;
            fragments.Clear();
            GetFragments(modifications, sequence, enabledTypes, limits, fragments);

            var children = parentChild.Children;
            // Products already in the list are marked used, so a second call with the same list,
            // for example another modification form, cannot claim them again.
            var used = new HashSet<int>(products.Select(p => p.product.ID));
            var nSeen = new HashSet<int>();
            var cSeen = new HashSet<int>();
            // Fragments are taken in generation order, so an earlier fragment can take a product
            // that a later fragment is closer to.
            foreach (var fragment in fragments)
            {
                double window = GetMuWindowFromPPM(fragment.Mass, prodMuWindowPPM);
                AmrtData best = null;
                int bestIndex = -1;
                // For a fragment of 500.0 Da at 20 ppm the window is 0.01 Da, so only children
                // from 499.99 to 500.01 Da are examined; ascending child masses let the scan stop
                // at the upper bound.
                for (int i = children.BinarySearchMass(0, children.Length, fragment.Mass - window);
                     i < children.Length && children[i].MassCal <= fragment.Mass + window; i++)
                {
                    var child = children[i];
                    // Under DepleteFragments a product claimed by another match is skipped;
                    // otherwise claimed products can be shared between peptides.
                    if (used.Contains(child.ID) || (_processingParams.DepleteFragments && child.Status != AmrtData.State.Free))
                    {
                        continue;
                    }
                    // The comparison is strict, so on an equal error the earlier, lighter child is
                    // kept.
                    if (best == null || Math.Abs(child.MassCal - fragment.Mass) < Math.Abs(best.MassCal - fragment.Mass))
                    {
                        best = child;
                        bestIndex = i;
                    }
                }
                if (best == null)
                {
                    continue;
                }
                used.Add(best.ID);
                // The error is observed minus theoretical: 0.002 Da on a 500 Da fragment is 4 ppm.
                double errDA = best.MassCal - fragment.Mass;
                // Time and drift errors are taken as precursor minus product, and each new match
                // starts Free until a later step claims it.
                products.Add(new PepPrecursorProductMatch.ProductMatch
                {
                    product = best,
                    prodIndex = bestIndex,
                    fragment = new Fragment(fragment),
                    Status = PepPrecursorProductMatch.State.Free,
                    massErrProdDA = errDA,
                    massErrProdPPM = 1000000.0 * errDA / fragment.Mass,
                    retTError = parentChild.Parent.RetT - best.RetT,
                    driftError = parentChild.Parent.Mobility - best.Mobility
                });
                numMatched++;
                // Any fragment whose kind has no B_type bit is counted on the C-terminal side.
                bool nTerm = (fragment.Kind & Fragment.Type.B_type) != 0;
                // Loss fragments are counted every time they match, while no-loss fragments count
                // once per position, because HashSet.Add returns false on a repeat.
                if (fragment.Loss != Neutral.LossType.None)
                {
                    if (nTerm) numNLoss++; else numCLoss++;
                }
                else if (nTerm ? nSeen.Add(fragment.position) : cSeen.Add(fragment.position))
                {
                    if (nTerm) numN++; else numC++;
                }
            }
        }

        /// <summary>
        /// Matches one digest peptide, in each of its variable-modification forms, to the free
        /// precursors within precMuWindowPPM (and within retWin of retT when retT is not
        /// negative). A candidate needs numBYLMin fragments and, when given, must pass the rule
        /// tester. Without allowMultipleMatches only the candidate with most fragments is kept.
        /// </summary>
        private void MatchPeptide(ProteinData protein, Digest.DigestResult digestSequence, List<PepPrecursorProductMatch> pepsMatched,
            bool bRaw, float precMuWindowPPM, float prodMuWindowPPM, int numBYLMin, double ionLeMuMin,
            bool applyRTModel, bool matchGlycopeptide, bool allowMultipleMatches, RuleTester passesRules,
            float retT, float retWin, out int sumProductIons)
        {
            sumProductIons = 0;
            var candidates = new List<PepPrecursorProductMatch>();
            // With no variable-modification sets, one empty set is used, so the peptide is tried
            // once with only its fixed modifications.
            var varModSets = digestSequence.VarMods.Count > 0 ? digestSequence.VarMods : new List<List<Modification>> { new List<Modification>() };
            // Decoys feed the random-match model only in the raw pass.
            bool isDecoy = bRaw && protein.Type != ProteinData.DBType.Regular;
            foreach (var varMods in varModSets)
            {
                var pep = new PepPrecursorProductMatch.PepDescription
                {
                    Mass = digestSequence.MHPlus,
                    sequence = digestSequence.Sequence,
                    Modifications = digestSequence.FixedMods.Concat(varMods).ToList()
                };
                float? modelRT = null;
                float modelWindow = 0;
                // The retention-time filter applies only when asked for and when the model is
                // usable: for example, a model time of 30 with a median deviation of 0.2 accepts
                // precursors between 29 and 31. A null model time disables the filter.
                if (applyRTModel && _calibration.RtModel.IsOK)
                {
                    modelRT = _calibration.RtModel.CalcRTFromModel(pep.sequence, pep.Modifications, pep.Mass);
                    modelWindow = modelRT.HasValue ? 5 * _calibration.RtModel.MedianDetaT(modelRT.Value) : 0;
                }
                // A negative retT switches off the retention-time window of the precursor search.
                foreach (var match in GetPepPrecursorMatches(pep.Mass, retT, precMuWindowPPM, prodMuWindowPPM, retT >= 0, retWin, pep, _processingParams.EnabledFragmentTypes))
                {
                    var parent = match.parentChild.Parent;
                    // Precursors lighter than ionLeMuMin are dropped before any statistics are
                    // computed.
                    if (parent.MassCal < ionLeMuMin || (modelRT.HasValue && Math.Abs(parent.RetT - modelRT.Value) > modelWindow))
                    {
                        continue;
                    }
                    // The match type records the pass: PepFrag1 for raw matches, PepFrag2 for
                    // later ones.
                    match.pepMatchType = bRaw ? PepPrecursorProductMatch.MatchType.PepFrag1 : PepPrecursorProductMatch.MatchType.PepFrag2;
                    match.statistics.byTheoretical = Scoring.CalcBYTheoretical(pep.sequence.Length, parent.Counts);
                    CalcLEMatchStats(match);
                    // Decoy matches are counted before the fragment minimum and the rules are
                    // applied, so the random model also includes weak random matches.
                    if (isDecoy)
                    {
                        AccumulateRandomMatches(match);
                    }
                    if (CountedFragments(match) < numBYLMin || (passesRules != null && !passesRules(match)))
                    {
                        continue;
                    }
                    candidates.Add(match);
                }
            }
            // The kept candidate has the most products; on a tie, the one with the smallest
            // absolute precursor mass error in daltons wins.
            if (!allowMultipleMatches && candidates.Count > 1)
            {
                var best = candidates.OrderByDescending(m => m.products.Count)
                    .ThenBy(m => Math.Abs(m.parentChild.Parent.MassCal - m.pepData.Mass)).First();
                candidates.Clear();
                candidates.Add(best);
            }
            // The product total covers only the candidates actually added to pepsMatched.
            foreach (var match in candidates)
            {
                sumProductIons += match.products.Count;
            }
            pepsMatched.AddRange(candidates);
        }

        /// <summary>
        /// Counts, for a decoy match, which b/y positions and complementary pairs were matched
        /// out of those possible; CalcRandomWeights turns the counts into probabilities.
        /// </summary>
        private void AccumulateRandomMatches(PepPrecursorProductMatch match)
        {
            // The flags are sized by peptide length plus one, so positions 1 to len index them
            // directly.
            int len = match.pepData.sequence.Length;
            var bSeen = new bool[len + 1];
            var ySeen = new bool[len + 1];
            // Loss fragments are counted only as losses and set no position flag; fragment kinds
            // other than B and Y are not counted at all.
            long losses = 0;
            foreach (var prod in match.products)
            {
                if (prod.fragment.Loss != Neutral.LossType.None)
                    losses++;
                else if (prod.fragment.Kind == Fragment.Type.B)
                    bSeen[prod.fragment.position] = true;
                else if (prod.fragment.Kind == Fragment.Type.Y)
                    ySeen[prod.fragment.position] = true;
            }
            long matched = 0, complementary = 0;
            // Only the len - 1 internal cleavage sites are potential matches; position 0 and
            // position len are never counted.
            for (int pos = 1; pos < len; pos++)
            {
                // Per-position counters stop at MaxFragmentationModelLen, so a 60-residue peptide
                // adds positions 51 to 59 only to the totals.
                if (pos <= MaxFragmentationModelLen)
                {
                    Interlocked.Increment(ref _potentialRandomBMatches[pos]);
                    Interlocked.Increment(ref _potentialRandomYMatches[pos]);
                    if (bSeen[pos]) Interlocked.Increment(ref _countRandomBMatches[pos]);
                    if (ySeen[pos]) Interlocked.Increment(ref _countRandomYMatches[pos]);
                }
                if (bSeen[pos]) matched++;
                if (ySeen[pos]) matched++;
                // A pair is complementary when b at pos and y at len - pos are both matched: in an
                // 8-residue peptide, b3 pairs with y5.
                if (bSeen[pos] && ySeen[len - pos]) complementary++;
            }
            Interlocked.Add(ref _lTotalRandFragsMatched, matched);
            // Each site offers one b and one y fragment, so a 10-residue peptide adds 18 potential
            // fragments, 9 potential complementary pairs and 18 potential losses; Math.Max keeps a
            // 1-residue peptide at 0.
            Interlocked.Add(ref _lTotalRandPotentialFragsMatched, 2L * Math.Max(0, len - 1));
            Interlocked.Add(ref _countRandomComplementaryMatches, complementary);
            Interlocked.Add(ref _potentialRandomComplementaryMatches, Math.Max(0, len - 1));
            Interlocked.Add(ref _countRandomLossMatches, losses);
            Interlocked.Add(ref _potentialLossMatches, 2L * Math.Max(0, len - 1));
        }

        /// <summary>
        /// The fragment count the minimums are tested against: no-loss fragments under
        /// NoLossScoring, distinct b and y positions under UseNonRedundantBYMin, else all.
        /// </summary>
        private int CountedFragments(PepPrecursorProductMatch match)
        {
            // NoLossScoring takes precedence when both settings are on.
            if (_processingParams.NoLossScoring)
            {
                return match.statistics.numFragNoLossMatched;
            }
            if (_processingParams.UseNonRedundantBYMin)
            {
                return match.statistics.numFragsBNonRedundant + match.statistics.numFragsYNonRedundant;
            }
            return match.statistics.numFragsMatched;
        }

        /// <summary>
        /// Accumulates statistics over the non-depleted products of one match. The counts are added
        /// onto the ref values and never reset, and positions already flagged in the two caller
        /// arrays are not counted again, so the arrays need length len + 1.
        /// </summary>
        private void CalcProductStatistics(PepPrecursorProductMatch match, bool[] cterminGpModFrags, bool[] nterminGpModFrags,
            ref int numFragsBNonRedundant, ref int numFragsYNonRedundant, ref int numFragsNoLoss, ref int numFragsMatched,
            ref int numGpFragments, ref float prodIntensitySum, ref bool hasPhosphoTell)
        {
            int len = match.pepData.sequence.Length;
            foreach (var prod in match.products)
            {
                if (prod.Status == PepPrecursorProductMatch.State.Depleted)
                {
                    continue;
                }
                // Positions are clamped to the peptide length, so a larger position is recorded at
                // len.
                int pos = Math.Min(prod.fragment.position, len);
                switch (prod.fragment.Kind)
                {
                    case Fragment.Type.A:
                    case Fragment.Type.B:
                    case Fragment.Type.C:
                        if (!nterminGpModFrags[pos])
                        {
                            nterminGpModFrags[pos] = true;
                            numFragsBNonRedundant++;
                        }
                        break;
                    case Fragment.Type.X:
                    case Fragment.Type.Y:
                    case Fragment.Type.Z:
                        if (!cterminGpModFrags[pos])
                        {
                            cterminGpModFrags[pos] = true;
                            numFragsYNonRedundant++;
                        }
                        // A C-terminal fragment covering the whole peptide, with a loss at or
                        // after p in the loss enumeration, marks the phospho tell.
                        if (pos == len && prod.fragment.Loss >= Neutral.LossType.p)
                        {
                            hasPhosphoTell = true;
                        }
                        break;
                    case Fragment.Type.GD:
                    case Fragment.Type.GF:
                    case Fragment.Type.GP:
                    case Fragment.Type.GP203:
                        numGpFragments++;
                        break;
                }
                // Every non-depleted product counts as matched and adds its intensity, whatever
                // its kind; glycan fragments are counted separately as well.
                if (prod.fragment.Loss == Neutral.LossType.None)
                {
                    numFragsNoLoss++;
                }
                numFragsMatched++;
                prodIntensitySum += prod.product.Counts;
            }
        }
        #endregion

        #region Rules
        /// <summary>
        /// A raw (pass 1) match needs NumBYLMin counted fragments; for plain samples also the
        /// theoretical-ratio minimum and a product/precursor intensity ratio within limits.
        /// </summary>
        private bool PassesRawMatchRules(PepPrecursorProductMatch match)
        {
            int counted = CountedFragments(match);
            if (counted < _processingParams.NumBYLMin)
            {
                return false;
            }
            // Enriched and labeled searches skip both ratio tests.
            if (!_bIsEnriched && !_isLabeled)
            {
                // With 20 theoretical fragments and a minimum ratio of 0.25, at least 5 counted
                // fragments are needed.
                if (counted < match.statistics.byTheoretical * _processingParams.MinRatioTheoreticalBY)
                {
                    return false;
                }
                float ratio = match.statistics.ratioIntenProdPrec;
                if (ratio > _processingParams.MaxSumProdIntenToPrec || ratio < _processingParams.MinSumProdIntenToPrec)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A heavy-labelled match must pass the raw rules and carry the charge of its light
        /// partner.
        /// </summary>
        private bool PassesLabeledRawMatchRules(PepPrecursorProductMatch lightMatch, PepPrecursorProductMatch match)
        {
            // A null light match leaves only the raw rules to decide.
            return PassesRawMatchRules(match)
                && (lightMatch == null || lightMatch.parentChild.Parent.FidZ == match.parentChild.Parent.FidZ);
        }

        /// <summary>
        /// Later passes need numBYLMin fragments (counted as the settings say when
        /// bCountBySettings, else all products) and product mass errors consistent with each
        /// other: their spread around their mean must stay within maxSpreadPPM, which a random
        /// assignment across the product window rarely does.
        /// </summary>
        private bool PassesPass2Rules(PepPrecursorProductMatch match, int numBYLMin, bool bCountBySettings, float maxSpreadPPM)
        {
            // Depleted products take no part in the count or the mass-error spread.
            var products = match.products.Where(p => p.Status != PepPrecursorProductMatch.State.Depleted).ToList();
            int counted = bCountBySettings ? CountedFragmentsOf(products) : products.Count;
            if (counted < numBYLMin)
            {
                return false;
            }
            // The spread needs at least two errors; a single product passes once the minimum is
            // met.
            if (products.Count < 2)
            {
                return true;
            }
            var errors = products.Select(p => 1000000.0 * (p.product.MassCal - p.fragment.Mass) / p.fragment.Mass).ToList();
            double mean = errors.Average();
            // This is the sample standard deviation: errors of 2, 4 and 6 ppm have mean 4 and
            // spread sqrt((4 + 0 + 4) / 2) = 2 ppm.
            double spread = Math.Sqrt(errors.Sum(e => (e - mean) * (e - mean)) / (errors.Count - 1));
            return spread <= maxSpreadPPM;
        }

        /// <summary>
        /// Gives the same count as CountedFragments, but from a given product list instead of the
        /// stored statistics, with NoLossScoring again taking precedence.
        /// </summary>
        private int CountedFragmentsOf(List<PepPrecursorProductMatch.ProductMatch> products)
        {
            if (_processingParams.NoLossScoring)
            {
                return products.Count(p => p.fragment.Loss == Neutral.LossType.None);
            }
            if (_processingParams.UseNonRedundantBYMin)
            {
                // Distinct positions are counted separately on the N-terminal B_type side and the
                // All_Y_type side, so b4 and y4 count as two.
                return products.Where(p => (p.fragment.Kind & Fragment.Type.B_type) != 0).Select(p => p.fragment.position).Distinct().Count()
                    + products.Where(p => (p.fragment.Kind & Fragment.Type.All_Y_type) != 0).Select(p => p.fragment.position).Distinct().Count();
            }
            return products.Count;
        }

        private bool PassesMissedCleavageRules(PepPrecursorProductMatch match)
        {
            // Missed-cleavage peptides use the configured minimum, counted as the settings say,
            // and a 7.5 ppm spread limit.
            return PassesPass2Rules(match, _processingParams.NumBYLMin, true, 7.5f);
        }

        /// <summary>
        /// Non-specific peptides have many more candidates, so they need one fragment more.
        /// </summary>
        private bool PassesNonSpecificRules(PepPrecursorProductMatch match)
        {
            return PassesPass2Rules(match, _processingParams.NumBYLMin + 1, true, 7.5f);
        }
        #endregion

        #region Scoring and statistics
        /// <summary>
        /// Scores the peptides, gathers the matches by protein (only Matched ones when
        /// bMatchedOnly, else Free ones too), scores the proteins and sorts them best first.
        /// </summary>
        private void CalculateRawProteinScore(List<PepPrecursorProductMatch> matches, out List<ProteinMatched> sortedProts, bool bMatchedOnly = true)
        {
            // When bMatchedOnly is false, Free matches are scored as well; any other status is
            // always left out.
            var kept = matches.Where(m => m.Status == PepPrecursorProductMatch.State.Matched
                || (!bMatchedOnly && m.Status == PepPrecursorProductMatch.State.Free)).ToList();
            // Scoring takes only matches without a ParentMatch, and counts every product of theirs
            // that is not depleted.
            CalculateRawPepScores(kept, m => m.ParentMatch == null, p => p.Status != PepPrecursorProductMatch.State.Depleted);
            sortedProts = GroupByProtein(kept);
        }

        /// <summary>
        /// As CalculateRawProteinScore over all the matches that are not depleted, scoring each
        /// peptide from its matched products only.
        /// </summary>
        private void CalculateRawProteinScore2(List<PepPrecursorProductMatch> matches, out List<ProteinMatched> sortedProts)
        {
            var kept = matches.Where(m => m.Status == PepPrecursorProductMatch.State.Matched
                || m.Status == PepPrecursorProductMatch.State.Free).ToList();
            // Unlike the first variant, only Matched or Free products are counted here, so any
            // other product status is excluded as well as Depleted.
            CalculateRawPepScores(kept, m => m.ParentMatch == null, p => p.Status == PepPrecursorProductMatch.State.Matched || p.Status == PepPrecursorProductMatch.State.Free);
            sortedProts = GroupByProtein(kept);
        }

        private List<ProteinMatched> GroupByProtein(List<PepPrecursorProductMatch> matches)
        {
            // The protein is fetched by using its Key as a list index. Distinct drops a match
            // listed twice under the default equality of the match type, and the coverage mask is
            // sized to the protein length.
            var sortedProts = matches.GroupBy(m => m.pepData.sequence.Protein.Key)
                .Select(g => new ProteinMatched
                {
                    protein = _proteins[g.Key],
                    matches = g.Distinct().ToList(),
                    stats = new ProteinStats { coverageMask = new bool[_proteins[g.Key].Length] }
                }).ToList();
            foreach (var prot in sortedProts)
            {
                CalculateProteinScore(prot);
            }
            SortProteins(sortedProts);
            // Replaces the shared dictionary as a side effect, so later lookups such as
            // WriteMatchToPPM see these protein objects.
            _protDictionary = sortedProts.ToDictionary(p => p.protein.Key);
            return sortedProts;
        }

        /// <summary>
        /// Sorts in place with the comparer ProteinMatched supplies.
        /// </summary>
        private void SortProteins(List<ProteinMatched> proteins)
        {
            proteins.Sort(ProteinMatched.StableCompare);
        }

        /// <summary>
        /// Scores every protein and fills the match counts, errors and amount of each.
        /// </summary>
        private void CalculateProteinScores()
        {
            foreach (var prot in _sortedProts)
            {
                // A protein made outside GroupByProtein may lack a coverage mask, so one is
                // created at its length before scoring.
                if (prot.stats.coverageMask == null)
                {
                    prot.stats.coverageMask = new bool[prot.protein.Length];
                }
                CalculateProteinScore(prot);
                var stats = prot.stats;
                // Matches with a ParentMatch are not counted as peptides; a match counts as
                // modified when its type is VarMod or its statistics flag it as PTM.
                var peptides = prot.matches.Where(m => m.ParentMatch == null).ToList();
                stats.numPepMatches = peptides.Count;
                stats.numVarModMatches = peptides.Count(m => m.pepMatchType == PepPrecursorProductMatch.MatchType.VarMod || m.statistics.isPTM);
                var products = prot.matches.SelectMany(m => m.products).Where(p => p.Status == PepPrecursorProductMatch.State.Matched).ToList();
                stats.numFragMatches = products.Count;
                // The precursor error uses every match of the protein whatever its status, while
                // product errors and time errors use Matched products only.
                stats.rmsMassErrPrec = (float)Rms(prot.matches.Select(m => 1000000.0 * (m.parentChild.Parent.MassCal - m.pepData.Mass) / m.pepData.Mass));
                stats.rmsMassErrProd = (float)Rms(products.Select(p => 1000000.0 * (p.product.MassCal - p.fragment.Mass) / p.fragment.Mass));
                stats.rmsRTErrProd = Rms(prot.matches.SelectMany(m => m.products.Where(p => p.Status == PepPrecursorProductMatch.State.Matched)
                    .Select(p => (double)(m.parentChild.Parent.RetT - p.product.RetT))));
            }
            // The configured response factor is used unless a reference protein below supplies
            // one.
            _processingParams.UsedResponseFactor = _processingParams.ResponseFactor;
            if (!string.IsNullOrEmpty(_processingParams.ProteinForAbsQuan) && _processingParams.ProteinAmtForAbsQuan > 0)
            {
                // The first protein in sorted order whose header contains the reference text and
                // has a positive top-3 intensity is taken as the reference.
                var reference = _sortedProts.FirstOrDefault(p => p.protein.Header.Contains(_processingParams.ProteinForAbsQuan)
                    && p.stats.sumTop3PrecursorIntensity > 0);
                if (reference != null)
                {
                    // A top-3 intensity of 2,000,000 for 50 fmol gives a factor of 40,000, and a
                    // protein with top-3 intensity 1,200,000 is then quantified at 30.
                    _processingParams.UsedResponseFactor = reference.stats.sumTop3PrecursorIntensity / _processingParams.ProteinAmtForAbsQuan;
                }
            }
            foreach (var prot in _sortedProts)
            {
                prot.stats.absQuan = (float)(prot.stats.sumTop3PrecursorIntensity / _processingParams.UsedResponseFactor);
            }
        }

        /// <summary>
        /// The root mean square of the values, 0 for an empty sequence: 3 and 4 give sqrt(12.5),
        /// about 3.54.
        /// </summary>
        private static double Rms(IEnumerable<double> values)
        {
            var list = values.ToList();
            return list.Count == 0 ? 0.0 : Math.Sqrt(list.Sum(v => v * v) / list.Count);
        }

        private void ClearMatchedAmrts()
        {
            foreach (var amrt in _le.Values.Concat(_he.Values))
            {
                amrt.Status = AmrtData.State.Free;
            }
        }

        /// <summary>
        /// Only the ordinary bins are reset; the in-source bins keep their flag.
        /// </summary>
        private void ClearPossibleGlycoAmrts()
        {
            foreach (var pc in _parentChildren)
            {
                pc.IsPossibleGlycoIon = false;
            }
        }

        /// <summary>
        /// Groups the matched and homolog matches of all proteins by their precursor.
        /// </summary>
        private void CalcHomologMatchesPerLeID()
        {
            _homologMatchesPerLeID.Clear();
            foreach (var match in _sortedProts.SelectMany(p => p.matches))
            {
                // Only Matched and HomologUnMatched matches are grouped; a precursor used by
                // matches in several proteins gets one entry per match.
                if (match.Status != PepPrecursorProductMatch.State.Matched && match.Status != PepPrecursorProductMatch.State.HomologUnMatched)
                {
                    continue;
                }
                List<PepPrecursorProductMatch> list;
                if (!_homologMatchesPerLeID.TryGetValue(match.parentChild.Parent.ID, out list))
                {
                    list = new List<PepPrecursorProductMatch>();
                    _homologMatchesPerLeID[match.parentChild.Parent.ID] = list;
                }
                list.Add(match);
            }
        }

        /// <summary>
        /// Accepts a variable-modification match: it claims its precursor and products and joins
        /// its protein's matches.
        /// </summary>
        private void WriteMatchToPPM(PepPrecursorProductMatch match)
        {
            // The check of the precursor status and the claim are made under one lock, so two
            // threads cannot both take the same free precursor.
            lock (_protDictionary)
            {
                ProteinMatched prot;
                // A match is dropped when its protein has no entry from the last grouping, or when
                // its precursor has already been claimed.
                if (!_protDictionary.TryGetValue(match.pepData.sequence.Protein.Key, out prot)
                    || match.parentChild.Parent.Status != AmrtData.State.Free)
                {
                    return;
                }
                match.pepMatchType = PepPrecursorProductMatch.MatchType.VarMod;
                match.Status = PepPrecursorProductMatch.State.Matched;
                match.parentChild.Parent.Status = AmrtData.State.Matched;
                // Every product of the match becomes Matched; the product ions themselves are
                // claimed only when DepleteFragments is on.
                foreach (var prod in match.products)
                {
                    prod.Status = PepPrecursorProductMatch.State.Matched;
                    if (_processingParams.DepleteFragments)
                    {
                        prod.product.Status = AmrtData.State.Matched;
                    }
                }
                prot.matches.Add(match);
            }
        }

        private void SaveDebugCSV(string name)
        {
            // Writes only when user output and debug saving are both enabled.
            if (_ioParams.IsUserOutputEnabled && _ioParams.SaveDebug)
            {
                DumpMatch(_sortedProts.SelectMany(p => p.matches).ToList(), name, true, false);
            }
        }
        #endregion

        #region Results
        /// <summary>
        /// Fills the per-peptide values the writers report, then writes the workflow XML, the
        /// final CSV files and, as asked, the binary result and the export zip.
        /// </summary>
        private void WriteResults()
        {
            // IDs run consecutively across all proteins in sorted order: proteins with 3 and 2
            // matches get IDs 0 to 4.
            int componentID = 0;
            foreach (var prot in _sortedProts)
            {
                // The pI is computed over the whole protein sequence with the base amino-acid
                // table.
                prot.protein.PI = new Peptide(prot.protein, _aaDB, true).IsoElectricPoint;
                foreach (var match in prot.matches)
                {
                    var parent = match.parentChild.Parent;
                    match.componentID = componentID++;
                    match.statistics.massErrDA = parent.MassCal - match.pepData.Mass;
                    match.statistics.massErrPPM = 1000000.0 * match.statistics.massErrDA / match.pepData.Mass;
                    // The time error is measured against the model time stored in the match
                    // statistics.
                    match.statistics.rtError = parent.RetT - match.statistics.modelRT;
                    match.statistics.fragmentStr = string.Join(",", match.products
                        .Where(p => p.Status == PepPrecursorProductMatch.State.Matched)
                        .Select(p => p.fragment.FragmentRepresentation(true)));
                    // A score above the green limit gives 1, below the red limit gives 4,
                    // otherwise 3: with limits 6 and 2, a score of 4 gives 3.
                    match.statistics.autoCurate = match.statistics.pepScore > _processingParams.CuratePepGreenGT ? 1
                        : match.statistics.pepScore < _processingParams.CuratePepRedLT ? 4 : 3;
                }
                // A protein takes its best, that is lowest, peptide value, and 4 when it has no
                // matches.
                prot.stats.autoCurate = prot.matches.Count == 0 ? 4 : prot.matches.Min(m => m.statistics.autoCurate);
            }
            // The CSV files get only the hits, while the XML, binary and export writers receive
            // every sorted protein.
            var hits = _sortedProts.Where(p => p.stats.IsHit).ToList();
            var writer = new WorkflowXMLWriter(_le, _he, _parentChildren, _proteins, _params, _reader, _progReporter);
            if (_ioParams.WriteXML)
            {
                writer.WriteXML(_processingParams.UsedResponseFactor, _protDictionary, _sortedProts, _homologListPerProteinKey);
            }
            WriteFinalCSVs(hits);
            // For XML input _binaryReader is null when it is passed here.
            if (_ioParams.WriteBinary)
            {
                string file = Path.Combine(_ioParams.OutputDir, _ioParams.Basefile + "_IA_workflow.bin");
                new BinarySearchResultWriter(_params, _proteins).Write(file, _binaryReader, _sortedProts, _calibration, _homologListPerProteinKey);
            }
            if (_ioParams.WritePLGSExport)
            {
                writer.WritePLGSExport(_processingParams.UsedResponseFactor, _protDictionary, _sortedProts, _homologListPerProteinKey);
            }
        }

        /// <summary>
        /// Quotes a field and doubles any inner quotes: a"b becomes "a""b"; null becomes an empty
        /// quoted field.
        /// </summary>
        private static string Csv(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Writes _IA_final_protein.csv (one line per protein found), _IA_final_peptide.csv and
        /// _IA_final_fragment.csv (one line per peptide and per matched fragment).
        /// </summary>
        private void WriteFinalCSVs(List<ProteinMatched> hits)
        {
            // The invariant culture keeps '.' as the decimal mark whatever the machine's locale.
            var inv = CultureInfo.InvariantCulture;
            string basePath = Path.Combine(_ioParams.OutputDir, _ioParams.Basefile);
            // Existing files are overwritten, and the UTF-8 encoding writes no byte-order mark.
            using (var protWriter = new StreamWriter(basePath + "_IA_final_protein.csv", false, new UTF8Encoding(false)))
            {
                protWriter.WriteLine("protein.Key,protein.Entry,protein.Accession,protein.Description,protein.MW,protein.pI,protein.score,protein.falsePositiveRate,protein.coverage,protein.matchedPeptides,protein.matchedProducts,protein.top3PrecursorIntensity,protein.fmol,protein.ng");
                foreach (var prot in hits)
                {
                    // The ng column is fmol times molecular weight times 1e-6: 30 fmol of a 50,000
                    // Da protein gives 1.5 ng.
                    protWriter.WriteLine(string.Join(",", prot.protein.Key.ToString(inv), Csv(prot.protein.Entry), Csv(prot.protein.Accession),
                        Csv(prot.protein.Description), prot.protein.Mass.ToString("F4", inv), prot.protein.PI.ToString("F2", inv),
                        prot.stats.protScore.ToString("F4", inv), prot.stats.falsePositiveRate.ToString("F2", inv),
                        prot.stats.sequenceCoverage.ToString("F2", inv), prot.stats.numPepMatches.ToString(inv),
                        prot.stats.numFragMatches.ToString(inv), prot.stats.sumTop3PrecursorIntensity.ToString("F0", inv),
                        prot.stats.absQuan.ToString("F4", inv), (prot.stats.absQuan * prot.protein.Mass * 1e-6).ToString("F4", inv)));
                }
            }
            using (var pepWriter = new StreamWriter(basePath + "_IA_final_peptide.csv", false, new UTF8Encoding(false)))
            using (var fragWriter = new StreamWriter(basePath + "_IA_final_fragment.csv", false, new UTF8Encoding(false)))
            {
                // The fragment file starts each line with the peptide columns, so every fragment
                // row stands on its own.
                const string pepHeader = "protein.Accession,peptide.Sequence,peptide.Start,peptide.MatchType,peptide.Modifications,peptide.MHPlus,peptide.score,precursor.ID,precursor.MHPlus,precursor.RetT,precursor.Intensity,precursor.MassErrorPPM,peptide.Glycan";
                pepWriter.WriteLine(pepHeader);
                fragWriter.WriteLine(pepHeader + ",fragment.Ion,fragment.MHPlus,product.ID,product.MHPlus,product.RetT,product.Intensity,product.MassErrorPPM");
                foreach (var prot in hits)
                {
                    foreach (var match in prot.matches)
                    {
                        var parent = match.parentChild.Parent;
                        // Start is stored from 0, so one is added to report a 1-based start
                        // position.
                        string pepLine = string.Join(",", Csv(prot.protein.Accession), match.pepData.sequence.ToString(),
                            (match.pepData.sequence.Start + 1).ToString(inv), PepPrecursorProductMatch.MatchTypeToString(match.pepMatchType),
                            Csv(ModificationDescription.CreateModString(match.pepData.Modifications)), match.pepData.Mass.ToString("F4", inv),
                            match.statistics.pepScore.ToString("F4", inv), parent.ID.ToString(inv), parent.MassCal.ToString("F4", inv),
                            parent.RetT.ToString("F4", inv), parent.Counts.ToString("F0", inv), match.statistics.massErrPPM.ToString("F2", inv),
                            Csv(match.glycan));
                        pepWriter.WriteLine(pepLine);
                        // Only Matched products are written; products of any other status do not
                        // appear in the fragment file.
                        foreach (var prod in match.products.Where(p => p.Status == PepPrecursorProductMatch.State.Matched))
                        {
                            fragWriter.WriteLine(string.Join(",", pepLine, prod.fragment.FragmentRepresentation(true), prod.fragment.Mass.ToString("F4", inv),
                                prod.product.ID.ToString(inv), prod.product.MassCal.ToString("F4", inv), prod.product.RetT.ToString("F4", inv),
                                prod.product.Counts.ToString("F0", inv), prod.massErrProdPPM.ToString("F2", inv)));
                        }
                    }
                }
            }
        }
        #endregion
    }
}
