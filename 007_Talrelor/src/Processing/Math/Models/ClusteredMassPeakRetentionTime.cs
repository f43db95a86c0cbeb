/*
 * Models clustered peak data and the anchor bookkeeping built on it. An AMRT summarizes a peak and
 * lists ChargeCluster entries, and each ChargeCluster lists IsotopeWrapper entries that point to a
 * MassPeak. AmrtChargeClusterProducts ties a precursor AMRT to ChargeClusterProducts, whose EEAMRT
 * entries each wrap a product AMRT and may hold an Anchor. Anchors form Up/Down chains with
 * DeltaMassRange gaps between them, plus a Complement link, and setting an anchor's type spreads
 * it along its chain and, with the opposite type, into untyped complement chains. Adjusted counts
 * and intensities report the raw values until they are assigned.
 */
using System;

namespace Talrelor.Processing.Math.Models
{
    public class AMRT
    {
        public int amrtID;

        public bool isGood;

        public double MHPlus;
        public double errorMHPlus;
        public double MOverZ;
        public double errorMOverZ;
        public double sigmaAMU;
        public float  retTime;
        public float  errorRetTime;
        public float  intensity;
        public float  errorIntensity;
        public float  counts;
        public float  errorCounts;
        public float  averageCharge;

        public float mobilityMostIntenseIon;
        public float errorMobilityMostIntenseIon;
        public int   chargeMostIntenseIon;

        public float fwhm;
        public double mobilityFWHM;

        public float liftOffRT;
        public float infUpRT;
        public float infDownRT;
        public float touchDownRT;

        public System.Collections.Generic.List<ChargeCluster> chargeClusters;
        public bool isBinned;
        
        /// <summary>
        /// Returns counts until a value is assigned, and the setter takes a plain float, so once
        /// set the fallback cannot be restored through this property. For example, with counts 120
        /// and nothing assigned it returns 120; after AdjustedCounts = 90 it returns 90 even if
        /// counts later changes.
        /// </summary>
        public float AdjustedCounts
        {
            get
            {
                return _adjustedCounts.HasValue ? _adjustedCounts.Value : counts;
            }

            set
            {
                _adjustedCounts = value;
            }
        }

        /// <summary>
        /// Uses the same fallback rule as AdjustedCounts, with intensity as the fallback.
        /// </summary>
        public float AdjustedIntensity
        {
            get
            {
                return _adjustedIntensity.HasValue ? _adjustedIntensity.Value : intensity;
            }

            set
            {
                _adjustedIntensity = value;
            }
        }

        private float? _adjustedCounts;
        private float? _adjustedIntensity;
    }

    public class ChargeCluster
    {
        public uint chargeClusterID;

        public double MHPlus;
        public double errorMHPlus;
        public double sigmaAMU;
        public double MOverZ;
        public double errorMOverZ;
        public double Mobility;
        public double errorMobility;
        public double MobilityFWHM;
        public double retTime;
        public double errorRetTime;
        public double intensity;
        public double errorIntensity;
        public double counts;
        public double errorCounts;
        public int charge;
        public double fwhm;

        public double liftOffRT;
        public double infUpRT;
        public double infDownRT;
        public double touchDownRT;

        public System.Collections.Generic.List<IsotopeWrapper> isotopes;
    }

    /// <summary>
    /// Class 'IsotopeWrapper' wraps isotope and its corresponding MassPeak.
    /// </summary>
    public class IsotopeWrapper
    {
        public uint isotopeID;
        public int isotopeNumber;
        public int charge;
        public Talrelor.Processing.Math.Models.MassPeak peakProperties;
        public float intenCorrected;
    }

    /// <summary>
    /// for ConnectedClustering for TWAV.
    /// </summary>
    public class AmrtChargeClusterProducts
    {
        public AMRT Precursor;
        public bool IsInSource;
        public System.Collections.Generic.List<ChargeClusterProducts> CCProducts;
    }

    public class ChargeClusterProducts
    {
        public ChargeCluster PrecursorCC;

        /// <summary>
        /// Falls back to the precursor charge cluster's double counts narrowed to float, so
        /// PrecursorCC must be non-null whenever no adjusted value has been assigned.
        /// </summary>
        public float AdjustedCounts
        {
            get
            {
                return _adjustedCounts.HasValue ? _adjustedCounts.Value : (float)PrecursorCC.counts;
            }

            set
            {
                _adjustedCounts = value;
            }
        }

        public float AdjustedIntensity
        {
            get
            {
                return _adjustedIntensity.HasValue ? _adjustedIntensity.Value : (float)PrecursorCC.intensity;
            }

            set
            {
                _adjustedIntensity = value;
            }
        }

        private float? _adjustedCounts;
        private float? _adjustedIntensity;

        public EEAMRT[] Products;
    }

    /// <summary>
    /// Data for a precursor-free product.
    /// Contains pointers to its product, bin assignment information, and results of Assign_Anchors.
    /// </summary>
    public class EEAMRT
    {
        public ChargeClusterProducts Parent;

        public enum BinMatch
        {
            Unknown = 0,
            ThisParent = 1,
            OtherParent = 2
        }

        /// <summary>
        /// Each of these starts at Unknown, the enum's zero value, on a new EEAMRT.
        /// </summary>
        public BinMatch YMax;
        public BinMatch BMax;
        public BinMatch IsComplement;

        /// <summary>
        /// Starts as an empty list, so twins can be added without a null check.
        /// </summary>
        public System.Collections.Generic.List<EEAMRT> Twins = new System.Collections.Generic.List<EEAMRT>();

        public bool reachableFromAnchor;
        public bool testReachable;

        public enum AnchorType
        {
            Unknown = 0,
            B = 1,
            Y = 2,
        }

        public AMRT Product;
        public Anchor anchor;
        public bool excludeProduct;
    }

    public class DeltaMassRange
    {
        public double minMass;
        public double maxMass;
        public string name;
        public int lastIndex;

        /// <summary>
        /// Closed-interval overlap test that assumes minMass &lt;= maxMass in both ranges, so
        /// ranges whose ends only touch count as overlapping. For this [100, 101], the range
        /// [100.5, 102] gives 100.5 &lt;= 101, which is true. The range [99, 99.9] gives 99.9 &gt;=
        /// 100, which is false.
        /// </summary>
        public bool Overlaps(DeltaMassRange newRange)
        {
            if (newRange.minMass >= this.minMass)
            {
                return newRange.minMass <= this.maxMass;
            }
            return newRange.maxMass >= this.minMass;
        }

        /// <summary>
        /// Widens this range to cover both ranges and joins the names, putting the lower-starting
        /// range first. The argument object is never modified, because the swap only points the
        /// local newRange at a copy. Both names must be non-null, since their Length is read.
        /// </summary>
        public void Merge(DeltaMassRange newRange)
        {
            // Swapping makes this hold the range with the smaller minMass, together with its name
            // and lastIndex, so the later steps only extend upward. For this {100, 101, "a"} and
            // new {99, 100.5, "b"}, this becomes {99, 100.5, "b"} and newRange becomes the copy of
            // "a".
            if (this.minMass > newRange.minMass)
            {
                //swap them
                DeltaMassRange temp = new DeltaMassRange() { minMass = this.minMass, maxMass = this.maxMass, name = this.name, lastIndex = this.lastIndex };
                this.minMass = newRange.minMass;
                this.maxMass = newRange.maxMass;
                this.name = newRange.name;
                this.lastIndex = newRange.lastIndex;
                newRange = temp;
            }

            if (newRange.maxMass > this.maxMass)
            {
                this.maxMass = newRange.maxMass;
            }

            // The merged range keeps the larger last index of the two.
            if (newRange.lastIndex > this.lastIndex)
            {
                this.lastIndex = newRange.lastIndex; //(consumes overlapping downstream anchors)
            }
            // Non-empty names are wrapped in parentheses and joined with '|'. Continuing the
            // example, the result is "(b)|(a)"; an empty first name joined with "c" gives "|(c)".
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (name.Length > 0)
            {
                sb.Append('(');
                sb.Append(name);
                sb.Append(')');
            }
            else
            {
                sb.Append(name);
            }
            sb.Append('|');
            if (newRange.name.Length > 0)
            {
                sb.Append('(');
                sb.Append(newRange.name);
                sb.Append(')');
            }
            else
            {
                sb.Append(newRange.name);
            }
            name = sb.ToString();
        }
    }

    public class Anchor
    {
        /// <summary>
        /// A virtual anchor is never strong. Any other anchor is strong if IsAMax is set, or if its
        /// Complement exists and has a product.
        /// </summary>
        public bool IsStrong
        {
            get
            {
                return (!isVirtual) && (Complement != null && Complement.isVirtual == false || IsAMax);
            }
        }

        public bool IsAMax { get; set; }

        //if product is null, this is a virtual anchor, used as a placeholder for so-far-unmatched complements.
        public bool isVirtual
        {
            get
            {
                return product == null;
            }
        }

        public EEAMRT product;

        /// <summary>
        /// Climbs Up to the head of the chain, then walks Down and sets every anchor's type,
        /// overwriting earlier types. Up and Down links must end in null, or the loops never
        /// finish. When setComplement is true, each complement that is still Unknown has its chain
        /// typed with the opposite type, but that pass does not go on to those anchors' own
        /// complements.
        /// </summary>
        private void PropagateAnchorType(bool setComplement, EEAMRT.AnchorType newType)
        {
            // Picks B for Y and Y for anything else; the AType setter only passes B or Y.
            EEAMRT.AnchorType peerType = (EEAMRT.AnchorType)(newType == EEAMRT.AnchorType.Y ? (int)EEAMRT.AnchorType.B : (int)EEAMRT.AnchorType.Y);
            Anchor n = this;
            while (n.Up != null)
            {
                n = n.Up;
            }
            Anchor s = n;
            do
            {
                s._anchorType = newType;
                if (setComplement)
                {
                    if (s.Complement != null && s.Complement.AType == EEAMRT.AnchorType.Unknown)
                    {
                        s.Complement.PropagateAnchorType(!setComplement, peerType);
                    }
                }
                s = s.Down;
            } while (s != null);
        }

        private EEAMRT.AnchorType _anchorType;

        public EEAMRT.AnchorType AType
        {
            get { return _anchorType; }
            // Assigning Unknown is ignored, so a typed anchor cannot be reset through this
            // property.
            set
            {
                if (value != EEAMRT.AnchorType.Unknown)
                {
                    PropagateAnchorType(true, value);
                }
            }
        }

        public double Mass;

        public double MinMass;
        public double MaxMass;

        public Anchor Up;
        public DeltaMassRange DeltaUp;

        public Anchor Down;
        public DeltaMassRange DeltaDown;

        public Anchor Complement;

        /// <summary>
        /// Needs a non-null prod with a non-null Product. The window is Mass plus or minus ppm
        /// parts per million: MHPlus 1000 with ppm 10 gives 999.99 to 1000.01. The links are still
        /// null here, so only this anchor is typed, and linking it later does not re-propagate the
        /// type.
        /// </summary>
        public Anchor(EEAMRT prod, double ppm, EEAMRT.AnchorType type)
        {
            this.product = prod;
            this.Mass = prod.Product.MHPlus;
            this.MinMass = this.Mass * (1.0 - 0.000001 * ppm);
            this.MaxMass = this.Mass * (1.0 + 0.000001 * ppm);
            AType = type;
        }

        /// <summary>
        /// Creates a virtual anchor with no product, using the same ppm window around the given
        /// mass.
        /// </summary>
        public Anchor(double mass, double ppm, EEAMRT.AnchorType type)
        {
            this.product = null;
            this.Mass = mass;
            this.MinMass = this.Mass * (1.0 - 0.000001 * ppm);
            this.MaxMass = this.Mass * (1.0 + 0.000001 * ppm);
            AType = type;
        }
    }

    /// <summary>
    /// In non-e/HDMSe data, 'Precursor' contains Prec.HmPlus, MofZ and Prec.cc, 'Products' is an empty array.
    /// </summary>
    public class PrecursorProducts
    {
        public AMRT Precursor;
        public AMRT[] Products;
    }
}
