/*
 * Learns, for each pair of adjacent standard residues, how often the bond between them yields an
 * observed b or y ion in trusted matches, and answers that as a smoothed probability. Four tables
 * of 400 cells each (20 by 20 residues) count potential and observed breaks. CreateModel fills the
 * tables, Save and Load move them through XML attributes, and the four Get methods read them.
 * Table indices are fixed: 0 b acidic, 1 b basic, 2 y acidic, 3 y basic, matching TableNames.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Probability that a b or y ion is seen for the bond between two residues, learnt from
    /// confident matches. Bonds before the first basic residue (b) or after the last one (y) use
    /// the acidic tables, the others the basic tables.
    /// </summary>
    public class FragmentationModel
    {
        private const int NumAA = 20;
        private static readonly string[] TableNames = { "BAcidic", "BBasic", "YAcidic", "YBasic" };

        /// <summary>
        /// Per table, how many times a bond of that residue pair broke into a matched ion.
        /// </summary>
        private readonly double[][] _observed = new double[4][];
        /// <summary>
        /// Per table, how many times that bond was counted as a possible break.
        /// </summary>
        private readonly double[][] _potential = new double[4][];

        public FragmentationModel(List<ProteinData> proteins)
        {
            for (int t = 0; t < 4; t++)
            {
                _observed[t] = new double[NumAA * NumAA];
                _potential[t] = new double[NumAA * NumAA];
            }
        }

        public double GetBFragAcidicProbability(char nTermAA, char cTermAA) { return Probability(0, nTermAA, cTermAA); }
        public double GetBFragBasicProbability(char nTermAA, char cTermAA) { return Probability(1, nTermAA, cTermAA); }
        public double GetYFragAcidicProbability(char nTermAA, char cTermAA) { return Probability(2, nTermAA, cTermAA); }
        public double GetYFragBasicProbability(char nTermAA, char cTermAA) { return Probability(3, nTermAA, cTermAA); }

        private static int Cell(char nTermAA, char cTermAA)
        {
            int n = DBConstants.IndexOfAA(nTermAA);
            int c = DBConstants.IndexOfAA(cTermAA);
            // Row is the N-side residue, column the C-side; e.g. K then P gives 8*20+12 = 172. A
            // non-standard letter gives -1.
            return n < 0 || c < 0 ? -1 : n * NumAA + c;
        }

        /// <summary>
        /// (observed + 1) / (potential + 2), so a bond never seen in training gives 0.5.
        /// </summary>
        private double Probability(int table, char nTermAA, char cTermAA)
        {
            int cell = Cell(nTermAA, cTermAA);
            if (cell < 0)
            {
                return 0.5;
            }
            // E.g. 3 observed of 8 potential gives 4/10 = 0.4; a non-standard residue gets 0.5
            // without a table lookup.
            return (_observed[table][cell] + 1.0) / (_potential[table][cell] + 2.0);
        }

        public void CreateModel(List<PepPrecursorProductMatch> goodMatches, Peptide.FragLimits limits, int maxFragLength)
        {
            foreach (var match in goodMatches)
            {
                var seq = match.pepData.sequence;
                int len = seq.Length;
                // Indexed by fragment length (position), so a matched b3 marks bSeen[3].
                var bSeen = new bool[len + 1];
                var ySeen = new bool[len + 1];
                foreach (var prod in match.products.Where(p => p.Status == PepPrecursorProductMatch.State.Matched))
                {
                    if (prod.fragment.Kind == Fragment.Type.B)
                        bSeen[prod.fragment.position] = true;
                    else if (prod.fragment.Kind == Fragment.Type.Y)
                        ySeen[prod.fragment.position] = true;
                }
                // -1 when the sequence holds no H, K or R.
                int firstBasic = DBConstants.basicAminoAcidsSearcher.IndexOfAny(seq);
                int lastBasic = DBConstants.basicAminoAcidsSearcher.LastIndexOfAny(seq);
                int start, stop;
                limits.GetNLimits(len, out start, out stop);
                // Only lengths within the limits, shorter than the sequence and at most
                // maxFragLength are counted.
                for (int pos = start; pos <= stop && pos < len && pos <= maxFragLength; pos++)
                {
                    // The b ion of length pos ends at residue pos-1; table 0 is used when that ion
                    // holds no basic residue. E.g. in PEPTIDEK (first basic at 7), pos 3 uses
                    // table 0.
                    Count(firstBasic < 0 || pos - 1 < firstBasic ? 0 : 1, seq[pos - 1], seq[pos], bSeen[pos]);
                }
                limits.GetCLimits(len, out start, out stop);
                for (int pos = start; pos <= stop && pos < len && pos <= maxFragLength; pos++)
                {
                    // j is the residue just before the y ion of length pos, which starts at j+1;
                    // e.g. len 8 and pos 2 give j 5.
                    int j = len - pos - 1;
                    // Table 2 is used when the y ion holds no basic residue. For PEPTIDEK (last
                    // basic at 7), pos 2 gives j 5 < 7, so the y ion holds the K and table 3 is
                    // used.
                    Count(lastBasic < 0 || j >= lastBasic ? 2 : 3, seq[j], seq[j + 1], ySeen[pos]);
                }
            }
        }

        private void Count(int table, char nTermAA, char cTermAA, bool seen)
        {
            int cell = Cell(nTermAA, cTermAA);
            if (cell < 0)
            {
                return;
            }
            // Every counted bond adds a potential; a matched one also adds an observation.
            _potential[table][cell]++;
            if (seen)
            {
                _observed[table][cell]++;
            }
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("FragmentationModel");
            for (int t = 0; t < 4; t++)
            {
                writer.WriteStartElement(TableNames[t]);
                // Each table becomes one element with 400 comma-joined counts in invariant
                // culture, the form Load reads back.
                writer.WriteAttributeString("Observed", string.Join(",", _observed[t].Select(v => v.ToString(CultureInfo.InvariantCulture))));
                writer.WriteAttributeString("Potential", string.Join(",", _potential[t].Select(v => v.ToString(CultureInfo.InvariantCulture))));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void Load(XmlReader reader)
        {
            using (var subtree = reader.ReadSubtree())
            {
                while (subtree.Read())
                {
                    // Only elements named in TableNames are read; others are skipped.
                    int t = subtree.NodeType == XmlNodeType.Element ? System.Array.IndexOf(TableNames, subtree.LocalName) : -1;
                    if (t < 0)
                    {
                        continue;
                    }
                    var observed = subtree.GetAttribute("Observed").Split(',');
                    var potential = subtree.GetAttribute("Potential").Split(',');
                    // A shorter list fills only its leading cells, and the rest keep their prior
                    // values.
                    for (int i = 0; i < NumAA * NumAA && i < observed.Length && i < potential.Length; i++)
                    {
                        _observed[t][i] = double.Parse(observed[i], CultureInfo.InvariantCulture);
                        _potential[t][i] = double.Parse(potential[i], CultureInfo.InvariantCulture);
                    }
                }
            }
            // After the subtree reader closes, the outer reader sits on the model element's end;
            // this moves it past so the caller continues after it.
            reader.Read();
        }
    }
}
