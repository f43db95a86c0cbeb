/*
 * Names the neutral losses a precursor or fragment can show and turns each into the short suffix
 * used when labeling ions. A count of phosphoric acid losses can also be mapped to a loss type.
 */
namespace Talrelor.IADBs
{
    /// <summary>
    /// Neutral losses of precursors and fragments.
    /// </summary>
    public static class Neutral
    {
        public enum LossType : byte
        {
            None,
            H2O,
            NH3,
            H3PO4,
            MULTI_PHOSPHO,
            Hydrogen,
            p,
            pp,
            p49,
            p98
        }

        /// <summary>
        /// One phosphoric acid loss is H3PO4, more are MULTI_PHOSPHO.
        /// </summary>
        public static LossType GetLossType(int numH3PO4Losses)
        {
            // Zero and negative counts both give None, so callers can pass a raw count without
            // checking it first.
            if (numH3PO4Losses <= 0)
            {
                return LossType.None;
            }
            return numH3PO4Losses == 1 ? LossType.H3PO4 : LossType.MULTI_PHOSPHO;
        }

        public static string LossTypeToString(LossType type)
        {
            switch (type)
            {
                // Water and ammonia losses get single-character marks; the rest get a minus sign
                // and a name.
                case LossType.NH3:
                    return "*";
                case LossType.H2O:
                    return "°";
                case LossType.H3PO4:
                    return "-H3PO4";
                case LossType.MULTI_PHOSPHO:
                    return "-Phospho";
                case LossType.Hydrogen:
                    return "-H";
                case LossType.p:
                    return "-p";
                case LossType.pp:
                    return "-pp";
                case LossType.p49:
                    return "-p49";
                case LossType.p98:
                    return "-p98";
                // None also lands here, giving an empty suffix that can be appended
                // unconditionally.
                default:
                    return string.Empty;
            }
        }
    }
}
