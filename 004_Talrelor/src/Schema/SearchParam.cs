/*
 * Holds the search settings as one SearchParam row: database and digest ids, precursor and product
 * windows as floats, minimum product and peptide counts, a false positive rate, an
 * AbsQuanProteinID with its moles and a manual response factor as doubles, a maximum protein mass,
 * and a cap on variable modifications per peptide.
 */
using System.Runtime.InteropServices;
using BinaryFormat;

namespace Talrelor.Schema
{
    /// <summary>
    /// The search settings.
    /// </summary>
    [TableName("SearchParam")]
    [TableVersion(1, 0)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SearchParam
    {
        [FieldProperties(FieldProperties.fpKEY)]
        [ColumnName("SearchParamID")]
        public int SearchParamID;
        [ColumnName("DatabaseID")]
        public int DatabaseID;
        /// <summary>
        /// DigestID has the same integer type as the Digest table's key, whose row holds the
        /// amino-acid and missed-cleavage limits.
        /// </summary>
        [ColumnName("DigestID")]
        public int DigestID;
        [ColumnName("PrecursorWindowPPM")]
        public float PrecursorWindowPPM;
        [ColumnName("ProductWindowPPM")]
        public float ProductWindowPPM;
        [ColumnName("MinProductPerPeptide")]
        public int MinProductPerPeptide;
        [ColumnName("MinPeptidePerProtein")]
        public int MinPeptidePerProtein;
        [ColumnName("MinProductPerProtein")]
        public int MinProductPerProtein;
        [ColumnName("FalsePositiveRate")]
        public float FalsePositiveRate;
        [ColumnName("AbsQuanProteinID")]
        public int AbsQuanProteinID;
        /// <summary>
        /// These two are doubles, while SearchResult stores its AbsQuanResponseFactor as a float.
        /// </summary>
        [ColumnName("AbsQuanProteinMoles")]
        public double AbsQuanProteinMoles;
        [ColumnName("AbsQuanManualResponseFactor")]
        public double AbsQuanManualResponseFactor;
        [ColumnName("MaxProteinMass")]
        public double MaxProteinMass;
        [ColumnName("MaxVarModsPerPeptide")]
        public int MaxVarModsPerPeptide;
    }
}
