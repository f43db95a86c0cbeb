using System.Collections.Generic;

namespace Talrelor.IADBs
{
    /// <summary>Interface that spectrum data readers (searchers) must implement.</summary>
    public interface ISpectrumReader
    {
        /// <summary>Low energy data.</summary>
        List<AmrtData> LE { get; }

        /// <summary>High energy data.</summary>
        List<AmrtData> HE { get; }

        /// <summary>(Un)Fragmented ion hypotheses as derived from target (or "seed") hypotheses.
        /// Ascending parent sorted.</summary>
        /// <remarks>This table describes the parent/child relationships between target hypotheses and
        /// their variants. Even singleton bins are recorded in this table.</remarks>
        ParentChild[] Bins { get; }

        /// <summary>(In-source) Fragmented ion hypotheses as derived from target (or "seed") hypotheses.
        /// Ascending parent sorted.</summary>
        /// <remarks>This table describes the parent/child relationships between target hypotheses and
        /// their variants. Even singleton bins are recorded in this table.</remarks>
        ParentChild[] InSourceBins { get; }

        /// <summary>Childern parent reverse look up table to simplify diagnostics output.</summary>
        ChildParent[] ChildParentTable { get; }

        /// <summary>Quick accessor to provide updates on the detected fractional nature of the MSe bins.</summary>
        bool HasFraction { get; }

        /// <summary>Quick accessor to determine whether profile data, as opposed to centroid data, has been accessed.</summary>
        bool HasProfileData { get; }

        /// <summary>Quick accessor to determine whether ion mobility data has been accessed.</summary>
        bool HasMobilityData { get; }
    }
}
