/*
 * Turns XML configuration strings into parameter objects and passes them, with the caller's peaks
 * or AMRT lists, to the deisotoping, charge-offset, binning and lock-mass engines. Each public
 * method first finds its named section in the XML (such as FindAmrtsParams,
 * AdjustChargeOffsetsParams or BinAmrtsParams) and flattens that section's Param children into a
 * name-to-value map. It then overlays any parsed entries on built-in defaults and builds a new
 * engine object for that one call. Keys that are missing or cannot be parsed keep the default. No
 * state is kept between calls, so the public methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Talrelor.IADBs;
using Talrelor.Processing.Math.Models;
using Talrelor.Processing.Math.PeakListGen.ME;
//
////////////////////////////////////////////////
// Read Comments in file Models/IIsotope3D.cs //
////////////////////////////////////////////////
//

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// The Isotope3D class implements the IIsotope3D interface.
    /// This class allows the external world to call methods in the
    /// Isotope3D/Isotope3D project therefore not knowing any of the internal
    /// workings of the Deisotope3D algorithm. All the external world needs to
    /// know is the interface to the IIsotope3D and the interface's data
    /// structures.
    /// <para>When Peptide3D was in development, all code referencing the Deisotope method will be
    /// calling members of the Isotope3D interface.</para>
    /// </summary>
    public class Isotope3D : IIsotope3D
    {
        /// <summary>
        /// Has the same shape as the framework's double.TryParse, float.TryParse and int.TryParse,
        /// so those methods and BoolTryParse can be passed as method groups to
        /// ExtractParameter&lt;T&gt;.
        /// </summary>
        private delegate bool TryGetValue<T>( string stringIn, out T value );

        /// <summary>
        /// Returns the first element in document order whose local name equals matchName, at any
        /// depth and with any namespace, including its whole subtree. A null or empty string, or a
        /// document without such an element, gives an empty element named Not_found. A malformed
        /// string makes XmlReader throw.
        /// </summary>
        private static XElement GetXMLElement( string xmlString, string matchName )
        {
            if( !String.IsNullOrEmpty( xmlString ) )
            {
                using( XmlReader xReader = XmlReader.Create( new StringReader( xmlString ) ) )
                {
                    // Skips the XML declaration, comments and whitespace so the scan starts at the
                    // root element; if the root itself matches, the loop below does not run.
                    xReader.MoveToContent();

                    while( !xReader.EOF && (xReader.NodeType != XmlNodeType.Element || xReader.LocalName != matchName) )
                    {
                        // Read walks the tree depth-first, so a match nested under other elements
                        // is still found.
                        xReader.Read();
                    }

                    if( xReader.EOF )
                    {
                        return new XElement( "Not_found" );
                    }

                    // ReadFrom consumes the matched element with all its descendants and builds an
                    // XElement from them.
                    return XNode.ReadFrom( xReader ) as XElement;
                }
            }
            else
            {
                return new XElement( "Not_found" );
            }
        }

        /// <summary>
        /// Flattens the section into a map from each Param's Name attribute to its Value attribute.
        /// Only direct children named Param are read; other children and deeper elements are
        /// ignored. A missing section gives an empty map, so every caller falls back to its
        /// defaults. A duplicate Name makes ToDictionary throw, and a Param lacking either
        /// attribute throws when .Value is read on the null attribute.
        /// </summary>
        private static Dictionary<String, String> GetConfigurationParams( String configurationXml, String xmlElementName )
        {
            Dictionary<String, String> configMap;

            if( !String.IsNullOrEmpty( configurationXml ) )
            {
                var xElement = GetXMLElement( configurationXml, xmlElementName );
                configMap = xElement.Elements()
                                    .Where( elem => elem.Name.LocalName == "Param" )
                                    .Select( elem => new { Name = elem.Attribute( "Name" ).Value, Value = elem.Attribute( "Value" ).Value } )
                                    .ToDictionary( x => x.Name, y => y.Value );
            }
            else
            {
                configMap = new Dictionary<String, String>();
            }

            return configMap;
        }

        /// <summary>
        /// Reads per-charge slope limits from keys of the form MinSlopeZn and MaxSlopeZn. For
        /// example, the pair MaxSlopeZ3 = 0.8 sets MaxSlopesZ[3] to 0.8. Entries whose charge
        /// suffix or value does not parse are skipped without error.
        /// </summary>
        private void ExtractZSlopes( Dictionary<String, String> config, Deisotope3DParameters parameters )
        {
            // Both lists are built with a size argument of 9; their factories give 0 for minimum
            // slopes and float.MaxValue for maximum slopes.
            AutoGrowList<float> MinSlopesZ = new AutoGrowList<float>( 9, () => 0f );
            AutoGrowList<float> MaxSlopesZ = new AutoGrowList<float>( 9, () => float.MaxValue );

            float value;
            foreach( var kvPair in config )
            {
                String zString;
                int z;

                if( kvPair.Key.StartsWith( "MinSlopeZ" ) )
                {
                    // Both prefixes are nine characters long, so Substring(9) leaves only the
                    // charge text, for example "12" from "MinSlopeZ12".
                    zString = kvPair.Key.Substring( 9 );
                    // float.TryParse here uses the current culture, so the decimal separator in
                    // the XML must match that culture.
                    if( int.TryParse( zString, out z ) && float.TryParse( kvPair.Value, out value ) )
                    {
                        MinSlopesZ[ z ] = value;
                    }
                }
                else if( kvPair.Key.StartsWith( "MaxSlopeZ" ) )
                {
                    zString = kvPair.Key.Substring( 9 );
                    if( int.TryParse( zString, out z ) && float.TryParse( kvPair.Value, out value ) )
                    {
                        MaxSlopesZ[ z ] = value;
                    }
                }
            }

            // The new lists replace whatever slope lists the parameters object held, even when no
            // slope keys were present.
            parameters.MinSlopesZ = MinSlopesZ;
            parameters.MaxSlopesZ = MaxSlopesZ;
        }

        /// <summary>
        /// Returns the parsed value only when the key exists and tryGetValue accepts its text.
        /// Otherwise it returns defaultValue, so a value such as "abc" for a float key quietly
        /// keeps the default.
        /// </summary>
        private static T ExtractParameter<T>( Dictionary<String, String> parameterMap, String parameterName, T defaultValue, TryGetValue<T> tryGetValue )
        {
            String value;
            T newValue;
            if( parameterMap.TryGetValue( parameterName, out value ) &&
                tryGetValue( value, out newValue ) )
            {
                return newValue;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns the raw text for the key without parsing it; when the key is absent the result
        /// is String.Empty.
        /// </summary>
        private static String ExtractParameter( Dictionary<String, String> parameterMap, String parameterName, String defaultValue )
        {
            String value;
            if( !(parameterMap.TryGetValue( parameterName, out value )) )
            {
                value = String.Empty;
            }

            return value;
        }

        /// <summary>
        /// Accepts FALSE, NO, TRUE and YES in any letter case, then any integer, where nonzero
        /// means true. For example, "Yes" and "2" give true, and "0" gives false. Any other text
        /// returns false, so ExtractParameter uses its default.
        /// </summary>
        private static bool BoolTryParse( String strIn, out bool value )
        {
            value = false;
            if( String.Compare( strIn, "FALSE", true ) == 0 || String.Compare( strIn, "NO", true ) == 0 )
            {
                return true;
            }
            else if( String.Compare( strIn, "TRUE", true ) == 0 || String.Compare( strIn, "YES", true ) == 0 )
            {
                value = true;
                return true;
            }

            int intValue;
            if( int.TryParse( strIn, out intValue ) )
            {
                value = intValue != 0;
                return true;
            }

            return false;
        }


        #region IIsotope3D Interface Implementation
        /// <summary>
        /// Builds the parameters for the requested energy mode and runs a new Deisotope3D on the
        /// peak list; nothing is cached between calls.
        /// </summary>
        public List<AMRT> FindAmrts( Talrelor.Utilities.IStatusReporter reporter, Boolean isLowEnergy, List<MassPeak> peaks,
                                     IPeakWidthMapper peakWidthMapper, IIsotopeModel isotopeModel,
                                     double chroFWHMInMin, String configurationXml )
        {
            var parameters = GetParameters( chroFWHMInMin, isLowEnergy, configurationXml );

            Deisotope3D d3d = new Deisotope3D( isLowEnergy, reporter, peakWidthMapper, isotopeModel, parameters );

            return d3d.FindAmrts( peaks );
        }

        /// <summary>
        /// Always uses high-energy settings (isLowEnergy false). The low-energy AMRTs found earlier
        /// are passed through to the engine together with the peaks.
        /// </summary>
        public List<AMRT> FindHeAmrts( Talrelor.Utilities.IStatusReporter reporter, List<MassPeak> peaks, List<AMRT> leAmrts,
                                       IPeakWidthMapper peakWidthMapper, IIsotopeModel isotopeModel,
                                       double chroFWHMInMin, String configurationXml )
        {
            var parameters = GetParameters( chroFWHMInMin, false, configurationXml );

            Deisotope3D d3d = new Deisotope3D( false, reporter, peakWidthMapper, isotopeModel, parameters );

            return d3d.FindHeAmrts( peaks, leAmrts );
        }

        /// <summary>
        /// Builds the settings in three layers: hard-coded defaults in the initializer, then
        /// mode-specific keys with an LE or HE prefix, then keys shared by both modes. Values are
        /// read from the FindAmrtsParams section.
        /// </summary>
        private Deisotope3DParameters GetParameters( Double chroFWHMInMin, Boolean isLowEnergy, String configurationXml )
        {
            const float DEFAULT_CUTOFF_INTENSITY = 0;
            const float DEFAULT_ADC_AVE_ION_INTENSITY = 20;

            // Fields not set here, such as binFractionChrFWHM, minDeltaMobility and the mobility
            // ranges, keep whatever Deisotope3DParameters gives them and are used as fallbacks
            // further down.
            Deisotope3DParameters parameters = new Deisotope3DParameters
            {
                chroFWHMInMin = (float)chroFWHMInMin,
                cutoffInten = DEFAULT_CUTOFF_INTENSITY,
                allowSingleIons = !isLowEnergy,
                reportExcludedPeptides = true,
                lowerC13_C12RatioFactor = 3.0f,
                upperC13_C12RatioFactor = 3.0f,

                minMHPlus = 0,
                minIntensity = 0f,
                isADC = false,
                adcAveIonIntensity = DEFAULT_ADC_AVE_ION_INTENSITY,
                adcIonOffset = 0.0f,
                adcIntenCalMZ = 556.2766,
                adcIntenCalZ = 1,
                adcInResponseUnits = true,
                hasMobility = false,
                maxCPUs = -1,
                isNegIonMode = false,
                calcDriftSlope = false,
                useMassDefectFilter = true,
                massDefectFactor = 0.99952,
                massDefectOffset = -0.027,
                minPosMassDefectAngle = 1.42,
                maxNegMassDefectAngle = -1.35,
                useLeMaxCharge = true
            };

            //Get the xml
            var configMap = GetConfigurationParams( configurationXml, "FindAmrtsParams" );

            // Only the prefix matching the mode is read. In low-energy mode, an entry
            // LEMinIntensity = 150 sets minIntensity to 150, and any HEMinIntensity entry is
            // ignored.
            if( isLowEnergy )
            {
                const bool DEFAULT_LE_ALLOW_SINGLE_IONS = true;

                parameters.minMHPlus = ExtractParameter<double>( configMap, "LEMinMHPlus", parameters.minMHPlus, double.TryParse );
                parameters.minIntensity = ExtractParameter<float>( configMap, "LEMinIntensity", parameters.minIntensity, float.TryParse );
                parameters.cutoffInten = ExtractParameter<float>( configMap, "LECutoffIntensity", parameters.cutoffInten, float.TryParse );
                // When the key is absent, allowSingleIons becomes true, replacing the value set in
                // the initializer; the same holds for the HE branch.
                parameters.allowSingleIons = ExtractParameter( configMap, "LEAllowSingleIons", DEFAULT_LE_ALLOW_SINGLE_IONS, BoolTryParse );
            }
            else
            {
                const bool DEFAULT_HE_ALLOW_SINGLE_IONS = true;

                parameters.minMHPlus = ExtractParameter<double>( configMap, "HEMinMHPlus", parameters.minMHPlus, double.TryParse );
                parameters.minIntensity = ExtractParameter<float>( configMap, "HEMinIntensity", parameters.minIntensity, float.TryParse );
                parameters.cutoffInten = ExtractParameter<float>( configMap, "HECutoffIntensity", parameters.cutoffInten, float.TryParse );
                parameters.allowSingleIons = ExtractParameter( configMap, "HEAllowSingleIons", DEFAULT_HE_ALLOW_SINGLE_IONS, BoolTryParse );
            }

            // Several fallbacks below are literals rather than the initializer's values. For
            // example, a missing AdcAveIonIntensity gives 40, not the 20 set above, and a missing
            // HasMobility gives false.
            parameters.reportExcludedPeptides = ExtractParameter( configMap, "ReportExcludedPeptides", parameters.reportExcludedPeptides, BoolTryParse );
            parameters.lowerC13_C12RatioFactor = ExtractParameter( configMap, "LowerC13_C12RatioFactor", parameters.lowerC13_C12RatioFactor, float.TryParse );
            parameters.hasMobility = ExtractParameter( configMap, "HasMobility", false, BoolTryParse );
            parameters.isADC = ExtractParameter( configMap, "IsADC", false, BoolTryParse );
            parameters.adcInResponseUnits = ExtractParameter( configMap, "AdcInResponseUnits", true, BoolTryParse );
            parameters.adcAveIonIntensity = ExtractParameter( configMap, "AdcAveIonIntensity", 40.0f, float.TryParse );
            parameters.adcIonOffset = ExtractParameter( configMap, "AdcIonOffset", 0.0f, float.TryParse );
            parameters.adcIntenCalMZ = ExtractParameter( configMap, "AdcIntenCalMZ", 556.2766, double.TryParse );
            parameters.adcIntenCalZ = ExtractParameter( configMap, "AdcIntenCalZ", 1, int.TryParse );
            parameters.amrtChFWHMFraction = ExtractParameter( configMap, "AmrtChFWHMFraction", 0.5f, float.TryParse );
            parameters.clusMzFwhmFraction = ExtractParameter( configMap, "ClusMzFwhmFraction", 0.5f, float.TryParse );
            parameters.amrtMzFwhmFraction = ExtractParameter( configMap, "AmrtMzFwhmFraction", 1.5f, float.TryParse );
            parameters.clusDrFwhmFraction = ExtractParameter( configMap, "ClusDrFwhmFraction", 0.5f, float.TryParse );
            // The key binFractionFWHM fills the field binFractionChrFWHM; the key names and field
            // names differ.
            parameters.binFractionChrFWHM = ExtractParameter( configMap, "binFractionFWHM", parameters.binFractionChrFWHM, float.TryParse );
            parameters.binFractionDrFWHM = ExtractParameter( configMap, "binFractionDrFWHM", parameters.binFractionDrFWHM, float.TryParse );
            parameters.minDeltaMobility = ExtractParameter( configMap, "minDeltaMobility", parameters.minDeltaMobility, float.TryParse );
            parameters.calcDriftSlope = ExtractParameter( configMap, "calcDriftSlope", parameters.calcDriftSlope, BoolTryParse );
            parameters.useMassDefectFilter = ExtractParameter( configMap, "useMassDefectFilter", parameters.useMassDefectFilter, BoolTryParse );
            parameters.massDefectFactor = ExtractParameter( configMap, "massDefectFactor", parameters.massDefectFactor, double.TryParse );
            parameters.massDefectOffset = ExtractParameter( configMap, "massDefectOffset", parameters.massDefectOffset, double.TryParse );
            parameters.minPosMassDefectAngle = ExtractParameter( configMap, "minPosMassDefectAngle", parameters.minPosMassDefectAngle, double.TryParse );
            parameters.maxNegMassDefectAngle = ExtractParameter( configMap, "maxNegMassDefectAngle", parameters.maxNegMassDefectAngle, double.TryParse );
            parameters.useLeMaxCharge = ExtractParameter( configMap, "useLeMaxCharge", parameters.useLeMaxCharge, BoolTryParse );

            // Mobility ranges, channel count and per-charge slopes are read only when HasMobility
            // resolves to true; otherwise they keep their object defaults and the slope lists are
            // not replaced.
            if( parameters.hasMobility )
            {
                parameters.mobilityFWHMStart = ExtractParameter( configMap, "MobilityFWHMStart", parameters.mobilityFWHMStart, float.TryParse );
                parameters.mobilityFWHMEnd = ExtractParameter( configMap, "MobilityFWHMEnd", parameters.mobilityFWHMEnd, float.TryParse );
                parameters.mobilityChannels = ExtractParameter( configMap, "MobilityChannels", parameters.mobilityChannels, int.TryParse );
                ExtractZSlopes( configMap, parameters );
            }

            parameters.maxCPUs = ExtractParameter( configMap, "MaxCPUs", parameters.maxCPUs, int.TryParse );
            parameters.isNegIonMode = ExtractParameter( configMap, "IsNegIonMode", parameters.isNegIonMode, BoolTryParse );

            return parameters;
        }




        /// <summary>
        /// Sets calibration flags from the lock-mass charges on offer, then uses a
        /// ChargeOffsetModel built from those options to compute offsets and apply them to the
        /// precursor and product lists.
        /// </summary>
        public double[] AdjustChargeOffsets( Talrelor.Utilities.IStatusReporter reporter, IChargeStateMassMapper accurateChargeMassMapper,
                                             List<AMRT> precursors, List<AMRT> products, String configurationXml )
        {
            ChargeOffsetModelParameters options = new ChargeOffsetModelParameters();

            // Get the xml
            var configMap = GetConfigurationParams( configurationXml, "AdjustChargeOffsetsParams" );

            // Grab the flag that determines whether we allow charge dependent offsets
            options.disableZOffset = ExtractParameter( configMap, "disableZOffset", false, BoolTryParse );
            // IsADC is read from the AdjustChargeOffsetsParams section, separately from the IsADC
            // value that GetParameters reads for deisotoping.
            options.IsADC = ExtractParameter( configMap, "IsADC", false, BoolTryParse );

            // Find out if we're using lock mass
            List<int> lockMassCharges = accurateChargeMassMapper.AvailableLockMassCharges();
            // Only charges 1 and 2 set a flag; any other lock-mass charge in the list is ignored,
            // and an empty list leaves both flags false.
            foreach( int z in lockMassCharges )
            {
                if( z == 1 )
                {
                    options.z1Calibrated = true;
                }
                else if( z == 2 )
                {
                    options.z2Calibrated = true;
                }
            }

            double[] chargeOffsets;
            {
                var chargeOffsetModel = new ChargeOffsetModel( reporter, options );

                // Now that we have the adjustment calculator, adjust the offsets
                chargeOffsets = chargeOffsetModel.CalculateChargeOffsets( precursors, products );
                // ApplyOffsets runs on the same lists after CalculateChargeOffsets, and it runs
                // even when the returned array is emptied below.
                chargeOffsetModel.ApplyOffsets( precursors, products );

                // We want to trick writing to the XML so we don't output any result.
                if( options.disableZOffset || options.IsADC )
                {
                    chargeOffsets = new double[ 0 ];
                }
            }

            return chargeOffsets;
        }
        #endregion IIsotope3D Interface Implementation

        #region IExtIdMatch3D Interface Implementation
        /// <summary>
        /// Reads binning options from the BinAmrtsParams section, builds a
        /// PrecursorProductBinCalculator, and groups products under precursors. Both double
        /// arguments are narrowed to float for the options.
        /// </summary>
        public List<PrecursorProducts> BinAmrts( Talrelor.Utilities.IStatusReporter reporter,
                                                 List<AMRT> precursors, List<AMRT> products,
                                                 double binningThreshold, IPeakWidthMapper peakWidthMapper,
                                                 double chroFWHMInMin, String configurationXml,
                                                 out double binFractionFWHM, out double driftLowHighOffset )
        {
            PrecursorProductBinCalculatorParameters options = new PrecursorProductBinCalculatorParameters
            {
                binningThreshold = (float)binningThreshold,
                chroFWHMInMin = (float)chroFWHMInMin
            };

            // Get the xml
            var configMap = GetConfigurationParams( configurationXml, "BinAmrtsParams" );

            // The key binFractionFWHM fills binFractionChrFWHM. The fallback is the value the
            // options object already holds.
            options.binFractionChrFWHM = ExtractParameter<float>( configMap, "binFractionFWHM", options.binFractionChrFWHM, float.TryParse );
            options.binFractionDrFWHM = ExtractParameter<float>( configMap, "binFractionDrFWHM", options.binFractionDrFWHM, float.TryParse );
            options.minDeltaMobility = ExtractParameter<float>( configMap, "minDeltaMobility", options.minDeltaMobility, float.TryParse );
            options.hasMobility = ExtractParameter<bool>( configMap, "HasMobility", false, BoolTryParse );
            options.maxCPUs = ExtractParameter<int>( configMap, "MaxCPUs", -1, int.TryParse );
            options.binByCharge = ExtractParameter<bool>( configMap, "BinByCharge", false, BoolTryParse );
            // A missing MaxPrecProductRatio gives -1; MaxCPUs also falls back to -1 instead of the
            // options object's own value.
            options.maxPrecProductRatio = ExtractParameter<float>( configMap, "MaxPrecProductRatio", -1, float.TryParse );
            options.filterStrongAnchors = ExtractParameter<bool>( configMap, "FilterStrongAnchors", false, BoolTryParse );

            options.rdifFilterEnable = ExtractParameter<bool>( configMap, "RDIFFilter", false, BoolTryParse );
            // The parameter file name is read only when RDIFFilter resolves to true; otherwise
            // rdifParameterFile keeps its object default.
            if( options.rdifFilterEnable )
            {
                options.rdifParameterFile = ExtractParameter( configMap, "RDIFParamFile", String.Empty );
            }

            // Mobility ranges and channel count are read only when HasMobility resolves to true.
            if( options.hasMobility )
            {
                options.mobilityFWHMStart = ExtractParameter<float>( configMap, "MobilityFWHMStart", options.mobilityFWHMStart, float.TryParse );
                options.mobilityFWHMEnd = ExtractParameter<float>( configMap, "MobilityFWHMEnd", options.mobilityFWHMEnd, float.TryParse );
                options.mobilityChannels = ExtractParameter<int>( configMap, "MobilityChannels", options.mobilityChannels, int.TryParse );
            }

            PrecursorProductBinCalculator prodCalc = new PrecursorProductBinCalculator( reporter, peakWidthMapper, options );

            List<PrecursorProducts> binnedProducts = prodCalc.CreatePrecursorProductTable( precursors, products );
            // Both out values are read from the calculator after the table is built, so they
            // reflect its state once CreatePrecursorProductTable has returned.
            binFractionFWHM = prodCalc.BinFractionChrFWHM;
            driftLowHighOffset = prodCalc.DriftLowHighOffset;

            return binnedProducts;
        }

        /// <summary>
        /// Uses the same BinAmrtsParams section and the same option handling as BinAmrts, so one
        /// configuration block drives both. The result groups products by precursor charge cluster
        /// instead of by single precursor.
        /// </summary>
        public List<AmrtChargeClusterProducts> BinChargeClusters( Talrelor.Utilities.IStatusReporter reporter,
                                                                  List<AMRT> precursors, List<AMRT> products,
                                                                  double binningThreshold, IPeakWidthMapper peakWidthMapper,
                                                                  double chroFWHMInMin, String configurationXml,
                                                                  out double binFractionFWHM, out double driftLowHighOffset )
        {
            PrecursorProductBinCalculatorParameters options = new PrecursorProductBinCalculatorParameters
            {
                binningThreshold = (float)binningThreshold,
                chroFWHMInMin = (float)chroFWHMInMin
            };

            // Get the xml
            var configMap = GetConfigurationParams( configurationXml, "BinAmrtsParams" );

            // Use all the parameters pulled from the current configuration xml.
            options.binFractionChrFWHM = ExtractParameter<float>( configMap, "binFractionFWHM", options.binFractionChrFWHM, float.TryParse );
            // As in BinAmrts, a failed parse keeps the value the options object already holds.
            options.binFractionDrFWHM = ExtractParameter<float>( configMap, "binFractionDrFWHM", options.binFractionDrFWHM, float.TryParse );
            options.minDeltaMobility = ExtractParameter<float>( configMap, "minDeltaMobility", options.minDeltaMobility, float.TryParse );
            options.hasMobility = ExtractParameter<bool>( configMap, "HasMobility", false, BoolTryParse );
            options.maxCPUs = ExtractParameter<int>( configMap, "MaxCPUs", -1, int.TryParse );
            options.binByCharge = ExtractParameter<bool>( configMap, "BinByCharge", false, BoolTryParse );
            options.maxPrecProductRatio = ExtractParameter<float>( configMap, "MaxPrecProductRatio", -1, float.TryParse );
            options.filterStrongAnchors = ExtractParameter<bool>( configMap, "FilterStrongAnchors", false, BoolTryParse );
            // RDIFParamFile below is read only when this flag is true.
            options.rdifFilterEnable = ExtractParameter<bool>( configMap, "RDIFFilter", false, BoolTryParse );
            if( options.rdifFilterEnable )
            {
                options.rdifParameterFile = ExtractParameter( configMap, "RDIFParamFile", String.Empty );
            }

            // Without HasMobility these mobility settings keep the options object's defaults.
            if( options.hasMobility )
            {
                options.mobilityFWHMStart = ExtractParameter<float>( configMap, "MobilityFWHMStart", options.mobilityFWHMStart, float.TryParse );
                options.mobilityFWHMEnd = ExtractParameter<float>( configMap, "MobilityFWHMEnd", options.mobilityFWHMEnd, float.TryParse );
                options.mobilityChannels = ExtractParameter<int>( configMap, "MobilityChannels", options.mobilityChannels, int.TryParse );

            }

            // A new calculator is built for every call, so no bins carry over from earlier calls.
            PrecursorProductBinCalculator prodCalc = new PrecursorProductBinCalculator( reporter, peakWidthMapper, options );

            // The out values are read only after the cluster table is built.
            List<AmrtChargeClusterProducts> binnedProducts = prodCalc.CreateChargeClusterProductTable( precursors, products );
            binFractionFWHM = prodCalc.BinFractionChrFWHM;
            driftLowHighOffset = prodCalc.DriftLowHighOffset;

            return binnedProducts;
        }
        #endregion IExtIdMatch3D Interface Implementation

        /// <summary>
        /// Takes charge-cluster bins from BinChargeClusters and turns them into per-precursor bins,
        /// using options read the same way from BinAmrtsParams. Unlike the two binning methods, it
        /// returns no bin-fraction or drift offsets.
        /// </summary>
        public List<PrecursorProducts> CollapseCCBins( Talrelor.Utilities.IStatusReporter reporter,
                                                       List<AmrtChargeClusterProducts> ccProducts,
                                                       double binningThreshold, IPeakWidthMapper peakWidthMapper,
                                                       double chroFWHMInMin, String configurationXml )
        {
            PrecursorProductBinCalculatorParameters options = new PrecursorProductBinCalculatorParameters
            {
                binningThreshold = (float)binningThreshold,
                chroFWHMInMin = (float)chroFWHMInMin
            };

            // Get the xml
            var configMap = GetConfigurationParams( configurationXml, "BinAmrtsParams" );

            // Use all the parameters pulled from the current configuration xml.
            options.binFractionChrFWHM = ExtractParameter<float>( configMap, "binFractionFWHM", options.binFractionChrFWHM, float.TryParse );
            // Matching these keys to BinAmrts lets one BinAmrtsParams section give the same
            // settings when bins are collapsed.
            options.binFractionDrFWHM = ExtractParameter<float>( configMap, "binFractionDrFWHM", options.binFractionDrFWHM, float.TryParse );
            options.minDeltaMobility = ExtractParameter<float>( configMap, "minDeltaMobility", options.minDeltaMobility, float.TryParse );
            options.hasMobility = ExtractParameter<bool>( configMap, "HasMobility", false, BoolTryParse );
            options.maxCPUs = ExtractParameter<int>( configMap, "MaxCPUs", -1, int.TryParse );
            options.binByCharge = ExtractParameter<bool>( configMap, "BinByCharge", false, BoolTryParse );
            options.maxPrecProductRatio = ExtractParameter<float>( configMap, "MaxPrecProductRatio", -1, float.TryParse );
            // This key is spelled as in BinAmrts and BinChargeClusters, since dictionary lookups
            // are case-sensitive.
            options.filterStrongAnchors = ExtractParameter<bool>( configMap, "FilterStrongAnchors", false, BoolTryParse );
            // The RDIF file name is read only when RDIFFilter resolves to true.
            options.rdifFilterEnable = ExtractParameter<bool>( configMap, "RDIFFilter", false, BoolTryParse );
            if( options.rdifFilterEnable )
            {
                options.rdifParameterFile = ExtractParameter( configMap, "RDIFParamFile", String.Empty );
            }

            // Mobility keys are read only when HasMobility resolves to true.
            if( options.hasMobility )
            {
                options.mobilityFWHMStart = ExtractParameter<float>( configMap, "MobilityFWHMStart", options.mobilityFWHMStart, float.TryParse );
                options.mobilityFWHMEnd = ExtractParameter<float>( configMap, "MobilityFWHMEnd", options.mobilityFWHMEnd, float.TryParse );
                options.mobilityChannels = ExtractParameter<int>( configMap, "MobilityChannels", options.mobilityChannels, int.TryParse );
            }

            // The calculator is used only for CollapseCCBins here; its bin-fraction and drift
            // properties are not read.
            PrecursorProductBinCalculator prodCalc = new PrecursorProductBinCalculator( reporter, peakWidthMapper, options );

            List<PrecursorProducts> binnedProducts = prodCalc.CollapseCCBins( ccProducts );

            return binnedProducts;
        }

        /// <summary>
        /// Builds a LockMassByCharge from the charge-state mapper for each call and hands both AMRT
        /// lists to it. The method returns nothing, so any correction shows up in the objects held
        /// by those lists.
        /// </summary>
        public void CorrectLockMass( Talrelor.Utilities.IStatusReporter reporter, List<AMRT> precursors, List<AMRT> products, IChargeStateMassMapper accurateChargeMassMapper )
        {
            LockMassByCharge lockMassCorrector = new LockMassByCharge( accurateChargeMassMapper );

            // Iterate over the amrt (could be peptide lists) correcting the precursor and products peptide lists by their respective lock mass frequency errors
            lockMassCorrector.ApplyAdditionalLockMass( precursors, products );
        }
    }
}
