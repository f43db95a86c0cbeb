namespace Talrelor.Processing.Math.Isotope3D
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using Talrelor.Processing.Math.Models;
    using Talrelor.Utilities;

    /// <summary>
    /// A class to hold parameters for the RDIF algorithm.
    /// </summary>
    public class RDIFParameters
    {
        /// <summary>
        /// Regular Delta Masses (e.g. backbone bond cleavages for ETD/ECD)
        /// </summary>
        private List<DeltaMass> _deltaMasses = new List<DeltaMass>();
        
        /// <summary>
        /// Keep Delta Masses (e.g. backbone bond cleavages for CID spectra)
        /// </summary>
        private List<DeltaMass> _keepDeltaMasses = new List<DeltaMass>();

        /// <summary>
        /// Variable Modification Masses (e.g. extra deltamasses that DB has to be searched for)
        /// </summary>
        private List<DeltaMass> _varMods = new List<DeltaMass>();
        private List<DeltaMass> _adducts = new List<DeltaMass>();

        /// <summary>
        /// The maximum number of anchors used to find a filter
        /// </summary>
        public int MaxToCombine = 2;

        /// <summary>
        /// The minimum number of anchors to use any filter
        /// </summary>
        public int MinAnchorsToFilter = 5;

        /// <summary>
        /// The minimum number of complements to use any filter
        /// </summary>
        public int MinComplementsToFilter = 2;

        /// <summary>
        /// Allow virtual complements
        /// </summary>
        public bool AllowVirtualComplements = true;

        /// <summary>
        /// The main chain (or B Chain) Mass Delta
        /// </summary>
        public DeltaMass BChainDelta = new DeltaMass();

        /// <summary>
        /// The maximum anchor/complement pair that may be considered a filter combination.
        /// </summary>
        public double MaxCombinedFilterMass = 500;

        /// <summary>
        /// A list of ranges of pairs of two peaks
        /// </summary>
        public List<List<DeltaMassRange>> DeltaMassRanges = new List<List<DeltaMassRange>>();

        /// <summary>
        /// A list of ranges denoting possible combinations of two peaks
        /// </summary>
        public List<DeltaMassRange> CombinedFilter = new List<DeltaMassRange>();

        /// <summary>
        /// The delta mass error allowance
        /// </summary>
        public double DeltaPPM = -1;

        /// <summary>
        /// Gets the regular delta masses
        /// </summary>
        public List<DeltaMass> DeltaMasses
        {
            get { return _deltaMasses; }
        }

        /// <summary>
        /// Gets the keep delta masses
        /// </summary>
        public List<DeltaMass> KeepDeltaMasses
        {
            get { return _keepDeltaMasses; }
        }

        /// <summary>
        /// Gets the variable modifications
        /// </summary>
        public List<DeltaMass> VarMods
        {
            get { return _varMods; }
        }

        /// <summary>
        /// Gets the adduct
        /// </summary>
        public List<DeltaMass> Adducts
        {
            get { return _adducts; }
        }

        /// <summary>
        /// Reads RDIF parameters from XML.
        /// </summary>
        /// <param name="reader">an XmlReader on the Algorithm element</param>
        /// <returns>the RDIF Parameters</returns>
        public static RDIFParameters FromXML(XmlReader reader)
        {
            // Everything below runs inside one try block, so any failure part-way, such as a bad
            // attribute value, is written to the trace and the partly filled parameters are still
            // returned with their defaults.
            var parameters = new RDIFParameters();

            try
            {
                reader.MoveToContent();
                // ReadFrom consumes the whole Algorithm element and moves the reader past it, so a
                // caller that keeps reading continues after this element.
                var algorithmElem = XElement.ReadFrom(reader) as XElement;

                var deltaMassDefsEl = algorithmElem.Element("DeltaMasses");
                if (deltaMassDefsEl != null)
                {
                    parameters.MaxToCombine = XMLHelper.GetAttributeValue(
                        deltaMassDefsEl, "MaxToCombine", 2);
                    parameters.MaxCombinedFilterMass = XMLHelper.GetAttributeValue(
                        deltaMassDefsEl, "MaxCombinedFilterMass", 558.23793);
                    // The older attribute name wins when present. -1 marks it as absent, so an old
                    // parameter set that explicitly stores -1 also falls through to the newer
                    // name.
                    var minAnchorsToFilter = XMLHelper.GetAttributeValue(
                        deltaMassDefsEl, "MinAnchorsOnly", -1);  // old param name used for old parameter sets
                    if (minAnchorsToFilter == -1)
                    {
                        minAnchorsToFilter = XMLHelper.GetAttributeValue(
                            deltaMassDefsEl, "MinAnchorsToFilter", 5);
                    }
                    parameters.MinAnchorsToFilter = minAnchorsToFilter;
                    parameters.MinComplementsToFilter = XMLHelper.GetAttributeValue(
                        deltaMassDefsEl, "MinComplementsToFilter", 2);
                    parameters.AllowVirtualComplements = XMLHelper.GetAttributeValue(
                        deltaMassDefsEl, "AllowVirtualComplements", true);
                    parameters.DeltaPPM = XMLHelper.GetAttributeValue(
                        deltaMassDefsEl, "DeltaPPM", -1.0);

                    // Each Delta child becomes one DeltaMass. Ranges are not built here; MassRange
                    // stays null until Initialize runs.
                    var deltaMasses = from deltaMassEl in deltaMassDefsEl.Elements("Delta")
                                      select DeltaMass.FromXML(deltaMassEl);
                    parameters.DeltaMasses.AddRange(deltaMasses);
                }

                var keepDeltaMassDefsEl = algorithmElem.Element("KeepDeltaMasses");
                if (keepDeltaMassDefsEl != null)
                {
                    var deltaMasses = from deltaMassEl in keepDeltaMassDefsEl.Elements("Delta")
                                      select DeltaMass.FromXML(deltaMassEl);
                    parameters.KeepDeltaMasses.AddRange(deltaMasses);
                }

                var varModDefsEl = algorithmElem.Element("VarMods");
                if (varModDefsEl != null)
                {
                    var deltaMasses = from deltaMassEl in varModDefsEl.Elements("Delta")
                                      select DeltaMass.FromXML(deltaMassEl);
                    parameters.VarMods.AddRange(deltaMasses);
                }

                var bChainEl = algorithmElem.Element("BChain");
                if (bChainEl != null)
                {
                    // A BChain element with no Delta child yields an empty DeltaMass with mass 0
                    // instead of throwing.
                    parameters.BChainDelta = DeltaMass.FromXML(bChainEl.Element("Delta"));
                }

                var adducts = algorithmElem.Element("Adducts");
                if (adducts != null)
                {
                    var deltaMasses = from deltaMassEl in adducts.Elements("Delta")
                                      select DeltaMass.FromXML(deltaMassEl);
                    parameters.Adducts.AddRange(deltaMasses);
                }

                // Ensure that the DeltaMasses are sorted from low to high,
                // based upon mass.
                parameters.DeltaMasses.Sort((x, y) => Math.Sign(x.Mass - y.Mass));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            return parameters;
        }

        /// <summary>
        /// Represents a list of delta mass ranges to use from raw data.
        /// Verifies they are all valid ranges.
        /// </summary>
        /// <param name="list">the delta mass ranges</param>
        /// <returns>true if the list of delta mass ranges is valid</returns>
        private bool TestRangeList(List<DeltaMassRange> list)
        {
            // First throws on an empty list, so callers must pass at least one range.
            DeltaMassRange prev = list.First();

            // Assert first range is valid before continuing.
            if (prev.maxMass < prev.minMass)
            {
                return false;
            }

            foreach (DeltaMassRange label in list.Skip(1))
            {
                // Verify max is greater than or equal to min
                if (label.maxMass < label.minMass)
                {
                    return false;
                }

                // The min must be greater than the previous min in order to call this valid
                if (label.minMass <= prev.minMass)
                {
                    return false;
                }

                // The next min must be greater than the previous max in order for the list to be valid
                if (label.minMass < prev.maxMass)
                {
                    return false;
                }

                prev = label;
            }

            return true;
        }

        /// <summary>
        /// Initializes the DeltaMassRanges for use.
        /// </summary>
        /// <param name="resolution">the resolution of the data</param>
        public void Initialize(double resolution)
        {
            // A zero or negative DeltaPPM means it is derived from resolution as half the peak
            // width in ppm. For example, a resolution of 50000 gives 1e6 / 100000 = 10 ppm.
            if (DeltaPPM <= 0)
            {
                DeltaPPM = 1e6 / (2 * resolution);
            }

            KeepDeltaMasses.Sort((x, y) => Math.Sign(x.Mass - y.Mass));
            foreach (var dMass in KeepDeltaMasses)
            {
                // Keep delta masses get a window but no lastIndex, so they never take part in the
                // combinations built below.
                dMass.MassRange = new DeltaMassRange
                {
                    minMass = dMass.Mass * (1 - (DeltaPPM * 1e-6)),
                    maxMass = dMass.Mass * (1 + (DeltaPPM * 1e-6)),
                    name = dMass.Abbreviation,
                };
            }

            // Ensure that the DeltaMasses are sorted from low to high.
            DeltaMasses.Sort((x, y) => Math.Sign(x.Mass - y.Mass));

            // lastIndex numbers the sorted DeltaMasses from 1 and continues through VarMods.
            // GetDeltaMass relies on this order to combine each set only once, in non-increasing
            // index order.
            int index = 0;
            foreach (var dMass in DeltaMasses)
            {
                dMass.MassRange = new DeltaMassRange
                    {minMass = dMass.Mass * (1 - (DeltaPPM * 1e-6)), 
                        maxMass = dMass.Mass * (1 + (DeltaPPM * 1e-6)),
                        name = dMass.Abbreviation,
                        lastIndex = ++index};
            }

            foreach (var dMass in VarMods)
            {
                dMass.MassRange = new DeltaMassRange
                {
                    minMass = dMass.Mass * (1 - (DeltaPPM * 1e-6)),
                    maxMass = dMass.Mass * (1 + (DeltaPPM * 1e-6)),
                    name = dMass.Abbreviation,
                    lastIndex = ++index
                };
            }

            // Clearing forces GetDeltaMass to rebuild the single-step list from the new windows on
            // its first call, so Initialize can be called again with another resolution.
            DeltaMassRanges.Clear();
            var filter = new DeltaMassRangeList();

            // Initialize combined filter
            for (int numberToCombine = 1; numberToCombine <= MaxToCombine; ++numberToCombine)
            {
                DeltaMassRangeList newFilter = new DeltaMassRangeList();
                // Every combination of this size goes into newFilter without a mass limit. Only
                // those whose upper bound is below MaxCombinedFilterMass also go into the combined
                // filter.
                foreach (var label in GetDeltaMass(numberToCombine))
                {
                    newFilter.Add(label);

                    if (label.maxMass < MaxCombinedFilterMass)
                    {
                        // A copy is stored because DeltaMassRangeList.Add may merge into the node
                        // it keeps, and that would otherwise change the range held in newFilter as
                        // well.
                        DeltaMassRange copy = new DeltaMassRange
                        {
                            minMass = label.minMass,
                            maxMass = label.maxMass,
                            name = label.name,
                            lastIndex = label.lastIndex
                        };

                        filter.Add(copy);
                    }
                }

                // Slot 0 was already filled by GetDeltaMass. Slots for sizes 2 through
                // MaxToCombine cache the full lists so the next, larger size extends them instead
                // of recursing.
                if (numberToCombine > 1)
                {
                    // The padding with nulls lets index numberToCombine-1 be assigned directly.
                    while (DeltaMassRanges.Count < numberToCombine)
                    {
                        DeltaMassRanges.Add(null);
                    }

                    // Caching the merged list changes lastIndex for later sizes. A merged node
                    // keeps its own lastIndex, and the names joined into it are lost.
                    DeltaMassRanges[numberToCombine-1] = newFilter.ToList();
                }
            }

            // This is the most steps of the smallest delta that can still fit under the limit. For
            // example, a limit of 558.24 with a smallest window minimum of 57.02 gives ceil(9.79)
            // = 10. It needs DeltaMasses to be non-empty with a positive smallest mass.
            int numberAboveFilterRange = (int)Math.Ceiling(MaxCombinedFilterMass / DeltaMasses[0].MassRange.minMass);
            // Sizes above MaxToCombine are not cached, so each one is regenerated recursively from
            // the largest cached size. Cost grows quickly with this count.
            for (int numberToCombine = MaxToCombine + 1; numberToCombine <= numberAboveFilterRange; ++numberToCombine)
            {
                foreach (var label in GetDeltaMass(numberToCombine))
                {
                    if (label.maxMass < MaxCombinedFilterMass)
                    {
                        filter.Add(label);
                    }
                }
            }

            CombinedFilter = filter.ToList();
        }

        /// <summary>
        /// Gets a delta mass range for a given number to combine.
        /// </summary>
        /// <param name="numberToCombine">the number to combine</param>
        /// <returns>the new delta mass range</returns>
        private IEnumerable<DeltaMassRange> GetDeltaMass(int numberToCombine)
        {
            // Slot 0 always holds the single-step ranges, rebuilt on first use after a Clear. Like
            // the other cached slots, it is merged and sorted by minimum.
            if (DeltaMassRanges.Count == 0 || DeltaMassRanges[0] == null)
            {
                DeltaMassRangeList deltaMassListRange = new DeltaMassRangeList();
                foreach (var dMass in Enumerable.Concat(DeltaMasses, VarMods))
                {
                    DeltaMassRange copy = new DeltaMassRange
                    {
                        minMass = dMass.MassRange.minMass,
                        maxMass = dMass.MassRange.maxMass,
                        name = dMass.MassRange.name,
                        lastIndex = dMass.MassRange.lastIndex
                    };

                    deltaMassListRange.Add(copy);
                }

                DeltaMassRanges.Clear();
                DeltaMassRanges.Add(deltaMassListRange.ToList());
            }

            if (numberToCombine == 1)
            {
                foreach (var dMass in Enumerable.Concat(DeltaMasses, VarMods))
                {
                    yield return new DeltaMassRange
                    {
                        minMass = dMass.MassRange.minMass,
                        maxMass = dMass.MassRange.maxMass,
                        name = dMass.MassRange.name,
                        lastIndex = dMass.MassRange.lastIndex
                    };
                }
            }
            else if (numberToCombine <= DeltaMassRanges.Count &&
                     DeltaMassRanges[numberToCombine - 1] != null)
            {
                foreach (DeltaMassRange label in DeltaMassRanges[numberToCombine - 1])
                {
                    var copy = new DeltaMassRange
                    {
                        minMass = label.minMass,
                        maxMass = label.maxMass,
                        name = label.name,
                        lastIndex = label.lastIndex
                    };

                    yield return copy;
                }
            }
            else
            {
                foreach (var dMassRange in GetDeltaMass(numberToCombine - 1))
                {
                    var groupStart = dMassRange.lastIndex;
                    // DeltaMasses are in ascending lastIndex order, so stopping at the first index
                    // above groupStart yields each multiset once. For example, A+B is produced but
                    // B+A is not.
                    foreach (var dMass in DeltaMasses)
                    {
                        if (dMass.MassRange.lastIndex > groupStart)
                        {
                            break;
                        }

                        // Adding both the minimums and the maximums makes the combined window the
                        // sum of the step tolerances. VarMods are only ever the first step,
                        // because the inner loop walks DeltaMasses only.
                        yield return new DeltaMassRange
                        {
                            minMass = dMassRange.minMass + dMass.MassRange.minMass,
                            maxMass = dMassRange.maxMass + dMass.MassRange.maxMass,
                            name = dMassRange.name + '+' + dMass.MassRange.name,
                            lastIndex = dMass.MassRange.lastIndex
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Represents a delta mass element
        /// </summary>
        public class DeltaMass
        {
            /// <summary>
            /// The mass amount
            /// </summary>
            public double Mass;

            /// <summary>
            /// The mass Name
            /// </summary>
            public string Name;

            /// <summary>
            /// The mass Formula
            /// </summary>
            public string Formula;

            /// <summary>
            /// The ion Abbreviation
            /// </summary>
            public string Abbreviation;

            /// <summary>
            /// The delta mass range
            /// </summary>
            public DeltaMassRange MassRange;

            /// <summary>
            /// The neutral losses
            /// </summary>
            public List<DeltaMass> Losses = new List<DeltaMass>();

            /// <summary>
            /// Load an DeltaMassDef from XML.
            /// </summary>
            public static DeltaMass FromXML(XElement deltaMassElem)
            {
                // A missing element gives a zero-mass DeltaMass instead of null, so callers never
                // receive null.
                if (deltaMassElem == null)
                {
                    return new DeltaMass();
                }

                var deltaMass = new DeltaMass
                {
                    Mass = XMLHelper.GetAttributeValue(deltaMassElem, "Mass", 0.0),
                    Name = XMLHelper.GetAttributeValue(deltaMassElem, "Name", string.Empty),
                    Formula = XMLHelper.GetAttributeValue(deltaMassElem, "Formula", string.Empty),
                    Abbreviation = XMLHelper.GetAttributeValue(deltaMassElem, "Abbr", string.Empty)
                };

                var lossesEl = deltaMassElem.Elements("NeutralLosses")
                        .FirstOrDefault();
                if (lossesEl != null)
                {
                    var losses = from dmlossElem in lossesEl.Elements("Delta")
                                      select FromXML(dmlossElem);
                    deltaMass.Losses.AddRange(losses);
                }

                return deltaMass;
            }
        }

        /// <summary>
        /// Represents a list of DeltaMasses that track the last index encountered.
        /// </summary>
        public class DeltaMassRangeList
        {
            /// <summary>
            /// The list of delta mass ranges
            /// </summary>
            public LinkedList<DeltaMassRange> _list =
                new LinkedList<DeltaMassRange>();

            /// <summary>
            /// The last index, indicates where this delta mass belongs in the list
            /// </summary>
            private LinkedListNode<DeltaMassRange> _cursor;

            /// <summary>
            /// Finds the lower bound range such that the new range's minimum is greater than or equal to the range's
            /// minimum.
            /// </summary>
            /// <param name="range">the mass range to compare</param>
            /// <returns>the node in the linked list where the range is located</returns>
            private LinkedListNode<DeltaMassRange> FindLowerBound(DeltaMassRange range)
            {
                if (_cursor == null)
                {
                    _cursor = _list.First;
                }

                if (_cursor == null)
                {
                    return null;
                }

                // The result is the last node whose minimum is less than or equal to the new
                // minimum. It is null when every node starts above the new range.
                if (range.minMass >= _cursor.Value.minMass)
                {
                    while (_cursor.Next != null && range.minMass >= _cursor.Next.Value.minMass)
                    {
                        _cursor = _cursor.Next;
                    }

                    return _cursor;
                }

                while (_cursor.Previous != null && range.minMass <= _cursor.Previous.Value.minMass)
                {
                    _cursor = _cursor.Previous;
                }

                // The loop stops on the first node whose predecessor's minimum is below the
                // target, and stepping back once lands on that predecessor. When no predecessor
                // exists, the cursor becomes null and FindLowerBound re-seeds it from First on the
                // next call.
                _cursor = _cursor.Previous;

                return _cursor;
            }

            /// <summary>
            /// Adds a new mass range into the list, merging any conflicting ranges as long as the new range's mass
            /// max is less than the max filter.
            /// </summary>
            /// <param name="newRange">the new mass range</param>
            public void Add(DeltaMassRange newRange)
            {
                if (_list.Count == 0)
                {
                    _cursor = _list.AddFirst(newRange);
                    return;
                }

                LinkedListNode<DeltaMassRange> node = FindLowerBound(newRange);

                // if a lower bound isn't found all the mass ranges are higher, so add it
                // to the beginning of the list.
                if (node == null)
                {
                    node = _list.AddFirst(newRange);
                    _cursor = node;
                }
                else if (node.Value.Overlaps(newRange))
                {
                    // The new range is folded into the existing node. The loop below then absorbs
                    // any later nodes that the widened range now reaches.
                    node.Value.Merge(newRange);
                }
                else
                {
                    // add after this node to assure list is ordered
                    // by minimum.
                    node = _list.AddAfter(node, newRange);
                    _cursor = node;
                }

                // Merging or inserting can widen node past its successors' minimums. Removing each
                // overlapped successor keeps the list sorted and free of overlaps, which
                // TestRangeList requires.
                for (LinkedListNode<DeltaMassRange> next = node.Next;
                     next != null && node.Value.Overlaps(next.Value);
                     next = node.Next)
                {
                    node.Value.Merge(next.Value);
                    _list.Remove(next);
                }
            }

            /// <summary>
            /// Converts this DeltaMassRangeList to a list of delta mass ranges.
            /// </summary>
            /// <returns>a list of delta mass ranges</returns>
            public List<DeltaMassRange> ToList()
            {
                return _list.ToList();
            }
        }
    }
}
