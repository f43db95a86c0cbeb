namespace Talrelor.IADBs
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using Talrelor.Utilities;

    public static class PairUtil
    {
        public static Pair<T1, T2> MakePair<T1, T2>(T1 first, T2 second)
        {
            Pair<T1, T2> pair = new Pair<T1, T2>();
            pair.First = first;
            pair.Second = second;
            return pair;
        }

    }

    public class SortParentChildLEMass : IComparer<ParentChild>
    {
        public int Compare(ParentChild x, ParentChild y)
        {
            // Orders ascending by calibrated parent mass. NaN values compare as equal to
            // everything.
            if (x.Parent.MassCal < y.Parent.MassCal)
            {
                return -1;
            }
            if (x.Parent.MassCal > y.Parent.MassCal)
            {
                return 1;
            }
            return 0;
        }
    }
    public class SortParentChildLERetT : IComparer<ParentChild>
    {
        public int Compare(ParentChild x, ParentChild y)
        {
            // Orders ascending by parent retention time.
            if (x.Parent.RetT < y.Parent.RetT)
            {
                return -1;
            }
            if (x.Parent.RetT > y.Parent.RetT)
            {
                return 1;
            }
            return 0;
        }
    }

    public class ParentChild
    {
        private AmrtData[] _children = new AmrtData[0];

        public ParentChild(AmrtData parent)
        {
            Parent = parent;
        }

        public AmrtData Parent { get; private set; }
        public int MatchID {get; set;}
        public bool IsPossibleGlycoIon { get; set; }
        public AmrtData[] Children { get { return _children; } }
        /// <summary>
        /// Copies the list into an array, while the array overload keeps the caller's array by
        /// reference. Children is never null unless null is passed in.
        /// </summary>
        public void SetChildren(List<AmrtData> ds) { _children = ds.ToArray(); }
        public void SetChildren(AmrtData[] ds) {_children=ds;}
    }
    
    public class PPPEqualityComparer : IEqualityComparer<PepPrecursorProductMatch> 
    {
        private readonly List<ProteinData> _proteins;

        public PPPEqualityComparer(List<ProteinData>  proteins)
        {
            _proteins = proteins;
        }

        public bool Equals(PepPrecursorProductMatch x, PepPrecursorProductMatch y)
        {
            // Length and mass are checked first because they are cheap. The full sequence
            // comparison runs only when both agree. Modifications are not compared here, unlike
            // PepDescriptionComparer.
            return x.pepData.sequence.Length == y.pepData.sequence.Length && x.pepData.Mass == y.pepData.Mass && x.pepData.sequence.CompareTo(y.pepData.sequence) == 0;
        }

        public int GetHashCode(PepPrecursorProductMatch pppMatch) {

            int hash1 = (5381 << 16) + 5381;
            int hash2 = hash1;

            int length = pppMatch.pepData.sequence.Length;
            int currentIndex = pppMatch.pepData.sequence.Start;
            string sequence = pppMatch.pepData.sequence.Protein.Sequence;
            // Hashes pairs of characters from the protein sequence, starting at the peptide's
            // start offset, so the peptide substring is never allocated.
            while (length > 0)
            {
                hash1 = ((hash1 << 5) + hash1 + (hash1 >> 27)) ^ sequence[currentIndex];
                // Once more than two residues remain the loop exits after one step, so only the
                // first residue feeds hash1 and hash2 keeps its seed; for a length of 2, two
                // residues are read, for a length of 1 only one, and length drops by 4. Equals
                // still compares the whole sequence, so this only affects bucket spread.
                if (length > 2)
                    break;
                if (length > 1)
                    hash2 = ((hash2 << 5) + hash2 + (hash2 >> 27)) ^ sequence[currentIndex + 1];
                currentIndex += 2;
                length -= 4;
            }

            // Mixing length and mass into the hash keeps it consistent with Equals, which also
            // requires equal length and mass. Example: two peptides with the same first residue
            // but different lengths get different hashes.
            int hash = hash1 + (hash2 * 1566083941);
            hash ^= pppMatch.pepData.sequence.Length;
            hash ^= pppMatch.pepData.Mass.GetHashCode();
            
            return hash;
        }
    }

    /// <summary>
    /// This object holds as its core a peptide and the product ions it has matched. It also holds othe relevant
    /// match information. It is required to persist this object - that is, provide te means to stream its instance 
    /// data out to something and create it again on reading it back.
    /// </summary>
    [DebuggerDisplay("rawPepScore = {statistics.rawPepScore}")]
    public class PepPrecursorProductMatch
    {
        /// <summary>
        /// two kind of labels:
        /// Heavy means the whole peptide sequence carries at least 1 heavy amino acid (C13,15, N15 or O18)
        /// Light means no heavy amino acid in the sequence
        /// Undefined otherwise
        /// </summary>
        public enum LabelDescriptorType { Undefined, NoLabels, Light, Heavy };
        public LabelDescriptorType LabelDesc { get; set; }
        public enum InterferenceCorrectionType { None, Inferred, Removed };
        public InterferenceCorrectionType InterferrenceCorrection { get; set; }
        private static int _nextMatchID = -1;
        /// <summary>
        /// Each new instance takes the next ID from a counter shared across threads. The first ID
        /// is 0 because the counter starts at -1.
        /// </summary>
        private int _matchID = Interlocked.Increment(ref _nextMatchID);
        public int nextMatchID = -1;
        /// <summary>
        /// is set to the ID of the component with which this match object is associated
        /// </summary>
        public int componentID = -1;
        /// <summary>
        /// is set to the index of the query ion with which this match object is associated
        /// if this is the match object representing the AmrtData and its children, then -1
        /// if this is matching the parent of Talrelor.IADBs.MatchesPepPrecursorProduct.MatchPair, this must be the same as the componentID
        /// </summary>
        public int queryID = -1;
        public ParentChild parentChild;
        /// <summary>
        /// the list of product ions that this peptide has matched
        /// </summary>
        public System.Collections.Generic.List<ProductMatch> products = new List<ProductMatch>();
        /// <summary>
        /// the fraction of the raw intensity of the product that is due to the ratio with which the product and the precursor interfere
        /// a value of 1 => this ion arises from the ratio with which it interferes with another ion
        /// a value of 0 => this ion arises from its own intensity only and not in interference with another ion
        /// used to scale product intensities so that the product intensity arises only from its inherent intensity and not from the interference with which it overlaps an other ion
        /// </summary>
        public float fractionalIntensity;
        public MatchStatistics statistics = new MatchStatistics();
        public PepDescription pepData;
        public PepDescription SecondaryPep;
        public PepPrecursorProductMatch ParentMatch;
        public List<PepPrecursorProductMatch> BuddyMatch;
        public byte inSourceFragParentDeltaStart;
        public byte inSourceFragParentDeltaLength;

        // state of the match information
        public State Status;

        
        public MatchType pepMatchType;

        public InputParams.Adduct adduct;
        public Neutral.LossType lossType;
        public string glycan;

        public double rawPepMass;
        public int countTells;
        
        /// <summary>
        /// performs a deep copy - copies all the product matches into a new list but is
        /// quicker than serializing writing and then reading back
        /// </summary>
        public PepPrecursorProductMatch Clone()
        {
            // MemberwiseClone shares pepData, parentChild, ParentMatch, BuddyMatch and
            // SecondaryPep with the source. Only the product list and the fragment of each product
            // are copied.
            var clone = this.MemberwiseClone() as PepPrecursorProductMatch;
            // The clone gets a fresh match ID only when products is non-null; otherwise it keeps
            // the source's ID.
            if (clone != null && this.products != null)
            {
                // A new ID keeps the clone from colliding with its source in ID-keyed lookups.
                clone._matchID = Interlocked.Increment(ref _nextMatchID);

                clone.products = new System.Collections.Generic.List<ProductMatch>(this.products.Count);
                foreach (ProductMatch pm in this.products)
                {
                    clone.products.Add(pm.Clone());
                }
            }
            return clone;
        }
        public PepPrecursorProductMatch CloneWithoutProducts()
        {
            // Unlike Clone, this keeps the source's match ID, so both objects report the same
            // matchID.
            var clone = this.MemberwiseClone() as PepPrecursorProductMatch;
            if (clone != null)            
            { 
                clone.products = new List<ProductMatch>();
            }
            return clone;
        }
        /// <returns>string for debugging purposes / display</returns>
        public override string ToString()
        {
            return statistics.rawPepScore.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Recomputed on every read from ParentMatch and pepMatchType.
        /// </summary>
        public int SeqStart => CalcSeqStart();

        public int SeqLength => pepData.sequence.Length;
        /// <summary>
        /// Resetting the counter to n makes the next allocated ID n+1. This assignment is not
        /// interlocked with Increment.
        /// </summary>
        public static void ResetNextMatchID(int newNext) {_nextMatchID=newNext;}
        public int matchID => _matchID;
        public void ResetMatchID(int newMatchID) { _matchID =   newMatchID; }
        public bool HasBuddyMatch => BuddyMatch != null && BuddyMatch.Count>0;

        public enum MatchType : byte { None, PepFrag1, PepFrag2, MissedCleavage,ProcessedPeptide, NonSpecificCleavage, VarMod, 
            PartialDigest, N_GlycoPeptide, O_GlycoPeptide, DiSulfide, Sweep, InSource,Adduct, Orphan,
            NeutralLoss_H2O,NeutralLoss_NH3,NeutralLoss_H3PO4, NeutralLoss_Phos, Count
        };
        
        public static string MatchTypeToString(MatchType type)
        {
            switch (type)
            {
                case MatchType.None: return "None";
                case MatchType.PepFrag1: return "PEP_FRAG_1";
                case MatchType.PepFrag2: return "PEP_FRAG_2";
                case MatchType.MissedCleavage: return "MISSING_CLEAVAGE";
                case MatchType.VarMod: return "VAR_MOD";
                case MatchType.ProcessedPeptide: return "PROCESSED";
                case MatchType.NonSpecificCleavage: return "NON_SPECIFIC";
                case MatchType.InSource: return "IN_SOURCE";
                case MatchType.Adduct: return "ADDUCT";
                case MatchType.NeutralLoss_H2O: return "NEUTRAL_LOSS-H2O";
                case MatchType.NeutralLoss_NH3: return "NEUTRAL_LOSS-NH3";
                case MatchType.NeutralLoss_H3PO4: return "NEUTRAL_LOSS-H3PO4";
                case MatchType.NeutralLoss_Phos: return "NEUTRAL_LOSS-Phos";
                case MatchType.DiSulfide: return "DiSulfide";
                case MatchType.PartialDigest: return "PartialDigest";
                case MatchType.N_GlycoPeptide: return"N_Glycosylation";
                case MatchType.O_GlycoPeptide: return "O_Glycosylation";
                case MatchType.Sweep:  return "Sweep";
                // Any value without a case, including MissedCleavage's neighbours such as Orphan,
                // Adduct... note Adduct and InSource have cases, but Orphan, Count and the unnamed
                // values fall through to the same string as PepFrag2.
                default:        //cannot count on MatchType.Count always being assigned.
                    return "PEP_FRAG_2";
            }
        }

        public class ProductMatch
        {
            public AmrtData product;
            // index of this product amrt in the amrt list that contains all products for this isotope
            //   matching cluster or other thing in the future
            public int prodIndex;
            public Fragment fragment;
            public State Status;
            public float retTError;
            public float driftError;
            public double massErrProdPPM;
            public double massErrProdDA;

            public InterferenceCorrectionType InterferrenceCorrection { get; set; }

            public ProductMatch()
            {}
            public ProductMatch(ProductMatch src)
            {
                this.product = src.product;
                this.prodIndex = src.prodIndex;
                // Copies the fragment so that edits to the clone's fragment do not reach the
                // source. InterferrenceCorrection is not copied by this constructor and stays at
                // its default of None.
                this.fragment = new Fragment(src.fragment);
                this.Status = src.Status;
                this.retTError = src.retTError;
                this.driftError = src.driftError;
                this.massErrProdPPM = src.massErrProdPPM;
                this.massErrProdDA = src.massErrProdDA;
            }
            public ProductMatch Clone()
            {
                // The copy shares the product AmrtData reference with the source. Only the
                // fragment is duplicated.
                var clone = MemberwiseClone() as ProductMatch;
                if (clone != null)
                {
                    clone.fragment = new Fragment(this.fragment);
                }
                return clone;
            }
        }
        public struct MatchStatistics
        {
            public int numFragsBNonRedundant;
            public int numFragsYNonRedundant;
            public int numGpFragments;
            public double rmsMassErr;
            public double probProdMassErr;
            /// <summary>
            /// error after scaling the rt of the match cluster to the rt of the precursor (AmrtData)
            /// </summary>
            public double rmsRTErr;
            public double probProdRtErr;
            public double rmsFWHMDelta;
            public float sumBInten;
            public float sumYInten;
            public int numFragNoLossMatched;
            public int numFragsMatched;
            public float prodIntensitySum;
            public float ratioIntenProdPrec;
            public float byTheoretical;
            public bool IsTopRank;
            public bool hasPhosphoTell;
            public int numConsecutiveBYMatch;
            public int numComplementaryBYMatch;
            public int potentialFrags;
            public float pepBinomialScore;
            /// <summary>
            /// Sum of intensity ratios
            /// </summary>
            public double fragSimilarity;
            public float rawPepScore;
            public float pepScore;
            public float weightedSeqCoverage;
            public float modelRT;
            public float medianDeltaT;
            public int autoCurate;
            public bool isPTM;
            public double massErrDA;
            public double massErrPPM;
            public string fragmentStr;
            public float rtError;
        };
        /// <summary>
        /// a useful class that carries all the member alu of a peptide description
        /// </summary>
        public class PepDescription
        {
            public double Mass;
            public ProteinData.SubSequence sequence;
            public List<Modification> Modifications;
            public PepDescription()
            {
            }

            public PepDescription(PepDescription src)
            {
                this.Mass = src.Mass;
                this.sequence = src.sequence;
                // Throws if src.Modifications is null. Each modification is copied so the two
                // descriptions can be edited independently, while sequence is shared.
                this.Modifications = new List<Modification>(src.Modifications.Count);
                foreach (var mod in src.Modifications)
                {
                    this.Modifications.Add(new Modification()
                    {
                        iModDescription = mod.iModDescription,
                        position = mod.position
                    });
                }
            }
        }
        public enum State : byte
        {
            Free,
            HomologUnMatched, //App.Peptides or PepTranCode
            Matched,
            Depleted,
            DepletedBYPepLimit,
            DepletedBYProtLimit,
            DepletedPepPerProtLimit,
            DepletedProdPrecRatioUp,
            DepletedProdPrecRatioDown,
            DepletedCalcRatio,
            DepletedByFalsePositiveRate,
            DepletedRtModel
        };
        public class PepDescriptionComparer : IEqualityComparer<PepDescription>
        {
            private List<ProteinData> _proteins;

            public PepDescriptionComparer(List<ProteinData> proteins)
            {
                _proteins = proteins;
            }

            public bool Equals(PepDescription x, PepDescription y)
            {
                // Modification counts must match, and every modification in x must appear in y
                // with the same description and position, in any order.
                if (x.sequence.Length == y.sequence.Length && x.Mass == y.Mass && x.Modifications.Count == y.Modifications.Count && x.sequence.CompareTo(y.sequence) == 0)
                {
                    foreach (var xmod in x.Modifications)
                        if (!ListHelper.HasElements(y.Modifications.Where(ymod => ymod.iModDescription == xmod.iModDescription && ymod.position == xmod.position)))
                            return false;
                    return true;
                }
                return false;
            }

            public int GetHashCode(PepDescription obj)
            {
                // Hashes only the sequence. This agrees with Equals, which requires equal
                // sequences, but ignores mass and modifications.
                return obj.sequence.GetHashCode();
            }
        }
        public class PepDescriptionMassLTComparer : IComparer<PepDescription>
        {
            public int Compare(PepDescription x, PepDescription y)
            {
                if (x.Mass < y.Mass)
                {
                    return -1;
                }
                if (x.Mass > y.Mass)
                {
                    return 1;
                }
                return 0;
            }
        }
        public class SequenceComparer : System.Collections.Generic.IComparer<PepPrecursorProductMatch>
        {
            public int Compare(PepPrecursorProductMatch x, PepPrecursorProductMatch y)
            {
                if (x.SeqStart != y.SeqStart)
                {
                    // The difference is wrapped in Math.Sign so callers see only -1, 0 or 1.
                    // Matches are ordered by start, then by length.
                    return Math.Sign(x.SeqStart - y.SeqStart);
                }
                return Math.Sign(x.SeqLength - y.SeqLength);
            }
        }
        private int CalcSeqStart()
        {
            int seqStart = 0;

            if (ParentMatch != null)
            {
                // For in-source fragments the offset into the parent is stored as a byte, which
                // limits it to 0 to 255.
                if (pepMatchType == MatchType.InSource)
                {
                    seqStart = inSourceFragParentDeltaStart;
                }
                else if (pepMatchType == MatchType.NeutralLoss_NH3 || pepMatchType == MatchType.NeutralLoss_H2O)
                {
                    // Neutral-loss matches cover the same residues as their parent, so the offset
                    // is zero.
                    seqStart = 0;
                }
                else
                {
                    // Offset of this peptide inside the parent's sequence. Example: parent starts
                    // at 120 and this peptide at 125, giving 5. Without a parent match the start
                    // is always 0.
                    seqStart = pepData.sequence.Start - ParentMatch.pepData.sequence.Start;
                }
            }

            return seqStart;
        }
        public static int StableCompare(PepPrecursorProductMatch x, PepPrecursorProductMatch y)
        {
            // When a buddy match exists, only the first buddy's raw score is added to the match's
            // own score, so paired matches rank by their combined score.
            var xRawPepScore = x.HasBuddyMatch ? x.statistics.rawPepScore + x.BuddyMatch[0].statistics.rawPepScore : x.statistics.rawPepScore;
            var yRawPepScore = y.HasBuddyMatch ? y.statistics.rawPepScore + y.BuddyMatch[0].statistics.rawPepScore : y.statistics.rawPepScore;

            // Compares y against x so that higher scores sort first. The tie-breakers below also
            // run in descending order, except for modification positions.
            var result = yRawPepScore-xRawPepScore;
            if (result == 0)
            {
                result = y.pepData.sequence.Protein.Key - x.pepData.sequence.Protein.Key;
                if (result == 0)
                {
                    result = y.pepData.sequence.Start - x.pepData.sequence.Start;
                    if (result == 0)
                    {
                        result = y.pepData.sequence.Length - x.pepData.sequence.Length;
                    }
                    if (result == 0)
                    {
                        // The mass difference is narrowed to float before the sign is taken. Two
                        // masses that differ by less than float precision therefore count as equal
                        // and fall through to the modification positions.
                        result = (float)(y.pepData.Mass - x.pepData.Mass);
                        if (result == 0)
                        {
                            // Only the shared prefix of the two modification lists is compared.
                            // Lists that match up to the shorter length compare equal, even when
                            // their counts differ.
                            for (int count = Math.Min(x.pepData.Modifications.Count, y.pepData.Modifications.Count), i = 0; i < count; i++)
                            {
                                // Ascending by position, the opposite of the descending order used
                                // for the earlier keys.
                                result = x.pepData.Modifications[i].position - y.pepData.Modifications[i].position;
                                if (result != 0)
                                    break;
                            }
                        }
                    }
                }
            }
            // Only the sign is returned, so the float score difference never reaches the caller as
            // a magnitude.
            return Math.Sign(result);
        }
    } // class PepPrecursorProductMatch
    public class Modification
    {
        public int iModDescription;
        public int position;
    }
}
