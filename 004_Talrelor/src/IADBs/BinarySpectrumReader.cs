/*
 * Loads a binary spectrum file into lists of low-energy and high-energy ions indexed by their ID.
 * It then links each precursor to its product ions and each product back to its precursors, and
 * finally copies acquisition settings from the file into the search parameters. All of this
 * happens in the constructor, in a fixed order. The ion lists must be filled first because
 * ReadBins checks every ID against them. ReadAcquisitionParams then writes ParamMap entries that
 * ApplyAcquisitionParams parses into ProcessingParameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BinaryFormat;
using Talrelor.Schema;

namespace Talrelor.IADBs
{
    /// <summary>
    /// Reads a Peptide3D _Pep3D_Spectrum.bin: the AMRT rows as precursor (LE) and product (HE)
    /// ions, and the ProductSpectrum rows as the precursor/product bins. The acquisition
    /// parameters stored in the file go to the search parameters.
    /// </summary>
    public class BinarySpectrumReader : ISpectrumReader
    {
        /// <summary>
        /// Position i holds the ion whose ID is i; IDs never seen leave null gaps, so readers of LE
        /// and HE must skip nulls.
        /// </summary>
        private readonly List<AmrtData> _le = new List<AmrtData>();
        private readonly List<AmrtData> _he = new List<AmrtData>();
        private ParentChild[] _bins = new ParentChild[0];
        /// <summary>
        /// Indexed by HE ion ID like _he; an entry stays null when no bin holds that product.
        /// </summary>
        private ChildParent[] _childParentTable = new ChildParent[0];

        public BinarySpectrumReader(string filename, InputParams inputParams)
        {
            Reader = new BinaryFileReader(filename);
            foreach (var amrt in AmrtData.ReadFromBinary(Reader))
            {
                var list = amrt.IsLE ? _le : _he;
                // Pads with nulls up to the ID so the row can be stored at its own index; e.g.
                // with 3 entries and ID 5, indices 3 and 4 become null. A repeated ID overwrites
                // the earlier row.
                while (list.Count <= amrt.ID)
                {
                    list.Add(null);
                }
                list[amrt.ID] = amrt;
            }
            // True when any stored ion, low or high energy, has a positive mobility.
            HasMobilityData = _le.Concat(_he).Any(a => a != null && a.Mobility > 0);
            ReadBins();
            ReadAcquisitionParams(inputParams);
        }

        public BinaryFileReader Reader { get; private set; }
        public List<AmrtData> LE { get { return _le; } }
        public List<AmrtData> HE { get { return _he; } }
        public ParentChild[] Bins { get { return _bins; } }
        public ParentChild[] InSourceBins { get { return new ParentChild[0]; } }
        public ChildParent[] ChildParentTable { get { return _childParentTable; } }
        public bool HasFraction { get { return false; } }
        public bool HasProfileData { get { return true; } }
        public bool HasMobilityData { get; private set; }

        private void ReadBins()
        {
            // Without this table Bins stays empty and ChildParentTable keeps its zero length.
            if (!Reader.HasTable("ProductSpectrum"))
            {
                return;
            }
            var precursorReader = Reader.GetIntFieldReader("ProductSpectrum", "PrecursorAmrtID");
            var productsReader = Reader.GetIntArrayFieldReader("ProductSpectrum", "ProductIDs");
            // Keyed by precursor ID; the sets merge several records naming one precursor and drop
            // repeated product IDs.
            var parentToChildren = new Dictionary<int, HashSet<int>>();
            foreach (var record in Reader.GetRecords("ProductSpectrum"))
            {
                int parentId = precursorReader(record);
                // Skips a record whose precursor ID is outside _le or points to a null gap.
                if (parentId < 0 || parentId >= _le.Count || _le[parentId] == null)
                {
                    continue;
                }
                HashSet<int> children;
                if (!parentToChildren.TryGetValue(parentId, out children))
                {
                    children = new HashSet<int>();
                    parentToChildren[parentId] = children;
                }
                // Product IDs outside _he or on a null gap are dropped without notice.
                children.UnionWith(productsReader(record).Where(id => id >= 0 && id < _he.Count && _he[id] != null));
            }

            var parentsPerChild = new Dictionary<int, List<AmrtData>>();
            var bins = new List<ParentChild>();
            // A precursor left with no valid product gives no bin.
            foreach (var kvp in parentToChildren.Where(k => k.Value.Count > 0))
            {
                var pc = new ParentChild(_le[kvp.Key]);
                // Children are held in ascending calibrated mass.
                pc.SetChildren(kvp.Value.Select(id => _he[id]).OrderBy(a => a.MassCal).ToList());
                bins.Add(pc);
                foreach (var child in pc.Children)
                {
                    List<AmrtData> parents;
                    if (!parentsPerChild.TryGetValue(child.ID, out parents))
                    {
                        parents = new List<AmrtData>();
                        parentsPerChild[child.ID] = parents;
                    }
                    parents.Add(pc.Parent);
                }
            }
            // Bins are sorted by precursor calibrated mass.
            _bins = bins.OrderBy(pc => pc.Parent.MassCal).ToArray();
            // Sized to _he so a product's ID indexes its entry directly.
            _childParentTable = new ChildParent[_he.Count];
            foreach (var kvp in parentsPerChild)
            {
                _childParentTable[kvp.Key] = new ChildParent(_he[kvp.Key]) { Parents = kvp.Value.ToArray() };
            }
        }

        private void ReadAcquisitionParams(InputParams inputParams)
        {
            var map = inputParams.InputOutputParams.ParamMap;
            var inv = CultureInfo.InvariantCulture;
            if (Reader.HasTable("PeakDetectParameter"))
            {
                var pdp = Reader.ReadTable<PeakDetectParameter>().FirstOrDefault();
                if (pdp != null)
                {
                    map["ChromFWHM_Min"] = pdp.chromFWHMMin.ToString(inv);
                    map["msResolution"] = pdp.msResolution.ToString(inv);
                    // Thresholds are truncated to whole counts, e.g. 250.9 becomes "250".
                    map["ionDetectionThresholdCountsLE"] = ((int)pdp.leThreshold3D).ToString(inv);
                    map["ionDetectionThresholdCountsHE"] = ((int)pdp.heThreshold3D).ToString(inv);
                }
            }
            if (Reader.HasTable("BinParameter"))
            {
                var bp = Reader.ReadTable<BinParameter>().FirstOrDefault();
                // A zero or negative bin window leaves any existing BinFractionFWHM entry
                // untouched.
                if (bp != null && bp.rtBinWindowFractionFWHM > 0)
                {
                    map["BinFractionFWHM"] = bp.rtBinWindowFractionFWHM.ToString(inv);
                }
            }
            // Parses the entries just written, plus any already in ParamMap, into
            // ProcessingParameters.
            inputParams.ApplyAcquisitionParams();
        }
    }
}
