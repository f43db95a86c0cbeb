/*
 * Matches modifications on name, quantitation reagent, site, delta mass and applies-to. The hash
 * folds the same fields together with multiply-by-397 and XOR so equal modifications hash alike,
 * using 0 for a null name, effect or applies-to.
 */
using System;
using System.Collections.Generic;

namespace SyreVik
{
    public class ModificationComparer : IEqualityComparer<PostTranslationalModification>
    {
        public bool Equals(PostTranslationalModification x, PostTranslationalModification y)
        {
            // DeltaMass uses exact double equality, so two masses that differ only in the last bit
            // are distinct.
            if (x.Name.Equals(y.Name))
                if (x.QuantitationReagent.Equals(y.QuantitationReagent))
                    if (x.Effect.Site.Equals(y.Effect.Site))
                        if (x.Effect.DeltaMass.Equals(y.Effect.DeltaMass))
                            if (x.Effect.AppliesTo.Equals(y.Effect.AppliesTo))
                                return true;
            return false;
        }

        public int GetHashCode(PostTranslationalModification obj)
        {
            return ((((obj.Name != null ? obj.Name.GetHashCode() : 0) * 397 ^ (int)obj.QuantitationReagent) * 397 ^ (obj.Effect != null ? obj.Effect.Site.GetHashCode() : 0)) * 397 ^ (obj.Effect != null ? obj.Effect.DeltaMass.GetHashCode() : 0)) * 397 ^ (obj.Effect != null && obj.Effect.AppliesTo != null ? obj.Effect.AppliesTo.GetHashCode() : 0);
        }
    }
}
