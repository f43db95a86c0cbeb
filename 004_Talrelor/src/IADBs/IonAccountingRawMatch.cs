/*
 * Matches every database protein against the observed precursor and product peaks, builds
 * probability models of random fragment matches, and later recomputes match statistics after the
 * matching space changes. RawMatch resets the shared result list and the random-match tallies,
 * then processes proteins in parallel. For each protein, MatchRawProtein digests it and sends each
 * digest peptide through MatchDigestPeptide, which calls MatchPeptide for the unlabeled form and,
 * for labeled data, for the labeled form, linking light and heavy matches as buddies. Proteins
 * that pass the peptide and fragment minimums are merged into _rawMatch, after which
 * CalcRandomWeights turns the tallies into log-probabilities. MatchProtein and
 * MatchProteinMissedPeptides re-digest an already matched protein with caller-chosen windows.
 * ReCalculateStatistics follows the nextMatchID chains through _rawMatch, re-applies the fragment
 * and intensity thresholds, then reranks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talrelor.IADBs
{
    public partial class IonAccounting
    {
        #region Raw match
        /// <summary>
        /// bCalibrate only changes the label of the progress description; the matching itself is
        /// the same in both modes.
        /// </summary>
        private void RawMatch(bool bCalibrate)
        {
            #region Init
            // reset linked list of matches
            foreach (ParentChild pc in _parentChildren.Concat(_inSourceParentChildren))
            {
                // A MatchID of -1 marks a parent-child pair as not yet linked to any match, so
                // links from an earlier pass cannot carry over into this one.
                pc.MatchID = -1;        // initialize linked list of matches
            }
            // Results and every random-match tally are zeroed here because CalcRandomWeights reads
            // these totals right after the parallel loop; leftover values from a previous call
            // would skew the models.
            _rawMatch.Clear();
            _matchedRawPeps.Clear();
            Array.Clear(_countRandomBMatches, 0, _countRandomBMatches.Length);
            Array.Clear(_countRandomYMatches, 0, _countRandomYMatches.Length);
            Array.Clear(_potentialRandomBMatches, 0, _potentialRandomBMatches.Length);
            Array.Clear(_potentialRandomYMatches, 0, _potentialRandomYMatches.Length);
            _lTotalRandFragsMatched = 0;
            _lTotalRandPotentialFragsMatched = 0;
            _countRandomComplementaryMatches = 0;
            _potentialRandomComplementaryMatches = 0;
            _countRandomLossMatches = 0;
            _potentialLossMatches = 0;
            _lNumRandomPeptides = 0;
            // The peptide total is a local updated with Interlocked.Add, because protein bodies
            // run at the same time on several threads.
            long lNumPeptides = 0;
            int numProteins = _proteins.Count;
            // counts for status messages
            int numPepsMatched = 0;
            // Counts only proteins that survive the minimum peptide and fragment checks; it is
            // also updated with Interlocked.
            int rawMatchedProteins = 0;
            // define working collections
            var pepsMatchedToProteinTLS = new ThreadLocal<List<PepPrecursorProductMatch>>(ppmListFactory);
            #endregion

            // Get ready for progress reports
            _progReporter.SetupProgressIteration(1.0f, numProteins);
            // Example: with bCalibrate true the description reads "Model Optimization: RawMatch",
            // and otherwise "Pass1: RawMatch".
            _progReporter.ReportDescription("{0}: {1}", bCalibrate ? "Model Optimization" : "Pass1", "RawMatch");

            // raw match against the proteins
            Parallel.ForEach(
                /*source*/_proteins,
                _parallelOptions,
                /*localInit*/ppmListFactory,
                /*body*/(protein, loopState, taskMatched) =>
                {
                    // Each thread reuses its own scratch list. It is cleared for every protein
                    // because the previous protein's matches are still in it; any that were kept
                    // have already been copied into taskMatched by AddRange.
                    var pepsMatchedToProtein = pepsMatchedToProteinTLS.Value;
                    pepsMatchedToProtein.Clear();
                    
                    // NumRawTargets is increased with += inside MatchRawProtein, so it must be
                    // zeroed before each protein is matched.
                    protein.NumTotalPotentialFrags = 0;
                    protein.NumRawTargets = 0;

                    // Progress advances once per protein whatever the outcome, so the total
                    // matches the numProteins given to SetupProgressIteration.
                    _progReporter.IncrementProgress();

                    bool bProteinHasMatches = false;

                    int numPepsMatchedPerProtein = 0;
                    int numFragsToProtMatched = 0;
                    // A Peptide is built over the whole protein only to obtain its mass. A protein
                    // heavier than MaxProteinMass is not digested, adds nothing to the peptide
                    // totals, and is never kept, because its match list stays empty.
                    var peptide = new Peptide(protein, _aaDB, true);
                    protein.Mass = peptide.Mass;
                    if (protein.Mass <= _processingParams.MaxProteinMass)
                    {
                        long lLocalNumPeptides = MatchRawProtein(
                            protein,
                            pepsMatchedToProtein,
                            ref numPepsMatchedPerProtein, ref numFragsToProtMatched);

                        // Only proteins whose Type is not Regular add to _lNumRandomPeptides, so
                        // that total counts just the peptides digested from random entries.
                        Interlocked.Add(ref lNumPeptides, lLocalNumPeptides);
                        if (protein.Type != ProteinData.DBType.Regular)
                        {
                            Interlocked.Add(ref _lNumRandomPeptides, lLocalNumPeptides);
                        }
                    }

                    #region Validate the protein matches
                    // A protein is kept only if it has matches, at least NumPepMin matched digest
                    // peptides and at least NumBYLOfProtMin matched fragments.
                    // numPepsMatchedPerProtein counts digest peptides, so it can be lower than the
                    // number of match objects.
                    if (pepsMatchedToProtein.Count > 0)
                    {
                        bProteinHasMatches = true;
                    }

                    // Require at least a minimum number of matching peptides
                    if (numPepsMatchedPerProtein < _processingParams.NumPepMin)
                    {
                        // Example: with NumPepMin = 2 and a single matched digest peptide, every
                        // match is marked DepletedBYPepLimit. The peptide check comes first, so a
                        // protein that fails both checks gets this status.
                        bProteinHasMatches = false;
                        pepsMatchedToProtein.ForEach(x => x.Status = PepPrecursorProductMatch.State.DepletedBYPepLimit);
                    }
                    // Require at least a minimum number of matching product fragments
                    else if (numFragsToProtMatched < _processingParams.NumBYLOfProtMin)
                    {
                        // Matches marked depleted here are not added to taskMatched, so they never
                        // reach _rawMatch.
                        bProteinHasMatches = false;
                        pepsMatchedToProtein.ForEach(x => x.Status = PepPrecursorProductMatch.State.DepletedBYProtLimit);
                    }
                    #endregion

                    if (bProteinHasMatches)
                    {
                        Interlocked.Increment(ref rawMatchedProteins);
                        Interlocked.Add(ref numPepsMatched, numPepsMatchedPerProtein);
                        // taskMatched is the per-task list from localInit. It is kept apart from
                        // the thread-local scratch list, which is cleared for the next protein.
                        taskMatched.AddRange(pepsMatchedToProtein);
                    }
                    return taskMatched;
                },
                /*localFinally*/taskMatched =>
                {
                    // localFinally runs once per task. The lock keeps the merges into the shared
                    // _rawMatch serial, and the order of entries follows task completion rather
                    // than protein order.
                    lock (_rawMatch)
                    {
                        _rawMatch.AddRange(taskMatched);
                    }
                });

            // _rawMatch.Count is the number of match objects kept, while lNumPeptides counts every
            // digest peptide that was tried, matched or not.
            _progReporter.LogOutputMessage(
                "Matched {0} out of {1} peptides in digest to {2} matches in {3} of {4} proteins",
                _rawMatch.Count, lNumPeptides,
                numPepsMatched, rawMatchedProteins, numProteins);
            // Must run after the parallel loop, because it turns the tallies gathered during
            // matching into probabilities.
            CalcRandomWeights();

            // prepare the indices used for the linked lists
            PepPrecursorProductMatch.ResetNextMatchID(_rawMatch.Count);
            // _rawMatch does not grow again in this method, so its spare capacity is released.
            _rawMatch.TrimExcess();

            _progReporter.ReportProgress(100.0f);
        }

        /// <summary>
        /// Calculate the probability models of random fragment matches
        /// </summary>
        private void CalcRandomWeights()
        {
            #region Calculate probability models for peptide matches
            // Fall back to the default statistics when too few random matches were found
            bool bDefaultStatistics =
                (_lTotalRandFragsMatched < 1000
                 || _lTotalRandFragsMatched == 0
                 || _lTotalRandPotentialFragsMatched == 0
                 || _countRandomComplementaryMatches == 0
                 || _potentialRandomComplementaryMatches == 0
                 || _countRandomLossMatches == 0
                 || _potentialLossMatches == 0);

            // Calculate model of B/Y probability
            if (!bDefaultStatistics)
            {
                // The measured rates are used only when at least 1000 random fragments matched and
                // every numerator and denominator is nonzero; otherwise all models switch to the
                // defaults together. Example: 2000 matched of 100000 potential gives p = 0.02,
                // logP ≈ -1.699 and logQ = log10(0.98) ≈ -0.0088.
                _probabilityOfSingleMatch = 1.0 * _lTotalRandFragsMatched / _lTotalRandPotentialFragsMatched;
            }
            else
            {
                _probabilityOfSingleMatch = _defaultProbabilityOfSingleMatch;
            }
            // Scoring works with log10 of p and of 1 - p, so both are stored next to the
            // probability.
            _logP = Math.Log10(_probabilityOfSingleMatch);
            _logQ = Math.Log10(1.0 - _probabilityOfSingleMatch);

            // Calculate model of complementary probability
            if (!bDefaultStatistics)
            {
                // This uses the same pattern as the single-fragment rate. Example: 30
                // complementary matches out of 600 chances gives 0.05 and a log10 of about -1.301.
                _probabilityOfComplementaryMatch = 1.0 * _countRandomComplementaryMatches / _potentialRandomComplementaryMatches;
            }
            else
            {
                _probabilityOfComplementaryMatch = _defaultProbabilityOfComplementaryMatch;
            }
            _logPofComplementarymatch = Math.Log10(_probabilityOfComplementaryMatch);
            _logQofComplementarymatch = Math.Log10(1.0 - _probabilityOfComplementaryMatch);

            // Calculate model of loss probability
            if (!bDefaultStatistics)
            {
                // This is the rate at which random neutral-loss fragments matched, out of all the
                // loss fragments that could have matched.
                _probabilityOfLossMatch = 1.0 * _countRandomLossMatches / _potentialLossMatches;
            }
            else
            {
                _probabilityOfLossMatch = _defaultProbabilityOfLossMatch;
            }
            _logPofLosses = Math.Log10(_probabilityOfLossMatch);
            _logQofLosses = Math.Log10(1.0 - _probabilityOfLossMatch);

            // Calculate model of probability of each fragment type for B
            if (!bDefaultStatistics)
            {
                // The arrays are indexed by fragment position, and index 0 is never written, so it
                // stays 0. Example: 5 matches out of 50 potential at position 3 gives 0.1, logP =
                // -1 and logQ ≈ -0.0458.
                _probabilityOfBMatch = new double[_potentialRandomBMatches.Length];
                _logPOfBMatch = new double[_potentialRandomBMatches.Length];
                _logQOfBMatch = new double[_potentialRandomBMatches.Length];
                for (int i = 1; i < _potentialRandomBMatches.Length; i++)
                {
                    if (_potentialRandomBMatches[i] != 0)
                    {
                        _probabilityOfBMatch[i] = (double)(_countRandomBMatches[i]) / (_potentialRandomBMatches[i]);
                    }
                    else
                    {
                        _probabilityOfBMatch[i] = 0.0;
                    }
                }
                for (int i = 1; i < _potentialRandomBMatches.Length; i++)
                {
                    // Positions with probability 0, or 1 and above, are skipped, so their log
                    // entries keep the value 0 from array creation.
                    if (_probabilityOfBMatch[i] != 0.0 && _probabilityOfBMatch[i] < 1)
                    {
                        // Probability of matching B ions
                        _logPOfBMatch[i] = Math.Log10(_probabilityOfBMatch[i]);
                        _logQOfBMatch[i] = Math.Log10(1.0 - _probabilityOfBMatch[i]);
                    }
                }
            }
            else
            {
                // Using default scenario
                _probabilityOfBMatch = new double[_defaultProbabilityOfBMatch.Length];
                // The default tables are copied from index 1 onward, and the arrays take the
                // length of the default table rather than that of the potential tallies.
                _logPOfBMatch = new double[_defaultProbabilityOfBMatch.Length];
                _logQOfBMatch = new double[_defaultProbabilityOfBMatch.Length];

                for (int i = 1; i < _defaultProbabilityOfBMatch.Length; i++)
                {
                    _probabilityOfBMatch[i] = _defaultProbabilityOfBMatch[i];
                }

                for (int i = 1; i < _defaultProbabilityOfBMatch.Length; i++)
                {
                    // Default entries of exactly 0 or exactly 1 keep log values of 0.
                    if (_probabilityOfBMatch[i] != 0.0 && _probabilityOfBMatch[i] != 1.0)
                    {
                        // Probability of matching B ions
                        _logPOfBMatch[i] = Math.Log10(_probabilityOfBMatch[i]);
                        _logQOfBMatch[i] = Math.Log10(1.0 - _probabilityOfBMatch[i]);
                    }
                }
            }

            // Calculate model of probability of each fragment type for Y
            if (!bDefaultStatistics)
            {
                // The Y model works the same way as the B model, per fragment position, from the Y
                // tallies.
                _probabilityOfYMatch = new double[_potentialRandomYMatches.Length];
                _logPOfYMatch = new double[_potentialRandomYMatches.Length];
                _logQOfYMatch = new double[_potentialRandomYMatches.Length];
                for (int i = 1; i < _potentialRandomYMatches.Length; i++)
                {
                    if (_potentialRandomYMatches[i] != 0)
                    {
                        _probabilityOfYMatch[i] = (double)(_countRandomYMatches[i]) / (_potentialRandomYMatches[i]);
                    }
                    else
                    {
                        _probabilityOfYMatch[i] = 0.0;
                    }
                }
                for (int i = 1; i < _potentialRandomYMatches.Length; i++)
                {
                    // Only probabilities of exactly 0 or exactly 1 are skipped here, and their log
                    // entries stay 0.
                    if (_probabilityOfYMatch[i] != 0.0 && _probabilityOfYMatch[i] != 1.0)
                    {
                        // Probability of matching Y ions
                        _logPOfYMatch[i] = Math.Log10(_probabilityOfYMatch[i]);
                        _logQOfYMatch[i] = Math.Log10(1.0 - _probabilityOfYMatch[i]);
                    }
                }
            }
            else
            {
                // Using default scenario
                _probabilityOfYMatch = new double[_defaultProbabilityOfYMatch.Length];
                // The default Y table is copied from index 1, leaving index 0 at zero, the same as
                // the default B branch.
                _logPOfYMatch = new double[_defaultProbabilityOfYMatch.Length];
                _logQOfYMatch = new double[_defaultProbabilityOfYMatch.Length];

                for (int i = 1; i < _defaultProbabilityOfYMatch.Length; i++)
                {
                    _probabilityOfYMatch[i] = _defaultProbabilityOfYMatch[i];
                }

                for (int i = 1; i < _defaultProbabilityOfYMatch.Length; i++)
                {
                    if (_probabilityOfYMatch[i] != 0.0 && _probabilityOfYMatch[i] != 1.0)
                    {
                        // Probability of matching Y ions
                        _logPOfYMatch[i] = Math.Log10(_probabilityOfYMatch[i]);
                        _logQOfYMatch[i] = Math.Log10(1.0 - _probabilityOfYMatch[i]);
                    }
                }
            }
            #endregion
        }
        #endregion

        #region Matching Protein to Peptides
        /// <summary>
        /// Perform an in-silico digest for a given protein sequence and collect matching peptides
        /// </summary>
        /// <param name="matchedProt">Protein with the matches found so far</param>
        /// <param name="pepsMatchedToProtein">Empty container for matches</param>
        /// <param name="precMuWindowPPM">Window used for matching peptide precursor masses</param>
        /// <param name="prodMuWindowPPM">Window used for matching peptide product masses</param>
        private void MatchProtein(
            ProteinMatched matchedProt,
            List<PepPrecursorProductMatch> pepsMatchedToProtein,
            float precMuWindowPPM,
            float prodMuWindowPPM,
            bool missedCleavages)
        {
            // The output list is cleared first. The scratch list is created once and cleared for
            // each digest peptide.
            pepsMatchedToProtein.Clear();
            var candidatePepsMatchedToPeptide = new List<PepPrecursorProductMatch>();

            // Every digest peptide goes through MatchDigestPeptide in non-raw mode, so the
            // homology check applies. Several matches per peptide are allowed, with no RT model,
            // no rule tester and an ionLeMuMin of 0.
            IEnumerable<Digest.DigestResult> protDigest = _digest.CreateDigest(matchedProt.protein, missedCleavages);
            foreach (Digest.DigestResult digestSequence in protDigest)
            {
                candidatePepsMatchedToPeptide.Clear();
                // MatchDigestPeptide needs per-protein counters, but this caller has no use for
                // them, so they go into throwaway locals.
                int dummyCountPepsPerProtein = 0, dummyNumFragsToProtein = 0;
                #region Matching peptides for unlabeled sample (or first round of labeled)
                if (MatchDigestPeptide(
                    matchedProt.protein, digestSequence, false,
                    candidatePepsMatchedToPeptide,
                    precMuWindowPPM, prodMuWindowPPM, _processingParams.NumBYLMin, 0.0,
                    applyRTModel: false, matchGlycopeptide: false, allowMultipleMatches: true, passesRules: null,
                    numPepsMatchedPerProtein: ref dummyCountPepsPerProtein, numFragsToProtMatched: ref dummyNumFragsToProtein))
                {
                    foreach (PepPrecursorProductMatch potentialMatch in candidatePepsMatchedToPeptide)
                    {
                        // A candidate is dropped only if the protein already holds a match with
                        // the same start, length and mass bound to the same parent ID. The same
                        // peptide matched to a different parent is still added. The grouping is
                        // rebuilt for each candidate, so the cost grows with existing matches
                        // times candidates.
                        var existingMatchesOfSamePeptideByID =
                            matchedProt.matches.
                                Where(matchedPep =>
                                        matchedPep.pepData.sequence.Start == potentialMatch.pepData.sequence.Start &&
                                        matchedPep.pepData.sequence.Length == potentialMatch.pepData.sequence.Length &&
                                        matchedPep.pepData.Mass == potentialMatch.pepData.Mass).GroupBy(matchedPep => matchedPep.parentChild.Parent.ID).
                                                ToDictionary(p => p.Key);

                        if (!existingMatchesOfSamePeptideByID.ContainsKey(potentialMatch.parentChild.Parent.ID))
                        {
                            pepsMatchedToProtein.Add(potentialMatch);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Like MatchProtein, but it keeps at most one candidate per digest peptide, plus that
        /// candidate's first buddy. It does not compare against the protein's existing matches.
        /// </summary>
        private void MatchProteinMissedPeptides(ProteinMatched matchedProt,
                                       List<PepPrecursorProductMatch> pepsMatchedToProtein,
                                       float precMuWindowPPM, float prodMuWindowPPM, bool missedCleavages)
        {
            pepsMatchedToProtein.Clear();
            var candidatePepsMatchedToPeptide = new List<PepPrecursorProductMatch>();

            IEnumerable<Digest.DigestResult> protDigest = _digest.CreateDigest(matchedProt.protein, missedCleavages);
            foreach (Digest.DigestResult digestSequence in protDigest)
            {
                #region Matching Peptides For Unlabeled Sample (or first round of labeled samples)
                candidatePepsMatchedToPeptide.Clear();
                int dummyCountPepsPerProtein = 0, dummyNumFragsToProtein = 0;
                if (MatchDigestPeptide(matchedProt.protein, digestSequence, false,
                                       candidatePepsMatchedToPeptide,
                                       precMuWindowPPM, prodMuWindowPPM, _processingParams.NumBYLMin, 0.0,
                                       applyRTModel: false, matchGlycopeptide: false, allowMultipleMatches: true, passesRules: null,
                                       numPepsMatchedPerProtein: ref dummyCountPepsPerProtein, numFragsToProtMatched: ref dummyNumFragsToProtein))
                {
                    PepPrecursorProductMatch matchForProt = null;
                    // Found a few matches to the same original Peptide

                    if (candidatePepsMatchedToPeptide.Count == 1)
                    {
                        matchForProt = candidatePepsMatchedToPeptide[0];
                    }
                    else
                    {
                        // The best candidate has the most products, and ties go to the lowest mean
                        // squared mass error, held in minMass. Example: A has 5 products and error
                        // 4.0, B has 5 and 2.5, C has 3, so B is chosen. C's error is never
                        // computed, and it cannot win.
                        double minMass = double.MaxValue;
                        // choose the peptide that has the highest number of peptide product matches and the closest mass

                        foreach (PepPrecursorProductMatch pepObj in candidatePepsMatchedToPeptide)
                        {
                            double massError = 0.0;
                            if (matchForProt == null || pepObj.products.Count >= matchForProt.products.Count)
                            {
                                foreach (PepPrecursorProductMatch.ProductMatch ppmObj in pepObj.products)
                                {
                                    // This is the difference between the theoretical fragment mass
                                    // and the calibrated mass of the observed product, squared and
                                    // then averaged over the products.
                                    double mz = ppmObj.fragment.Mass - ppmObj.product.MassCal;
                                    massError += mz * mz;
                                }
                                massError /= pepObj.products.Count;
                            }

                            if (matchForProt == null ||
                                pepObj.products.Count > matchForProt.products.Count ||
                                (pepObj.products.Count == matchForProt.products.Count && massError < minMass))
                            {
                                matchForProt = pepObj;
                                minMass = massError;
                            }
                        }
                    }
                    #endregion

                    if (matchForProt != null)
                    {
                        pepsMatchedToProtein.Add(matchForProt);
                        // When the chosen match has a light or heavy partner recorded by
                        // MatchDigestPeptide, the first partner is added too, so the pair stays
                        // together.
                        if (matchForProt.HasBuddyMatch)
                        {
                            pepsMatchedToProtein.Add(matchForProt.BuddyMatch[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Digests the protein and matches each digest peptide in raw mode with the configured
        /// windows, the RT model, PassesRawMatchRules and at most one match per peptide. It returns
        /// the number of digest peptides tried, not the number matched.
        /// </summary>
        private long MatchRawProtein(ProteinData protein,
                                     List<PepPrecursorProductMatch> pepsMatchedToProtein,
                                     ref int numPepsMatchedPerProteinOut,
                                     ref int numFragsToProtMatchedOut)
        {
            #region Init methods used for both labeled and unlabeled states
            // The counters are accumulated in locals across all digest peptides and copied into
            // the ref parameters only at the end.
            pepsMatchedToProtein.Clear();
            int numPepsMatchedPerProtein = 0;
            int numFragsToProtMatched = 0;
            #endregion

            IEnumerable<Digest.DigestResult> protDigestSequences;
            if (_bIsEnriched)
            {
                // For enriched data, MaxVarMods is set on the shared _digest to the configured
                // value capped at 2. The digests from the false and the true call of
                // CreateEnrichedDigest are then run one after the other.
                _digest.MaxVarMods = Math.Min(_processingParams.MaxVarMods, 2);
                protDigestSequences = _digest.CreateEnrichedDigest(protein, false).Concat(_digest.CreateEnrichedDigest(protein, true));
            }
            else
            {
                protDigestSequences = _digest.CreateDigest(protein, false);
            }

            int numPeptides = 0;
            foreach (Digest.DigestResult digestSequence in protDigestSequences)
            {
                MatchDigestPeptide(protein, digestSequence, true,
                                   pepsMatchedToProtein,
                                   _processingParams.PrecMuWindowPPM,
                                   _processingParams.ProdMuWindowPPM,
                                   _processingParams.NumBYLMin,
                                   _processingParams.IonLeMuMin,
                                   applyRTModel: true, matchGlycopeptide: false,
                                   allowMultipleMatches: false, passesRules: PassesRawMatchRules,
                                   numPepsMatchedPerProtein: ref numPepsMatchedPerProtein, numFragsToProtMatched: ref numFragsToProtMatched);
                // Counts every digest peptide, whether or not it matched.
                numPeptides++;
            }

            // This relies on RawMatch having reset NumRawTargets to 0 for this protein.
            protein.NumRawTargets += numPeptides;

            // The ref outputs are overwritten, not added to, so the caller's earlier values are
            // discarded.
            numPepsMatchedPerProteinOut = numPepsMatchedPerProtein;
            numFragsToProtMatchedOut = numFragsToProtMatched;
            return numPeptides;
        }

        /// <summary>
        /// Match predicted peptide masses in peptide map to candidate peptide masses
        /// Record the number of B/Y/L matches
        /// Create peptide match summary class
        /// </summary>
        /// <returns>True if peptide matches found</returns>
        private bool MatchDigestPeptide(ProteinData protein, Digest.DigestResult digestSequence, bool bRaw,
            List<PepPrecursorProductMatch> pepsMatchedToProtein, float precMuWindowPPM, float prodMuWindowPPM,
            int numBYLMin, double ionLeMuMin,
            bool applyRTModel,
            bool matchGlycopeptide,
            bool allowMultipleMatches,
            RuleTester passesRules,
            ref int numPepsMatchedPerProtein,
            ref int numFragsToProtMatched)
        {
            // The unlabeled form is matched first. For labeled data the labeled form is then
            // matched once per light match, or once with no light partner, and the heavy results
            // are linked to the light match as buddies.
            var candidatePepsMatchedToPeptide = new List<PepPrecursorProductMatch>();

            var candidatePepsMatchedByIndex = new List<PepPrecursorProductMatch>();

            // In non-raw mode a sequence that the homology filter does not report as a first match
            // is rejected before any matching is done.
            if (!bRaw && !_homologMatch.IsFirstMatch(digestSequence.Sequence))
            {
                return false;
            }

            candidatePepsMatchedToPeptide.Clear();
            #region Unlabeled or first pass of labeled match
            int sumProductIonsUnlabeled;
            // The values -1 and 0 passed for retention time and window are the same ones used
            // later when no light match exists.
            MatchPeptide(protein, digestSequence,
                         candidatePepsMatchedToPeptide,
                         bRaw,
                         precMuWindowPPM, prodMuWindowPPM,
                         numBYLMin, ionLeMuMin,
                         applyRTModel, matchGlycopeptide, allowMultipleMatches,
                         passesRules,
                         -1.0f, 0.0f,
                         out sumProductIonsUnlabeled);

            bool bPeptideMatchInProtein = false;
            if (candidatePepsMatchedToPeptide.Count > 0)
            {
                // Check protein-specific homology criteria
                if (!_homologMatch.AddMatch(digestSequence.Sequence))
                {
                    // If homology rejects the sequence, the light candidates are discarded and
                    // neither counter changes.
                    return false;
                }
                bPeptideMatchInProtein = true;
                pepsMatchedToProtein.AddRange(candidatePepsMatchedToPeptide);
                // The digest peptide counts once, and its summed product ions are added to the
                // protein's fragment total.
                numFragsToProtMatched += sumProductIonsUnlabeled;
                ++numPepsMatchedPerProtein;
            }
            #endregion

            #region After matching - the unlabeled peptide
            if (_isLabeled)
            {
                // The unlabeled MH+ is saved before LabeledDB switches digestSequence to the
                // labeled amino acid table. An unchanged mass means the peptide has no labeling
                // site.
                double massUnlabeled = digestSequence.MHPlus;

                digestSequence.LabeledDB(_labeledAaDB);
                // Proceed only if the masses have changed, indicating the presence of at least one labeling site
                if (massUnlabeled != digestSequence.MHPlus)
                {
                    bool bPeptideMatchInProteinUnlabeled = false;
                    int maxSumProdMatchedUnlabeled = 0;
                    // The loop runs once per light candidate, or exactly once when there is none,
                    // which is what the "== 0" test provides. Example: 2 light matches give
                    // iterations 0 and 1, and 0 light matches give a single pass with a null light
                    // match.
                    for (int candidatePepsUnlabeled = 0; candidatePepsUnlabeled < candidatePepsMatchedToPeptide.Count || candidatePepsUnlabeled == 0; candidatePepsUnlabeled++)
                    {
                        RuleTester currentTester;
                        PepPrecursorProductMatch curUnlabeledMatch;
                        #region Current unlabeled matches and tester function
                        if (candidatePepsMatchedToPeptide.Count > 0)
                        {
                            // The light match is marked Light. The tester compares each heavy
                            // candidate against it, and since curUnlabeledMatch is declared inside
                            // the loop, every closure captures its own light match.
                            curUnlabeledMatch = candidatePepsMatchedToPeptide[candidatePepsUnlabeled];
                            curUnlabeledMatch.LabelDesc = PepPrecursorProductMatch.LabelDescriptorType.Light;
                            currentTester = match => PassesLabeledRawMatchRules(curUnlabeledMatch, match);
                        }
                        else
                        {
                            curUnlabeledMatch = null;
                            currentTester = PassesRawMatchRules;
                        }
                        #endregion

                        // The heavy results are cleared on each iteration, so after the loop only
                        // the last iteration's heavy candidates remain in this list.
                        candidatePepsMatchedByIndex.Clear();
                        int sumIonsProdSeqPerPeptide;
                        // The heavy search is centred on the light parent's RT, with a width of
                        // max(ChromFWHMMin, Fwhm) × BinFractionFWHM. Example: 0.1, 0.05 and 0.5
                        // give 0.05. Without a light match, -1 and 0 are used as in the first
                        // call.
                        float retT = curUnlabeledMatch != null ? curUnlabeledMatch.parentChild.Parent.RetT : -1;
                        float retWin = curUnlabeledMatch != null ? Math.Max(_processingParams.ChromFWHMMin, curUnlabeledMatch.parentChild.Parent.Fwhm) * _processingParams.BinFractionFWHM : 0;
                        MatchPeptide(protein, digestSequence,
                                     candidatePepsMatchedByIndex,
                                     bRaw,
                                     precMuWindowPPM, prodMuWindowPPM,
                                     numBYLMin, ionLeMuMin,
                                     applyRTModel, matchGlycopeptide, allowMultipleMatches,
                                     currentTester,
                                     retT, retWin,
                                     out sumIonsProdSeqPerPeptide);

                        if (candidatePepsMatchedByIndex.Count > 0)
                        {
                            // Only the largest heavy product sum over all light partners is added
                            // later, so a labeled peptide counts once however many light matches
                            // it paired with.
                            if (sumIonsProdSeqPerPeptide > maxSumProdMatchedUnlabeled)
                            {
                                maxSumProdMatchedUnlabeled = sumIonsProdSeqPerPeptide;
                            }

                            // All heavy matches of one iteration share a single list holding their
                            // light match, or null when there is none. The light match receives
                            // its own copy of the heavy list.
                            List<PepPrecursorProductMatch> buddyMatchesList = null;
                            if (curUnlabeledMatch != null)
                            {
                                buddyMatchesList = new List<PepPrecursorProductMatch>();
                                buddyMatchesList.Add(curUnlabeledMatch);
                            }
                            foreach (PepPrecursorProductMatch matchObj in candidatePepsMatchedByIndex)
                            {
                                matchObj.LabelDesc = PepPrecursorProductMatch.LabelDescriptorType.Heavy;
                                matchObj.BuddyMatch = buddyMatchesList;
                            }
                            if (curUnlabeledMatch != null)
                            {
                                curUnlabeledMatch.BuddyMatch = new List<PepPrecursorProductMatch>(candidatePepsMatchedByIndex);
                            }

                            // Check protein-specific homology criteria
                            if (!bPeptideMatchInProtein)
                            {
                                // Homology is checked only once per digest peptide. This return is
                                // reached only when no light match was added, so nothing is left
                                // half-recorded.
                                if (!_homologMatch.AddMatch(digestSequence.Sequence))
                                {
                                    return false;
                                }

                                bPeptideMatchInProtein = true;
                            }

                            pepsMatchedToProtein.AddRange(candidatePepsMatchedByIndex);

                            bPeptideMatchInProteinUnlabeled = true;
                        }
                    }
                    if (bPeptideMatchInProteinUnlabeled)
                    {
                        // The labeled form adds one more matched peptide and its best product sum
                        // to the protein's counters.
                        numFragsToProtMatched += maxSumProdMatchedUnlabeled;
                        ++numPepsMatchedPerProtein;
                    }
                }
                else if (candidatePepsMatchedToPeptide.Count > 0)
                {
                    // if we are in labeled and we already matched the digest peptide without the labeling sites
                    foreach (PepPrecursorProductMatch matchObj in candidatePepsMatchedToPeptide)
                    {
                        // The mass did not change, so the peptide has no labeling site, and its
                        // matches are marked NoLabels instead of Light.
                        matchObj.LabelDesc = PepPrecursorProductMatch.LabelDescriptorType.NoLabels;
                    }
                }
            }
            #endregion
            // True if light candidates exist or the last heavy pass found any.
            return (candidatePepsMatchedToPeptide.Count > 0 || candidatePepsMatchedByIndex.Count > 0);
        }
        #endregion


        /// <summary>
        /// For the modified LE IDs, finds their match chains, recomputes fragment counts and the
        /// intensity ratio of each Free match, and re-applies the thresholds. It then reranks and
        /// refreshes the statistics of each touched protein.
        /// </summary>
        private void ReCalculateStatistics(ICollection<Int32> modifiedLeIDs, Dictionary<Int32, Int32> leIDToMatch,
            MinimumProteinStatistics[] statisticsByProtein)
        {
            Set<int> modProteins = new Set<int>();
            #region Find peptide matches matching specific LE group(s)
            var meIDs = new List<int>(modifiedLeIDs.Count);
            // modifiedLeIDs are unique within LE
            foreach (var e in modifiedLeIDs)
            {
                // LE IDs with no entry in leIDToMatch are skipped. The indexer returns the same
                // value that TryGetValue wrote to meID.
                if (leIDToMatch.TryGetValue(e, out int meID))
                {
                    meIDs.Add(leIDToMatch[e]);
                }
            }
            // The head IDs are sorted, so chains are processed in ascending order of their first
            // match, and ReRank receives the sorted list.
            meIDs.Sort();
            // The capacity of three per LE ID is only an initial size, and the list grows if the
            // chains are longer.
            var relevantMatchIndices = new List<int>(3 * modifiedLeIDs.Count);
            foreach (var meID in meIDs)
            {
                relevantMatchIndices.Add(meID);
                // Each match's nextMatchID is an index into _rawMatch, and a negative value ends
                // the chain.
                var nextMatchIndex = _rawMatch[meID].nextMatchID;
                while (nextMatchIndex >= 0)
                {
                    relevantMatchIndices.Add(nextMatchIndex);
                    nextMatchIndex = _rawMatch[nextMatchIndex].nextMatchID;
                }
            }
            #endregion

            #region Recalculate statistics for each peptide
            foreach (int i in relevantMatchIndices)
            {
                PepPrecursorProductMatch ppMatch = _rawMatch[i];
                // Matches that are no longer Free are skipped entirely, and their proteins are not
                // added to modProteins.
                if (ppMatch.Status != PepPrecursorProductMatch.State.Free) continue;

                // The protein is recorded before the parent check, so its statistics are
                // recomputed even when this match becomes Depleted below.
                modProteins.Add(ppMatch.pepData.sequence.Protein.Key);

                // Recalculate MatchCategory for the peptide match
                AmrtData parentData = ppMatch.parentChild.Parent;
                #region Check if the current parent match was redefined out of matching category by the LE model
                // Update match status for all fragments & the Ratio_Ion_Refly_Prec score parameter
                if (parentData.Status != AmrtData.State.Free)
                {
                    // The parent peak has left the matching space, so the match is depleted and
                    // its old statistics are left unchanged.
                    ppMatch.Status = PepPrecursorProductMatch.State.Depleted;
                    continue;
                }
                #endregion

                // parent peak data used to calculate Ratio_Ion_Refly_Prec
                int numFragsMatched = 0;

                // count number of B-type fragments and Y-type fragments matched
                int numFragNoLossMatched = 0;
                float prodTotalIntensity = 0;

                // bFragsTemp and yFragsTemp are reused scratch fields indexed by position
                // 0..pepLength. Example: for a length of 12, arrays of length 10 are replaced by
                // new 13-element arrays, while arrays of length 20 have only their first 13
                // entries cleared.
                int pepLength = ppMatch.pepData.sequence.Length;
                if (pepLength >= bFragsTemp.Length)
                {
                    bFragsTemp = new bool[pepLength + 1];
                    yFragsTemp = new bool[pepLength + 1];
                }
                else
                {
                    Array.Clear(bFragsTemp, 0, pepLength + 1);
                    Array.Clear(yFragsTemp, 0, pepLength + 1);
                }
                int numFragsTemp = 0;
                int numYFragsTemp = 0;
                bool bHasPhosphoTell = false;
                #region Process products of each pep precursor for self consistency and sum of multiple charge states
                foreach (PepPrecursorProductMatch.ProductMatch prodMatch in ppMatch.products)
                {
                    var curProdMatch = prodMatch.product;
                    // Check that the curProdMatch isn't dropped from the Matching Space or the original prodMatch is dropped from its list
                    if (prodMatch.Status != PepPrecursorProductMatch.State.Free || curProdMatch.Status != AmrtData.State.Free) continue;
                    #region Determine whether match is a valid B-fragment or Y-fragment to count toward the frag normalized score
                    int fragPosition;

                    // Kinds A, B and C share one position table and X, Y and Z share another, so
                    // b5, b5-H2O and a5 count as one N-side fragment. Other kinds still count
                    // toward numFragsMatched.
                    switch (prodMatch.fragment.Kind)
                    {
                        case Fragment.Type.A:
                        case Fragment.Type.B:
                        case Fragment.Type.C:
                            fragPosition = prodMatch.fragment.position;
                            if (!bFragsTemp[fragPosition]) // only if false do we count (true = already counted)
                            {
                                numFragsTemp++;
                                bFragsTemp[fragPosition] = true; // account for rededundant fragment B/B(+H2O)
                            }
                            break;
                        case Fragment.Type.X:
                        case Fragment.Type.Y:
                        case Fragment.Type.Z:
                            fragPosition = prodMatch.fragment.position;
                            if (!yFragsTemp[fragPosition]) // only if false do we count (true = already counted)
                            {
                                yFragsTemp[fragPosition] = true; // account for rededundant fragment Y/Y(+H2O)
                                ++numYFragsTemp;
                            }

                            // Has Phospho Tell
                            if (fragPosition == ppMatch.pepData.sequence.Length && prodMatch.fragment.Loss >= Neutral.LossType.H2O)
                            {
                                bHasPhosphoTell = true;
                            }
                            break;
                    }
                    #endregion

                    // Fragments without a neutral loss are counted separately, for NoLossScoring.
                    if (prodMatch.fragment.Loss == Neutral.LossType.None)
                    {
                        ++numFragNoLossMatched;
                    }

                    // numFragsMatched counts every Free product, including redundant positions and
                    // fragment kinds outside the switch.
                    ++numFragsMatched; // all ions get counted
                    #region product intensity
                    float curProductSum = curProdMatch.Counts;
                    prodTotalIntensity += curProductSum;
                    #endregion
                }
                #endregion

                // Calculate normalized ion_refly intensity
                float ratioIonRefPerc = prodTotalIntensity / parentData.Counts;

                #region Update the match statistics between Product Ion and Precursor - required for match category assessment
                // ratioIntenProdPrec is the summed product counts over the parent counts. Example:
                // products of 300 and 200 with a parent of 1000 give 0.5. A parent count of 0
                // gives infinity or NaN in float arithmetic, without an exception.
                ppMatch.statistics.numFragsBNonRedundant = numFragsTemp;
                ppMatch.statistics.numFragsYNonRedundant = numYFragsTemp;
                ppMatch.statistics.numFragNoLossMatched = numFragNoLossMatched;
                ppMatch.statistics.numFragsMatched = numFragsMatched;
                ppMatch.statistics.hasPhosphoTell = bHasPhosphoTell;
                ppMatch.statistics.prodIntensitySum = prodTotalIntensity;
                ppMatch.statistics.ratioIntenProdPrec = ratioIonRefPerc;
                #endregion

                #region Assess whether match category should be changed due to re-calculation
                // find number of matched peptide fragments to use depending on scoring method and new win seq function settings
                int usedNumPepBYLMatched = numFragsMatched;
                // NoLossScoring takes precedence over UseNonRedundantBYMin. Example: b3, b3-H2O
                // and y4 give 3 in total, 2 non-redundant and 2 without loss.
                if (_processingParams.NoLossScoring)
                {
                    usedNumPepBYLMatched = numFragNoLossMatched;
                }
                else if (_processingParams.UseNonRedundantBYMin)
                {
                    usedNumPepBYLMatched = ppMatch.statistics.numFragsBNonRedundant + ppMatch.statistics.numFragsYNonRedundant;
                }

                // Check if there is at least the minimum number of matched ions
                if (_processingParams.NumBYLMin > usedNumPepBYLMatched)
                {
                    // The minimum ion count applies to every match. The ratio and intensity checks
                    // run only when the data is neither enriched nor labeled, and a match that
                    // passes every check stays Free.
                    ppMatch.Status = PepPrecursorProductMatch.State.DepletedBYPepLimit;
                }
                // Check the ratio to the theoretical fragments and the product to precursor intensity ratio
                else if (!_bIsEnriched && !_isLabeled)
                {
                    // Example: with byTheoretical = 20 and MinRatioTheoreticalBY = 0.25, at least
                    // 5 counted fragments are needed.
                    if (usedNumPepBYLMatched < ppMatch.statistics.byTheoretical * _processingParams.MinRatioTheoreticalBY)
                    {
                        ppMatch.Status = PepPrecursorProductMatch.State.DepletedCalcRatio;
                    }
                    else
                    {
                        // check ratio prodInt / prec calculation
                        bool bDebugDepleted = _processingParams.MaxSumProdIntenToPrec < ppMatch.statistics.ratioIntenProdPrec;
                        bool bDebugDepleted1 = _processingParams.MinSumProdIntenToPrec > ppMatch.statistics.ratioIntenProdPrec;
                        if (bDebugDepleted)
                        {
                            // Both intensity bounds are tested independently, so if both are
                            // exceeded, DepletedProdPrecRatioDown wins because it is assigned
                            // last.
                            ppMatch.Status = PepPrecursorProductMatch.State.DepletedProdPrecRatioUp;
                        }
                        if (bDebugDepleted1)
                        {
                            ppMatch.Status = PepPrecursorProductMatch.State.DepletedProdPrecRatioDown;
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region Reorder and store updated statistics by protein
            // ReRank gets the sorted head match IDs. The minimum protein statistics are recomputed
            // only for proteins that had a Free match in the chains.
            ReRank(meIDs);
            ReCalculateMinimumProteinStatistics(statisticsByProtein, modProteins);
            #endregion
        }

    }
}
