using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrelor.IADBs
{
    /// <summary>
    /// A database protein with the peptide matches assigned to it and its statistics.
    /// </summary>
    public class ProteinMatched
    {
        public ProteinData protein;
        public List<PepPrecursorProductMatch> matches = new List<PepPrecursorProductMatch>();
        public ProteinStats stats = new ProteinStats();

        /// <summary>
        /// Highest protein score first; equal scores by ascending key.
        /// </summary>
        public static int StableCompare(ProteinMatched x, ProteinMatched y)
        {
            int result = y.stats.protScore.CompareTo(x.stats.protScore);
            return result != 0 ? result : x.protein.Key.CompareTo(y.protein.Key);
        }

        /// <summary>
        /// Percentage of the protein's residues marked in the coverage mask.
        /// </summary>
        public void CalculateSequenceCoverage()
        {
            var mask = stats.coverageMask;
            stats.sequenceCoverage = mask == null || mask.Length == 0 ? 0.0f : 100.0f * mask.Count(b => b) / mask.Length;
        }
    }

    public class ProteinStats
    {
        public float protScore;
        public bool IsHit;
        public bool hasUniquePeptides;
        public float absQuan;
        public float falsePositiveRate;
        public bool[] coverageMask;
        public float sequenceCoverage;
        public float sumTop3PrecursorIntensity;
        public int numPepMatches;
        public int numVarModMatches;
        public int numFragMatches;
        public int numDigestPeps;
        public int sumNumBY;
        public int sumNumBYPepFrag1;
        public float sumPrecursorInten;
        public float sumProductIntensity;
        public float rmsMassErrPrec;
        public float rmsMassErrProd;
        public double rmsRTErrProd;
        public int autoCurate;
        public float theoreticalBYPerProt;

        /// <summary>
        /// Resets the sums and scores; the coverage mask keeps its length.
        /// </summary>
        public void Clear()
        {
            protScore = 0;
            sumTop3PrecursorIntensity = 0;
            sumNumBY = sumNumBYPepFrag1 = numDigestPeps = 0;
            sumPrecursorInten = sumProductIntensity = 0;
            sequenceCoverage = 0;
            theoreticalBYPerProt = 0;
            if (coverageMask != null)
            {
                Array.Clear(coverageMask, 0, coverageMask.Length);
            }
        }

        /// <summary>
        /// Matched b/y ions per residue of the protein.
        /// </summary>
        public void CalcThoreticalBYPerProt(int proteinLength)
        {
            theoreticalBYPerProt = proteinLength > 0 ? (float)sumNumBY / proteinLength : 0.0f;
        }
    }
}
