/*
 * Holds the mass change a modification causes, the site where it acts and the residues it applies
 * to, raising change notifications for bound views. Each setter returns early when the value is
 * unchanged, so no redundant notifications fire. SiteForXml and AppliesToForXml turn these values
 * into fixed text forms, and a null or empty residue value is rendered as "ALL".
 */
using System;
using System.Linq.Expressions;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Atlanta.MVVM;

namespace SyreVik
{
    public class ModificationEffect : BindableObject
    {
        private double deltaMass;
        private ModificationSite site;
        private string appliesTo;

        public ModificationEffect(double deltaMass, ModificationSite site, string appliesTo = "ALL")
        {
            DeltaMass = deltaMass;
            Site = site;
            AppliesTo = appliesTo;
        }

        public double DeltaMass
        {
            get { return deltaMass; }
            set
            {
                // Exact double comparison, so a recalculated value that differs only in its last
                // bit still notifies.
                if (deltaMass == value)
                    return;
                deltaMass = value;
                RaisePropertyChanged(() => DeltaMass);
            }
        }

        public ModificationSite Site
        {
            get { return site; }
            set
            {
                if (site == value)
                    return;
                site = value;
                RaisePropertyChanged(() => Site);
            }
        }

        public string SiteForXml
        {
            get
            {
                // Only the three handled sites map to text. Any other value, such as an undefined
                // enum cast, throws when the text is read, not when Site is set.
                switch (site)
                {
                    case ModificationSite.SideChain:
                        return "SIDECHAIN";
                    case ModificationSite.CTerm:
                        return "C-TERM";
                    case ModificationSite.NTerm:
                        return "N-TERM";
                    default:
                        throw new InvalidOperationException("Invalid modification site: " + site);
                }
            }
        }

        public string AppliesTo
        {
            get { return appliesTo; }
            set
            {
                if (appliesTo == value)
                    return;
                appliesTo = value;
                RaisePropertyChanged(() => AppliesTo);
            }
        }

        public string AppliesToForXml
        {
            // The constructor defaults to "ALL", but the setter accepts null or empty; both still
            // give "ALL" here.
            get { return appliesTo.IsNullOrEmpty() ? "ALL" : appliesTo; }
        }
    }
}
