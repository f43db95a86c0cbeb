namespace Talrelor.IADBs
{
    /// <summary>
    /// Residue facts shared by the digest and scoring code.
    /// </summary>
    public static class DBConstants
    {
        private const string AminoAcids = "ACDEFGHIKLMNPQRSTVWY";
        private static readonly int[] _indexOfAA = CreateIndex();

        public static readonly AminoAcidSearcher basicAminoAcidsSearcher = new AminoAcidSearcher(new[] { 'H', 'K', 'R' });

        private static int[] CreateIndex()
        {
            var index = new int[128];
            for (int i = 0; i < index.Length; i++)
            {
                index[i] = -1;
            }
            for (int i = 0; i < AminoAcids.Length; i++)
            {
                index[AminoAcids[i]] = i;
            }
            return index;
        }

        /// <summary>
        /// Index 0 to 19 of a standard residue, -1 for any other letter.
        /// </summary>
        public static int IndexOfAA(char aa)
        {
            return aa < _indexOfAA.Length ? _indexOfAA[aa] : -1;
        }

        /// <summary>
        /// Water is lost from S, T, E and D side chains.
        /// </summary>
        public static bool CanLoseH2O(string sequence, int start, int length)
        {
            return sequence.IndexOfAny(new[] { 'S', 'T', 'E', 'D' }, start, length) >= 0;
        }

        /// <summary>
        /// Ammonia is lost from R, K, N and Q side chains.
        /// </summary>
        public static bool CanLoseNH3(string sequence, int start, int length)
        {
            return sequence.IndexOfAny(new[] { 'R', 'K', 'N', 'Q' }, start, length) >= 0;
        }

        /// <summary>
        /// Phosphoserine and phosphothreonine lose phosphoric acid.
        /// </summary>
        public static bool CanLoseH3PO4(char residue)
        {
            return residue == 'S' || residue == 'T';
        }
    }
}
