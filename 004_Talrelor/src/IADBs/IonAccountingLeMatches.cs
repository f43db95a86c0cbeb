/*
 * Provides two rule wrappers and a statistics step for matched peptides. Both wrappers call
 * PassesPass2Rules with NumBYLMin, the flag set to true and a 7.5 cut-off. CalcLEMatchStats
 * gathers fragment counts and intensity through CalcProductStatistics and copies them into
 * match.statistics.
 */
namespace Talrelor.IADBs
{
    public partial class IonAccounting
    {
        private bool PassesPepFrag2Rules(PepPrecursorProductMatch match)
        {
            return PassesPass2Rules(match, _processingParams.NumBYLMin, true, 7.5f);
        }

        private bool PassesSweepRules(PepPrecursorProductMatch match)
        {
            return PassesPass2Rules(match, _processingParams.NumBYLMin, true, 7.5f);
        }

        private void CalcLEMatchStats(PepPrecursorProductMatch match)
        {
            int nFragmentsMatched = 0;
            int nFragmentsMatchedNoLoss = 0;
            float prodIntensitySum = 0.0f;

            int preCalcStatsLen = match.pepData.sequence.Length;

            // Sized length + 1, so every fragment position from 0 up to the sequence length has an
            // index.
            bool[] cterminGpModFrags = new bool[preCalcStatsLen + 1], nterminGpModFrags = new bool[preCalcStatsLen + 1];
            int cFragmentsBNonRedundant = 0, cFragmentsYNonRedundant = 0;
            int nGpFragments = 0;
            bool hasPhosphoTell = false;

            CalcProductStatistics(match, cterminGpModFrags, nterminGpModFrags, ref cFragmentsBNonRedundant, ref cFragmentsYNonRedundant, ref nFragmentsMatchedNoLoss, ref nFragmentsMatched, ref nGpFragments, ref prodIntensitySum, ref hasPhosphoTell);

            AmrtData parent = match.parentChild.Parent;
            // This is float division, so a zero parent count gives infinity or NaN rather than an
            // exception.
            float ratioIntenProdPrec = prodIntensitySum / parent.Counts;

            match.statistics.numFragsBNonRedundant = cFragmentsBNonRedundant;
            match.statistics.numFragsYNonRedundant = cFragmentsYNonRedundant;
            match.statistics.numFragNoLossMatched = nFragmentsMatchedNoLoss;
            match.statistics.numFragsMatched = nFragmentsMatched;
            match.statistics.hasPhosphoTell = hasPhosphoTell;
            match.statistics.numGpFragments = nGpFragments;
            match.statistics.prodIntensitySum = prodIntensitySum;
            match.statistics.ratioIntenProdPrec = ratioIntenProdPrec;
        }
    }
}
