/*
 * Supplies the built-in catalogue of post-translational modifications offered by the program. A
 * single method builds every entry in a literal array, giving each one a display name, a
 * monoisotopic-style mass shift, a site on the peptide and the residue letters it can attach to.
 * Each entry is also tagged with its quantitation reagent kind. The view model in the same
 * namespace can wrap these entries and copies their read-only flag, so these defaults can be shown
 * but not edited.
 */
namespace SyreVik
{
    using System.Collections.Generic;

    /// <summary>
    /// Implements the interface by returning a fixed, hard-coded list; nothing is read from
    /// configuration or disk, so adding or changing a default means editing this array and
    /// rebuilding.
    /// </summary>
    public class DefaultPostTranslationalModifications : IKnowDefaultPostTranslationalModifications
    {
        /// <summary>
        /// Each call evaluates the array expression again, so callers get fresh array and fresh
        /// PostTranslationalModification objects every time; mutating one result cannot affect a
        /// later call. The order of the array is the order callers enumerate, with general chemical
        /// modifications first, then isotopic and isobaric labelling reagents, then SILAC and
        /// dimethyl labels. Every entry is created with the second constructor argument set to
        /// true, whereas ConvertToModel in the view model passes false for user-built
        /// modifications. Only two entries set Requirement: Carbamidomethyl C is Fixed and
        /// Oxidation M is Variable; every other entry leaves Requirement at the model's own
        /// default.
        /// </summary>
        public IEnumerable<PostTranslationalModification> CreateDefaultModifications()
        {
            // Names are all distinct, but delta masses are not a unique key: Isobaric 116 and 117
            // share 144.1021 on both sites, most 8plex channels share 304.2054 or 304.1990, and
            // 13C KR (6.0201) sits within 0.0001 of SILAC 13C(6) (K) on lysine, so look entries up
            // by name rather than by mass. Masses can be negative, as for Amidation C-TERM
            // (-0.984), Dehydration ST (-18.0106) and Pyrrolidone carboxylic acid N-TERM
            // (-17.0266), so consumers must not assume a positive shift. Every NTerm and CTerm
            // entry uses "ALL" as its residue list, while SideChain entries spell out the residue
            // letters that also end their names.
            return new[]
            {
                new PostTranslationalModification("Acetyl K", true)
                {
                    // ModificationEffect takes the mass shift, the site and the residue string in
                    // that order; for example, this entry adds 42.0106 to a lysine (K) side chain,
                    // and multi-letter strings such as "ST" or "CDEHKNRQ" list every residue one
                    // entry covers. QuantitationReagent is set to No for plain chemical
                    // modifications, Isotopic for heavy-label entries and Isobaric for the
                    // Isobaric-named tag channels.
                    Effect = new ModificationEffect(42.0106, ModificationSite.SideChain, "K") ,
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Acetyl N-TERM", true)
                {
                    Effect = new ModificationEffect(42.0106, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Amidation C-TERM", true)
                {
                    Effect = new ModificationEffect(-0.984, ModificationSite.CTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Biotin K", true)
                {
                    Effect = new ModificationEffect(226.0776, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Carbamidomethyl C", true)
                {
                    Effect = new ModificationEffect(57.0215, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.No,
                    Requirement = ModificationRequirement.Fixed
                },
                new PostTranslationalModification("Carbamyl K", true)
                {
                    Effect = new ModificationEffect(43.0058, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Carbamyl N-TERM", true)
                {
                    Effect = new ModificationEffect(43.0058, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Carboxymethyl C", true)
                {
                    Effect = new ModificationEffect(58.0055, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("C-Mannosyl W", true)
                {
                    Effect = new ModificationEffect(162.0538, ModificationSite.SideChain, "W"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Deamidation N", true)
                {
                    Effect = new ModificationEffect(0.984, ModificationSite.SideChain, "N"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Deamidation Q", true)
                {
                    Effect = new ModificationEffect(0.984, ModificationSite.SideChain, "Q"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Dehydration ST", true)
                {
                    Effect = new ModificationEffect(-18.0106, ModificationSite.SideChain, "ST"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Farnesyl C", true)
                {
                    Effect = new ModificationEffect(204.1878, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Flavin-adenine dinucleotide CH", true)
                {
                    Effect = new ModificationEffect(783.1415, ModificationSite.SideChain, "CH"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Formyl N-TERM", true)
                {
                    Effect = new ModificationEffect(27.9949, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Gamma-carboxyglutamic acid E", true)
                {
                    Effect = new ModificationEffect(43.9898, ModificationSite.SideChain, "E"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Geranyl-geranyl C", true)
                {
                    Effect = new ModificationEffect(272.2504, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Glycation N-TERM", true)
                {
                    Effect = new ModificationEffect(162.0528, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Hydroxyl DKNP", true)
                {
                    Effect = new ModificationEffect(15.9949, ModificationSite.SideChain, "DKNP"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Lipoyl K", true)
                {
                    Effect = new ModificationEffect(188.033, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Methyl CDEHKNRQ", true)
                {
                    Effect = new ModificationEffect(14.0156, ModificationSite.SideChain, "CDEHKNRQ"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Methyl N-TERM", true)
                {
                    Effect = new ModificationEffect(14.0157, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Methyl C-TERM", true)
                {
                    Effect = new ModificationEffect(14.0156, ModificationSite.CTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Myristoyl K", true)
                {
                    Effect = new ModificationEffect(210.1984, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Myristoyl N-TERM", true)
                {
                    Effect = new ModificationEffect(210.1984, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("NIPCAM C", true)
                {
                    Effect = new ModificationEffect(99.0684, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("O-GlcNac ST", true)
                {
                    Effect = new ModificationEffect(203.0794, ModificationSite.SideChain, "ST"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Oxidation M", true)
                {
                    Effect = new ModificationEffect(15.9949, ModificationSite.SideChain, "M"),
                    QuantitationReagent = ModificationQuantitationReagent.No,
                    Requirement = ModificationRequirement.Variable
                },
                new PostTranslationalModification("Palmitoyl CST", true)
                {
                    Effect = new ModificationEffect(238.2297, ModificationSite.SideChain, "CST"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Phosphopantetheine S", true)
                {
                    Effect = new ModificationEffect(339.0780, ModificationSite.SideChain, "S"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Phosphoryl STY", true)
                {
                    Effect = new ModificationEffect(79.9663, ModificationSite.SideChain, "STY"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Propionamide C", true)
                {
                    Effect = new ModificationEffect(71.0371, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Pyridoxal phosphate K", true)
                {
                    Effect = new ModificationEffect(229.0140, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("Pyrrolidone carboxylic acid N-TERM", true)
                {
                    Effect = new ModificationEffect(-17.0266, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("S-pyridylethyl C", true)
                {
                    Effect = new ModificationEffect(105.0579, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("SMA K", true)
                {
                    Effect = new ModificationEffect(127.0633, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("SMA N-TERM", true)
                {
                    Effect = new ModificationEffect(127.0633, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.No
                },
                new PostTranslationalModification("1H d0 C", true)
                {
                    Effect = new ModificationEffect(442.2250, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("2H d8 C", true)
                {
                    Effect = new ModificationEffect(450.2752, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("12C d0 C", true)
                {
                    Effect = new ModificationEffect(227.1270, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("13C d9 C", true)
                {
                    Effect = new ModificationEffect(236.1572, ModificationSite.SideChain, "C"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Isobaric 114 (KY)", true)
                {
                    Effect = new ModificationEffect(144.1059, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 114 (N-Term)", true)
                {
                    Effect = new ModificationEffect(144.1059, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 115 (KY)", true)
                {
                    Effect = new ModificationEffect(144.0996, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 115 (N-Term)", true)
                {
                    Effect = new ModificationEffect(144.0996, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 116 (KY)", true)
                {
                    Effect = new ModificationEffect(144.1021, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 116 (N-Term)", true)
                {
                    Effect = new ModificationEffect(144.1021, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 117 (KY)", true)
                {
                    Effect = new ModificationEffect(144.1021, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 117 (N-Term)", true)
                {
                    Effect = new ModificationEffect(144.1021, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 113 (KY)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 113 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 114 (KY)", true)
                {
                    Effect = new ModificationEffect(304.2117, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 114 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.2117, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 115 (KY)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 115 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 116 (KY)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 116 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 117 (KY)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 117 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.2054, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 118 (KY)", true)
                {
                    Effect = new ModificationEffect(304.1990, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 118 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.1990, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 119 (KY)", true)
                {
                    Effect = new ModificationEffect(304.1990, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 119 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.1990, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 121 (KY)", true)
                {
                    Effect = new ModificationEffect(304.1990, ModificationSite.SideChain, "KY"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("Isobaric 8plex 121 (N-Term)", true)
                {
                    Effect = new ModificationEffect(304.1990, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isobaric
                },
                new PostTranslationalModification("O18", true)
                {
                    Effect = new ModificationEffect(4.0085, ModificationSite.CTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("13C L", true)
                {
                    Effect = new ModificationEffect(6.0201, ModificationSite.SideChain, "L"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("13C N15 R", true)
                {
                    Effect = new ModificationEffect(10.0083, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("13C KR", true)
                {
                    Effect = new ModificationEffect(6.0201, ModificationSite.SideChain, "KR"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("SILAC 13C(6) (K)", true)
                {
                    Effect = new ModificationEffect(6.0201290, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("SILAC 13C(6) (R)", true)
                {
                    Effect = new ModificationEffect(6.0201290, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("SILAC 13C(6) 15N(2) (K)", true)
                {
                    Effect = new ModificationEffect(8.014199, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("SILAC 13C(6) 15N(4) (R)", true)
                {
                    Effect = new ModificationEffect(10.008269, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("SILAC 13C(8) 15N(2) (R)", true)
                {
                    Effect = new ModificationEffect(10.020909, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl (N-Term)", true)
                {
                    Effect = new ModificationEffect(28.0313, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(4) (N-Term)", true)
                {
                    Effect = new ModificationEffect(32.056407, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(4)13C(2) (N-Term)", true)
                {
                    Effect = new ModificationEffect(34.063117, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(6)13C(2) (N-Term)", true)
                {
                    Effect = new ModificationEffect(36.075670, ModificationSite.NTerm, "ALL"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl (K)", true)
                {
                    Effect = new ModificationEffect(28.0313, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(4) (K)", true)
                {
                    Effect = new ModificationEffect(32.056407, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(4)13C(2) (K)", true)
                {
                    Effect = new ModificationEffect(34.063117, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(6)13C(2) (K)", true)
                {
                    Effect = new ModificationEffect(36.075670, ModificationSite.SideChain, "K"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl (R)", true)
                {
                    Effect = new ModificationEffect(28.0313, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(4) (R)", true)
                {
                    Effect = new ModificationEffect(32.056407, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(4)13C(2) (R)", true)
                {
                    Effect = new ModificationEffect(34.063117, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                },
                new PostTranslationalModification("Dimethyl:2H(6)13C(2) (R)", true)
                {
                    Effect = new ModificationEffect(36.075670, ModificationSite.SideChain, "R"),
                    QuantitationReagent = ModificationQuantitationReagent.Isotopic
                }
            };
        }
    }
}
