using Talrelor.Processing.Math.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Talrelor.Utilities;
using Talrelor.IADBs;
using System.IO;
using System.Xml;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Forms;

namespace Talrelor.Processing.Math.Isotope3D
{
    using Math = System.Math;

    internal class PrecursorProductBinCalculator
    {
        private StatusReporterAdapter _reporter;
        private PrecursorProductBinCalculatorParameters _params;
        private RDIFParameters _rdifParams;
        private IPeakWidthMapper _peakWidthMapper;
        private MobilityPeakWidthMapper _mobPWMapper;
        /// <summary>
        /// High limit for bin windows = \mu * this.ResolutionScale
        /// Low limit for bin windows = \mu / this.ResolutionScale
        /// where \mu is precursor MH+ value.
        /// </summary>
        private const double ResolutionScale = 2.0;

        /// <summary>
        /// Stores the local enumerator settings for parallel processing
        /// </summary>
        private ParallelOptions _parallelOptions;

        /// <summary>
        /// The estimated drift offset between the precursor and product.
        /// This value is estimated from Uniprot Human peptides
        /// </summary>
        private double _driftOffset = -1.6;

        private double _driftOffsetMassIntercept = -1.558;
        private double _driftOffsetMassSlope = -0.00011;

        public double DriftLowHighOffset { get { return _driftOffset; } }
        public double DriftOffsetMassIntercept { get { return _driftOffsetMassIntercept; } }
        public double DriftOffsetMassSlope { get { return _driftOffsetMassSlope; } }

        /// <summary>
        /// Gets the bin window fraction chromatographic FWHM
        /// </summary>
        public double BinFractionChrFWHM { get { return _params.binFractionChrFWHM; } }
        /// <summary>
        /// Gets the bin window fraction drift FWHM
        /// </summary>
        public double BinFractionDrFWHM { get { return _params.binFractionDrFWHM; } }

        /// <summary>
        /// Instantiates a new instance of PrecursorProductBinCalculator.
        /// </summary>
        /// <param name="reporter">IStatusReporter used to report status changes</param>
        /// <param name="peakWidthMapper">IPeakWidthMapper used to map peak widths</param>
        /// <param name="parameters">Bin Calculator parameters</param>
        public PrecursorProductBinCalculator(IStatusReporter reporter, IPeakWidthMapper peakWidthMapper, PrecursorProductBinCalculatorParameters parameters)
        {
            _reporter = new StatusReporterAdapter(reporter);
            _params = parameters;
            _peakWidthMapper = peakWidthMapper;

            if (_params.hasMobility)
            {
                _mobPWMapper
                = new MobilityPeakWidthMapper(_params.mobilityFWHMStart, _params.mobilityFWHMEnd,
                    _params.mobilityChannels);
            }
            _parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = (_params.maxCPUs > 0 ? _params.maxCPUs : Environment.ProcessorCount)
            };
            //This causes the application to use all of the CPUs on the machine
        }

        /// <summary>
        /// Calculates the low and high fractions of the normalized mass, based on the
        /// FWHM of a peak at peakSize intensity
        /// </summary>
        /// <returns>Low and High tuple of normalized mass values (i.e. divide by the peak mass)</returns>
        private Tuple<double, double> FracMass()
        {
            // Peak StepSize 1.0
            double loMassFraction = 1.0 - (_peakWidthMapper.GetFWHM(1.0) / 1.0);
            double hiMassFraction = 1.0 + (_peakWidthMapper.GetFWHM(1.0) / 1.0);

            return new Tuple<double, double>(loMassFraction, hiMassFraction);
        }

        /// <summary>
        /// Converts a precursor drift to a corresponding product drift
        /// </summary>
        /// <param name="precursorDrift">Time in drift bins for the precursor</param>
        /// <param name="m_z">Precursor mass over charge</param>
        /// <returns></returns>
        private double PrecursorDriftToProductDrift(double precursorDrift, double m_z)
        {
            // The regression form adds a mass-dependent term to a fixed intercept. Example:
            // intercept -1.558, slope -0.00011 and m/z 1000 give an offset of -1.668 bins.
            if (_params.correctDriftMassOffset)
            {
                return precursorDrift + _driftOffsetMassIntercept + _driftOffsetMassSlope * m_z;
            }
            else
            {
                return precursorDrift + _driftOffset;
            }
        }

        /// <summary>
        /// Exact inverse of the m/z overload of PrecursorDriftToProductDrift, for the same m/z.
        /// </summary>
        private double ProductDriftToPrecursorDrift(double productDrift, double m_z)
        {
            if (_params.correctDriftMassOffset)
            {
                return productDrift - _driftOffsetMassIntercept - _driftOffsetMassSlope * m_z;
            }
            else
            {
                return productDrift - _driftOffset;
            }
        }

        /// <summary>
        /// Converts a precursor drift to a corresponding product drift
        /// </summary>
        /// <param name="precursorDrift">Time in drift bins for the precursor</param>
        /// <param name="mhPlus">Precursor mass</param>
        /// <param name="charge">Precursor charge</param>
        /// <returns></returns>
        private double PrecursorDriftToProductDrift(double precursorDrift, double mhPlus, int charge)
        {
            // The slope was fit against m/z, so MH+ is converted to monoisotopic m/z for this
            // charge before it is applied.
            if (_params.correctDriftMassOffset)
            {
                return precursorDrift + _driftOffsetMassIntercept + _driftOffsetMassSlope * MHPlusToMz(mhPlus, charge, 0);
            }
            else
            {
                return precursorDrift + _driftOffset;
            }
        }

        /// <summary>
        /// Bounds FWHM of isotope cluster intensity profile in chromatographic direction
        /// with [peakWidth, 5 * peakWidth]
        /// </summary>
        /// <param name="ionChromFWHM">FWHM of isotope cluster intensity profile</param>
        /// <returns>Bounded value</returns>
        public float FwhmBounded(float ionChromFWHM)
        {
            float minFwhm = _params.chroFWHMInMin;
            float fwhm = ionChromFWHM;

            // Clamps the FWHM to the range from the configured minimum up to five times that
            // minimum. Example: a minimum of 0.1 clamps 0.02 to 0.1 and 0.9 to 0.5.
            if (fwhm < minFwhm)
            {
                fwhm = minFwhm;
            }
            else if (fwhm > 5 * minFwhm)
            {
                fwhm = 5 * minFwhm;
            }
            return fwhm;
        }

        /// <summary>
        /// Determines the width of the precursor-product matching window in
        /// chromatographic time units
        /// given an observed intensity profile FWHM in chromatographic direction.
        /// </summary>
        /// <param name="ionChromFWHM">Observed FWHM of intensity profile in chromatographic time units.</param>
        /// <returns>Width of scanning window in chromatographic time units</returns>
        public float BinWindow(float ionChromFWHM)
        {
            // The window is a configured fraction of the clamped FWHM, used as a half-width on
            // either side of the retention time.
            float boundedFwhm = FwhmBounded(ionChromFWHM);
            float binWindow = boundedFwhm * _params.binFractionChrFWHM;

            return binWindow;
        }

        /// <summary>
        /// Determines window size for ion mobility matching
        /// given an observed intensity profile FWHM in drift direction.
        /// </summary>
        /// <param name="mobility">Drift position of the ion</param>
        /// <param name="amrtMobilityFWHM">FWHM of intensity profile in drift direction</param>
        /// <returns>Scanning window size in drift bins</returns>
        private double DeltaMobility(double mobility, double amrtMobilityFWHM)
        {
            //mobility array is available:
            if (_mobPWMapper != null)
            {
                double mobilityBin = DriftFwhmBounded(mobility, amrtMobilityFWHM);
                double mobWin = mobilityBin * _params.binFractionDrFWHM;
                //enforce a minimum mobility window size
                if (_params.minDeltaMobility > 0 && mobWin < _params.minDeltaMobility)
                {
                    mobWin = _params.minDeltaMobility;
                }
                return mobWin;
            }

            // Without a mobility width mapper, the window is the full channel count, so any drift
            // matches.
            return _params.mobilityChannels;
        }

        /// <summary>
        /// Determines window size of mu (MH+) for precursor-product matching
        /// </summary>
        /// <param name="mhPlus">Monoisotopic value (MH+) of peptide</param>
        /// <returns>Scanning window width in same units as mhPlus</returns>
        public double muWindow(double mhPlus)
        {
            //ion mass array is available:
            return _peakWidthMapper.GetFWHM(mhPlus) / 2.0;
        }

        /// <summary>
        /// Collapses the charge cluster bins into precursor bins, the new bins being the union of all the charge cluster bins.
        /// </summary>
        /// <param name="accProducts">AmrtChargeClusterProducts wrapping Charge cluster bins.</param>
        /// <returns>List of PrecursorProducts the collapsed Charge Cluster Bins</returns>
        public List<PrecursorProducts> CollapseCCBins(List<AmrtChargeClusterProducts> accProducts)
        {
            _reporter.ReportDescription("Collapse Bins");

            List<PrecursorProducts> collapsedBins = new List<PrecursorProducts>(accProducts.Count);

            //Create Comparers to help sort the products and twins
            ListHelper.Comparison2Comparer<AMRT> massComparer = new ListHelper.Comparison2Comparer<AMRT>((x, y) => { return Math.Sign(x.MHPlus - y.MHPlus); });

            ListHelper.Comparison2Comparer<EEAMRT> productMassComparer = new ListHelper.Comparison2Comparer<EEAMRT>((x, y) => { return Math.Sign(x.Product.MHPlus - y.Product.MHPlus); });

            AMRT[] emptyArray = new AMRT[] { };

            foreach (AmrtChargeClusterProducts amrtTable in accProducts)
            {
                PrecursorProducts pProducts = new PrecursorProducts { Precursor = amrtTable.Precursor, Products = emptyArray };
                collapsedBins.Add(pProducts);

                // Duplicate product IDs across charge clusters are merged, keeping the first one
                // seen.
                List<EEAMRT> uniqueProducts = amrtTable.CCProducts.SelectMany(cc => cc.Products, (cc, prod) => prod).Unique(x => x.Product.amrtID).ToList();
                uniqueProducts.Sort(productMassComparer);

                if (uniqueProducts.Count > 0)
                {
                    pProducts.Products = uniqueProducts.Select(p => p.Product).ToArray();
                    Array.Sort(pProducts.Products, massComparer);
                }
            }

            List<PrecursorProducts> sortedTable = collapsedBins.ToList();
            // Sorted by precursor retention time, with MH+ breaking ties, which is the same order
            // CreateChargeClusterProductTable produces.
            sortedTable.Sort((x, y) =>
            {
                float RTdiff = x.Precursor.retTime - y.Precursor.retTime;
                if (RTdiff != 0)
                {
                    return Math.Sign(RTdiff);
                }

                double MHDiff = x.Precursor.MHPlus - y.Precursor.MHPlus;
                return Math.Sign(MHDiff);
            });

            return sortedTable;
        }

        /// <summary>
        /// Comparer that sorts by Retention Time
        /// </summary>
        private class RTComparer : IComparer<AMRT>
        {
            public int Compare(AMRT x, AMRT y)
            {
                return Math.Sign(x.retTime - y.retTime);
            }
        }

        /// <summary>
        /// Compares by Actual Precursor or Product Ion Mass
        /// </summary>
        private class AMRTMassComparer : IComparer<AMRT>
        {
            public int Compare(AMRT x, AMRT y)
            {
                return Math.Sign(x.MHPlus - y.MHPlus);
            }
        }

        private class MassComparer : IComparer<MassPeak>
        {

            public int Compare(MassPeak x, MassPeak y)
            {
                return Math.Sign(x.Mass - y.Mass);
            }
        }

        internal class MatchedAMRT
        {
            public AMRT amrt;
            private int _maxZ;

            public MatchedAMRT(AMRT amrtIn)
            {
                amrt = amrtIn;
            }

            public int MaxZ
            {
                get
                {
                    // Computed on first access and cached. A maximum charge of 0 or less is
                    // recomputed each time.
                    if (_maxZ <= 0)
                    {
                        _maxZ = amrt.chargeClusters.Max(cc => cc.charge);
                    }

                    return _maxZ;
                }
            }
        }

        private class MobilityComparer : IComparer<MatchedAMRT>
        {
            public int Compare(MatchedAMRT x, MatchedAMRT y)
            {
                return Math.Sign(x.amrt.mobilityMostIntenseIon - y.amrt.mobilityMostIntenseIon);
            }
        }

        /// <summary>
        /// Collapses the charge cluster bins into precursor bins, the new bins being the union of all the charge cluster bins.
        /// </summary>
        /// <param name="precursors">AMRT's that are used as precursors</param>
        /// <param name="products">AMRT's that are used as products</param>
        /// <returns>List of PrecursorProducts the collapsed Charge Cluster Bins</returns>
        public List<PrecursorProducts> CreatePrecursorProductTable(List<AMRT> precursors, List<AMRT> products)
        {
            _reporter.ReportDescription("Create Bins");

            List<PrecursorProducts> precProductPairs = new List<PrecursorProducts>(precursors.Count);

            AMRT[] emptyArray = new AMRT[] { };

            if (precursors.Count == 0 || products.Count == 0)
            {
                foreach (AMRT precursor in precursors)
                {
                    precProductPairs.Add(new PrecursorProducts
                    {
                        Precursor = precursor,
                        Products = emptyArray
                    });
                }
                return precProductPairs;
            }

            List<AmrtChargeClusterProducts> productsAccp = CreateChargeClusterProductTable(precursors, products);
            precProductPairs = CollapseCCBins(productsAccp);

            return precProductPairs;
        }

        /// <summary>
        /// Reads RDIF parameters from file or resources
        /// </summary>
        /// <returns>RDIFParameters</returns>
        private RDIFParameters ReadRDIFParameters()
        {
            string xml;
            // Uses the external file only when a path is given and the file exists. Otherwise it
            // loads the embedded default from the assembly.
            if (!String.IsNullOrEmpty(_params.rdifParameterFile) && File.Exists(_params.rdifParameterFile))
            {
                _reporter.LogOutputMessage(
                    string.Format("Reading RDIF parameter file from \"{0}\"", _params.rdifParameterFile));
                xml = File.ReadAllText(_params.rdifParameterFile);
            }
            else
            {
                _reporter.LogOutputMessage("Using Default RDIF parameter file");
                String resourceRDIF = "Talrelor.Processing.Math.Isotope3D.Resources.RDIFParameters.xml";

                // load xml filter parameters from resource
                Assembly _thisExe;
                _thisExe = System.Reflection.Assembly.GetExecutingAssembly(); //gets the containing executable 

                using (Stream rdifXmlResource = _thisExe.GetManifestResourceStream(resourceRDIF))
                {
                    using (StreamReader srReader = new StreamReader(rdifXmlResource))
                    {
                        xml = srReader.ReadToEnd();
                    }
                }
            }

            _reporter.LogOutputMessage(xml);

            try
            {
                XmlReader rdr = XmlReader.Create(new StringReader(xml));

                RDIFParameters rdifParams = RDIFParameters.FromXML(rdr);

                // The RDIF parameters are scaled by the inverse of the relative peak width at unit
                // mass.
                double invPeakWidth = 1.0 / _peakWidthMapper.GetFWHM(1.0);
                rdifParams.Initialize(invPeakWidth);
                return rdifParams;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// Collapses the charge cluster bins into precursor bins, the new bins being the union of all the charge cluster bins.
        /// </summary>
        /// <param name="precursors">AMRT's that are used as precursors</param>
        /// <param name="products">AMRT's that are used as products</param>
        /// <returns>List of PrecursorProducts the collapsed Charge Cluster Bins</returns>
        public List<AmrtChargeClusterProducts> CreateChargeClusterProductTable(List<AMRT> precursors, List<AMRT> products)
        {
            // This must run before the early return and before any RDIF step. A missing or bad
            // parameter source throws here, before any later use of _rdifParams.
            _rdifParams = ReadRDIFParameters();

            _reporter.SetupProgressIteration(1.0f, precursors.Count);
            _reporter.ReportDescription("Create Bins");
            EEAMRT[] emptyArray = new EEAMRT[] { };

            List<AmrtChargeClusterProducts> accpTable = new List<AmrtChargeClusterProducts>(precursors.Count);

            // With no precursors or no products, every charge cluster gets an empty product array.
            // Drift estimation, anchors and filters are all skipped.
            if (precursors.Count == 0 || products.Count == 0)
            {
                foreach (AMRT precursor in precursors)
                {
                    AmrtChargeClusterProducts amrtTable = new AmrtChargeClusterProducts
                    {
                        Precursor = precursor,
                        CCProducts = new List<ChargeClusterProducts>(precursor.chargeClusters.Count)
                    };

                    foreach (ChargeCluster cc in precursor.chargeClusters)
                    {
                        amrtTable.CCProducts.Add(new ChargeClusterProducts
                        {
                            PrecursorCC = cc,
                            Products = emptyArray
                        });
                    }

                    accpTable.Add(amrtTable);
                }

                // Sort products based on RT, if RT's are equal use MH+
                accpTable.Sort((x, y) =>
                {
                    float RTdiff = x.Precursor.retTime - y.Precursor.retTime;
                    if (RTdiff != 0)
                    {
                        return Math.Sign(RTdiff);
                    }

                    double MHdiff = x.Precursor.MHPlus - y.Precursor.MHPlus;
                    return Math.Sign(MHdiff);
                });

                _reporter.ReportProgress(100);

                return accpTable;
            }

            //Comparer to use to sort EEAMRT by MHPlus
            ListHelper.Comparison2Comparer<EEAMRT> productMassComparer = new ListHelper.Comparison2Comparer<EEAMRT>((x, y) => { return Math.Sign(x.Product.MHPlus - y.Product.MHPlus); });

            //Find the bin sizes
            CalculateBinParameters(precursors, products);

            // Comparers to help sort Products
            RTComparer retTimeComparer = new RTComparer();
            ListHelper.Comparison2Comparer<AMRT> massComparer = new ListHelper.Comparison2Comparer<AMRT>((x, y) => { return Math.Sign(x.MHPlus - y.MHPlus); });

            List<AMRT> prodByRT = new List<AMRT>(products.Count);

            // Only match with the good molecules (i.e. not decoys)
            var targetProducts = products.Where(p => p.amrtID >= 0 && p.isGood);
            prodByRT.AddRange(targetProducts);
            prodByRT.Sort(retTimeComparer);

            Dictionary<int, List<EEAMRT>> twinsByProductId = new Dictionary<int, List<EEAMRT>>();

            Tuple<double, double> fracMass = FracMass();

            foreach (AMRT precursor in precursors)
            {
                _reporter.IncrementProgress();

                // Don't bin recalibration molecules (they would never match anyway)
                if (precursor.amrtID < 0)
                {
                    continue;
                }

                //Wrap ccBin and query results in a wrapper that remembers what precursor
                //and product match
                IEnumerable<ChargeClusterProducts> innerProdEnum = precursor.chargeClusters.Select(cc => new ChargeClusterProducts { PrecursorCC = cc, Products = emptyArray });

                AmrtChargeClusterProducts curAmrtTable = new AmrtChargeClusterProducts
                {
                    Precursor = precursor,
                    CCProducts = new List<ChargeClusterProducts>(precursor.chargeClusters.Count)
                };

                curAmrtTable.CCProducts.AddRange(innerProdEnum);
                accpTable.Add(curAmrtTable);

                // Precursors below the count threshold keep their empty bins in the table but are
                // never matched.
                if (precursor.counts < _params.binningThreshold)
                {
                    continue;
                }

                float ionChromFwhm = (float)precursor.chargeClusters.Select(cluster => cluster.fwhm).Max();

                float curBinWindow = BinWindow(ionChromFwhm);
                float lowRetTime = precursor.retTime - curBinWindow;
                float hiRetTime = precursor.retTime + curBinWindow;

                // Products must be weaker than 1.5 times the precursor. When a ratio is set they
                // must also be at least the precursor's counts divided by it. Example: counts 1000
                // and ratio 100 give the range 10..1500.
                float maxIntensity = precursor.counts * 1.5f;
                float minIntensity = 0;
                if (_params.maxPrecProductRatio > 0)
                {
                    minIntensity = precursor.counts / _params.maxPrecProductRatio;
                }

                //used to limit the charge / precursor combinations to determine where product searching will start
                //If we are targeting charge, we don't need to search for high mass products for high charge states
                //since they don't exist.
                int maxZPrecursor = precursor.chargeClusters.Max(cc => cc.charge);
                // Fragments below the precursor-mass window must carry a lower charge than the
                // precursor's highest. Fragments near the precursor mass must carry exactly that
                // charge. A 1+ precursor allows 1+.
                int maxZProd = maxZPrecursor > 1 ? maxZPrecursor - 1 : maxZPrecursor;
                double maxMass = precursor.MHPlus * fracMass.Item2;
                double minMassYMax = precursor.MHPlus * fracMass.Item1;

                int curIndex = ListHelper.LowerBound(prodByRT, lowRetTime, x => x.retTime);
                Func<AMRT, bool> selectAmrt;
                if (_params.binByCharge)
                {
                    selectAmrt = heAMRT =>
                    {
                        int hePrecZ = heAMRT.chargeClusters.Max(cc => cc.charge);
                        // The upper edge of the mass window is an exclusive cap, so no product
                        // heavier than about the precursor passes.
                        return heAMRT.counts >= minIntensity && heAMRT.counts < maxIntensity && heAMRT.MHPlus < maxMass &&
                               (((heAMRT.MHPlus < minMassYMax) && (hePrecZ <= maxZProd))
                                || ((heAMRT.MHPlus >= minMassYMax) && (hePrecZ == maxZPrecursor)));
                    };
                }
                else
                {
                    selectAmrt = heAMRT => heAMRT.counts >= minIntensity && heAMRT.counts < maxIntensity && heAMRT.MHPlus < maxMass;
                }

                // We perform mobility array filtering if the feature has mobility

                if (_params.hasMobility)
                {
                    IEnumerable<AMRT> otherProdByRT = prodByRT.StartFromIndex(curIndex);
                    IEnumerable<AMRT> tmpHeProducts =
                        otherProdByRT.TakeWhile(p => p.retTime <= hiRetTime).Where(heAMRT => selectAmrt(heAMRT));

                    // these are now ordered by drift, then MH+
                    List<MatchedAMRT> driftOrderedHeProducts = tmpHeProducts.OrderBy(heAMRT => heAMRT.mobilityMostIntenseIon).Select(heAMRT => new MatchedAMRT(heAMRT)).ToList();

                    foreach (ChargeClusterProducts tmpBin in curAmrtTable.CCProducts)
                    {
                        List<EEAMRT> curProducts = new List<EEAMRT>();

                        // The per-cluster limit uses the charge cluster's own counts, so a weak
                        // cluster accepts only weaker products.
                        float ccIntenCutoff = (float)tmpBin.PrecursorCC.counts * 1.5f;
                        double ccDrift = tmpBin.PrecursorCC.Mobility;

                        //delta drift is the same for all cc values
                        double deltaDrift = DeltaMobility(ccDrift, tmpBin.PrecursorCC.MobilityFWHM);
                        //Charge to product search to
                        int maxZHeToCC = tmpBin.PrecursorCC.charge > 1 ? tmpBin.PrecursorCC.charge - 1 : tmpBin.PrecursorCC.charge;

                        Func<MatchedAMRT, bool> selectHeAmrts;
                        //this creates a different filter based on if bin by charge is enabled
                        if (_params.binByCharge)
                        {
                            selectHeAmrts = matched =>
                            {
                                AMRT heAMRT = matched.amrt;
                                //Charge of the high energy AMRT
                                int heZ = heAMRT.chargeClusters.Max(cc => cc.charge);
                                return heAMRT.counts < ccIntenCutoff
                                   && (((heAMRT.MHPlus < minMassYMax) && (heZ <= maxZHeToCC))
                                      || ((heAMRT.MHPlus >= minMassYMax) && (heZ == maxZPrecursor)));
                            };
                        }
                        else
                        {
                            selectHeAmrts = match => { return match.amrt.counts < ccIntenCutoff; };
                        }

                        double productDrift = PrecursorDriftToProductDrift(ccDrift, tmpBin.PrecursorCC.MHPlus, tmpBin.PrecursorCC.charge);

                        float lowMobility = (float)(productDrift - deltaDrift);
                        float highMobility = (float)(productDrift + deltaDrift);

                        // Finds the first product at or above the low drift edge. TakeWhile then
                        // stops at the high edge, so the window is inclusive at both ends.
                        int xMobIndex = ListHelper.LowerBound(driftOrderedHeProducts, lowMobility, match => match.amrt.mobilityMostIntenseIon);

                        IEnumerable<MatchedAMRT> rangeHeAmrts = driftOrderedHeProducts.StartFromIndex(xMobIndex);
                        IEnumerable<MatchedAMRT> mobTmpHeProducts = rangeHeAmrts.TakeWhile(cur => cur.amrt.mobilityMostIntenseIon <= highMobility);

                        var fpHeProducts = mobTmpHeProducts.Where(match => selectHeAmrts(match));

                        // these are now ordered by MH+
                        List<MatchedAMRT> massOrderedHeProducts = fpHeProducts.OrderBy(match => match.amrt.MHPlus).ToList();

                        foreach (MatchedAMRT match in massOrderedHeProducts)
                        {
                            EEAMRT curMatch = new EEAMRT
                            {
                                Parent = tmpBin,
                                Product = match.amrt
                            };

                            List<EEAMRT> twins;
                            // Check the hash to see if we already have this product
                            if (!twinsByProductId.TryGetValue(match.amrt.amrtID, out twins))
                            {
                                twins = new List<EEAMRT>();
                                twinsByProductId.Add(match.amrt.amrtID, twins);
                            }
                            curMatch.Twins = twins;

                            curProducts.Add(curMatch);
                            twins.Add(curMatch);
                        }

                        // Bins with no match keep the shared empty array, never null.
                        if (curProducts.Count > 0)
                        {
                            tmpBin.Products = curProducts.ToArray();
                        }
                    }
                }
                else
                {
                    // do the standard product selection, bin by only RT
                    IEnumerable<AMRT> tmpHeProducts =
                         prodByRT.StartFromIndex(curIndex).TakeWhile(p => p.retTime <= hiRetTime).Where(heAMRT => selectAmrt(heAMRT));

                    // Without mobility, every match goes into the first charge cluster. Each match
                    // is registered in the shared twin lists, as in the mobility path.
                    List<EEAMRT> curProducts = tmpHeProducts.Select(heAMRT => new EEAMRT { Product = heAMRT, Parent = curAmrtTable.CCProducts[0] }).ToList();
                    foreach (EEAMRT curMatch in curProducts)
                    {
                        List<EEAMRT> twins;
                        if (!twinsByProductId.TryGetValue(curMatch.Product.amrtID, out twins))
                        {
                            twins = new List<EEAMRT>();
                            twinsByProductId.Add(curMatch.Product.amrtID, twins);
                        }
                        curMatch.Twins = twins;
                        twins.Add(curMatch);
                    }
                    curAmrtTable.CCProducts[0].Products = curProducts.ToArray();
                }
            }

            //Set IsBinned
            foreach (AmrtChargeClusterProducts tmpTable in accpTable)
            {
                foreach (ChargeClusterProducts tmpBin in tmpTable.CCProducts)
                {
                    if (tmpBin.Products != null && tmpBin.Products.Any())
                    {
                        tmpTable.Precursor.isBinned = true;
                        foreach (EEAMRT eeamrt in tmpBin.Products)
                        {
                            eeamrt.Product.isBinned = true;
                        }
                    }
                }
            }

            // Sort precProducts by precursor retTime, ie same order as accpTable first element
            accpTable.Sort((x, y) =>
            {
                float RTdiff = x.Precursor.retTime - y.Precursor.retTime;
                if (RTdiff != 0)
                {
                    return Math.Sign(RTdiff);
                }

                double MHdiff = x.Precursor.MHPlus - y.Precursor.MHPlus;
                return Math.Sign(MHdiff);
            });

            // Residuals must run before complements and before the per-bin sort. ApplyRDIF and the
            // filters read the BMax, YMax and complement marks set there.
            CalculateResiduals(accpTable);
            CalculateComplements(accpTable);

            foreach (AmrtChargeClusterProducts tmpTable in accpTable)
            {
                foreach (ChargeClusterProducts tmpBin in tmpTable.CCProducts)
                {
                    // Twin and anchor lookups use binary search over MH+, so the product arrays
                    // must be sorted first.
                    Array.Sort(tmpBin.Products, productMassComparer);
                }
            }

            if (_params.rdifFilterEnable)
            {
                //filtering the products with the RDIF Decoy Filter
                ApplyRDIF(accpTable);

                // Kept delta masses can reinclude products that RDIF excluded, so this must run
                // after ApplyRDIF.
                if (_rdifParams.KeepDeltaMasses.Count > 0)
                {
                    KeepDeltaMasses(accpTable);
                }
            }
            else
            {
                ExcludeProducts(accpTable);
            }

            _reporter.ReportProgress(100);

            return accpTable;
        }


        /// <summary>
        /// Go through the table, checking for mass diffs that must be kept
        /// </summary>
        /// <param name="chargeClusterProductTable">Bin Table</param>
        private void KeepDeltaMasses(List<AmrtChargeClusterProducts> chargeClusterProductTable)
        {
            _reporter.SetupProgressIteration(1.0f, chargeClusterProductTable.Count);
            _reporter.ReportDescription("Keep Delta Masses");

            //Return True if the Products have one or none of this parent
            Predicate<EEAMRT> hasNoOtherParent =
                (prod) =>
                    (prod.BMax != EEAMRT.BinMatch.OtherParent) &&
                    (prod.YMax != EEAMRT.BinMatch.OtherParent) &&
                    (prod.IsComplement != EEAMRT.BinMatch.OtherParent);

            foreach (AmrtChargeClusterProducts amrtTable in chargeClusterProductTable)
            {
                _reporter.IncrementProgress();

                // Since we need the union across the charge clusters, we must get out of the nested
                // loops
                var prodList = amrtTable.CCProducts.SelectMany(cc => cc.Products, (cc, prod) => new { cc, prod });

                // Products that another precursor claimed for itself are left out. The list is
                // sorted by mass for GetProductsInRange.
                List<EEAMRT> products = prodList.Where(a => hasNoOtherParent(a.prod)).OrderBy(a => a.prod.Product.MHPlus)
                    .Select(a => a.prod).ToList();

                if (products.Count == 0)
                {
                    continue;
                }

                double maxMHPlus = products[products.Count - 1].Product.MHPlus;

                foreach (EEAMRT eeamrt in products)
                {
                    // A product's tolerance band spans DeltaPPM parts per million. Example: at 10
                    // ppm, a product at 1000 gives 999.99..1000.01.
                    double lowMHPlus = eeamrt.Product.MHPlus * (1d - _rdifParams.DeltaPPM * 0.000001);
                    double highMHPlus = eeamrt.Product.MHPlus * (1d + _rdifParams.DeltaPPM * 0.000001);

                    foreach (RDIFParameters.DeltaMass delta in _rdifParams.KeepDeltaMasses)
                    {
                        double minMH = lowMHPlus + delta.MassRange.minMass;
                        double maxMH = highMHPlus + delta.MassRange.maxMass;

                        // This assumes the delta list is in increasing mass order, so once the low
                        // edge passes the heaviest product, no later delta can match.
                        if (minMH > maxMHPlus)
                        {
                            break;
                        }

                        // use the lowMH range and highMH
                        IEnumerable<EEAMRT> maxMassAnchors = GetProductsInRange(products, minMH, maxMH);

                        bool goodMax = false;

                        foreach (EEAMRT maxMatch in maxMassAnchors)
                        {
                            goodMax = true;

                            if (hasNoOtherParent(maxMatch))
                            {
                                maxMatch.excludeProduct = false;
                            }
                        }

                        // Only products that have a partner at one of the kept deltas are
                        // reincluded, together with those partners.
                        if (goodMax && hasNoOtherParent(eeamrt))
                        {
                            eeamrt.excludeProduct = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine whether to exclude products in the product table due to
        /// ContinuumDiff analysis.
        /// </summary>
        /// <param name="chargeClusterProductTable">The current product table</param>
        private void ExcludeProducts(List<AmrtChargeClusterProducts> chargeClusterProductTable)
        {
            Func<EEAMRT, bool> exclusionFxn = null;

            //We only want to reinclude products that are stronger than the preset number of deltas
            //So only if we are filtering anchors do we use the anchor code, else we just do the
            //bin products are a prescribed mass difference code.
            if (_params.filterStrongAnchors)
            {
                exclusionFxn =
                    product =>
                    {
                        // A product excluded earlier stays excluded. Otherwise it is excluded only
                        // if another precursor claimed it as B-max, Y-max or complement.
                        if (product.excludeProduct)
                        {
                            return true;
                        }

                        // Stongest mass difference retains both because
                        // they are the anchors or E0 and A0
                        return
                            (product.YMax == EEAMRT.BinMatch.OtherParent)
                            || (product.BMax == EEAMRT.BinMatch.OtherParent)
                            || (product.IsComplement == EEAMRT.BinMatch.OtherParent);
                    };
            }

            // With filterStrongAnchors off, no product flag is changed.
            if (exclusionFxn != null)
            {
                foreach (AmrtChargeClusterProducts amrtTable in chargeClusterProductTable)
                {
                    _reporter.IncrementProgress();

                    // The progress counter advances even for skipped precursors, so progress stays
                    // aligned with the table count.
                    if (!amrtTable.Precursor.isGood || amrtTable.Precursor.amrtID < 0)
                    {
                        continue;
                    }

                    var prodList = from ccluster in amrtTable.CCProducts
                                   from prod in ccluster.Products
                                   select prod;

                    foreach (EEAMRT product in prodList)
                    {
                        product.excludeProduct = exclusionFxn(product);
                    }
                }
            }
        }

        private IEnumerable<EEAMRT> GetProductsInRange(List<EEAMRT> products, double minMass, double maxMass)
        {
            // Requires products sorted by MH+. Both ends are inclusive. An empty range yields
            // nothing.
            for (int i = ListHelper.LowerBound(products, minMass, x => x.Product.MHPlus); i < products.Count; i++)
            {
                EEAMRT cur = products[i];
                if (cur.Product.MHPlus > maxMass)
                {
                    break;
                }

                yield return cur;
            }
        }

        /// <summary>
        /// Application of RDIF (Residue Deletion Ion Filter) to filter product ions
        /// </summary>
        /// <param name="productTable">product table to be filtered</param>
        private void ApplyRDIF(List<AmrtChargeClusterProducts> productTable)
        {
            _reporter.SetupProgressIteration(1.0f, productTable.Count);
            _reporter.ReportDescription("Extend Anchors");

            //Extend the anchors
            foreach (AmrtChargeClusterProducts accp in productTable)
            {
                _reporter.IncrementProgress();
                //flatten the products into a single collection (ChargeCluster does not  matter for this operation)
                List<EEAMRT> products = accp.CCProducts.SelectMany(cc => cc.Products, (cc, prod) => new { cc, prod }).Where(
                    a => (a.prod.BMax != EEAMRT.BinMatch.OtherParent) && (a.prod.YMax != EEAMRT.BinMatch.OtherParent) && (a.prod.IsComplement != EEAMRT.BinMatch.OtherParent)).OrderBy(a => a.prod.Product.MHPlus).Select(a => a.prod).ToList();
                if (products.Count == 0)
                {
                    continue;
                }

                List<Anchor> bAnchors = new List<Anchor>();
                List<Anchor> yAnchors = new List<Anchor>();
                List<Anchor> gAnchors = new List<Anchor>();

                foreach (EEAMRT eeAMRT in products)
                {
                    if (eeAMRT.anchor == null)
                    {
                        continue;
                    }

                    switch (eeAMRT.anchor.AType)
                    {
                        case EEAMRT.AnchorType.B:
                            bAnchors.Add(eeAMRT.anchor);
                            break;
                        case EEAMRT.AnchorType.Y:
                            yAnchors.Add(eeAMRT.anchor);
                            break;
                        default:
                            gAnchors.Add(eeAMRT.anchor);
                            break;
                    }
                }

                // When no Y or B anchor was observed, a virtual one at the precursor mass (or at
                // the mass shifted by BChainDelta) seeds the extension.
                if (yAnchors.Count == 0)
                {
                    yAnchors.Add(new Anchor(accp.Precursor.MHPlus, _rdifParams.DeltaPPM, EEAMRT.AnchorType.Y));
                }
                if (bAnchors.Count == 0)
                {
                    bAnchors.Add(new Anchor(accp.Precursor.MHPlus + _rdifParams.BChainDelta.Mass, _rdifParams.DeltaPPM,
                        EEAMRT.AnchorType.B));
                }

                List<Anchor> newAnchors = new List<Anchor>();

                // Step 1 uses single residue deltas, step 2 uses pairs, and so on. Anchors found
                // in each step are fed into the next, larger combination.
                for (int combinations = 1; combinations <= _rdifParams.MaxToCombine; combinations++)
                {
                    List<DeltaMassRange> deltaMasses = _rdifParams.DeltaMassRanges[combinations - 1];

                    ExtendAnchors(accp.Precursor.MHPlus, bAnchors, deltaMasses, products, newAnchors);
                    ExtendAnchors(accp.Precursor.MHPlus, yAnchors, deltaMasses, products, newAnchors);
                    ExtendAnchors(accp.Precursor.MHPlus, gAnchors, deltaMasses, products, newAnchors);

                    foreach (Anchor anchor in newAnchors)
                    {
                        switch (anchor.AType)
                        {
                            case EEAMRT.AnchorType.B:
                                bAnchors.Add(anchor);
                                break;
                            case EEAMRT.AnchorType.Y:
                                yAnchors.Add(anchor);
                                break;
                            default:
                                gAnchors.Add(anchor);
                                break;
                        }
                    }

                    newAnchors.Clear();
                }
            }

            _reporter.SetupProgressIteration(1.0f, productTable.Count);
            _reporter.ReportDescription("Filter Anchors");

            //Filter anchors:
            foreach (AmrtChargeClusterProducts accp in productTable)
            {
                _reporter.IncrementProgress();
                foreach (ChargeClusterProducts ccp in accp.CCProducts)
                {
                    List<EEAMRT> products = ccp.Products.OrderBy(prod => prod.Product.MHPlus).ToList();

                    if (products.Count == 0)
                    {
                        continue;
                    }

                    IEnumerable<Anchor> anchors =
                        products.Where(prod => prod.anchor != null).Select(prod => prod.anchor).ToList();

                    int complements = products.Count(prod => prod.anchor != null && prod.IsComplement == EEAMRT.BinMatch.ThisParent);

                    foreach (EEAMRT prod in products)
                    {
                        if (prod.anchor == null || !prod.anchor.IsStrong)
                        {
                            continue;
                        }

                        // A strong anchor claims its product, so every other precursor's copy of
                        // that product is excluded.
                        foreach (EEAMRT twinProd in prod.Twins)
                        {
                            if (twinProd != prod)
                            {
                                twinProd.excludeProduct = true;
                            }
                        }
                    }

                    // With enough anchors and complements, every non-anchor product is excluded
                    // outright. Otherwise only products that cannot be reached from an anchor are
                    // excluded.
                    if ((anchors.Count() >= _rdifParams.MinAnchorsToFilter) && (complements >= _rdifParams.MinComplementsToFilter))
                    {
                        foreach (EEAMRT prod in products)
                        {
                            if ((prod.anchor == null) && (!prod.excludeProduct))
                            {
                                prod.excludeProduct = true;
                            }
                        }
                    }
                    else
                    {
                        MarkReachable(anchors, products);
                    }
                }
            }
        }

        private void MarkReachable(IEnumerable<Anchor> anchors, List<EEAMRT> products)
        {
            //Put into Null Environment
            List<DeltaMassRange> massRanges = _rdifParams.CombinedFilter;

            // With no combined filter ranges, nothing is marked and no exclusions change.
            if (massRanges.Count == 0)
            {
                return;
            }
            foreach (Anchor anchor in anchors)
            {
                if (!anchor.isVirtual)
                {
                    anchor.product.testReachable = true;
                }

                // The first pass flags every product within the largest combined filter mass of
                // any anchor as testReachable. Only those products can be excluded at the end.
                double highMass = anchor.Mass + _rdifParams.MaxCombinedFilterMass;
                double lowMass = anchor.Mass - _rdifParams.MaxCombinedFilterMass;

                var firstIndex = ListHelper.LowerBound(products, lowMass, p => p.Product.MHPlus);

                for (int i = firstIndex; i < products.Count; i++)
                {
                    EEAMRT curProduct = products[i];
                    if (curProduct.Product.MHPlus > highMass)
                    {
                        break;
                    }

                    curProduct.testReachable = true;
                }
            }

            foreach (Anchor anchor in anchors)
            {
                if (!anchor.isVirtual)
                {
                    anchor.product.reachableFromAnchor = true;
                }

                // i carries over from one mass range to the next, so the scan continues upward
                // from where the last range stopped. This assumes massRanges is in increasing mass
                // order. Each range re-runs the lower-bound search and moves i forward to it when
                // it lies ahead.
                int i = 0;
                foreach (DeltaMassRange massRange in massRanges)
                {
                    double lowMass = anchor.MinMass + massRange.minMass;
                    double highMass = anchor.MaxMass + massRange.maxMass;

                    int lowIndex = ListHelper.LowerBound(products, lowMass, p => p.Product.MHPlus);
                    if (i < lowIndex)
                    {
                        i = lowIndex;
                    }
                    for (; i < products.Count; i++)
                    {
                        var curMatch = products[i];
                        if (curMatch.Product.MHPlus > highMass)
                        {
                            break;
                        }
                        curMatch.reachableFromAnchor = true;
                    }
                    // Once the scan reaches the end of the list, no larger range can match, so the
                    // loop stops.
                    if (i == products.Count)
                    {
                        break;
                    }
                }

                // Each range moves the index down to the last product at or below its window's
                // high edge, clamped to the last valid element. The index never moves up again.
                i = products.Count;
                foreach (DeltaMassRange massRange in massRanges)
                {
                    double lowMass = anchor.MinMass - massRange.maxMass;
                    double highMass = anchor.MaxMass - massRange.minMass;

                    int highIndex = ListHelper.UpperBound(products, highMass, p => p.Product.MHPlus);
                    if (highIndex == products.Count || products[highIndex].Product.MHPlus > highMass)
                    {
                        highIndex--;
                    }
                    if (i > highIndex)
                    {
                        i = highIndex;
                    }
                    if (i > products.Count - 1)
                    {
                        i = products.Count - 1;
                    }
                    for (; i >= 0; i--)
                    {
                        var curMatch = products[i];
                        if (curMatch.Product.MHPlus < lowMass)
                        {
                            break;
                        }
                        curMatch.reachableFromAnchor = true;
                    }
                    // When i drops below zero there are no lighter products left for any further
                    // range.
                    if (i < 0)
                    {
                        break;
                    }
                }
            }

            // Anchors are always kept. Products already excluded or outside every test window are
            // left as they are. Only tested products that no anchor step reached are excluded.
            foreach (EEAMRT curMatch in products)
            {
                if (curMatch.anchor != null)
                {
                    curMatch.excludeProduct = false;
                    continue;
                }

                if (curMatch.excludeProduct || !curMatch.testReachable)
                {
                    continue;
                }

                curMatch.excludeProduct = !curMatch.reachableFromAnchor;
            }
        }

        /// <summary>
        /// Method extending anchors under given constraints
        /// </summary>
        /// <param name="precursorMass">mass of precursor molecule</param>
        /// <param name="anchors">anchors</param>
        /// <param name="massRanges">mass difference ranges</param>
        /// <param name="products">product ions</param>
        /// <param name="newAnchors">new found anchors</param>
        private void ExtendAnchors(double precursorMass, List<Anchor> anchors, List<DeltaMassRange> massRanges, List<EEAMRT> products, List<Anchor> newAnchors)
        {
            List<Anchor> oldAnchors = anchors;

            // The loop ends because ExtendAnchor yields only newly created anchors, plus virtual
            // complements for those. An existing product anchor is never yielded twice.
            while (oldAnchors.Count > 0)
            {
                List<Anchor> foundAnchors = new List<Anchor>();

                foreach (Anchor anchor in oldAnchors)
                {
                    if (anchor.Up == null)
                    {
                        const bool extendUp = true;
                        foundAnchors.AddRange(ExtendAnchor(precursorMass, massRanges, products, extendUp, anchor));
                    }

                    if (anchor.Down == null)
                    {
                        const bool extendUp = false;
                        foundAnchors.AddRange(ExtendAnchor(precursorMass, massRanges, products, extendUp, anchor));
                    }
                }

                newAnchors.AddRange(foundAnchors);
                oldAnchors = foundAnchors;
            }
        }

        /// <summary>
        /// Method extending an anchor under given constraints
        /// </summary>
        /// <param name="precursorMass">mass of precursor molecule</param>
        /// <param name="massRanges">mass difference ranges</param>
        /// <param name="products">product ions</param>
        /// <param name="extendUp">extend up or down</param>
        /// <param name="anchor">anchor to be extended</param>
        private IEnumerable<Anchor> ExtendAnchor(double precursorMass, List<DeltaMassRange> massRanges, List<EEAMRT> products, bool extendUp, Anchor anchor)
        {
            // Max/Min MH+ of product
            double lowMass = products[0].Product.MHPlus;        // assumes product is sorted!
            double highMass = products[products.Count - 1].Product.MHPlus;      // assumes product is sorted!

            // guess the other anchor type
            EEAMRT.AnchorType foundAnchorType = EEAMRT.AnchorType.Unknown;
            // A match found from a B anchor is assumed to be Y-type, and the reverse. Any other
            // type leaves Unknown. This type is used only for virtual complements.
            if (anchor.AType == EEAMRT.AnchorType.B)
            {
                foundAnchorType = EEAMRT.AnchorType.Y;
            }
            else if (anchor.AType == EEAMRT.AnchorType.Y)
            {
                foundAnchorType = EEAMRT.AnchorType.B;
            }

            // Anchor above or below current anchor
            double direction = extendUp ? 1.0 : -1.0;

            // The loop breaks once a window passes the product mass span. It relies on the mass
            // ranges being in increasing mass order, so every later range would also miss.
            foreach (DeltaMassRange massRange in massRanges)
            {
                // Example: anchor bounds 500.00..500.01 with range 57.02..57.03 give a window of
                // 557.02..557.04 going up. Going down, the window is 442.97..442.99 (500.00 -
                // 57.03 and 500.01 - 57.02).
                double selectedAnchorLowMass = anchor.MinMass + (direction * (extendUp ? massRange.minMass : massRange.maxMass));
                double selectedAnchorHiMass = anchor.MaxMass + (direction * (extendUp ? massRange.maxMass : massRange.minMass));

                if (extendUp && (selectedAnchorLowMass > highMass))
                {
                    break;
                }
                if (!extendUp && (selectedAnchorHiMass < lowMass))
                {
                    break;
                }

                foreach (EEAMRT curMatch in GetProductsInRange(products, selectedAnchorLowMass, selectedAnchorHiMass))
                {
                    bool newAnchor = false;

                    // Create new molecular weight anchor if none exists
                    if (curMatch.anchor == null)
                    {
                        curMatch.anchor = new Anchor(curMatch, _rdifParams.DeltaPPM, anchor.AType);
                        newAnchor = true;
                    }
                    // If none specified by others, adopt incoming type
                    else if ((anchor.AType != EEAMRT.AnchorType.Unknown) && (curMatch.anchor.AType == EEAMRT.AnchorType.Unknown))
                    {
                        curMatch.anchor.AType = anchor.AType;
                    }
                    // if the incoming type is unknown, adopt the type of the matched anchor
                    else if ((curMatch.anchor.AType != EEAMRT.AnchorType.Unknown) && (anchor.AType == EEAMRT.AnchorType.Unknown))
                    {
                        anchor.AType = curMatch.anchor.AType;
                    }

                    if (extendUp)
                    {
                        // A link is set only if the target slot is free, so the first anchor to
                        // reach a product keeps the link and later ones leave it unchanged.
                        if (curMatch.anchor.Down == null)
                        {
                            curMatch.anchor.Down = anchor;
                            curMatch.anchor.DeltaDown = massRange;
                            anchor.Up = curMatch.anchor;
                            anchor.DeltaUp = massRange;
                        }
                    }
                    else
                    {
                        if (curMatch.anchor.Up == null)
                        {
                            curMatch.anchor.Up = anchor;
                            curMatch.anchor.DeltaUp = massRange;
                            anchor.Down = curMatch.anchor;
                            anchor.DeltaDown = massRange;
                        }
                    }

                    // Yielded results are consumed by AddRange in the caller, so code after a
                    // yield still runs before the next match.
                    if (newAnchor)
                    {
                        yield return curMatch.anchor;
                        // Each adduct overwrites the Complement link, so only the last adduct's
                        // virtual anchor stays linked from curMatch. Earlier virtual anchors are
                        // still yielded and keep their back link. Example: precursor 1000, product
                        // 400 and adduct 18 give a virtual anchor at 618.
                        if (_rdifParams.AllowVirtualComplements && (curMatch.anchor.Complement == null)) //Create virtual complement anchor
                        {
                            foreach (RDIFParameters.DeltaMass adduct in _rdifParams.Adducts)
                            {
                                double adductDelta = adduct.Mass;
                                double massTry = precursorMass - curMatch.Product.MHPlus + adductDelta;
                                Anchor virtualAnchor = new Anchor(massTry, _rdifParams.DeltaPPM, foundAnchorType);
                                curMatch.anchor.Complement = virtualAnchor;
                                virtualAnchor.Complement = curMatch.anchor;
                                yield return virtualAnchor;
                            }
                        }
                    }

                    // Records the step on a complement's matching side only when that side has no
                    // delta yet.
                    if (curMatch.anchor.Complement != null)
                    {
                        if (extendUp)
                        {
                            if (curMatch.anchor.Complement.DeltaUp == null)
                            {
                                curMatch.anchor.Complement.DeltaUp = massRange;
                            }
                        }
                        else
                        {
                            if (curMatch.anchor.Complement.DeltaDown == null)
                            {
                                curMatch.anchor.Complement.DeltaDown = massRange;
                            }
                        }
                    }
                }
            }
        }

        #region Data Analysis

        /// <summary>
        /// This function should be run after the deltas are found, It looks for products that have an
        /// isotope cluster with a smaller drift that matches or (low RT / high m/z) counterpart that
        /// matches. The later are removed because they are either unreachable in MSe-type runs, used
        /// in nD analysis or internal recalibrants.. (Qualitatively by observation of the 3D plots, the three
        /// conditions look identical in the RT / Drift dimension).
        /// </summary>
        /// <param name="chargeClusterProductTable">List of precursor: product matches</param>
        /// <param name="products">List of known products in the mass accurate database</param>
        private void FindInSourceFragments(List<AmrtChargeClusterProducts> chargeClusterProductTable,
            List<AMRT> products)
        {
            _reporter.SetupProgressIteration(1.0f, chargeClusterProductTable.Count);
            _reporter.ReportDescription("Find InSource Fragments");

            Tuple<double, double> fracMass = FracMass();

            List<AMRT> prodsByMass = new List<AMRT>(products.Where(p => p.isBinned));
            prodsByMass.Sort((a,b)=> Math.Sign(a.MHPlus - b.MHPlus ));

            List<AmrtChargeClusterProducts> accpTableClone = new List<AmrtChargeClusterProducts>(chargeClusterProductTable);
            // Sorted by precursor MH+, heaviest first. The copy lets the caller's order stay the
            // same. Parallel.ForEach does not keep this order, so it affects only how work is
            // split.
            accpTableClone.Sort((a, b) => Math.Sign(b.Precursor.MHPlus - a.Precursor.MHPlus));

            // Use parallel foreach to improve performance
            Parallel.ForEach(accpTableClone, _parallelOptions, accp =>
            {
                _reporter.IncrementProgress();
                AMRT precursor = accp.Precursor;

                double loMhPlus = precursor.MHPlus * fracMass.Item1;
                double hiMhPlus = precursor.MHPlus * fracMass.Item2;

                float ionChromFwhm = (float)precursor.chargeClusters.Select(cluster => cluster.fwhm).Max();
                float curBinWindow = BinWindow(ionChromFwhm);
                float lowRetTime = precursor.retTime - curBinWindow;
                float hiRetTime = precursor.retTime + curBinWindow;

                List<Tuple<double, double>> precDriftRanges =
                    new List<Tuple<double, double>>(precursor.chargeClusters.Count);
                precDriftRanges.AddRange(precursor.chargeClusters
                    .Select(cc => new { cc, prodDrift = PrecursorDriftToProductDrift(cc.Mobility, cc.MHPlus, cc.charge) })
                    .Select(a => new { a, deltaMobility = DeltaMobility(a.cc.Mobility, a.cc.MobilityFWHM) })
                    .Select(a => new Tuple<double, double>(a.a.prodDrift - a.deltaMobility, a.a.prodDrift + a.deltaMobility)));


                int curIndex = ListHelper.LowerBound(prodsByMass, loMhPlus, a => a.MHPlus);
                // Candidates have a mass near the precursor's own, are binned, fall inside its
                // retention window and lie outside every expected product drift window of its
                // charge clusters. Such ions look like the precursor broken apart before the drift
                // cell.
                IEnumerable<AMRT> igProducts =
                    prodsByMass
                    .Skip(curIndex)
                    .TakeWhile(a => a.MHPlus <= hiMhPlus)
                    .Where(a => a.retTime >= lowRetTime && a.retTime <= hiRetTime && !InRangeAny(a.mobilityMostIntenseIon, precDriftRanges));

                // HasElements runs the query, and the foreach below runs it again. The filter has
                // no side effects, so both runs return the same set.
                bool isInSource = igProducts.HasElements();
                if (isInSource)
                {
                    accp.IsInSource = true;
                }
                
                // Products are updated from parallel threads without locking. One product may lie
                // near several precursors, and then concurrent writes to AdjustedCounts and
                // AdjustedIntensity race.
                foreach (AMRT prod in igProducts)
                {
                    accp.IsInSource = true;
                    //AMRTs may have many fractional charges in 1+ or 2+ charge states.
                    //Precursors are only one charge (usually 2+)
                    // The following code sets adjusted intensity in the product
                    // to the precursor intenstity. When the final AMRTs are computed
                    if(accp.Precursor.counts > prod.counts)
                    {
                        // Raises the product values to the precursor's when the precursor is
                        // larger, and never lowers them.
                        prod.AdjustedCounts = accp.Precursor.counts;
                    }
                    if(accp.Precursor.intensity > prod.intensity)
                    {
                        prod.AdjustedIntensity = accp.Precursor.intensity;
                    }
                }
            });
        }

        /// <summary>
        /// Ranges are inclusive at both ends. An empty list returns false, so every drift counts as
        /// outside.
        /// </summary>
        private bool InRangeAny(float drift, List<Tuple<double, double>> precDriftRanges)
        {
            foreach (Tuple<double,double> driftRange in precDriftRanges)
            {
                if (drift < driftRange.Item1 || drift > driftRange.Item2)
                {
                    continue;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// This function determines flags whether or not an DRF extended anchor's complement
        /// also exists above or below this product
        /// </summary>
        /// <param name="chargeClusterProductTable">Product metadata</param>
        private void CalculateComplements(List<AmrtChargeClusterProducts> chargeClusterProductTable)
        {
            foreach (AmrtChargeClusterProducts amrtCCProd in chargeClusterProductTable)
            {
                // Foreach complement contains non Null complement bin in amrtTable
                List<EEAMRT> products =
                    amrtCCProd.CCProducts.SelectMany(cc => cc.Products, (cc, prod) => new { cc, prod })
                        .Select(a => a.prod)
                        .OrderBy(a => a.Product.MHPlus)
                        .ToList();

                foreach (var miFirst in products)
                {
                    //Find matching MH+ Values with DeltaMH+ Values
                    foreach (RDIFParameters.DeltaMass adduct in _rdifParams.Adducts)
                    {
                        double adduct_Delta = adduct.Mass;

                        // The complement mass is the precursor MH+ minus this product, plus the
                        // adduct. Example: precursor 1200.6, product 500.3 and adduct 1.0073 give
                        // a search center of 701.3073.
                        double miAnchor = amrtCCProd.Precursor.MHPlus - miFirst.Product.MHPlus + adduct_Delta;


                        // Create range of mass values on either side of miAnchor
                        double diff = muWindow(miAnchor);
                        var testLowBin = miAnchor - diff;
                        var testHighBin = miAnchor + diff;

                        //For all these products, they must have some mass offset to 
                        //This becomes a duo analysis problem: For every product, determine if products
                        //exists that are above and below the current mass by these amounts
                        int curIndex = ListHelper.LowerBound(products, testLowBin, curMatch => curMatch.Product.MHPlus);
                        IEnumerable<EEAMRT> fpProducts =
                            products.Skip(curIndex).TakeWhile(curMatch => curMatch.Product.MHPlus <= testHighBin);

                        foreach (var match in fpProducts)
                        {
                            // A product is never its own complement, even when it falls inside its
                            // own window.
                            if (miFirst.Product.amrtID == match.Product.amrtID)
                            {
                                continue;
                            }

                            // Only use complements that match the deltaMasses' start from above or below

                            miFirst.IsComplement = EEAMRT.BinMatch.ThisParent;
                            match.IsComplement = EEAMRT.BinMatch.ThisParent;

                            // The new anchor is created on every match, but it is stored only
                            // where miFirst has none. The match's complement may then point to an
                            // anchor object other than miFirst.anchor.
                            Anchor virtualAnchor = new Anchor(miFirst, _rdifParams.DeltaPPM, EEAMRT.AnchorType.Unknown);
                            if (miFirst.anchor == null)
                            {
                                miFirst.anchor = virtualAnchor;
                            }

                            if (match.anchor == null)
                            {
                                match.anchor = new Anchor(match, _rdifParams.DeltaPPM, EEAMRT.AnchorType.Unknown);
                            }

                            // An existing complement is replaced only when it belongs to a
                            // different charge-cluster bin.
                            if (miFirst.anchor.Complement == null || miFirst.anchor.Complement.product.Parent != miFirst.Parent)
                            {
                                miFirst.anchor.Complement = match.anchor;
                            }

                            if (match.anchor.Complement == null || match.anchor.Complement.product.Parent != match.Parent)
                            {
                                match.anchor.Complement = virtualAnchor;
                            }
                        }
                    }
                }

                //Mark Products that are not the maximum product as OtherParent
                foreach (ChargeClusterProducts charClusterProd in amrtCCProd.CCProducts)
                {
                    // A product claimed as a complement by this precursor marks its copies under
                    // other precursors as OtherParent. Copies that are ThisParent in their own bin
                    // are kept as they are.
                    foreach (EEAMRT product in charClusterProd.Products)
                    {
                        // Twins lists are shared across precursors through the ID-keyed hash. This
                        // loop is complete only after CalculateComplements has processed every
                        // earlier precursor, so the later a precursor is processed, the more it
                        // can override.
                        if (product.IsComplement == EEAMRT.BinMatch.ThisParent)
                        {
                            foreach (EEAMRT twin in product.Twins)
                            {
                                if (twin.IsComplement != EEAMRT.BinMatch.ThisParent)
                                {
                                    twin.IsComplement = EEAMRT.BinMatch.OtherParent; //Mark Twin products as unmatched
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function marks whether or not ion is MaxIntensity (residue ion assignment)
        /// </summary>
        /// <param name="chargeClusterProductTable">Product metadata</param>
        private void CalculateResiduals(List<AmrtChargeClusterProducts> chargeClusterProductTable)
        {
            Tuple<double, double> fracMass = FracMass();

            foreach (AmrtChargeClusterProducts amrtCCProd in chargeClusterProductTable)
            {
                //--------- Determine Max or Min Intensity of each bin
                MarkResiduals(amrtCCProd, fracMass);
            }

            // This runs as a second pass, so every precursor's ThisParent marks exist before any
            // twin is demoted. A single pass would let an earlier precursor demote a twin that a
            // later one then claims.
            foreach (AmrtChargeClusterProducts amrtCCProd in chargeClusterProductTable)
            {
                foreach (ChargeClusterProducts charClusterProd in amrtCCProd.CCProducts)
                {
                    foreach (EEAMRT product in charClusterProd.Products)
                    {
                        if (product.BMax == EEAMRT.BinMatch.ThisParent)
                        {
                            foreach (EEAMRT twin in product.Twins)
                            {
                                if (twin.BMax != EEAMRT.BinMatch.ThisParent)
                                    twin.BMax = EEAMRT.BinMatch.OtherParent; //Mark Twin products as unmatched
                            }
                        }
                        if (product.YMax == EEAMRT.BinMatch.ThisParent)
                        {
                            foreach (EEAMRT twin in product.Twins)
                            {
                                if (twin.YMax != EEAMRT.BinMatch.ThisParent)
                                    twin.YMax = EEAMRT.BinMatch.OtherParent; //Mark Twin products as unmatched
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// This function marks whether or not ion is MaxIntensity (residue ion assignment)
        /// </summary>
        /// <param name="amrtCCProd"></param>
        /// <param name="fracMass">The bin for which to search</param>
        private void MarkResiduals(AmrtChargeClusterProducts amrtCCProd, Tuple<double, double> fracMass)
        {
            foreach (ChargeClusterProducts ccprod in amrtCCProd.CCProducts)
            {
                // Calculates an high and low mass limit either side of precursor 
                // and  deltaMH+ (B1) added so not negative and B1 unobserved
                // Values are either B1 positive or negative.
                double loMH = amrtCCProd.Precursor.MHPlus * fracMass.Item1;
                double hiMH = amrtCCProd.Precursor.MHPlus * fracMass.Item2;

                double bMatchLo = loMH + _rdifParams.BChainDelta.Mass;
                double bMatchHi = hiMH + _rdifParams.BChainDelta.Mass;

                //Get the b local and Y local sequences
                foreach (EEAMRT curMax in ccprod.Products)
                {
                    AMRT prodUnit = curMax.Product;
                    // Products at or below the B window's low edge are skipped before the Y test
                    // too. A negative BChainDelta puts that edge below the Y window, so Y
                    // candidates still pass.
                    if (prodUnit.MHPlus <= bMatchLo)
                    {
                        continue;
                    }

                    if (prodUnit.MHPlus < bMatchHi)
                    {
                        // like Member of "-NH3-H20"
                        curMax.BMax = EEAMRT.BinMatch.ThisParent;
                        // When a product falls in both windows, the Y anchor below replaces this B
                        // anchor, but BMax stays set.
                        curMax.anchor = new Anchor(curMax, _rdifParams.DeltaPPM, EEAMRT.AnchorType.B) { IsAMax = true };

                        //AMRTs may have many fractional charges in 1+ or 2+ charge states.
                        //Precursors are only one charge (usually 2+)
                        // The following code sets adjusted intensity in the product
                        // to the precursor intenstity. When the final AMRTs are computed
                        ccprod.AdjustedIntensity = (float)ccprod.PrecursorCC.intensity - curMax.Product.intensity;
                        ccprod.AdjustedCounts = (float)ccprod.PrecursorCC.counts - curMax.Product.counts;
                    }

                    if ((prodUnit.MHPlus > loMH) && (prodUnit.MHPlus < hiMH))
                    {
                        // Like Member of "M+Na"   "-H20" "NH3"
                        curMax.YMax = EEAMRT.BinMatch.ThisParent;
                        curMax.anchor = new Anchor(curMax, _rdifParams.DeltaPPM, EEAMRT.AnchorType.Y) { IsAMax = true };
                    }
                }
            }
        }
        #endregion
        #region Drift Offset
        private class AmrtMatch
        {
            public AMRT Precursor { get; set; }
            public AMRT Product { get; set; }
            public double DeltaMass { get; set; }
            public double DeltaRT { get; set; }
            public double NormalizedDeltaRT { get; set; }
            public bool HasMatchingDrift { get; set; }
            public double FractionInten { get; set; }
            public double NormalizedDeltaDrift { get; set; }
            public double NormalizedDeltaMass { get; set; }
        }

        private class Match
        {
            public MassPeak Precursor { get; set; }
            public MassPeak Product { get; set; }
            public int PrecursorZ { get; set; }
            public double MHPlus { get; set; }
            public double DeltaMass { get; set; }
            public double NormalizedDeltaMass { get; set; }
            public double DeltaRT { get; set; }
            public double NormalizedDeltaRT { get; set; }
            public double DeltaDrift { get; set; }
            public double NormalizedDeltaDrift { get; set; }
            public double FractionInten { get; set; }
        }

        /// <summary>
        /// Finds the products within the mass and retention time window of a precursor.
        /// Products without a matching drift are returned as they are found, followed by
        /// the drift-matched product with the smallest normalized drift difference.
        /// </summary>
        /// <param name="precursor">Precursor to match</param>
        /// <param name="products">Products sorted by MH+</param>
        /// <returns>Matches found for the precursor</returns>
        private IEnumerable<AmrtMatch> GetMatched(AMRT precursor, List<AMRT> products)
        {
            AMRTMassComparer massComparer = new AMRTMassComparer();
            double massWindow = _peakWidthMapper.GetFWHM(precursor.MHPlus) / 2.0;
            double muWin = muWindow(precursor.MHPlus);
            double lowMass = precursor.MHPlus - muWin;
            double hiMass = precursor.MHPlus + muWin;
            double binWindow = BinWindow(precursor.fwhm);
            double lowRetTime = precursor.retTime - binWindow;
            double hiRetTime = precursor.retTime + binWindow;

            AMRT searchAmrt = new AMRT();
            searchAmrt.MHPlus = lowMass;
            // BinarySearch returns the complement of the insertion point when there is no exact
            // hit, so both cases land on the first product at or above lowMass. The list must be
            // sorted by MH+.
            int startIndex = products.BinarySearch(searchAmrt, massComparer);
            if (startIndex < 0)
            {
                startIndex = ~startIndex;
            }

            // The retention-time filter sits before TakeWhile, so products outside the time window
            // are dropped without stopping the mass scan. IDs of zero or less are never matched.
            IEnumerable<AMRT> candidates = products.Skip(startIndex)
                .Where(curProduct => curProduct.amrtID > 0 && (curProduct.retTime >= lowRetTime && curProduct.retTime <= hiRetTime))
                .TakeWhile(prod => prod.MHPlus <= hiMass);

            AmrtMatch bestMatch = null;
            double bestDriftFrac = double.MaxValue;

            foreach (AMRT product in candidates)
            {
                double deltaDriftFrac;
                bool hasMatchingDrift = TestDriftMatch(precursor, product, out deltaDriftFrac);

                AmrtMatch match = new AmrtMatch
                {
                    Precursor = precursor,
                    Product = product,
                    DeltaMass = product.MHPlus - precursor.MHPlus,
                    NormalizedDeltaMass = (product.MHPlus - precursor.MHPlus) / massWindow,
                    DeltaRT = product.retTime - precursor.retTime,
                    NormalizedDeltaRT = (product.retTime - precursor.retTime) / binWindow,
                    HasMatchingDrift = hasMatchingDrift,
                    NormalizedDeltaDrift = deltaDriftFrac,
                    FractionInten = product.counts / precursor.counts
                };

                // Products that fail the drift test are each returned, but only the single best
                // drift match is returned, and it comes last.
                if (!hasMatchingDrift)
                {
                    yield return match;
                    continue;
                }

                double absDriftFrac = Math.Abs(deltaDriftFrac);
                if (bestMatch == null || absDriftFrac < bestDriftFrac)
                {
                    bestMatch = match;
                    bestDriftFrac = absDriftFrac;
                }
            }

            if (bestMatch != null)
            {
                yield return bestMatch;
            }
        }

        /// <summary>
        /// Tests whether the charge clusters of a product lie within the drift window of the
        /// precursor charge clusters of the same charge.
        /// </summary>
        /// <param name="precursor">Precursor AMRT</param>
        /// <param name="product">Product AMRT</param>
        /// <param name="deltaDriftFrac">Largest drift difference as a fraction of the drift window</param>
        /// <returns>true if a charge matched and all matched drifts are within the window</returns>
        private bool TestDriftMatch(AMRT precursor, AMRT product, out double deltaDriftFrac)
        {
            deltaDriftFrac = 0;
            bool hasMatchingCharge = false;

            Dictionary<int, List<ChargeCluster>> productClusters = product.chargeClusters
                .GroupBy(cc => cc.charge)
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (ChargeCluster precursorCC in precursor.chargeClusters)
            {
                double deltaMobility = DeltaMobility(precursorCC.Mobility, precursorCC.MobilityFWHM);
                // The window is symmetric around the expected product drift. Any same-charge
                // product cluster outside it rejects the whole product at once.
                double lowLimit = -deltaMobility;

                List<ChargeCluster> sameChargeClusters;
                if (productClusters.TryGetValue(precursorCC.charge, out sameChargeClusters))
                {
                    foreach (ChargeCluster productCC in sameChargeClusters)
                    {
                        hasMatchingCharge = true;
                        double productDrift = PrecursorDriftToProductDrift(precursorCC.Mobility, precursorCC.MHPlus, precursorCC.charge);
                        double deltaDrift = productDrift - productCC.Mobility;
                        double driftFrac = deltaDrift / deltaMobility;

                        if (Math.Abs(driftFrac) > Math.Abs(deltaDriftFrac))
                        {
                            deltaDriftFrac = driftFrac;
                        }

                        if (deltaDrift < lowLimit || deltaDrift > deltaMobility)
                        {
                            return false;
                        }
                    }
                }
            }

            // With no shared charge, the reported fraction is set to the channel count as a
            // sentinel, and the result is false.
            if (!hasMatchingCharge)
            {
                deltaDriftFrac = _params.mobilityChannels;
            }
            return hasMatchingCharge;
        }

        private double MzToMHPlus(double m_z, int charge, int isotope)
        {
            // Converts an isotope's m/z to the singly protonated monoisotopic mass: strip the
            // proton, scale by charge, remove the isotope spacing, add one proton back. Example:
            // m/z 500.5 at charge 2, isotope 0 gives (500.5 - 1.00728) * 2 + 1.00728 = 999.99.
            return (m_z - Constants.PROTON_MASS_AMU) * charge - Constants.C13_MINUS_C12_MASS_AMU * isotope + Constants.PROTON_MASS_AMU;
        }

        private double MHPlusToMz(double mhPlus, int charge, int isotope)
        {
            // Inverse of MzToMHPlus for the same charge and isotope. Example: MH+ 999.99 at charge
            // 2, isotope 0 gives (999.99 - 1.00728) / 2 + 1.00728 = 500.5. A zero charge divides
            // by zero.
            return (mhPlus - Constants.PROTON_MASS_AMU + Constants.C13_MINUS_C12_MASS_AMU * isotope) / charge + Constants.PROTON_MASS_AMU;
        }

        /// <summary>
        /// Squared normalized distance between a precursor charge cluster and a product
        /// in retention time, mass and drift
        /// </summary>
        private double CalcDistSq(ChargeClusterProducts precursor, AMRT product)
        {
            float chromFWHM = FwhmBounded((float)precursor.PrecursorCC.fwhm);
            double normDeltaRT = (precursor.PrecursorCC.retTime - product.retTime) / chromFWHM;
            double massFWHM = _peakWidthMapper.GetFWHM(precursor.PrecursorCC.MHPlus);
            double normDeltaMass = (precursor.PrecursorCC.MHPlus - product.MHPlus) / massFWHM;
            double distSq = normDeltaRT * normDeltaRT + normDeltaMass * normDeltaMass;
            // The drift term uses the raw precursor drift with no offset correction, divided by
            // the drift window. RT and mass use the full FWHM, not the half-width windows.
            double normDeltaDrift = (precursor.PrecursorCC.Mobility - product.mobilityMostIntenseIon) / DeltaMobility(precursor.PrecursorCC.Mobility, precursor.PrecursorCC.MobilityFWHM);
            return distSq + normDeltaDrift * normDeltaDrift;
        }

        /// <summary>
        /// Matches precursor isotopes to product isotopes to estimate the drift offset
        /// and reports the distributions of drift and retention time differences
        /// </summary>
        /// <param name="precursors">Precursor AMRTs</param>
        /// <param name="products">Product AMRTs</param>
        private void CalculateBinParameters(List<AMRT> precursors, List<AMRT> products)
        {
            IEnumerable<IsotopeWrapper> precursorIons = precursors
                .Where(precursor => precursor.amrtID > 0)
                .SelectMany(precursor => precursor.chargeClusters, (precursor, cluster) => new { precursor, cluster })
                .SelectMany(a => a.cluster.isotopes, (a, isotope) => isotope);

            List<IsotopeWrapper> productIons = products
                .Where(product => product.amrtID > 0)
                .SelectMany(product => product.chargeClusters, (product, cluster) => new { product, cluster })
                .SelectMany(a => a.cluster.isotopes, (a, isotope) => isotope)
                .ToList();
            productIons.Sort((x, y) => Math.Sign(x.peakProperties.Mass - y.peakProperties.Mass));

            ParallelQuery<IsotopeWrapper> parallelIons;
            // Uses the configured CPU limit when set, and otherwise the PLINQ default.
            if (_params.maxCPUs > 0)
            {
                parallelIons = precursorIons.AsParallel().WithDegreeOfParallelism(_params.maxCPUs);
            }
            else
            {
                parallelIons = precursorIons.AsParallel();
            }

            // The precursor-side query is not filtered by charge or by whether the precursor was
            // binned.
            List<Match> alignedMatches = parallelIons
                .Select(precursor => new { precursor, product = GetMatched(precursor, productIons) })
                .Where(a => a.product != null)
                .Select(a => new { a, mzWindow = muWindow(a.product.peakProperties.Mass) / 2.0 })
                .Select(a => new Match
                {
                    Precursor = a.a.precursor.peakProperties,
                    Product = a.a.product.peakProperties,
                    PrecursorZ = a.a.precursor.charge,
                    MHPlus = MzToMHPlus(a.a.precursor.peakProperties.Mass, a.a.precursor.charge, a.a.precursor.isotopeNumber),
                    DeltaMass = a.a.product.peakProperties.Mass - a.a.precursor.peakProperties.Mass,
                    NormalizedDeltaMass = (a.a.product.peakProperties.Mass - a.a.precursor.peakProperties.Mass) / a.mzWindow,
                    DeltaRT = a.a.product.peakProperties.RetentionTime - a.a.precursor.peakProperties.RetentionTime,
                    NormalizedDeltaRT = (a.a.product.peakProperties.RetentionTime - a.a.precursor.peakProperties.RetentionTime) /
                        FwhmBounded((float)a.a.precursor.peakProperties.RetentionTimeFWHM),
                    DeltaDrift = a.a.product.peakProperties.DriftTime - a.a.precursor.peakProperties.DriftTime,
                    FractionInten = a.a.product.peakProperties.Intensity / a.a.precursor.peakProperties.Intensity
                })
                .ToList();

            int count = alignedMatches.Count;

            if (count == 0)
            {
                return;
            }

            int middleIndex = count / 2;
            int q1Index = (int)(0.25 * count);
            int q3Index = (int)(0.75 * count);

            double[] coefficients = new double[2] { 1.0, 0.0 };

            // First compare drift
            if (_params.hasMobility)
            {
                ListHelper.BinaryPredicate<Match> driftComparer = (x, y) => x.DeltaDrift < y.DeltaDrift;

                // nth_element only partitions the list around the middle index. The quartile calls
                // therefore search just the lower half [0, middle) and the upper half [middle,
                // count), and they must run after this call. Example: with count 10 the middle
                // index is 5, Q1 is 2 and Q3 is 7.
                alignedMatches.nth_element(0, middleIndex, count, driftComparer);
                double middleDriftOffset = alignedMatches[middleIndex].DeltaDrift;

                // Valid only because the previous call left every element below middleIndex no
                // greater than the median. Reordering these three calls gives wrong quartiles.
                alignedMatches.nth_element(0, q1Index, middleIndex, driftComparer);
                double firstQuartDriftOffset = alignedMatches[q1Index].DeltaDrift;

                alignedMatches.nth_element(middleIndex, q3Index, count, driftComparer);
                double thirdQuartDriftOffset = alignedMatches[q3Index].DeltaDrift;

                _reporter.LogOutputMessage(string.Format("DeltaDrift: 25% {0:F4} 50% {1:F4} 75% {2:F4}", firstQuartDriftOffset, middleDriftOffset, thirdQuartDriftOffset));

                //Start the linear regression
                double[,] masses = new double[alignedMatches.Count, 2];
                double[] deltaDrifts = new double[alignedMatches.Count];

                for (int i = 0; i < alignedMatches.Count; i++)
                {
                    masses[i, 0] = alignedMatches[i].Precursor.Mass;
                    masses[i, 1] = 1;
                    deltaDrifts[i] = alignedMatches[i].DeltaDrift;
                }

                double[] sigma = new double[alignedMatches.Count];

                double chisq;

                // The fit is delta drift = slope * precursor m/z + intercept. Column 0 holds the
                // mass and column 1 the constant, so coefficients[0] is the slope and
                // coefficients[1] is the intercept. The masses here are peak m/z values, not MH+,
                // which matches the m/z argument of PrecursorDriftToProductDrift.
                LsqFit.svdfit2(masses, deltaDrifts, coefficients, sigma, out chisq);
                _driftOffsetMassSlope = coefficients[0];
                _driftOffsetMassIntercept = coefficients[1];
                _reporter.LogOutputMessage(
                    string.Format("DeltaDriftBy Mass: Intercept {0:F4} Slope {1:F4}",_driftOffsetMassIntercept, _driftOffsetMassSlope));

                // The median drift difference replaces the default offset and is used when
                // correctDriftMassOffset is off. The regression values are used when it is on.
                _driftOffset = middleDriftOffset;

                // Now recompare Fractional Drift after drift is corrected
                alignedMatches.ForEach(x =>
                {
                    // This runs after the offsets are updated, so the normalized drift reflects
                    // the new estimate. The three quartile passes below again rely on the median
                    // pass running first.
                    double diffDrift = PrecursorDriftToProductDrift(x.Precursor.DriftTime, x.Precursor.Mass)
                                       - x.Product.DriftTime;
                    x.NormalizedDeltaDrift =
                        diffDrift / DriftFwhmBounded(x.Precursor.DriftTime, x.Precursor.DriftFWHM);
                }
                    );

                ListHelper.BinaryPredicate<Match> nDriftComparer = (x, y) => x.NormalizedDeltaDrift < y.NormalizedDeltaDrift;

                // The list was reordered by the drift passes, but the index bounds are still
                // count-based, so the same median-then-halves order applies.
                alignedMatches.nth_element(0, middleIndex, count, nDriftComparer);
                double driftreg = alignedMatches[middleIndex].NormalizedDeltaDrift;

                alignedMatches.nth_element(0, q1Index, middleIndex, nDriftComparer);
                double q1driftreg = alignedMatches[q1Index].NormalizedDeltaDrift;

                alignedMatches.nth_element(middleIndex, q3Index, count, nDriftComparer);
                double q3driftreg = alignedMatches[q3Index].NormalizedDeltaDrift;

                _reporter.LogOutputMessage(string.Format("DeltaDriftOffset/DriftFWHM: 25% {0:F4} 50% {1:F4} 75% {2:F4}", q1driftreg, driftreg, q3driftreg));
            }

            // count is non-zero here because the method returned early otherwise, so this is
            // always true.
            if (alignedMatches.Count > 0)
            {
                ListHelper.BinaryPredicate<Match> nRtComparer = (x, y) => x.NormalizedDeltaRT < y.NormalizedDeltaRT;

                alignedMatches.nth_element(0, middleIndex, count, nRtComparer);
                double RTreg = alignedMatches[middleIndex].NormalizedDeltaRT;

                alignedMatches.nth_element(0, q1Index, middleIndex, nRtComparer);
                double q1RTreg = alignedMatches[q1Index].NormalizedDeltaRT;

                alignedMatches.nth_element(middleIndex, q3Index, count, nRtComparer);
                double q3RTreg = alignedMatches[q3Index].NormalizedDeltaRT;

                _reporter.LogOutputMessage(string.Format("DeltaRT/FWHM: 25% {0:F4} 50% {1:F4} 75% {2:F4}", q1RTreg, RTreg, q3RTreg));
            }
        }

        private double DriftFwhmBounded(double mobility, double ionMobilityFWHM)
        {
            if (_mobPWMapper != null)
            {
                // With a mapper, the width comes from the mapper by drift position and the ion's
                // own FWHM is ignored. The configured minimum still applies.
                double mobilityBin = _mobPWMapper.GetFWHMIndices((float)mobility);
                //enforce a minimum drift window size
                if (_params.minDeltaMobility > 0 && mobilityBin < _params.minDeltaMobility)
                {
                    mobilityBin = _params.minDeltaMobility;
                }
                return mobilityBin;
            }
            
            return ionMobilityFWHM;
        }

        /// <summary>
        /// Determines the first attached after an ion in the cluster.
        /// </summary>
        /// <param name="precursorIso">The initial ion to base the search from.</param>
        /// <param name="productIons">List of product ions sorted by Peak Mass.</param>
        /// <returns>Matched Peak or Null it not found</returns>
        private IsotopeWrapper GetMatched(IsotopeWrapper precursorIso, List<IsotopeWrapper> productIons)
        {
            MassPeak thisPeak = precursorIso.peakProperties;
            double massWindow = muWindow(thisPeak.Mass);
            double lowMass = thisPeak.Mass - massWindow / 2.0;
            double highMass = thisPeak.Mass + massWindow / 2.0;

            double ChromFWHM = FwhmBounded((float)thisPeak.RetentionTimeFWHM);
            double curBinWindow = BinWindow((float)ChromFWHM);

            int curCharge = precursorIso.charge;
            double lowRetTime = thisPeak.RetentionTime - curBinWindow;
            double highRetTime = thisPeak.RetentionTime + curBinWindow;

            double lowDriftTime = -1000;
            double highDriftTime = 1000;

            double normWin = 1.0;

            double smallestNormWin = Double.MaxValue;

            double driftWindow = 1.0;
            if (_params.hasMobility)
            {
                driftWindow = DriftFwhmBounded(thisPeak.DriftTime, thisPeak.DriftFWHM);
                normWin = driftWindow;
                // The drift window is one-sided: one FWHM below and a fixed 1.5 bins above.
                lowDriftTime = (thisPeak.DriftTime) - normWin;
                //Scan additional 1.5 for to provide for lower intensity species to be attached
                highDriftTime = thisPeak.DriftTime + 1.5; 
            }

            int curIndex = ListHelper.LowerBound(productIons, lowMass, isotope => isotope.peakProperties.Mass);

            IsotopeWrapper foundValue = null;

            // Products (i.e. productIons) are sorted by mass.
            for (; curIndex < productIons.Count; curIndex++)
            {
                IsotopeWrapper curIso = productIons[curIndex];
                var curProp = curIso.peakProperties;

                if (curProp.Mass > highMass)
                {
                    break;
                }

                // Only a product ion of the same charge can match, because the isotope mass is
                // m/z.
                if (curIso.charge != curCharge || curProp.RetentionTime < lowRetTime ||
                    curProp.RetentionTime > highRetTime)
                {
                    continue;
                }

                if (_params.hasMobility && (curProp.DriftTime < lowDriftTime || curProp.DriftTime > highDriftTime))
                {
                    continue;
                }

                double deltaRT = curProp.RetentionTime - thisPeak.RetentionTime;
                double deltaMass = curProp.Mass - thisPeak.Mass;
                double deltaDrift = curProp.DriftTime - thisPeak.DriftTime;

                double normDelaMass = deltaMass / massWindow;
                double normDelaRT = deltaRT / ChromFWHM;
                double normDeltaDrift = deltaDrift / driftWindow;

                // Picks the candidate with the smallest squared normalized distance in mass and
                // RT, plus drift when mobility is on. The first candidate is always taken.
                double testNormWin = normDelaMass * normDelaMass + normDelaRT * normDelaRT;

                if (_params.hasMobility)
                {
                    testNormWin += normDeltaDrift * normDeltaDrift;
                }

                if (foundValue == null || testNormWin < smallestNormWin)
                {
                    foundValue = curIso;
                    smallestNormWin = testNormWin;
                }
            }
            return foundValue;
        }
        #endregion
    }
}
