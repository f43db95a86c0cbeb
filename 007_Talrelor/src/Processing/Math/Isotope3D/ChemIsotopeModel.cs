using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Talrelor.Processing.Math.Models;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Provides services for calculating the isotope distribution of a peptide in its bulk form using
    /// the chemical formula.
    /// </summary>
    public class ChemIsotopeModel : IIsotopeModel
    {
        /// <summary>
        /// The mass bin width used for calculating and caching
        /// </summary>
        private const double MassBinDelta = 1.0; // mass bins are 1 Da wide.

        /// <summary>
        /// Indicates whether the model was initialized with an elemental mass distribution.
        /// </summary>
        private bool _initializedWithMassDistribution;

        /// <summary>
        /// Average (amortized) mass per element.
        /// </summary>
        private Dictionary<ElementDB.CElement, double> _aveMassPerElement = new Dictionary<ElementDB.CElement, double>();

        /// <summary>
        /// Fixed element counts.
        /// </summary>
        private Dictionary<ElementDB.CElement, int> _fixedElementCount = new Dictionary<ElementDB.CElement, int>();

        /// <summary>
        /// Cached isotope models, one per mass bin.
        /// </summary>
        private CacheList<List<MassInfo>> _isotopeModelsByMassBin = new CacheList<List<MassInfo>>();

        /// <summary>
        /// Cached isotope patterns per element, indexed by atom count.
        /// </summary>
        private ConcurrentDictionary<ElementDB.CElement, CacheList<List<MassInfo>>> _elementIsotopes = new ConcurrentDictionary<ElementDB.CElement, CacheList<List<MassInfo>>>();

        /// <summary>
        /// The minimum isotope abundance to be used in calculations.
        /// </summary>
        private double MinFrequency = 0.000001;

        /// <summary>
        /// Amino acid database used to convert sequences to compositions.
        /// </summary>
        private AminoAcidDB _aaDB = new AminoAcidDB();

        /// <summary>
        /// Instantiate a new chemistry based isotope model.
        /// </summary>
        public ChemIsotopeModel()
        {
        }

        /// <summary>
        /// Instantiate a new chemistry baed isotope model with string containing isotope model XML.
        /// </summary>
        /// <param name="isotopeModelXML">string containing XML definition of isotope model.</param>
        public ChemIsotopeModel(string isotopeModelXML)
        {
            List<ElementComposition> elementCompositions;
            // Initialize runs only when ReadXML reports success. Otherwise the model stays
            // invalid.
            if (this.ReadXML(isotopeModelXML, out elementCompositions))
            {
                this.Initialize(elementCompositions);
            }
        }

        /// <summary>
        /// Instantiate a new chemistry based isotope model.
        /// </summary>
        /// <param name="elementCompositions">Contains the elemental composition model.</param>
        /// <param name="minFrequency">The minimum isotope abundance to be used in calculations.</param>
        public ChemIsotopeModel(List<ElementComposition> elementCompositions, double minFrequency = 0.000001)
        {
            this.MinFrequency = minFrequency;
            this.Initialize(elementCompositions);
        }

        /// <summary>
        /// Gets a Boolean value indicating whether the Chem Isotope Model is valid.
        /// </summary>
        public bool IsValid
        {
            // True once a composition list has passed through Initialize, even an empty one.
            get { return this._initializedWithMassDistribution; }
        }

        /// <summary>
        /// Read the XML string for the isotope model.
        /// </summary>
        /// <param name="isotopeModelXml">XML string for the isotope model definition.</param>
        /// <param name="elementCompositions">bass through parameter for caller to retrieve the set of element compositions used in this model.</param>
        /// <returns>Boolean, true for XML successfully loaded, false otherwise.</returns>
        private bool ReadXML(string isotopeModelXml, out List<ElementComposition> elementCompositions)
        {
            elementCompositions = new List<ElementComposition>();

            XmlReader reader = XmlReader.Create(new StringReader(isotopeModelXml));
            reader.MoveToContent();
            XElement isotopeModel = XNode.ReadFrom(reader) as XElement;
            var elemList = from elem in isotopeModel.Elements() where (elem.Name == "Element") select new 
            { 
                Name = elem.Attribute("Name"), 
                AveMass = elem.Attribute("AveMassPer"), 
                FixedCount = elem.Attribute("FixedCount") 
            };
            foreach (var elem in elemList)
            {
                if (elem.Name != null)
                {
                    // Names that give atomic number 0 are skipped.
                    int atomicNumber = ElementDB.GetAtomicNumber(elem.Name.Value);

                    if (atomicNumber != 0)
                    {
                        int fixedCount = 0;
                        float aveMass = float.MaxValue;
                        bool hasAveMass = false;
                        bool hasFixedCount = false;

                        if (elem.AveMass != null)
                        {
                            // float.TryParse uses the invariant culture, so the XML uses a dot as
                            // decimal separator. An unparsable value falls back to
                            // float.MaxValue.
                            hasAveMass = float.TryParse(elem.AveMass.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out aveMass);
                            if (!hasAveMass)
                            {
                                aveMass = float.MaxValue;
                            }
                        }

                        if (elem.FixedCount != null)
                        {
                            hasFixedCount = int.TryParse(elem.FixedCount.Value, out fixedCount);
                        }

                        // An element is kept if either attribute parsed. The missing part stays at
                        // 0 fixed atoms or float.MaxValue mass.
                        if (hasAveMass || hasFixedCount)
                        {
                            elementCompositions.Add(new ElementComposition() { Element = (ElementDB.CElement)atomicNumber, AveAmrtMassPer = aveMass, FixedCount = fixedCount });
                        }
                    }
                }
            }

            // The result is true whenever parsing reaches this point. Malformed XML surfaces as an
            // exception from the reader instead.
            return true;
        }

        private void Initialize(List<ElementComposition> elementCompositions)
        {
            foreach (ElementComposition elemComp in elementCompositions)
            {
                this._aveMassPerElement[elemComp.Element] = elemComp.AveAmrtMassPer;
                this._fixedElementCount[elemComp.Element] = elemComp.FixedCount;

                // TryAdd leaves an existing cache untouched. The single-atom entry below is still
                // reset to the element's isotopes for every composition listed.
                if (!this._elementIsotopes.ContainsKey(elemComp.Element))
                {
                    this._elementIsotopes.TryAdd(elemComp.Element, new CacheList<List<MassInfo>>());
                }

                // Index 1 must hold the single-atom isotopes. All larger atom counts are built
                // from it.
                this._elementIsotopes[elemComp.Element][1] =
                    ElementDB.GetElement((int)elemComp.Element).Isotopes.ToList();
            }

            // create a big enough bin storage to hold the peptides expected.
            // For the mass of interest, we'll use a 1 Da wide mass range, for a total of 
            // 20,000 containers, one for each bin.
            this._isotopeModelsByMassBin.Capacity = 20000;

            // Only after this point does GetIsotopePatternByMass return a pattern. The
            // parameterless constructor never sets this flag.
            this._initializedWithMassDistribution = true;
        }

        private static int Round(double input)
        {
            // Adding 0.5 then truncating rounds halves up only for non-negative input. A negative
            // input is truncated toward zero instead.
            return (int)(input + 0.5); ////round up
        }


        /// <summary>
        /// Convert a mass to an elemental composition.
        /// </summary>
        /// <param name="peptideMHplus">The monoisotopic mass whose composition is being estimated.</param>
        /// <param name="elementCounts">The elemental composition for the peptide.</param>
        private void MassToComposition(double peptideMHplus, out Dictionary<ElementDB.CElement, int> elementCounts)
        {
            elementCounts = new Dictionary<ElementDB.CElement, int>();

            // add the fixed element counts.
            int atomicNum;
            int count;
            foreach (var kvp in this._fixedElementCount)
            {
                atomicNum = (int)kvp.Key;
                count = kvp.Value;

                // Only positive fixed counts are added to the composition and reduce the remaining
                // mass.
                if (count > 0)
                {
                    elementCounts[kvp.Key] = count;

                    peptideMHplus -= ElementDB.GetElement(atomicNum).Isotopes[0].Mass * count;
                }
            }

            // use the known amount of non-fixed elements to compute unknown counts.
            double aveMassForAtomicNum;
            foreach (var kvp in this._aveMassPerElement)
            {
                aveMassForAtomicNum = kvp.Value;

                // Elements with a zero amortized mass are skipped, which avoids dividing by zero.
                if (aveMassForAtomicNum != 0)
                {
                    if (elementCounts.ContainsKey(kvp.Key))
                    {
                        // The remaining mass divided by the amortized mass per atom gives the
                        // estimated atom count. For example, 1200 / 24.0 rounds to 50. Elements
                        // read from XML with only a fixed count carry float.MaxValue here, so
                        // their estimated part rounds to 0 and only the fixed count remains.
                        elementCounts[kvp.Key] += Round(peptideMHplus / aveMassForAtomicNum);
                    }
                    else
                    {
                        elementCounts[kvp.Key] = Round(peptideMHplus / aveMassForAtomicNum);
                    }
                }
            }
        }

        /// <summary>
        /// Find the m/z bin in which the species of interest should fall, based on the monoisotopic mass.
        /// </summary>
        /// <param name="mhPlus">The monoisotopic mass of the chemical species of interest</param>
        /// <returns>The matching mass bin.</returns>
        private int MHPlusToMassBin(double mhPlus)
        {
            // Adding 0.5 and truncating rounds to the nearest whole Da for positive masses. For
            // example, 1000.49 gives 1000 and 1000.5 gives 1001.
            return (int)(mhPlus + 0.5); // based on cut-off of 1 Da for mass bin
        }

        /// <summary>
        /// Create an isotope model for a peptide of a given mass.
        /// </summary>
        /// <param name="peptideMHplus">The monoisotopic peptide mass of the target peptide.</param>
        /// <returns>The isotope pattern for the peptide.</returns>
        private List<MassInfo> CreateIsotopeModel(double peptideMHplus)
        {
            // The cache is keyed by the mass rounded to a 1 Da bin. The composition is estimated
            // from the bin value, not the exact mass. For example, 1500.7 and 1501.2 both use bin
            // 1501.
            int massBin = this.MHPlusToMassBin(peptideMHplus);
            List<MassInfo> unshiftedIsotopes = this._isotopeModelsByMassBin[massBin];
            if (unshiftedIsotopes == null)
            {
                Dictionary<ElementDB.CElement, int> elementCounts;
                this.MassToComposition(massBin, out elementCounts);
                unshiftedIsotopes = this.CalculateIsotopes(elementCounts);
                // Frequencies are divided by the first entry's frequency, so the first peak
                // becomes 1.0 and the other peaks are relative to it. The pattern is stored in
                // this form.
                double firstFrequency = unshiftedIsotopes[0].Frequency;

                // For cache to be usefu the Frequency should be normalized, otherwise it will be 
                // recalculated everytime
                foreach (MassInfo mass in unshiftedIsotopes)
                {
                    mass.Frequency /= firstFrequency;
                }

                this._isotopeModelsByMassBin[massBin] = unshiftedIsotopes;
            }

            // New MassInfo objects are built for the shifted result, so the cached pattern keeps
            // its unshifted masses for the next request in the same bin.
            var isotopes = new List<MassInfo>(unshiftedIsotopes.Count);
            double unshifterMonoisotopicMass = unshiftedIsotopes[0].Mass;
            // The shift places the first peak exactly at the requested mass. For example, a
            // request of 1500.7 with a cached first peak of 1500.9 moves every peak by -0.2.
            double massOffset = peptideMHplus - unshifterMonoisotopicMass;
            foreach (MassInfo mass in unshiftedIsotopes)
            {
                // make a local mass copy after shifting 
                isotopes.Add(new MassInfo(mass.Mass + massOffset, mass.Frequency));
            }

            return isotopes;
        }

        /// <summary>
        /// Calculate isotope pattern based on compound formula
        /// </summary>
        /// <param name="compoundFormula">A string containing the compound formula.</param>
        /// <returns>The isotope pattern as array of isotopes.</returns>
        private List<MassInfo> CreateIsotopeModel(string compoundFormula)
        {
            Dictionary<ElementDB.CElement, int> elementCounts;
            if (ElementDB.TryParseComposition(compoundFormula, out elementCounts))
            {
                // calculate the model...
                return this.CreateIsotopeModel(elementCounts);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Create an isotope model based on elemental compoistion.
        /// </summary>
        /// <param name="elementCounts">Contains the elemental composition to be used in creating the isotope pattern.</param>
        /// <returns>The isotope pattern.</returns>
        private List<MassInfo> CreateIsotopeModel(Dictionary<ElementDB.CElement, int> elementCounts)
        {
            foreach (var kvp in elementCounts)
            {
                if (!this._elementIsotopes.ContainsKey(kvp.Key))
                {
                    this._elementIsotopes.TryAdd(kvp.Key, new CacheList<List<MassInfo>>());
                    // Elements absent from the model still get their single-atom isotopes at index
                    // 1. CalcSingleElementIsotopes needs that entry before it can build larger
                    // counts.
                    this._elementIsotopes[kvp.Key][1] =
                        ElementDB.GetElement((int)kvp.Key).Isotopes.ToList();
                }
            }

            // The mono mass is the sum of each element's first listed isotope mass times its
            // count. It is taken before the pattern is built so the result can be anchored to it.
            double monoMass = elementCounts.Sum(e => ElementDB.GetElement((int)e.Key).Isotopes[0].Mass * e.Value);
            var unshiftedIsotopes = this.CalculateIsotopes(elementCounts);
            // As in the mass-based path, frequencies are made relative to the first peak.
            double firstFrequency = unshiftedIsotopes[0].Frequency;

            // For cache to be usefu the Frequency should be normalized, otherwise it will be 
            // recalculated everytime
            foreach (MassInfo mass in unshiftedIsotopes)
            {
                mass.Frequency /= firstFrequency;
            }

            double unshiftedMonoMass = unshiftedIsotopes[0].Mass;
            // The shift moves the first peak onto the summed mono mass. These entries are adjusted
            // in place rather than copied.
            double massOffset = monoMass - unshiftedMonoMass;
            foreach (MassInfo mass in unshiftedIsotopes)
            {
                mass.Mass += massOffset;
            }
            
            return unshiftedIsotopes;
        }
        
        /// <summary>
        /// Calculate the full isotope pattern for the object, given an elemental composition.
        /// </summary>
        /// <param name="elementCounts">elemental composition of the compound of interest</param>
        /// <returns>isotope model of the compound, divided into equal mass bins</returns>
        protected List<MassInfo> CalculateIsotopes(Dictionary<ElementDB.CElement, int> elementCounts)
        {
            var singleElements = new List<List<MassInfo>>(elementCounts.Count);

            foreach (var kvp in elementCounts)
            {
                // Elements with a zero or negative count contribute nothing and are left out of
                // the combination.
                if (kvp.Value > 0)
                {
                    singleElements.Add(this.CalcSingleElementIsotopes(kvp.Value, this._elementIsotopes[kvp.Key]));
                }
            }

            List<MassInfo> retVal;
            if (singleElements.Count == 0)
            {
                // With no atoms the result is a single entry of mass 1.0 and frequency 0.0.
                retVal = new List<MassInfo> { new MassInfo(1.0, 0.0) };
            }
            else if (singleElements.Count == 1)
            {
                retVal = singleElements[0].Select(m => new MassInfo(m.Mass, m.Frequency)).ToList();
            }
            else
            {
                retVal = this.GetAndAverageCombo(singleElements[0], singleElements[1]);
            }

            // The first two patterns are already combined above, so folding continues from the
            // third. With fewer than three patterns this loop does not run.
            for (var index = 2; index < singleElements.Count; index++)
            {
                retVal = this.GetAndAverageCombo(retVal, singleElements[index]);
            }

            return retVal;
        }

        /// <summary>
        /// Get the isotopes for a potentially-repeated element in a compound.
        /// </summary>
        /// <param name="elemCount">number of times to to produce the permutations.</param>
        /// <param name="elementLists">a list of the isotopes for the element which is repeated in the compound 
        ///                            - this helps to avoid repeated calls to GetElement, or 
        ///                            - Doing all of the combonations at once.</param>
        /// <returns>isotope pattern for the multi-atom case.</returns>
        private List<MassInfo> CalcSingleElementIsotopes(int elemCount, CacheList<List<MassInfo>> elementLists)
        {
            // Index elemCount of the cache holds the pattern for that many atoms. Index 1 must
            // already hold the single-atom isotopes, because it seeds the doubling below.
            var retVal = elementLists[elemCount];
            if (retVal != null)
            {
                return retVal;
            }

            // The result starts empty for even counts. GetCombo returns the other list unchanged
            // when one side is empty, so the first set bit simply copies in that power-of-two
            // pattern.
            retVal = new List<MassInfo>();
            var cacheElem = elementLists[1];
            // The pattern is built by repeated squaring over the bits of elemCount. For 13 atoms
            // (binary 1101), the result starts from 1 atom, then the loop adds the 4-atom and
            // 8-atom patterns. Only powers of two plus the final count are stored in the cache.
            if ((elemCount & 1) == 1)
            {
                retVal.AddRange(cacheElem);
            }

            for (var n = 2; n <= elemCount; n <<= 1)
            {
                var cachedPattern = elementLists[n];

                if (cachedPattern != null)
                {
                    cacheElem = cachedPattern;
                }
                else
                {
                    // Each power-of-two pattern is the previous one combined with itself. For
                    // example, 4 atoms = 2 atoms combined with 2 atoms. It is cached so later
                    // counts reuse it.
                    cacheElem = this.GetAndAverageCombo(cacheElem, cacheElem);
                    elementLists[n] = cacheElem;
                }
                
                if ((elemCount & n) != 0)
                {
                    retVal = this.GetAndAverageCombo(retVal, cacheElem);
                }
            }

            // The finished pattern is stored under its exact count, so a repeat request for the
            // same count returns at the top.
            elementLists[elemCount] = retVal;

            return retVal;
        }

        /// <summary>
        /// Amalgamate any entries that are closer than the mass grouping threshold.
        /// </summary>
        /// <param name="massesIn">a list of (mass,frequency) masses for the element.</param>
        /// <returns>an updated list of masses.</returns>
        private IEnumerable<MassInfo> AverageCloseMasses(IEnumerable<MassInfo> massesIn)
        {
            // ensure that masses for the same peak are grouped together (ambigous case because of double arithmetic)
            double groupMass = -10.0;
            double groupFrequency = 0;

            foreach (MassInfo val in massesIn)
            {
                double massDiff = val.Mass - groupMass;
                // Entries closer than this threshold count as one peak. This only works because
                // the input arrives sorted by increasing mass, as MergeSort produces, so each
                // entry is compared with the running group just before it. A close entry folds
                // into the group as a frequency-weighted mean mass. For example, 1000.0 at 0.6 and
                // 1000.2 at 0.2 give 1000.05 at 0.8.
                if (massDiff < 0.503638233)
                {
                    // Equal masses need no averaging, so only the frequencies are summed. This
                    // also avoids recomputing a weighted mean that would come out unchanged.
                    if (massDiff == 0)
                    {
                        // here the peaks are exactly the same so just add their abundances
                        groupFrequency += val.Frequency;
                        continue;
                    }

                    double totalFrequency = val.Frequency + groupFrequency;
                    groupMass = ((val.Mass * val.Frequency) + (groupMass * groupFrequency)) / totalFrequency;
                    groupFrequency = totalFrequency;
                }
                else
                {
                    // A group is emitted only when a new group starts. Groups whose total
                    // frequency is at or below MinFrequency are dropped. The first entry always
                    // lands here because of the -10.0 start value, and since groupFrequency is
                    // still 0 nothing is emitted for it.
                    if (groupFrequency > this.MinFrequency)
                    {
                        yield return new MassInfo(groupMass, groupFrequency);
                    }
                    
                    groupMass = val.Mass;
                    groupFrequency = val.Frequency;
                }
            }

            // The last group has no following entry to close it, so it is flushed here under the
            // same MinFrequency cutoff.
            if (groupFrequency > this.MinFrequency)
            {
                yield return new MassInfo(groupMass, groupFrequency);
            }
        }

        /// <summary>
        /// Apply a permutation of masses to an existing mass and return a list of resulting masses.
        /// </summary>
        /// <param name="list">the list of specified masses to accumulate into the existing mass.</param>
        /// <param name="val">the mass to which the list of masses is to be accumulated.</param>
        /// <returns>the list of calculated mass permutations.</returns>
        private IEnumerable<MassInfo> Combine(IEnumerable<MassInfo> list, MassInfo val)
        {
            foreach (MassInfo innerValue in list)
            {
                yield return new MassInfo(val.Mass + innerValue.Mass, val.Frequency * innerValue.Frequency);
            }
        }

        /// <summary>
        /// Merge two lists into one, sorted on increasing mass.
        /// </summary>
        /// <param name="l1">list to merge from.</param>
        /// <param name="l2">list to merge from.</param>
        /// <returns>a combined list of masses.</returns>
        private static IEnumerable<MassInfo> MergeSort(IEnumerable<MassInfo> l1, IEnumerable<MassInfo> l2)
        {
            using (var e1 = l1.GetEnumerator())
            using (var e2 = l2.GetEnumerator())
            {
                MassInfo el1 = null, el2 = null;
                if (e1.MoveNext())
                {
                    el1 = e1.Current;
                }

                if (e2.MoveNext())
                {
                    el2 = e2.Current;
                }

                while (el1 != null || el2 != null)
                {
                    if (el1 != null)
                    {
                        if (el2 != null)
                        {
                            // On equal masses the entry from l1 comes first, so entries keep their
                            // order across merges.
                            if (el1.Mass <= el2.Mass)
                            {
                                yield return el1;
                                el1 = e1.MoveNext() ? e1.Current : null;
                            }
                            else
                            {
                                yield return el2;
                                el2 = e2.MoveNext() ? e2.Current : null;
                            }
                        }
                        else
                        {
                            yield return el1;
                            while (e1.MoveNext())
                            {
                                yield return e1.Current;
                            }

                            yield break;
                        }
                    }
                    else
                    {
                        yield return el2;
                        while (e2.MoveNext())
                        {
                            yield return e2.Current;
                        }

                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// Calculate the combined isotope pattern of two patterns (can be atoms or subsets of a compound)
        /// </summary>
        /// <param name="isos1">pattern 1 to combine.</param>
        /// <param name="isos2">pattern 2 to combine.</param>
        /// <returns>the sum of the 2 isotope patterns.</returns>
        private IEnumerable<MassInfo> GetCombo(List<MassInfo> isos1, List<MassInfo> isos2)
        {
            var retVal = new List<MassInfo>(isos1.Count * isos2.Count);

            // An empty side yields the other pattern as is, rather than an empty product.
            // CalcSingleElementIsotopes depends on this.
            if (isos1.Count == 0)
            {
                retVal.AddRange(isos2);
                return retVal;
            }

            if (isos2.Count == 0)
            {
                retVal.AddRange(isos1);
                return retVal;
            }

            IEnumerable<MassInfo> mergedList = null;

            IEnumerable<MassInfo> tmpCombo;
            // Each isotope of isos1 shifts the whole of isos2 by its mass and scales it by its
            // frequency. Each such run is sorted when isos2 is sorted, and merging the runs keeps
            // the whole sequence in mass order, which AverageCloseMasses relies on.
            foreach (var val in isos1)
            {
                tmpCombo = this.Combine(isos2, val);
                if (mergedList == null)
                {
                    mergedList = tmpCombo;
                }
                else
                {
                    // The merges are chained lazily, so nothing is computed until the caller
                    // enumerates the result in GetAndAverageCombo.
                    mergedList = MergeSort(mergedList, tmpCombo);
                }
            }

            if (mergedList == null)
            {
                mergedList = new List<MassInfo>();
            }

            return mergedList;
        }

        /// <summary>
        /// Calculate the combined isotope pattern of two patterns (can be atoms or subsets of a compound)
        /// </summary>
        /// <param name="isos1">pattern 1 to combine.</param>
        /// <param name="isos2">pattern 2 to combine.</param>
        /// <returns>the sum of the 2 isotope patterns.</returns>
        private List<MassInfo> GetAndAverageCombo(List<MassInfo> isos1, List<MassInfo> isos2)
        {
            // The capacity is the upper bound of one entry per pair of isotopes. Merging close
            // masses usually leaves far fewer.
            var retVal = new List<MassInfo>(isos1.Count * isos2.Count);
            
            retVal.AddRange(this.AverageCloseMasses(this.GetCombo(isos1, isos2)));

            return retVal;
        }

        /// <summary>
        /// Parse a sequence into its constituent elements and instantiate any elements 
        /// which are found in the sequence.
        /// </summary>
        /// <param name="sequence">the peptide sequence to parse.</param>
        /// <param name="elementCounts">instantiated element dictionary for the found elements 
        ///                            - may be empty or may have some elements in it.</param>
        private void SequenceToComposition(IList<char> sequence, out Dictionary<ElementDB.CElement, int> elementCounts)
        {
            elementCounts = new Dictionary<ElementDB.CElement, int>();

            int carbonCount = 0;
            int nitrogenCount = 0;
            int oxygenCount = 0;
            int sulferCount = 0;
            int hydrogenCount = 0;
            int sequenceLength = sequence.Count;

            foreach (var aminoAcid in sequence)
            {
                // Each character is looked up in the amino acid database. The element totals are
                // plain sums over all residues.
                var residue = this._aaDB[aminoAcid];
                carbonCount += residue.carbonCount;
                nitrogenCount += residue.nitrogenCount;
                sulferCount += residue.sulferCount;
                oxygenCount += residue.oxygenCount;
                hydrogenCount += residue.hydrogenCount;
            }

            // Two hydrogens and one oxygen are added on top of the residue sums, but only when the
            // sequence has more than one residue. A single residue keeps the plain residue totals.
            if (sequenceLength > 1)
            {
                hydrogenCount += 2;
                oxygenCount += 1;
            }

            elementCounts[ElementDB.CElement.Carbon] = carbonCount;
            elementCounts[ElementDB.CElement.Nitrogen] = nitrogenCount;
            elementCounts[ElementDB.CElement.Sulfur] = sulferCount;
            elementCounts[ElementDB.CElement.Oxygen] = oxygenCount;
            elementCounts[ElementDB.CElement.Hydrogen] = hydrogenCount;
        }

        /// <summary>
        /// Gets the isotope pattern from a mass
        /// </summary>
        /// <param name="mhPlus">The MH+ of the peptide.</param>
        /// <returns>A new isotope pattern defining the peptide's isotopes.</returns>
        public IIsotopePattern GetIsotopePatternByMass(double mhPlus)
        {
            // Mass lookups need the averaged elemental model, so an uninitialized model returns
            // null here.
            if (this._initializedWithMassDistribution)
            {
                return new IsotopePattern(this.CreateIsotopeModel(mhPlus));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the isotope pattern from a compound formula.
        /// </summary>
        /// <param name="compoundFormula">The compound formula of the target compound.</param>
        /// <returns>A new isotope pattern defining the peptide's isotopes.</returns>
        public IIsotopePattern GetIsotopePatternByCompoundFormula(string compoundFormula)
        {
            // An unparsable formula makes CreateIsotopeModel return null, and that null is passed
            // into the IsotopePattern constructor.
            return new IsotopePattern(this.CreateIsotopeModel(compoundFormula));
        }
        
        /// <summary>
        /// Gets the isotope pattern from an amino acid sequence.
        /// </summary>
        /// <param name="peptideSequence">the amino acid sequence of the peptide.</param>
        /// <returns>A new isotope pattern defining the peptide's isotopes.</returns>
        public IIsotopePattern GetIsotopePatternByAminoAcidSequence(IList<char> peptideSequence)
        {
            
            Dictionary<ElementDB.CElement, int> elementCounts;
            this.SequenceToComposition(peptideSequence, out elementCounts);
            return new IsotopePattern(this.CreateIsotopeModel(elementCounts));
        }

        /// <summary>
        /// A struct containing an element's composition.
        /// </summary>
        public struct ElementComposition
        {
            /// <summary>
            /// Element type.
            /// </summary>
            public ElementDB.CElement Element;

            /// <summary>
            /// Amortized mass per element (e.g. 112.050 / 6 for an amino acid).
            /// </summary>
            public double AveAmrtMassPer;

            /// <summary>
            /// Fixed count of element (e.g. N, O in a peptide).
            /// </summary>
            public int FixedCount;
        }
    }
}
