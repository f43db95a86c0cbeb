using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talrelor.IADBs
{
    // Represents a modification to an amino acid.
    public class ModificationDescription
    {
        // Specifies the position type of a modification.
        public enum ModPositionType
        {
            N_TERM = 0,
            C_TERM = 1,
            SIDE_CHAIN = 2,
            PROTEIN_NTERM = 3,
            PROTEIN_CTERM = 4
        }

        // The set of built-in modifications to the amino acids.  Once created, a ModificationDescription cannot be modified, just accessed.
        private static readonly List<ModificationDescription> _descriptions = new List<ModificationDescription> {
            new ModificationDescription {
                // Key 0 is reserved for "None", so keys from NewModificationDescription start at
                // 1.
                Name = "None",
                Key = 0,
                McatReagent = String.Empty,
                IsLabeled = false,
                IsFixed = true,
                Type = ModPositionType.SIDE_CHAIN,
                AppliesToAll = true,
                AacidsAppliesTo = "",
                ModAminoAcidSearcher = new AminoAcidSearcher(new Char[] { }),
                MassDifference = 0,
                IsPhosphoMod = false,
                IsEnriched = false
            }
        };

        // Gets an array of all of the ModificationDescriptions
        public static ModificationDescription[] Modifications { get { return _descriptions.ToArray(); } }

        // Constructor
        private ModificationDescription() {
        }

        // Adds a modification description to this class and returns its key.
        public static int NewModificationDescription(string name, string mcatReagent, bool isLabeled, bool isFixed,
                                                    ModPositionType posType, bool appliesToAll, string aacidsAppliesTo, double massDiff, bool isPhosphoMod, bool bIsEnriched) {
            // The key equals the list index, which keeps GetMod a direct lookup. Entries are never
            // removed, so keys stay valid.
            int key = _descriptions.Count;
            // The shared static list is not locked. A duplicate name gets a new key; null
            // aacidsAppliesTo throws on ToCharArray.
            ModificationDescription mod = new ModificationDescription {
                Name = name,
                Key = key,
                McatReagent = mcatReagent,
                IsLabeled = isLabeled,
                IsFixed = isFixed,
                Type = posType,
                AppliesToAll = appliesToAll,
                AacidsAppliesTo = aacidsAppliesTo,
                ModAminoAcidSearcher = new AminoAcidSearcher(aacidsAppliesTo.ToCharArray()),
                MassDifference = massDiff,
                IsPhosphoMod = isPhosphoMod,
                IsEnriched = bIsEnriched
            };
            _descriptions.Add(mod);
            return key;
        }

        // Gets the number of modifications
        public static int NumMods() {
            return _descriptions.Count;
        }

        // Gets an enumerator for all modifications
        public static IEnumerable<ModificationDescription> GetModifications() {
            // Iterating over the live list throws if a modification is added while the enumeration
            // runs.
            foreach (ModificationDescription mod in _descriptions) {
                yield return mod;
            }
        }

        // Gets the number of modifications
        public static Int32 Count { get { return _descriptions.Count; } }

        // Gets the modification associated with the specific key
        public static ModificationDescription GetMod(int key) {
            // An out-of-range key throws ArgumentOutOfRangeException.
            return _descriptions[key];
        }

        // Converts an modification type to a string, note that this is not localizable.
        public static string ModPosTypeToString(ModPositionType type) {
            switch (type) {
                case ModPositionType.N_TERM:
                    return "N-TERM";
                case ModPositionType.C_TERM:
                    return "C-TERM";
                case ModPositionType.SIDE_CHAIN:
                    return "SIDECHAIN";
                case ModPositionType.PROTEIN_NTERM:
                    // PROTEIN_NTERM and PROTEIN_CTERM map to these -SIDECHAIN strings, not to
                    // protein-terminal names.
                    return "N-TERM-SIDECHAIN";
                case ModPositionType.PROTEIN_CTERM:
                    return "C-TERM-SIDECHAIN";
                default:
                    return "UNKNOWN";
            }
        }

        /// <summary>
        /// Builds strings like "Name(3);Other(*)": positions are 0-based in Modification and
        /// written 1-based, and a negative position is written as "*". Null or empty gives "None".
        /// </summary>
        static public string CreateModString(List<Modification> mods) {
            var sb = new StringBuilder();

            if (mods != null && mods.Count > 0) {
                foreach (Modification modItem in mods) {
                    ModificationDescription aMod = GetMod(modItem.iModDescription);
                    if (sb.Length > 0) {
                        sb.Append(';');
                    }
                    sb.Append(aMod.Name);
                    if (modItem.position >= 0) {
                        sb.AppendFormat("({0})", modItem.position + 1);
                    } else {
                        sb.Append("(*)");
                    }
                }
                return sb.ToString();
            }
            return "None";
        }

        // Gets the name, unique key, MCAT reagent, the modification amino acids and the modification mass difference.
        public string Name { get; private set; }
        public int Key { get; private set; }
        public string McatReagent { get; private set; }
        public bool IsFixed { get; private set; }
        public bool IsLabeled { get; private set; }
        /// <summary>
        /// Unlike the other properties, IsEnriched and MassDifference stay publicly settable, and
        /// changes affect every holder of the shared instance.
        /// </summary>
        public bool IsEnriched { get; set; }
        public ModPositionType Type { get; private set; }
        public bool AppliesToAll { get; private set; }
        public string AacidsAppliesTo { get; private set; }
        public AminoAcidSearcher ModAminoAcidSearcher { get; private set; }
        public Double MassDifference { get; set; }
        public bool IsPhosphoMod { get; private set; }
    }
}
