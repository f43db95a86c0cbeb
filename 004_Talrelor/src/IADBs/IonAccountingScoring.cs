/*
 * Scores peptide matches and proteins in an ion accounting database search. CalculatePepScore
 * walks one peptide's product ions and collects mass, retention-time and FWHM errors and b- and
 * y-series presence arrays. From those it derives fragment counts, a binomial score, model pattern
 * similarity and weighted coverage, and CalcParameterizedPepScore combines them into rawPepScore.
 * CalculateProteinScore then sums the raw scores of digest peptides into a protein score, sets
 * each peptide's log score and fills the protein coverage mask. MarkHits uses homolog lists to
 * flag hits, and SortRawMatchBySpectrumID orders raw matches and chains those sharing a precursor
 * through nextMatchID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Talrelor.IADBs
{

    /// <summary>
    /// This module type manages Mass Spec Database searching by performing in-silico cleavage
    /// and comparing the resulting peptides with given FTICR Mass Spec Peptide Precursor and 
    /// product ions
    /// </summary>
    public partial class IonAccounting
    {
        /// <summary>
        /// This is the main ion accounting module work function which calculates the protein score,
        /// and peptide score for the database search
        /// </summary>
        /// <param name="protMatched">the list of proteins along with the peptides and product ion 
        /// matches that were returned from the database search.</param>
        private void CalculateProteinScore(ProteinMatched protMatched)
        {
            // The protein statistics are built with += below, so they are cleared before any
            // summing starts.
            ProteinStats protStats = protMatched.stats;
            protStats.Clear();

            // topPrecursor and numTops collect the precursor counts of at most three digest
            // peptides, which are later averaged into sumTop3PrecursorIntensity.
            float topPrecursor = 0.0F;
            int numTops = 0;

            // Sorting by descending precursor counts makes the first three PepFrag1/PepFrag2
            // matches seen by the loop the most intense ones.
            var sortedMatches = protMatched.matches.OrderByDescending(match => match.parentChild.Parent.Counts);

            var protLen = (float)protMatched.protein.Sequence.Length;

            foreach (var match in sortedMatches)
            {
                // These three sums take in every match of any type, unlike the counters below that
                // are limited to digest peptide types.
                protStats.sumNumBY += match.statistics.numFragsMatched;
                protStats.sumProductIntensity += match.statistics.prodIntensitySum;
                protStats.sumPrecursorInten += match.parentChild.Parent.Counts;

                if (match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag1 ||
                    match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag2)
                {
                    // numTops stops at 3, so only the three most intense digest peptides feed
                    // topPrecursor.
                    if (numTops < 3)
                    {
                        topPrecursor += match.parentChild.Parent.Counts;
                        numTops++;
                    }
                }

                if (match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag1 ||
                    match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag2)
                {
                    protStats.numDigestPeps++;

                    float fractionPepScore;
                    // In enriched mode the raw peptide score is added as it is; otherwise it is
                    // weighted by the fraction of the protein that the peptide spans.
                    if(_bIsEnriched)
                    {
                        fractionPepScore = match.statistics.rawPepScore;
                    }
                    else
                    {
                        // When the precursor ID maps to more than one homolog, the shortest
                        // homolog length is used as the denominator. This gives a larger weight
                        // than the protein's own length would.
                        var len = protLen;
                        List<int> homologs;
                        if (_homologsPerLeID.TryGetValue(match.parentChild.Parent.ID, out homologs) &&
                            homologs != null && homologs.Count > 1)
                        {
                            // minLen starts at this protein's length, so the denominator can only
                            // shrink.
                            float minLen = protLen;
                            foreach (var homolog in homologs)
                            {
                                var proteinLength = (float)_proteins[homolog].Sequence.Length;
                                if (proteinLength < minLen)
                                    minLen = proteinLength;
                            }
                            len = minLen;
                        }

                        // Example: rawPepScore 10 for a 12-residue peptide on a 300-residue
                        // protein gives 0.4. If a 200-residue homolog is listed, the weight
                        // becomes 0.6 instead.
                        var rawWeight = match.statistics.rawPepScore * match.pepData.sequence.Length / len;
                        fractionPepScore = (float)rawWeight;
                    }
                    protStats.protScore += fractionPepScore;
                }

                if (match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag1)
                {
                    // sumNumBYPepFrag1 counts fragments of PepFrag1 matches only, whereas sumNumBY
                    // above counts them for every match.
                    protStats.sumNumBYPepFrag1 += match.statistics.numFragsMatched;
                }
            }

            {
                // log10ProtScore stays 0 when the protein score is not positive, so Log10 is only
                // taken of a positive value.
                double log10ProtScore = 0.0;
                if(protStats.protScore > 0)
                    log10ProtScore = Math.Log10(protStats.protScore);

                foreach (var match in protMatched.matches)
                {
                    // pepScore is log10(rawPepScore × protScore). For example, a raw score of 20
                    // on a protein scoring 5 gives 2. Matches that have a ParentMatch get 0
                    // instead.
                    match.statistics.pepScore = match.ParentMatch == null ? (float) (Math.Log10(match.statistics.rawPepScore) + log10ProtScore) : 0.0F;
                    // A peptide adds to coverage if it is PepFrag1, or if it has no parent match
                    // and its pepScore, computed just above, exceeds CuratePepRedLT. This loop
                    // runs over every match, not only digest types.
                    if (match.pepMatchType == PepPrecursorProductMatch.MatchType.PepFrag1 || (match.statistics.pepScore > _processingParams.CuratePepRedLT && match.ParentMatch == null))
                    {
                        for (int i = 0; i < match.pepData.sequence.Length; i++)
                        {
                            // Peptide residue i lies at protein position Start + i. Positions
                            // outside the mask are skipped.
                            var position = i + match.pepData.sequence.Start;
                            if(position < protStats.coverageMask.Length)
                                protStats.coverageMask[position] = true;
                        }
                    }
                }

                if (numTops == 0)
                {
                    protStats.sumTop3PrecursorIntensity = 0.0F;
                }
                else
                {
                    // The mean of up to three top intensities is scaled by 3. For example, two
                    // peptides at 100 and 50 give 3 × 75 = 225.
                    protStats.sumTop3PrecursorIntensity = 3.0F * (topPrecursor / numTops);
                }

                // These run after the coverage mask has been filled in by the loop above.
                protStats.CalcThoreticalBYPerProt(protMatched.protein.Sequence.Length);
                protMatched.CalculateSequenceCoverage();
            }
        }

        /// <summary>
        /// One ScoreTemp is shared by every peptide scored here, so its scratch arrays are reused
        /// and only grow when a longer peptide needs them. includePrecursor picks the peptides to
        /// score, and includeProduct picks which product ions count.
        /// </summary>
        private void CalculateRawPepScores(IEnumerable<PepPrecursorProductMatch> peps, Func<PepPrecursorProductMatch, bool> includePrecursor, Func<PepPrecursorProductMatch.ProductMatch, bool> includeProduct)
        {
            var temps = new ScoreTemp();
            foreach (var pep in peps)
            {
                if (includePrecursor(pep))
                    CalculatePepScore(pep, temps, includeProduct);
            }
        }

        /// <summary>
        /// This function calculate weighted sequence coverage of a peptide. The weight comes from a factorial 
        /// term which is calculated using factorial science
        /// </summary>
        /// <param name="match">The peptide product match for a peptide</param>
        /// <param name="bFrags">boolean array which signifies that a fragment is present</param>
        /// <param name="yFrags">boolean array which signifies that a fragment is present</param>
        /// <returns>returns the weighted sequence coverage of a peptide</returns>
        private double CalcWeightedSeqCoverage(PepPrecursorProductMatch match, bool[] bFrags, bool[] yFrags)
        {
            // Slots 1..sequenceLength hold the best weight reached by each position from either
            // terminus. A gap of g missing fragments ending at a present one gives weight
            // _factorialFrac[g] to the g+1 positions it spans. Gaps with g ≥ _factorialFrac.Count
            // add nothing.
            int sequenceLength = match.pepData.sequence.Length;
            double[] weightedfragsequencecoverage = new double[sequenceLength + 1];
                        
            //Weighted sequence coverage from N-term
            int consecultiveFragments = 0;
            for (int i = 1; i <= sequenceLength; i++)
            {
                // Going from the N-terminus, the counter holds the number of absent b positions
                // since the last present one.
                if (!bFrags[i]) consecultiveFragments++;
                else
                {
                    //do weighted calculation
                    if (consecultiveFragments < _factorialFrac.Count)
                    {
                        double weight = _factorialFrac[consecultiveFragments];
                        for (int j = i - consecultiveFragments; j <= i; j++)
                        {
                            //Use max of coverage from N-term or C-term sequence coverage
                            if (weightedfragsequencecoverage[j] < weight)
                                weightedfragsequencecoverage[j] = weight;
                        }
                    }
                    // The counter resets after each present fragment, so each gap is scored once.
                    consecultiveFragments = 0;
                }
            }

            //count end gap
            if (consecultiveFragments < _factorialFrac.Count)
            {
                //do weighted calculation
                double weight = _factorialFrac[consecultiveFragments];
                // The trailing gap runs from the last present b position, or from 0 if none was
                // present, through the peptide end.
                for (int j = sequenceLength - consecultiveFragments; j <= sequenceLength; j++)
                {
                    //Use max of coverage from N-term or C-term sequence coverage
                    if (weightedfragsequencecoverage[j] < weight)
                        weightedfragsequencecoverage[j] = weight;
                }
            }

            //Weighted sequence coverage from C-term
            consecultiveFragments = 0;
            // The y pass uses the same gap logic, but its positions count from the C-terminus and
            // are mapped back before being stored.
            for (int i = 1; i <= sequenceLength; i++)
            {
                if (!yFrags[i]) consecultiveFragments++;
                else
                {
                    //do weighted calculation
                    if (consecultiveFragments < _factorialFrac.Count)
                    {
                        double weight = _factorialFrac[consecultiveFragments];

                        for (int j = i - consecultiveFragments; j <= i; j++)
                        {
                            //Use max of coverage from N-term or C-term sequence coverage. 
                            //C-term coverage j needs to be inverted
                            int invertedCoverageIndex = sequenceLength - j + 1;

                            if (weightedfragsequencecoverage[invertedCoverageIndex] < weight)
                                weightedfragsequencecoverage[invertedCoverageIndex] = weight;
                        }
                    }
                    consecultiveFragments = 0;
                }
            }

            //count end gap
            if (consecultiveFragments < _factorialFrac.Count)
            {
                //do weighted calculation
                double weight = _factorialFrac[consecultiveFragments];
                // The trailing y gap runs up to j = sequenceLength + 1, which inverts to slot 0.
                // That slot is left out of the sum below.
                for (int j = sequenceLength + 1 - consecultiveFragments; j <= sequenceLength + 1; j++)
                {
                    //Use max of coverage from N-term or C-term sequence coverage. 
                    //C-term coverage j needs to be inverted
                    int invertedCoverageIndex = sequenceLength - j + 1;

                    if (weightedfragsequencecoverage[invertedCoverageIndex] < weight)
                        weightedfragsequencecoverage[invertedCoverageIndex] = weight;
                }
            }

            // The result is the mean of slots 1..sequenceLength, so a peptide with every b
            // position present and _factorialFrac[0] at 1 would score 1.
            double result = 0.0;
            for (int ii = 1; ii <= sequenceLength; ii++)
            {
                result += weightedfragsequencecoverage[ii];
            }
            result /= sequenceLength;

            return result;
        }

        /// <summary>
        /// This is the main adjuster function to calculate peptide score
        /// </summary>
        /// <param name="match">the peptide product match for which we need to calculate the peptide score</param>
        /// <param name="expectedProductState">status of the product</param>
        /// <param name="bAll">criterion whether or not to include all product matches</param>
        private void CalculatePepScore(PepPrecursorProductMatch match, bool bAll, PepPrecursorProductMatch.State expectedProductState, ScoreTemp temps)
        {
            // The product filter accepts every product when bAll is set, and otherwise only
            // products whose Status equals expectedProductState.
            CalculatePepScore(match, temps, product => bAll || product.Status == expectedProductState);
        }

        /// <summary>
        /// Collects per-peptide statistics from the included product ions, then computes counts,
        /// binomial score, pattern similarity and weighted coverage in turn. The final rawPepScore
        /// comes from CalcParameterizedPepScore, which reads all of these, so they must be set
        /// first.
        /// </summary>
        private void CalculatePepScore(PepPrecursorProductMatch match, ScoreTemp temps, Func<PepPrecursorProductMatch.ProductMatch, bool> includeProduct)
        {
            var parentPrecursor = match.parentChild.Parent;

            int sequenceLength = match.pepData.sequence.Length;
            // The presence arrays are indexed by fragment position 0..sequenceLength, hence one
            // extra slot.
            var arrayLen = sequenceLength + 1;

            var bFrags = temps.bFrags;
            var yFrags = temps.yFrags;
            // The scratch arrays are replaced only when they are too short. Otherwise just the
            // first arrayLen slots are cleared, which are the only ones read later.
            if (bFrags == null || temps.bFrags.Length < arrayLen)
            {
                bFrags = temps.bFrags = new bool[arrayLen];
                yFrags = temps.yFrags = new bool[arrayLen];
            }
            else
            {
                for (int i = 0; i < arrayLen; i++)
                    bFrags[i] = yFrags[i] = false;
            }

            float sumIntensity = 0.0F;

            // numFragNoLossMatched is reset here because it is only ever incremented in the loop.
            match.statistics.numFragNoLossMatched = 0;

            double sumMassDeltaSqrPPM = 0.0;
            double sumRTDiff = 0.0;
            double probMassError = 1.0;
            double probRetTimeError = 1.0;
            float sumBIntensity = 0.0F;
            float sumYIntensity = 0.0F;
            double sumFwhmDeltaSqr = 0.0;

            bool hasPhosho = false;

            int matchCount = 0;
            int numGpFragments = 0;

            foreach (var product in match.products)
            {
                if (includeProduct(product))
                {
                    matchCount++;

                    var massError = product.product.MassCal - product.fragment.Mass;
                    // Example: an observed 1000.001 against a theoretical 1000.000 is a 1 ppm
                    // error.
                    var actualErrorPPM = 1E+06 * massError / product.fragment.Mass;
                    sumMassDeltaSqrPPM += actualErrorPPM * actualErrorPPM;


                    // Each product's error is taken as a fraction of the ppm window, capped at 1,
                    // and the fractions are multiplied. For a 10 ppm window, errors of 2 and 5 ppm
                    // give 0.2 × 0.5 = 0.1.
                    var prodMassProb = Math.Abs(actualErrorPPM / _processingParams.ProdMuWindowPPM);
                    if (prodMassProb > 1.0) prodMassProb = 1.0;
                    probMassError *= prodMassProb;

                    var timeDelta = match.parentChild.Parent.RetT - product.product.RetT;
                    // The retention-time offset is scaled by the product's FWHM times
                    // BinFractionFWHM, capped at 1 and multiplied into probRetTimeError the same
                    // way.
                    var prodTimeProb = Math.Abs(timeDelta / (product.product.Fwhm * _processingParams.BinFractionFWHM));
                    if (prodTimeProb > 1.0) prodTimeProb = 1.0f;
                    probRetTimeError *= prodTimeProb;
                    sumRTDiff += timeDelta * timeDelta;

                    var position = product.fragment.position;
                    double deltaFwhm = 0.0;
                    // The relative FWHM difference is left at 0 when the parent FWHM is zero,
                    // which keeps the division from running.
                    if(match.parentChild.Parent.Fwhm != 0.0F)
                    {
                        var pFwhm = (float)match.parentChild.Parent.Fwhm;
                        deltaFwhm = (pFwhm - product.product.Fwhm) / pFwhm;
                    }
                    sumFwhmDeltaSqr += deltaFwhm * deltaFwhm;
                    // A, B and C ions mark the N-terminal array and X, Y and Z ions the C-terminal
                    // array, but only when they carry no neutral loss. Intensity below full length
                    // is summed for any loss type. Cluster fragments are only counted.
                    switch (product.fragment.Kind)
                    {
                        case Fragment.Type.A:
                        case Fragment.Type.B:
                        case Fragment.Type.C:
                            if (product.fragment.Loss == Neutral.LossType.None)
                                bFrags[position] = true;
                            if (position < sequenceLength)
                                sumBIntensity += product.product.Counts;
                            break;
                        case Fragment.Type.X:
                        case Fragment.Type.Y:
                        case Fragment.Type.Z:
                            if (product.fragment.Loss == Neutral.LossType.None)
                                yFrags[position] = true;
                            if (position < sequenceLength)
                                sumYIntensity += product.product.Counts;
                            // A C-terminal fragment at full length whose loss type is H3PO4 or
                            // later in the LossType ordering sets the phospho flag.
                            if (position == sequenceLength && product.fragment.Loss >= Neutral.LossType.H3PO4)
                                hasPhosho = true;
                            break;

                        case Fragment.Type.StartCluster:
                        case Fragment.Type.EndCluster:
                            numGpFragments++;
                            break;

                    }
                    if (product.fragment.Loss == Neutral.LossType.None)
                    {
                        match.statistics.numFragNoLossMatched++;
                    }
                    // sumIntensity takes every included product, including cluster fragments and
                    // those with losses.
                    sumIntensity += product.product.Counts;
                }
            }

            //Count number of fragments matched
            int numFragMatched = 0;
            int numYFragMatched = 0;
            match.statistics.numFragsMatched = 0;
            // Counting array slots rather than products makes these counts non-redundant. An a-
            // and a b-ion at the same position, or the same ion seen twice, count once.
            for (int i = 0; i < arrayLen; i++)
            {
                if (bFrags[i])
                {
                    numFragMatched++;
                    match.statistics.numFragsMatched++;
                }

                if (yFrags[i])
                {
                    numYFragMatched++;
                    match.statistics.numFragsMatched++;
                }
            }

            int numCompMatch = 0;
            int numConsecMatch = 0;

            match.statistics.probProdMassErr = probMassError;
            match.statistics.probProdRtErr = probRetTimeError;
            // RMS values are averaged over every included product (matchCount). When at least one
            // fragment position is set, matchCount is at least 1, so the division has a non-zero
            // divisor.
            if (match.statistics.numFragsMatched > 0)
            {
                match.statistics.rmsMassErr = Math.Sqrt(sumMassDeltaSqrPPM / matchCount);
                match.statistics.rmsRTErr = Math.Sqrt(sumRTDiff / matchCount);
                match.statistics.rmsFWHMDelta = Math.Sqrt(sumFwhmDeltaSqr / matchCount);
            }
            else
            {
                match.statistics.rmsMassErr = 0.0;
                match.statistics.rmsRTErr = 0.0;
                match.statistics.rmsFWHMDelta = 0.0;
            }
            match.statistics.sumBInten = sumBIntensity;
            match.statistics.sumYInten = sumYIntensity;
            match.statistics.hasPhosphoTell = hasPhosho;
            match.statistics.numFragsBNonRedundant = numFragMatched;
            match.statistics.numFragsYNonRedundant = numYFragMatched;
            match.statistics.prodIntensitySum = sumIntensity;
            match.statistics.numGpFragments = numGpFragments;

            // The complementary count must be computed first because the binomial score uses it.
            CalculateBYCounts(bFrags, yFrags, arrayLen, ref numCompMatch, ref numConsecMatch);

            match.statistics.numConsecutiveBYMatch = numConsecMatch;
            match.statistics.numComplementaryBYMatch = numCompMatch;
            CalculatePepBinomialScore2(match, bFrags, yFrags, arrayLen, numCompMatch);            
            match.statistics.fragSimilarity = CalcPatternSimilarity(includeProduct, match, temps);
            match.statistics.weightedSeqCoverage = (float)CalcWeightedSeqCoverage(match, bFrags, yFrags);

            // For VarMod and glyco types the observed RT is taken as the model RT and medianDeltaT
            // is set to 0, which turns off the RT factor in CalcParameterizedPepScore. Other types
            // compute the model RT only while it is still 0, so a value from an earlier pass is
            // kept.
            if (match.pepMatchType == PepPrecursorProductMatch.MatchType.VarMod ||
                match.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide ||
                match.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide)
            {
                match.statistics.modelRT = match.parentChild.Parent.RetT;
                match.statistics.medianDeltaT = 0;
            }
            else if (match.statistics.modelRT == 0.0F)
            {
                match.statistics.modelRT = _calibration.RtModel.CalcRTFromModel(match);
                match.statistics.medianDeltaT = _calibration.RtModel.MedianDetaT(parentPrecursor.RetT);
            }

            CalcParameterizedPepScore(match, (float)_processingParams.ScoreFactorA, (float)_processingParams.ScoreFactorB,
                                             (float)_processingParams.ScoreFactorC, (float)_processingParams.ScoreFactorD, (float)_processingParams.ScoreFactorE,
                                             (float)_processingParams.ScoreFactorF, (float)_processingParams.ScoreFactorG, (float)_processingParams.ScoreFactorH);

            if (match.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide ||
                match.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide)
            {
                // The glyco boost is added only to scores below the boost value. With a boost of
                // 5, a raw score of 3 becomes 8, while 6 stays 6.
                if (match.statistics.rawPepScore < _processingParams.GlycoScoreBoost)
                {
                    match.statistics.rawPepScore += _processingParams.GlycoScoreBoost;
                }
            }
        }

        /// <summary>
        /// Marks each protein as a hit, signal end of protein reduction process
        /// </summary>
        /// <returns></returns>
        private int MarkHits()
        {
            // A protein counts as a hit unless it has no unique peptides, zero top-3 intensity,
            // and a listed homolog that beats it. Proteins with unique peptides or any top-3
            // intensity are always hits, apart from the "Possible Phosphopeptides" entry, which is
            // never marked.
            int numHits = 0;
            foreach (ProteinMatched protein in _sortedProts)
            {
                // Possible phospho proteins are skipped here; whether they are real proteins
                // can't be decided at this point.
                if (protein.protein.Entry == "Possible Phosphopeptides")
                {
                    continue;
                }
                int key = protein.protein.Key;
                bool bRes = true;
                if (!protein.stats.hasUniquePeptides && protein.stats.sumTop3PrecursorIntensity == 0.0F)
                {
                    Set<int> homologList;
                    // A key absent from _homologListPerProteinKey leaves homologList null, and the
                    // protein stays a hit.
                    _homologListPerProteinKey.TryGetValue(key, out homologList);
                    if (homologList != null)
                    {
                        foreach (int homo in homologList)
                        {
                            if (homo == key) continue;

                            ProteinMatched homoProt;
                            if (_protDictionary.TryGetValue(homo, out homoProt))
                            {
                                // A homolog with unique peptides or top-3 intensity wins over this
                                // protein at once.
                                if (homoProt.stats.hasUniquePeptides || homoProt.stats.sumTop3PrecursorIntensity != 0.0F)
                                {
                                    bRes = false;
                                    break;
                                }

                                // Otherwise the homolog wins when its protScore is lower, or when
                                // scores are equal and its key is smaller. The smaller key acts as
                                // the tie-break.
                                if (homoProt.stats.protScore < protein.stats.protScore ||
                                    (homoProt.stats.protScore == protein.stats.protScore && homo < key))
                                {
                                    bRes = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (bRes)
                {
                    protein.stats.IsHit = true;
                    numHits++;
                }
            }

            return numHits;
        }

        /// <summary>
        /// This is the main work engine that calculates the parameterized score of a given peptide.
        /// This is the function of the formula
        /// P = a(1+b*F)(1+c*W)(1+mu_mass)(1+mu_rt)(1+prec_mass)(1+RT)(1+byErr)
        /// F is the similarity matrix normalized to SSquare sum
        /// W is the weighted sequence coverage with N/C terminus sequence coverage and BY match
        /// </summary>
        /// <param name="match">the peptide match</param>
        /// <param name="A">order 1 factorial</param>
        /// <param name="B">order 2 factorial</param>
        /// <param name="C">order 3 factorial</param>
        /// <param name="D">order 4 factorial</param>
        /// <param name="E">order 5 factorial</param>
        /// <param name="F">precursor factorial</param>
        /// <param name="G">retention time factorial</param>
        /// <param name="H">BY match factorial</param>
        private void CalcParameterizedPepScore(PepPrecursorProductMatch match, float A, float B, float C, float D, float E, float F, float G, float H)
        {
            // isVarMod is true only for the two glyco types. For them both the B term and its
            // weight in the normalisation are left out.
            bool isVarMod = (match.pepMatchType == PepPrecursorProductMatch.MatchType.N_GlycoPeptide ||
                             match.pepMatchType == PepPrecursorProductMatch.MatchType.O_GlycoPeptide);

            var parentPrecursor = match.parentChild.Parent;
            // Each later factor has the form 1 + k × x², where x is a similarity, a coverage or (1
            // − error fraction). An error fraction of 1 or more leaves the score unchanged, but
            // its weight still enters the divisor at the end.
            float score = A * match.statistics.pepBinomialScore;
            float Bfactor = isVarMod ? 0 : B;
            if (!isVarMod)
            {
                score *= 1.0F + B * (float)(match.statistics.fragSimilarity * match.statistics.fragSimilarity);
            }

            score *= 1.0F + C * (float)match.statistics.weightedSeqCoverage * (float)match.statistics.weightedSeqCoverage;

            {
                // Example: D = 1, an RMS error of 2 ppm and a 10 ppm window give a fraction of 0.2
                // and a multiplier of 1 + 0.64 = 1.64.
                var massErrFraction = match.statistics.rmsMassErr / (_processingParams.ProdMuWindowPPM);

                if (massErrFraction < 1)
                    score *= (float)(1.0 + D * (1.0 - massErrFraction) * (1.0 - massErrFraction));
            }

            {

                var fwhm = match.parentChild.Parent.Fwhm;
                // The RT tolerance here uses the parent precursor's FWHM times BinFractionFWHM,
                // the same scale used per product in CalculatePepScore.
                var rtErrFraction = match.statistics.rmsRTErr / (fwhm * _processingParams.BinFractionFWHM);

                if (rtErrFraction < 1)
                    score *= (float)(1.0 + E * (1.0 - rtErrFraction) * (1.0 - rtErrFraction));
            }

            var massDelta = Math.Abs(parentPrecursor.MassCal - match.pepData.Mass);
            var actualErrorPPM = 1E+06 * massDelta / match.pepData.Mass;
            // The precursor mass error, in ppm of the peptide mass, is compared with the precursor
            // window.
            var frac = actualErrorPPM / (_processingParams.PrecMuWindowPPM);
            if (frac < 1)
                score *= (float)(1.0 + F * (1.0 - frac) * (1.0 - frac));

            float gWeight = 0.0f;
            float elutionTime = parentPrecursor.RetT;
            // The RT factor and its weight G apply only when medianDeltaT is non-zero. The
            // tolerance is five median deltas. For example, model 30.5, observed 30.0 and median
            // 0.2 give an offset of 0.5 and a multiplier of 1 + 0.25G.
            if (match.statistics.medianDeltaT != 0.0f)
            {
                var rtOffset = (match.statistics.modelRT - elutionTime) / (match.statistics.medianDeltaT*5);
                var absRtOffset = (float)Math.Abs(rtOffset);

                if (absRtOffset < 1)
                    score *= 1.0F + G * (float)((1.0F - absRtOffset) * (1.0F - absRtOffset));
                gWeight = G;
            }

            // Skip by score adjustment for Var and Glyco peps
            float byScoreAdj = 0;
            if (match.ParentMatch == null && !isVarMod)
            {
                // byTheoretical is computed only while it is 0 and is then kept in the statistics
                // for later calls.
                if(match.statistics.byTheoretical == 0.0F)
                    match.statistics.byTheoretical = Scoring.CalcBYTheoretical(match.pepData.sequence.Length, match.parentChild.Parent.Counts);

                if (match.statistics.byTheoretical > 0.0F)
                {
                    // Shortfall is the relative gap between theoretical and observed non-redundant
                    // b/y counts. Taking its absolute value penalises a surplus the same way. For
                    // example, 10 expected and 7 found give 0.3 and a multiplier of 1 + 0.49H.
                    var byShortfall = (match.statistics.byTheoretical - (match.statistics.numFragsBNonRedundant + match.statistics.numFragsYNonRedundant)) / match.statistics.byTheoretical;
                    var absByShortfall = (float) Math.Abs(byShortfall);
                    if (absByShortfall < 1)
                        score *= 1.0f + H*(float) ((1.0f - absByShortfall)*(1.0f - absByShortfall));
                    byScoreAdj = H;
                }
            }


            // The score is divided by the sum of the weights that were in play. With A through F
            // all 1 and the G and H terms off, that sum is 6, and the result is then scaled by
            // ScoreNormalizationFactor.
            float sumOrderFactors = ScoreNormalizationFactor / (A + Bfactor + C + D + E + F + gWeight + byScoreAdj);
            float res = score * sumOrderFactors;
            match.statistics.rawPepScore = res;                                
        }

        /// <summary>
        /// Calculate pseudo dot product for pepMatch across b/y frag fragments
        /// </summary>
        /// <param name="includeProduct">selects the product matches to use</param>
        /// <param name="match"></param>
        /// <param name="bNterm">pseudo dot prod in bFrag if true, yFrag if false</param>
        /// <param name="sumModelWeightSquared">cumulative model frag probab squared</param>
        /// <param name="sumObservedWeightSquared">cumulative sqrd observed dot prod</param>
        /// <param name="dotProd">b or y frag dot product</param>
        private void CalcOneDirDotProd(Func<PepPrecursorProductMatch.ProductMatch, bool> includeProduct, PepPrecursorProductMatch match, bool bNterm, 
                                        ref double sumModelWeightSquared, ref double sumObservedWeightSquared, ref double dotProd, ScoreTemp temps)
        {
            // Builds model cleavage probabilities and observed b- or y-ion intensities over the
            // cleavage sites between startFI and stopFI. Their squared norms and dot product are
            // added into the ref totals, so the N- and C-terminal calls combine into one cosine in
            // CalcPatternSimilarity.
            var arrayLen = match.pepData.sequence.Length;

            // The scratch arrays grow only when too short. The slots used are reset inside the
            // model loop before any observed intensity is added.
            if (temps.modelWeights == null || temps.modelWeights.Length < arrayLen)
            {
                temps.modelWeights = new double[arrayLen];
                temps.observedWeights = new double[arrayLen];
            }

            double[] fragModelWeights = temps.modelWeights;
            double[] observedWeights = temps.observedWeights;

            int startFI;
            int stopFI;
            if (bNterm)
            {
                _fragLimits.GetNLimits(arrayLen, out startFI, out stopFI);
                // Sites past MaxFragmentationModelLen are not modelled.
                if (stopFI > MaxFragmentationModelLen)
                {
                    stopFI = MaxFragmentationModelLen;
                }
                // Sites before the first basic residue use the acidic model and the rest use the
                // basic one. With no basic residue, acidicSiteCount becomes Int32.MaxValue and
                // every site is acidic.
                var acidicSiteCount = DBConstants.basicAminoAcidsSearcher.IndexOfAny(match.pepData.sequence);
                if (acidicSiteCount < 0)
                {
                    acidicSiteCount = Int32.MaxValue;
                }
                double probab = 0.0;
                for (int i = startFI - 1; i < stopFI; i++)
                {
                    if (i < acidicSiteCount)
                    {
                        // Site i is the bond between residues i and i+1, counted from the
                        // N-terminus.
                        probab = _calibration.FragModel.GetBFragAcidicProbability(match.pepData.sequence[i], match.pepData.sequence[i + 1]);
                    }
                    else
                    {
                        probab = _calibration.FragModel.GetBFragBasicProbability(match.pepData.sequence[i], match.pepData.sequence[i + 1]);
                    }
                    fragModelWeights[i] = probab;
                    observedWeights[i] = 0.0;
                    sumModelWeightSquared += probab * probab;
                }
            }
            else
            {
                _fragLimits.GetCLimits(arrayLen, out startFI, out stopFI);
                if (stopFI > MaxFragmentationModelLen)
                {
                    stopFI = MaxFragmentationModelLen;
                }
                // Cterm is the index of the last residue.
                int Cterm = arrayLen - 1;

                int basicCterm = DBConstants.basicAminoAcidsSearcher.LastIndexOfAny(match.pepData.sequence);
                if (basicCterm < 0)
                {
                    basicCterm = Cterm + 1;
                }
                // acidicSiteCount counts residues from the last basic residue to the C-terminus.
                // For example, length 10 with the last basic residue at index 6 gives 4, so i from
                // 0 to 3 uses the acidic model. With no basic residue, basicCterm equals the
                // length, acidicSiteCount is 0 and then Int32.MaxValue, so every site is acidic.
                int acidicSiteCount = Cterm - basicCterm + 1;
                if (acidicSiteCount <= 0)
                {
                    acidicSiteCount = Int32.MaxValue;
                }
                double probab = 0.0;
                for (int i = startFI - 1; i < stopFI; i++)
                {
                    // Site i is counted from the C-terminus. For a 10-residue peptide, i = 0 gives
                    // j = 8, the bond between the last two residues.
                    int j = arrayLen - 1 - i - 1;
                    if (i < acidicSiteCount)
                    {
                        probab = _calibration.FragModel.GetYFragAcidicProbability(match.pepData.sequence[j], match.pepData.sequence[j + 1]);
                    }
                    else
                    {
                        probab = _calibration.FragModel.GetYFragBasicProbability(match.pepData.sequence[j], match.pepData.sequence[j + 1]);
                    }
                    fragModelWeights[i] = probab;
                    observedWeights[i] = 0.0;
                    sumModelWeightSquared += probab * probab;
                }
            }

            Fragment.Type matchType = bNterm ? Fragment.Type.B : Fragment.Type.Y;

            // Only B ions, or only Y ions, count here; A, C, X and Z ions with the same position
            // are left out.
            var fragProducts = match.products.Where(prod => includeProduct(prod) && prod.fragment.position >= startFI &&
                                                            prod.fragment.position <= stopFI &&
                                                            prod.fragment.Kind == matchType);
            foreach (var fragProduct in fragProducts)
            {
                int position = fragProduct.fragment.position;
                // Fragment positions start at 1 while the weight arrays start at 0. Repeated
                // products at one position add their counts together.
                observedWeights[position - 1] += fragProduct.product.Counts;
            }

            for (int i = startFI - 1; i < stopFI; i++)
            {
                double weight = observedWeights[i];
                sumObservedWeightSquared += weight * weight;
                dotProd += weight * fragModelWeights[i];
            }
        }

        /// <summary>
        /// Returns the cosine between model and observed fragment weights over both series
        /// together. It is 0 when either vector has zero length.
        /// </summary>
        private double CalcPatternSimilarity(Func<PepPrecursorProductMatch.ProductMatch, bool> includeProduct, PepPrecursorProductMatch match, ScoreTemp temps)
        {
            double sumModelSqrdB = 0.0;
            double sumObservedSqrdB = 0.0;
            double dotProduct = 0.0;

            CalcOneDirDotProd(includeProduct, match, true, ref sumModelSqrdB, ref sumObservedSqrdB, ref dotProduct, temps);
            CalcOneDirDotProd(includeProduct, match, false, ref sumModelSqrdB, ref sumObservedSqrdB, ref dotProduct, temps);

            double sumModelSqrd = Math.Sqrt(sumModelSqrdB);
            double sumFragSqrd = Math.Sqrt(sumObservedSqrdB);

            double result;
            if (sumModelSqrd != 0.0 && sumFragSqrd != 0.0)
            {
                result = dotProduct / (sumModelSqrd * sumFragSqrd);
            }
            else
            {
                result = 0.0;
            }
            return result;
        }

        /// <summary>
        /// Adds log P for each present position and log Q for each absent one, separately for the b
        /// and y series. Positions run from 1 up to the shorter of the table length and arrayLen.
        /// For example, a total of −2.5 gives a score of 25.
        /// </summary>
        private void CalculatePepBinomialScore2(PepPrecursorProductMatch match, bool[] bFrags, bool[] yFrags, int arrayLen, int numComplementaryBYMatch)
        {
            double binomial = 0.0;
            var arrLen = Math.Min(_logPOfBMatch.Length, arrayLen);
            for (var i = 1; i < arrLen; i++)
            {
                bool bPresent = bFrags[i];

                if (bPresent)
                {
                    binomial += _logPOfBMatch[i];
                }
                else
                {
                    binomial += _logQOfBMatch[i];
                }
            }

            arrLen = Math.Min(_logPOfYMatch.Length, arrayLen);
            for (var i = 1; i < arrLen; i++)
            {
                bool bPresent = yFrags[i];

                if (bPresent)
                {
                    binomial += _logPOfYMatch[i];
                }
                else
                {
                    binomial += _logQOfYMatch[i];
                }
            }
            
            // There are length − 2 possible pairs for the complementary term. Pairs that matched
            // take log P and the rest take log Q.
            int numOfBorYMatches = match.pepData.sequence.Length - 2;
            int numBorYMatches = numOfBorYMatches - numComplementaryBYMatch;
            binomial += numComplementaryBYMatch * _logPofComplementarymatch + numBorYMatches * _logQofComplementarymatch;

            match.statistics.pepBinomialScore = (float)(-10.0 * binomial);
        }
        
        /// <summary>
        /// A b fragment at position i is complementary to the y fragment at arrayLen − 1 − i, so
        /// together they cover the whole peptide. For length 8 (arrayLen 9), b3 pairs with y5. Each
        /// present fragment whose predecessor in the same series is also present adds one
        /// consecutive match, so b1, b2 and b3 give 2.
        /// </summary>
        private void CalculateBYCounts(bool[] bFrags, bool[] yFrags, int arrayLen, ref int numComplementaryBYMatch, ref int numConsecutiveBYMatch)
        {
            numComplementaryBYMatch = 0;
            numConsecutiveBYMatch = 0;
            var pastbFragPresent = false;

            for (var i = 0; i < arrayLen; i++)
            {
                if (bFrags[i])
                {
                    var j = arrayLen - i;
                    if (yFrags[j - 1])
                    {
                        numComplementaryBYMatch++;
                    }

                    if (pastbFragPresent)
                    {
                        numConsecutiveBYMatch++;
                    }
                }

                pastbFragPresent = bFrags[i];
            }

            pastbFragPresent = false;
            for (var j = 0; j < arrayLen; j++)
            {
                if (yFrags[j])
                {
                    if (pastbFragPresent)
                    {
                        numConsecutiveBYMatch++;
                    }
                }

                pastbFragPresent = yFrags[j];
            }
        }

        /// <summary>
        /// Builds a histogram from run length to the number of runs of present fragments. For [T,
        /// T, F, T] it gives {2: 1, 1: 1}, numMatch 3 and numIslands 2.
        /// </summary>
        private void CalculateIslandLengths(Dictionary<int, int> islandLengths, bool[] fragPresent, ref int numMatch, ref int numIslands)
        {
            islandLengths.Clear();
            var consecutiveLen = 0;
            numMatch = 0;
            numIslands = 0;

            for (var i = 0; i < fragPresent.Length; i++)
            {
                bool bByFragPresent = fragPresent[i];

                if (bByFragPresent)
                {
                    numMatch++;
                    consecutiveLen += 1;
                }
                else
                {
                    if (consecutiveLen > 0)
                    {
                        if (islandLengths.ContainsKey(consecutiveLen))
                        {
                            islandLengths[consecutiveLen] = islandLengths[consecutiveLen] + 1;
                        }
                        else
                        {
                            islandLengths.Add(consecutiveLen, 1);
                        }
                        numIslands++;

                        consecutiveLen = 0;
                    }
                }
            }

            // A run reaching the last slot is never closed inside the loop, so it is recorded
            // here.
            if (fragPresent[fragPresent.Length - 1])
            {
                if (islandLengths.ContainsKey(consecutiveLen))
                {
                    islandLengths[consecutiveLen] = islandLengths[consecutiveLen] + 1;
                }
                else
                {
                    islandLengths.Add(consecutiveLen, 1);
                }
                numIslands++;
            }
        }
        
        /// <summary>
        /// Returns the residues on each side of a fragment's cleavage bond, with '-' for cluster
        /// kinds or for an index outside the peptide. For an N-terminal ion at position p these are
        /// residues p−1 and p. For a C-terminal ion at length 10, y3 gives residues 6 and 7.
        /// </summary>
        private void GetFragmentSite(int pepLen, PepPrecursorProductMatch match, PepPrecursorProductMatch.ProductMatch productMatch, out char nTermAA, out char cTermAA)
        {
            int iNpep;
            switch (productMatch.fragment.Kind)
            {
                case Fragment.Type.A:
                case Fragment.Type.B:
                case Fragment.Type.C:
                    //B or A fragment
                    iNpep = productMatch.fragment.position - 1;
                    break;
                case Fragment.Type.X:
                case Fragment.Type.Y:
                case Fragment.Type.Z:
                    iNpep = pepLen - productMatch.fragment.position - 1;
                    break;

                default:
                    nTermAA = '-';
                    cTermAA = '-';
                    return;
            }

            if (iNpep >= 0 && iNpep < pepLen)
            {
                nTermAA = match.pepData.sequence[iNpep];
            }
            else
            {
                nTermAA = '-';
            }
            iNpep++;
            if (iNpep >= 0 && iNpep < pepLen)
            {
                cTermAA = match.pepData.sequence[iNpep];
            }
            else
            {
                cTermAA = '-';
            }
        }

        /// <summary>
        /// Returns the natural log of the gamma function of xx, using a six-term Lanczos series,
        /// for positive xx.
        /// </summary>
        private double gammln(double xx)
        {
            double temp = (xx + 5.5);
            temp -= (xx + 0.5) * Math.Log(temp);
            double series = 1.000000000190015 + 76.18009172947146 / (xx + 1) - 86.50532032941678 / (xx + 2) +
                            24.01409824083091 / (xx + 3) - 1.231739572450155 / (xx + 4) + 1.208650973866179E-03 / (xx + 5) -
                            5.395239384953E-06 / (xx + 6);
            return (-temp + Math.Log(2.50662827463100050 * series / xx));
        }
        /// <summary>
        /// Returns ln(n!) as lnΓ(n + 1), with 0 for n ≤ 1. Results are cached in _cachedfactLn,
        /// where 0.0 marks an empty slot; this works because ln(n!) is positive for every n ≥ 2.
        /// </summary>
        private double factln(int n)
        {
            if (n <= 1) return 0.0;
            if (n < _cachedfactLn.Length)
            {
                if (_cachedfactLn[n] == 0.0)
                    return _cachedfactLn[n] = gammln(n + 1.0);
                return _cachedfactLn[n];
            }
            return gammln(n + 1.0);
        }
        private double bico(int n, int k)
        {
            // The binomial coefficient is taken from log factorials and rounded to the nearest
            // integer, so bico(5, 2) = 10.
            return Math.Floor(0.5 + Math.Exp(factln(n) - factln(k) - factln(n - k)));
        }
        private double FuncBinomialDistribution(int n, int k, float p)
        {
            // Returns C(n, k) · p^k · (1 − p)^(n−k), or 0 when p lies outside [0, 1]. For n = 4, k
            // = 2 and p = 0.5 this is 6 × 0.0625 = 0.375.
            double res = 0.0;
            if (0 > p || 1 < p)
            {
                res = 0.0;
            }
            else
            {
                res = bico(n, k) * Math.Pow(p, k) * Math.Pow(1 - p, n - k);
            }
            return res;
        }

        private void SortRawMatchBySpectrumID()
        {
            // Matches are ordered by precursor ID, then protein key, then start position, so the
            // matches of one precursor sit next to each other.
            _rawMatch.Sort((x, y) =>
                               {
                                   // Order by scan
                                   var res = x.parentChild.Parent.ID - y.parentChild.Parent.ID;
                                   if (res != 0)
                                       return res;

                                   // Then by protein
                                   res = x.pepData.sequence.Protein.Key - y.pepData.sequence.Protein.Key;
                                   if (res != 0)
                                       return res;

                                   // Then by starting point
                                   return x.pepData.sequence.Start - y.pepData.sequence.Start;
                               });

            // Every MatchID and nextMatchID is reset to −1 first, so precursors with no match and
            // the last match of each run keep −1.
            foreach (var pc in _parentChildren)
            {
                pc.MatchID = -1;
            }

            foreach (PepPrecursorProductMatch match in _rawMatch)
            {
                match.nextMatchID = -1;
            }

            {
                // Each run of equal precursor IDs becomes a forward chain. parentChild.MatchID
                // holds the index of the first match, and each nextMatchID points to the following
                // index. For IDs [4, 4, 7], match 0 points to 1, and matches 1 and 2 end with −1.
                for (int i = 0; i < _rawMatch.Count; )
                {
                    PepPrecursorProductMatch match0 = _rawMatch[i];

                    // Every match is given its new index in the sorted list through ResetMatchID.
                    match0.ResetMatchID(i);

                    int id0 = match0.parentChild.Parent.ID;
                    match0.parentChild.MatchID = i;

                    while (++i < _rawMatch.Count)
                    {
                        PepPrecursorProductMatch match1 = _rawMatch[i];
                        match1.ResetMatchID(i);

                        int id1 = match1.parentChild.Parent.ID;
                        if (id1 != id0)
                        {
                            break;
                        }
                        match0.nextMatchID = i;
                        match0 = match1;
                    }
                    match0.nextMatchID = -1;
                }
            }
        }

        /// <summary>
        /// Orders top-ranked matches first and then higher product intensity first. Ties fall
        /// through to protein key, start, length and mass, all ascending.
        /// </summary>
        private int CompareMatchByRankAndProdInten(PepPrecursorProductMatch x, PepPrecursorProductMatch y)
        {
            if (x.statistics.IsTopRank != y.statistics.IsTopRank)
            {
                if (!x.statistics.IsTopRank) return 1;
                return -1;
            }
            var orderResults = y.statistics.prodIntensitySum - x.statistics.prodIntensitySum;
            if (orderResults != 0.0F)
            {
                return Math.Sign(orderResults);
            }
            if (x.pepData.sequence.Protein.Key != y.pepData.sequence.Protein.Key)
            {
                return x.pepData.sequence.Protein.Key - y.pepData.sequence.Protein.Key;
            }
            if (x.pepData.sequence.Start != y.pepData.sequence.Start)
            {
                return x.pepData.sequence.Start - y.pepData.sequence.Start;
            }
            if (x.pepData.sequence.Length != y.pepData.sequence.Length)
            {
                return x.pepData.sequence.Length - y.pepData.sequence.Length;
            }
            return Math.Sign(x.pepData.Mass - y.pepData.Mass);
        }

        private void CorrectRawMatchedHomologs()
        {
            // SetLowKeyFirst is called before the lookups below. Each match that is not the first
            // match among its homologs has its sequence swapped for the FirstMatch subsequence.
            // Every match is kept, in the same order, and the rebuilt list replaces _rawMatch.
            _homologMatch.SetLowKeyFirst();
            List<PepPrecursorProductMatch> newMatch = new List<PepPrecursorProductMatch>();
            foreach (PepPrecursorProductMatch match in _rawMatch)
            {
                if (!_homologMatch.IsFirstMatch(match.pepData.sequence))
                {
                    ProteinData.SubSequence firstMatch = _homologMatch.FirstMatch(match.pepData.sequence);
                    match.pepData.sequence = firstMatch;
                    newMatch.Add(match);
                }
                else
                {
                    newMatch.Add(match);
                }
            }
            _rawMatch = newMatch;
        }
    }
}
