/*
 * Gathers the settings for a processing run from four sources, applied in a fixed order by the
 * constructor: built-in defaults, the records of an input binary file, the command line, and an
 * optional override parameter file found near the program or in the working directory. After
 * parsing, the constructor loads an isotope model file and checks the merged settings. Problems go
 * into an error text and clear a validity flag; they are not raised as exceptions. Most settings
 * are fields or properties tagged with Option attributes, and parsing, validation, help and the
 * parameter report are delegated to an OptionProcessor built over this instance. Output file paths
 * are derived from the raw file's base name and two output directories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using Talrelor.IADBs;
using Talrelor.Utilities;

namespace Talrelor.Processing.Math.Isotope3D
{
    /// <summary>
    /// Every setting is in place once the constructor returns; callers should check IsValid and
    /// Errors before using the values, because missing input records and failed checks only clear
    /// the flag and add error text.
    /// </summary>
    class InputParams
    {
        /// <summary>
        /// Runs the setting sources in sequence, so each later step sees the values left by the
        /// earlier ones: defaults, input file records, command line, override file, then the
        /// isotope model and the final checks.
        /// </summary>
        public InputParams(string[] args)
        {
            // Defaults must come first because the file reader and option parsing below overwrite
            // these fields; calling SetDefaults later would discard the parsed values.
            SetDefaults();
            // The processor must exist before ParseCommandLine below and before OverrideCmdline,
            // which parses through it a second time.
            InitializeOptions();

            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length > 0)
            {
                _copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }

            // The logged command line starts with the full executable path and quotes arguments
            // that contain spaces.
            _cmdLine = GetCommandline(args, true);

            // Keys are matched ignoring case, so -maxcpus and -maxCPUs land on one entry; the
            // override file uses the same comparer.
            Dictionary<string, List<string>> argMap = new Dictionary<string, List<string>>(StringComparer.CurrentCultureIgnoreCase);
            MapArgs(args, argMap);

            List<string> inputFileArgs;
            // The three input-file switches are tried in this order and the first present one
            // wins; whichever switch is used, the file is read as binary records.
            if (argMap.TryGetValue("-inputXMLFileName", out inputFileArgs) || argMap.TryGetValue("-inputBinaryFileName", out inputFileArgs) || argMap.TryGetValue("-inputFileName", out inputFileArgs))
            {
                // The file is read only when the switch has exactly one value and that path
                // exists; otherwise the file-derived settings keep their defaults.
                if (inputFileArgs != null && inputFileArgs.Count == 1 && File.Exists(inputFileArgs[0]))
                {
                    ReadBinaryParams(inputFileArgs[0]);
                }
            }

            // The command line is parsed with this flag passed as false, whereas OverrideCmdline
            // passes true for the override file.
            bool ignoreDefaults = true;
            _optProcessor.ParseCommandLine(argMap, !ignoreDefaults);

            // The override file is applied after the command line, so its switches are parsed
            // last.
            OverrideCmdline();
            // Runs after parsing because -isotopeModel may have set IsotopeModelFile.
            GetIsotopeModel();
            // Validation comes last so it checks the fully merged settings.
            ValidateParameters();
        }

        public const double ResolutionScale = 2.0d;

        /// <summary>
        /// Divisor for the default retention-time bin fraction: 1/7, about 0.1429 of the
        /// chromatographic FWHM.
        /// </summary>
        private const float FWHM_BIN_SCALE = 7.0f;

        /// <summary>
        /// Per-charge slope bounds; elements created by the list's factory start at 0 here and at
        /// float.MaxValue in the maximum list, so an unset charge leaves its range open.
        /// </summary>
        [Option("-MinSlopeZ1", "De-Isotope", "Minimum slope for Z1 to ZN", "slope")]
        private AutoGrowList<float> _minSlopesZ = new AutoGrowList<float>(8, () => 0.0f);

        [Option("-MaxSlopeZ1", "De-Isotope", "Maximum slope for Z1 to ZN", "slope")]
        private AutoGrowList<float> _maxSlopesZ = new AutoGrowList<float>(8, () => float.MaxValue);

        /// <summary>
        /// Returns the field itself, not a copy, so changes made by a caller affect these settings.
        /// </summary>
        public List<float> MinSlopesZ
        {
            get { return _minSlopesZ; }
        }

        public List<float> MaxSlopesZ
        {
            get { return _maxSlopesZ; }
        }

        private OptionProcessor _optProcessor;

        /// <summary>
        /// The processor is given this instance; the Option attributes on its fields and properties
        /// carry switch names, help groups, argument hints and report titles.
        /// </summary>
        private void InitializeOptions()
        {
            _optProcessor = new OptionProcessor(new List<object> { this });
        }

        [Option("-binIntenThreshold", "Binning", "Minimum intensity for a bin", "threshold", Title = "BinIntenThreshold")]
        private float _binningIntenThreshold = 0.0f;

        private double _driftLowHighOffset;

        /// <summary>
        /// Chromatographic FWHM; 0.5 from SetDefaults, replaced by nominalChromFWHM from a binary
        /// file or ChromFWHM_Min from XML parameters.
        /// </summary>
        [Option(Title = "chromFWHM", Format = "{0:F4}")]
        private float _chromFWHM;

        [Option("-TDC", "Acquisition", "Disable ppm offset correction in TDC mode", "0|1", DefaultArgument = "1", MinArgs = 0)]
        private bool _disableZOffset;

        [Option("-bPKLOutput", "File I/O", "Write Binned components as MassLynx PKL", "0|1", DefaultArgument = "1", MinArgs = 0)]
        private bool _bOutputPKL;

        [Option("-minLEMHPlus", "Acquisition", "Minimum LE MHPlus", "minVal", Title = "LE MHPlus threshold")]
        private double _minLEMHPlus;

        [Option("-minHEMHPlus", "Acquisition", "Minimum HE MHPlus", "minVal", Title = "HE MHPlus threshold")]
        private double _minHEMHPlus;

        [Option("-minLEIntenThreshold", "Acquisition", "Minimum LE Intensity Threshold", "minVal", Title = "LE Inten threshold")]
        private double _minLEIntenThreshold;

        [Option("-minHEIntenThreshold", "Acquisition", "Minimum HE Intensity Threshold", "minVal", Title = "HE Inten threshold")]
        private double _minHEIntenThreshold;

        private float _interScanTimeMin;
        private bool _isDDA;
        private bool _isADC;
        private float _adcAveIonIntensity;
        private float _adcIonOffset;
        /// <summary>
        /// Cleared by the file readers and the output checks; IsValid combines it with the
        /// processor's own state.
        /// </summary>
        private bool _isValid;

        [Option("-lowerRatioFactor", "De-isotype", "A1/A0 maximum", "factor", Title = "Low C13/C12 Ratio Factor")]
        private float _lowerC13_C12RatioFactor;

        [Option("-upperRatioFactor", "De-isotype", "A0/A1 maximum", "factor", Title = "High C13/C12 Ratio Factor")]
        private float _upperC13_C12RatioFactor;

        private int _pulsesPerSpectrum;
        private float _pusherFrequency;
        private float _scanTimeSeconds;

        /// <summary>
        /// Default 1/7 of the chromatographic FWHM; SetDefaults restates it, and ReadBinaryParams
        /// replaces it when the file holds a positive fraction.
        /// </summary>
        [Option("-binFractionFWHM", "Binning", "Sets retention time bin width", "fraction", Title = "binFractionFWHM", Format = "{0:F4}")]
        private float _binFractionChrFwhm = 1.0f / FWHM_BIN_SCALE;

        [Option("-binFractionDrFWHM", "Binning", "Sets drift bin width", "fraction", Title = "binFractionDrFWHM", Format = "{0:F4}")]
        private float _binFractionDrFwhm = 0.5f;

        [Option(Title = "Bin fraction of Rt FWHM", Format = "{0:F2}")]
        public float BinFractionChrFWHM { get { return _binFractionChrFwhm; } set { _binFractionChrFwhm = value; } }

        [Option(Title = "Bin fraction of Dr FWHM", Format = "{0:F2}")]
        public float BinFractionDrFWHM { get { return _binFractionDrFwhm; } set { _binFractionDrFwhm = value; } }

        [Option("-minDeltaMobility", "Binning", "Sets an absolute minimum bin width", "deltaDrift", Title = "Minimum Delta Mobility", Format = "{0:F1}")]
        public float MinDeltaMobility { get; set; }


        [Option("-useLeMaxCharge", "De-Isotope", "Don't allow HE amrts with charge greater than aligning precursors", "0|1", Title = "Use LE Max Charge for HE", DefaultArgument = "1", MinArgs = 0)]
        public bool UseLeMaxCharge { get; set; }

        [Option("-UseMassDefectFilter", "Mass Defect", "Maximum slope for Z1 to ZNEnables filtering with the mass defect filter", "0|1", Title = "Use Mass Defect Filter", DefaultArgument = "1", MinArgs = 0)]
        public bool UseMassDefectFilter { get; set; }

        [Option("-massDefectFactor", "Mass Defect", "Factor to scale mass", "factor", Title = "Mass Defect Factor")]
        public double MassDefectFactor { get; set; }

        [Option("-massDefectOffset", "Mass Defect", "Offset for mass defect to center the modulo fraction about 0", "offset", Title="Mass Defect Offset")]
        public double MassDefectOffset { get; set; }

        [Option("-massDefectMinPosAngle", "Mass Defect", "Minimum positive angle for retaining masses", "angle", Title = "Min Pos Mass Defect Angle")]
        public double MassDefectMinPosAngle { get; set; }

        [Option("-massDefectMaxNegAngle", "Mass Defect", "Maximum negative angle for retaining masses", "angle", Title = "Max Neg Mass Defect Angle")]
        public double MassDefectMaxNegAngle { get; set; }

        [Option("-maxPrecProductRatio", "Binning", "Sets the minimum intensity of amrts in a bin as a ratio to the precursor intensity.", "ratio", Title = "Max Ratio of precursor to product")]
        public float MaxPrecProductRatio { get; set; }

        [Option("-filterStrongAnchors", "Binning", "Prevents residuals, BMax and complements from appearing in any other bins", "0|1", Title = "Strong Anchors only in 1 bin", DefaultArgument = "1", MinArgs = 0)]
        public bool FilterStrongAnchors { get; set; }

        [Option("-enableRDIF", "Binning", "Enables RDIF processing", "0|1", Title = "Enable RDIF Filter", DefaultArgument = "1", MinArgs = 0)]
        public bool RDIFFilter { get; set; }

        [Option("-rdifParamFile", "Binning", "XML file overriding default RDIF parameters", "filename", Title = "RDIF Parameter File", IsFile = true, IsInput = true)]
        public string RDIFParamFile { get; set; }

        public double DriftLowHighOffset { get { return _driftLowHighOffset; } set { _driftLowHighOffset = value; } }

        /// <summary>
        /// Computed in the field initializer, once for each instance, from the assembly version
        /// numbers.
        /// </summary>
        DateTime _buildDateTime = CalcBuildDateTime();
        string _baseFilename = String.Empty;
        string _cmdLine = String.Empty;
        string _copyright = "Copyright © Talrelor Corp. 2013-2015";
        /// <summary>
        /// ReadBinaryParams restores this same value, and ParseXMLParams reads it from the
        /// deadTimeChannels key.
        /// </summary>
        int _deadTimeChannels = 14;

        /// <summary>
        /// Stays -1 unless -maxCPUs supplies a count.
        /// </summary>
        [Option("-maxCPUs", "Processing", "Maximum number of cores to use for processing", "numCores", Title = "Max CPUs")]
        int _maxCPUs = -1;
        string _isotopeModel = String.Empty;

        /// <summary>
        /// Errors found by this class; the Errors property appends it after the processor's
        /// messages.
        /// </summary>
        StringBuilder _errorStream = new StringBuilder();

        /// <summary>
        /// All three input switches write this one field; only -inputFileName has a report title
        /// and is listed in help.
        /// </summary>
        [Option("-inputXMLFileName", "File I/O", "Input File", "inputFile", IsFile = true, IsInput = true, IsRequired = true, ListInHelp = false)]
        [Option("-inputFileName", "File I/O", "Input File", "inputFile", Title = "Input File:", IsFile = true, IsInput = true, IsRequired = true)]
        [Option("-inputBinaryFileName", "File I/O", "Input File", "inputFile", IsFile = true, IsInput = true, IsRequired = true, ListInHelp = false)]
        string _inputBinaryFile = String.Empty;

        int _adcIntenCalZ = 1;
        double _adcIntenCalMz = 556.2766;
        bool _adcInResponseUnits = true;

        /// <summary>
        /// Directory for the spectrum, PKL and MGF files; all three switches write this one field.
        /// </summary>
        [Option("-outputDirName", "File I/O", "Output Directory", "outputDirectory", IsDirectory = true, IsRequired = true)]
        [Option("-outputBinaryDirName", "File I/O", "Output Directory", "outputDirectory", IsDirectory = true, IsRequired = true, ListInHelp = false)]
        [Option("-outputXMLDirName", "File I/O", "Output Directory", "outputDirectory", IsDirectory = true, IsRequired = true, ListInHelp = false)]
        string _outputDir = String.Empty;

        /// <summary>
        /// Optional directory for the CSV, log and binning files. When it is empty, Path.Combine
        /// returns the base name alone, so those paths resolve against the working directory.
        /// </summary>
        [Option("-outputUserDirName", "File I/O", "Optional Output Directory", "outputDirectory", IsDirectory = true)]
        string _outputUserDir = String.Empty;

        /// <summary>
        /// Empty unless an override parameter file was found; OutputParameters prints it only then.
        /// </summary>
        string _overrideCmdline = string.Empty;
        /// <summary>
        /// Filled by ReadXMLParams; a later parameter with a duplicate name overwrites the earlier
        /// one.
        /// </summary>
        Dictionary<string, string> _paramMap = new Dictionary<string, string>();
        string _progname = string.Empty;

        [Option(Title = "RawFile:", IsFile = true, IsInput = true)]
        string _rawFile = String.Empty;

        /// <summary>
        /// Default detection thresholds, replaced by the values stored in the input file.
        /// </summary>
        float _threshold3dHE = 100;
        float _threshold3dLE = 250;
        float _threshold4dHE = 100;
        float _threshold4dLE = 100;

        /// <summary>
        /// Drift peak widths at the first and last bin; defaults 5 and 8, overwritten from the
        /// input file.
        /// </summary>
        [Option("-mobilityFWHMStart", "Peak Widths", "Mobility FWHM of first bin", "startFWHM")]
        float _mobilityFWHMStart = 5.0f;

        [Option("-mobilityFWHMEnd", "Peak Widths", "Mobility FWHM of last bin", "endFWHM")]
        float _mobilityFWHMEnd = 8.0f;

        /// <summary>
        /// Tolerance fractions of the m/z, retention and drift FWHM; neither file reader touches
        /// them and they have no setters.
        /// </summary>
        [Option("-amrtMzFwhmFraction", "Peak Widths", "Alignment of mass of ions in an amrt", "fraction", Title = "Amrt m/z FWHM fraction", Format = "{0:F2}")]
        float _amrtMzFwhmFraction = 1.5f;

        [Option("-clusMzFwhmFraction", "Peak Widths", "Alignment of mass of ions in a cluster", "fraction", Title = "Cluster m/z FWHM fraction", Format = "{0:F2}")]
        float _clusMzFwhmFraction = 0.5f;

        [Option("-amrtChFWHMFraction", "Peak Widths", "Alignment of rt of ions in an amrt", "fraction", Title = "Amrt Chrom FWHM fraction", Format = "{0:F2}")]
        float _amrtChFWHMFraction = 0.5f;

        [Option("-clusDrFwhmFraction", "Peak Widths", "Alignment of drift of ions in a cluster", "fraction", Title = "Cluster Drift FWHM fraction", Format = "{0:F2}")]
        float _clusDrFwhmFraction = 0.5f;

        /// <summary>
        /// Drift channel count. ParseXMLParams raises any smaller value to 200, while
        /// ReadBinaryParams copies the file value as it is, including 0.
        /// </summary>
        int _mobilityChannels = 200;
        List<string> _unrecognizedArgs = new List<string>();
        List<string> _missingArgs = new List<string>();
        bool _isTOF = true;

        [Option("-WriteAllIonsToCSV", "File I/O", "Writes all ions to .csv output", "0|1", Title = "Include All ions in the .csv", DefaultArgument = "1", MinArgs = 0)]
        bool _writeAllIonsToCSV = true;

        /// <summary>
        /// Sets the baseline for options that have no field initializer and restates some
        /// initializer values; it runs before any source is parsed.
        /// </summary>
        private void SetDefaults()
        {
            // Program name without its directory, printed centred in the report banner.
            _progname = Path.GetFileName(Application.ExecutablePath);

            _isValid = true;
            _isDDA = false;
            _chromFWHM = 0.5f;
            // A resolution of 10000 gives a ppmThreshold of 1e6 / 20000 = 50, and MaxZNumIon also
            // uses it.
            _msResolution = 10000;
            _lowerC13_C12RatioFactor = 3.0f;
            _upperC13_C12RatioFactor = 3.0f;
            _binFractionChrFwhm = 1.0f / FWHM_BIN_SCALE;
            _binFractionDrFwhm = 0.5f;
            MinDeltaMobility = 1.5f;
            _binningIntenThreshold = 0.0f;
            OutputXMLFile = true;
            OutputBinaryFile = true;
            OutputMGF = false;
            OutputBinningFile = false;
            IonsToBinary = true;
            IsNegIonMode = false;
            UseLeMaxCharge = true;
            UseMassDefectFilter = false;
            CalcDriftSlope = true;
            BinByCharge = true;
            MassDefectFactor = 0.99952;
            MassDefectOffset = -0.027;
            MassDefectMinPosAngle = 1.42;
            MassDefectMaxNegAngle = -1.35;
            MaxPrecProductRatio = -1;
            FilterStrongAnchors = true;
            RDIFFilter = false;
        }

        private void ValidateOptions()
        {
            _optProcessor.ValidateOptions();
        }

        [Option("-calcDriftSlope", "De-Isotope", "Calculates the mass/drift slope separating charge 1 from 2", "0|1", Title = "Calculate Drift Slope", DefaultArgument = "1", MinArgs = 0)]
        public bool CalcDriftSlope { get; set; }

        [Option("-binByCharge", "Binning", "Enables limiting the charge of binned amrts based on the charge le", "0|1", Title = "Bin rules include charge", DefaultArgument = "1", MinArgs = 0)]
        public bool BinByCharge { get; set; }

        public float BinningIntenThreshold { get { return _binningIntenThreshold; } }

        public string Copyright { get { return _copyright; } }

        [Option("-isotopeModel", "File I/O", "Isotope Model File", "modelFilename.xml", Title = "Isotope Model File", IsFile = true, IsInput = true)]
        public string IsotopeModelFile { get; private set; }

        /// <summary>
        /// Yields bool.TrueString only while the built-in model is in use, and null once a model
        /// file has been read.
        /// </summary>
        [Option(Title = "Default Isotope Model")]
        public string IsIsotopeModelDefault { get { return string.IsNullOrEmpty(_isotopeModel) ? bool.TrueString : null; } }

        [Option(Title = "Isotope Model", Format = "\n{0}")]
        public string IsotopeModel
        {
            // Falls back to an embedded XML model when no model file text was loaded, so callers
            // always receive a model document.
            get
            {
                if (string.IsNullOrEmpty(_isotopeModel))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
                    sb.AppendLine(@"<Elements>");
                    sb.AppendLine(@"  <Element Name=""Carbon"" AveMassPer=""23.13017966"" />");
                    sb.AppendLine(@"  <Element Name=""Nitrogen"" AveMassPer=""80.62539708"" />");
                    sb.AppendLine(@"  <Element Name=""Sulfur"" AveMassPer=""719.6894591"" />");
                    sb.AppendLine(@"  <Element Name=""Oxygen"" AveMassPer=""66.54172738"" />");
                    sb.AppendLine(@"  <Element Name=""Hydrogen"" AveMassPer=""13.28137089"" />");
                    sb.AppendLine(@"  <!--<Element Name=""Chlorine"" FixedCount=""1"" />-->");
                    sb.AppendLine(@"</Elements>");
                    return sb.ToString();
                }
                return _isotopeModel;
            }
        }

        public int MaxCPUs { get { return _maxCPUs; } }

        public double MinLEMHPlus { get { return _minLEMHPlus; } }

        public double MinHEMHPlus { get { return _minHEMHPlus; } }

        public double MinLEIntenThreshold { get { return _minLEIntenThreshold; } }

        public double MinHEIntenThreshold { get { return _minHEIntenThreshold; } }

        public string ProgName { get { return _progname; } }

        /// <summary>
        /// Set from the input: by the drift channel count for binary files and by the 4D threshold
        /// keys for XML parameters.
        /// </summary>
        public bool HasMobility { get; set; }

        [Option("-NegIonMode", "Acquisition", "Isotope Model File", "0|1", Title = "Is Neg Ion Mode", DefaultArgument = "1", MinArgs = 0)]
        public bool IsNegIonMode { get; set; }

        public string AcquiredName { get; set; }

        public string AcquiredDate { get; set; }

        public string AcquiredTime { get; set; }

        public string SampleDescription { get; set; }

        public string InstrumentModel { get; set; }

        public string InstrumentSerialNumber { get; set; }

        public bool IsTOF { get { return _isTOF; } set { _isTOF = value; } }

        [Option("-writeBinary", "File I/O", "Writes the spectrum file as .bin", "0|1", DefaultArgument = "1", MinArgs = 0)]
        public bool OutputBinaryFile { get; set; }

        [Option("-WriteBinningFile", "File I/O", "Writes the binned components as .csv", "0|1", DefaultArgument = "1", MinArgs = 0)]
        public bool OutputBinningFile { get; set; }

        [Option("-IonsToBinary", "File I/O", "Add ions to .bin file", "0|1", Title = "Save Ions To Binary", DefaultArgument = "1", MinArgs = 0)]
        public bool IonsToBinary { get; set; }

        [Option("-WriteXML", "File I/O", "Writes the spectrum file as .xml file", "0|1", DefaultArgument = "1", MinArgs = 0)]
        public bool OutputXMLFile { get; set; }

        public bool WriteAllIonsToCSV { get { return _writeAllIonsToCSV; } set { _writeAllIonsToCSV = value; } }

        [Option("-disableSingleHE", "De-Isotope", "Don't allow singleton HE ions", "0|1", Title = "Disable Single Ion Amrts in HE", DefaultArgument = "1", MinArgs = 0)]
        public bool DisableSingleHE { get; set; }

        public DateTime BuildDateTime { get { return _buildDateTime; } }

        public float ChromFWHM { get { return _chromFWHM; } }

        public string CommandLine { get { return _cmdLine; } }

        /// <summary>
        /// CSV, log and binning files go to the user directory, while spectrum, PKL and MGF files
        /// go to the main output directory; all of them use the raw file's base name.
        /// </summary>
        [Option(Title = "Output File:", IsFile = true)]
        public string CSVFile { get { return Path.Combine(_outputUserDir, _baseFilename) + "_Pep3DAMRT.csv"; } }
        public int DeadTimeChannels { get { return _deadTimeChannels; } }

        [Option(Title = "Disable Z Offset Calculation")]
        public bool DisableZOffset { get { return _disableZOffset; } }

        /// <summary>
        /// Joins the option processor's errors with those recorded here, with the processor's
        /// messages first.
        /// </summary>
        public string Errors { get { return _optProcessor.ErrorStream.ToString() + _errorStream.ToString(); } }
        public string InputBinaryFile { get { return _inputBinaryFile; } }
        public float InterScanTimeMin { get { return _interScanTimeMin; } }
        public bool IsDDA { get { return _isDDA; } }

        [Option(Title = "Processing ADC Data")]
        public bool IsADC { get { return _isADC; } }

        [Option(Title = "ADC Cal Ave Ion Intensity")]
        public float AdcAveIonIntensity { get { return _adcAveIonIntensity; } }

        [Option(Title = "ADC Ion Offset")]
        public float AdcIonOffset { get { return _adcIonOffset; } }

        [Option(Title = "Charge of Calibration ion")]
        public int AdcIntenCalZ { get { return _adcIntenCalZ; } }
        public bool ADCInResponseUnits { get { return _adcInResponseUnits; } }

        [Option(Title = "m/z of Calibration ion")]
        public double AdcIntenCalMz { get { return _adcIntenCalMz; } }
        public bool IsUserOutputEnabled { get { return !string.IsNullOrEmpty(_outputUserDir); } }
        /// <summary>
        /// True only when both the option checks and this class's own file and output checks
        /// passed.
        /// </summary>
        public bool IsValid { get { return _optProcessor.IsValid && _isValid; } }

        public string LogFilename { get { return Path.Combine(_outputUserDir, _baseFilename) + "_Pep3DLog.txt"; } }
        public float LowerC13_C12RatioFactor { get { return _lowerC13_C12RatioFactor; } }
        public double MsResolution { get { return _msResolution; } }
        public string OutputDir { get { return _outputDir; } }

        public bool OutputPKL { get { return _bOutputPKL; } }

        [Option("-bMGFOutput", "File I/O", "Write binned components as .MGF file", "0|1", DefaultArgument = "1", MinArgs = 0)]
        public bool OutputMGF { get; set; }

        [Option("-collapseChargeClusters", "File I/O", "Write PKL/MFG binnned to the AMRT", "0|1", DefaultArgument = "1", MinArgs = 0)]
        public bool CollapseChargeClusters { get; set; }

        public string OutputUserDir { get { return _outputUserDir; } }
        public string OverrideCommandLine { get { return _overrideCmdline; } }
        public Dictionary<string, string> ParamMap { get { return _paramMap; } }

        [Option(Title = "PKL File:", IsFile = true)]
        public string PKLFile { get { return OutputPKL ? Path.Combine(_outputDir, _baseFilename) + "_Pep3DAMRT.pkl" : String.Empty; } }

        [Option(Title = "MGF File:", IsFile = true)]
        public string MGFFile { get { return OutputMGF ? Path.Combine(_outputDir, _baseFilename) + "_Pep3DAMRT.mgf" : String.Empty; } }

        /// <summary>
        /// Half the peak width in ppm at the set resolution: 1e6 / (2 × 10000) = 50.
        /// </summary>
        [Option(Title = "ppm", Format = "{0:F2}")]
        public double ppmThreshold { get { return 1000000.0 / (2 * _msResolution); } }

        public int PulsesPerSpectrum { get { return _pulsesPerSpectrum; } }
        public float PusherFrequency { get { return _pusherFrequency; } }
        public string RawFile { get { return _rawFile; } }
        public float ScanTimeSeconds { get { return _scanTimeSeconds; } }

        [Option(Title = "XML File:", IsFile = true)]
        public string SpectrumXmlFile { get { return OutputXMLFile ? Path.Combine(_outputDir, _baseFilename) + "_Pep3D_Spectrum.xml" : string.Empty; } }

        [Option(Title = "Binary File:", IsFile = true)]
        public string SpectrumBinaryFile { get { return OutputBinaryFile ? Path.Combine(_outputDir, _baseFilename) + "_Pep3D_Spectrum.bin" : String.Empty; } }

        [Option(Title = "Binning File:", IsFile = true)]
        public string BinningFile { get { return OutputBinningFile ? Path.Combine(_outputUserDir, _baseFilename) + "_Pep3D_bins.csv" : String.Empty; } }
        
        public float AmrtMzFwhmFraction { get { return _amrtMzFwhmFraction; } }
        public float ClusDrFwhmFraction { get { return _clusDrFwhmFraction; } }
        public float AmrtChFWHMFraction { get { return _amrtChFWHMFraction; } }
        public float ClusMzFwhmFraction { get { return _clusMzFwhmFraction; } }

        [Option(Title = "Mobility FWHM start", Format = "{0:F3}")]
        public float MobilityFWHMStart { get { return _mobilityFWHMStart; } }

        [Option(Title = "Mobility FWHM end", Format = "{0:F3}")]
        public float MobilityFWHMEnd { get { return _mobilityFWHMEnd; } }

        public int MobilityChannels { get { return _mobilityChannels; } }
        public float Threshold3dHE { get { return _threshold3dHE; } }
        public float Threshold3dLE { get { return _threshold3dLE; } }
        public float Threshold4dHE { get { return _threshold4dHE; } }
        public float Threshold4dLE { get { return _threshold4dLE; } }
        public float UpperC13_C12RatioFactor { get { return _upperC13_C12RatioFactor; } }
        /// <summary>
        /// The full assembly version; the report header prints Application.ProductVersion instead.
        /// </summary>
        public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Help text is written entirely by the option processor from the Option attributes.
        /// </summary>
        public void Usage(TextWriter writer)
        {
            _optProcessor.WriteHelp(writer);
        }

        /// <summary>
        /// Set by SetDefaults, by either file reader and by -msResolution; ppmThreshold and
        /// MaxZNumIon are derived from it.
        /// </summary>
        [Option("-msResolution", "Peak Widths", "Instrument Resolution", "resolution", Title = "msResolution", Format = "{0:F4}")]
        double _msResolution;

        /// <summary>
        /// Caps the charge for an ion at this m/z by the smaller of two floored limits, resolution
        /// / m/z and m/z / 133 + 3. With resolution 10000 and m/z 500 the limits are 20 and 6, so 6
        /// is returned; at m/z 100 they are 100 and 3, giving 3.
        /// </summary>
        public int MaxZNumIon(double m_z)
        {
            int first = (int)System.Math.Floor(1.0 * _msResolution / m_z);
            int second = (int)System.Math.Floor(m_z / 133 + 3);
            return System.Math.Min(first, second);
        }

        /// <summary>
        /// Surrounds value with pad characters and one space on each side to fill length. For
        /// length 80 and an 11-character value, the left pad is (80 - 11 - 1) / 2 = 34 and the
        /// right pad is 80 - 34 - 11 - 2 = 33, giving exactly 80 characters.
        /// </summary>
        private string Centered(string value, char pad, int length)
        {
            int numPadLeft = (length - value.Length - 1) / 2;
            // A value too long to leave any padding, 78 characters or more for length 80, is
            // returned unchanged and without the spaces.
            if (numPadLeft <= 0)
            {
                return value;
            }
            string leftPad = new string(pad, numPadLeft);
            string rightPad = leftPad;
            int numPadRight = length - numPadLeft - value.Length - 2;
            // The right pad is one shorter than the left when the leftover length is odd; for an
            // even split the left string is reused.
            if (numPadRight != numPadLeft)
            {
                rightPad = new string(pad, numPadRight);
            }
            return String.Format("{0} {1} {2}", leftPad, value, rightPad);
        }

        /// <summary>
        /// Writes the run banner, the original and override command lines, the build and run times,
        /// then the option processor's table of parameter values.
        /// </summary>
        public void OutputParameters(TextWriter writer)
        {
            writer.WriteLine();
            writer.WriteLine(new string('*', 80));
            writer.WriteLine(Centered(ProgName, '-', 80));
            writer.WriteLine(Centered(_copyright, '-', 80));
            writer.WriteLine("Command Line:\n");
            writer.WriteLine(_cmdLine);
            writer.WriteLine();
            if (!String.IsNullOrEmpty(_overrideCmdline))
            {
                writer.WriteLine("Over-ride Command Line:\n");
                writer.WriteLine(_overrideCmdline);
                writer.WriteLine();
            }

            // The build time comes from BuildDateTime, which is derived from the version numbers;
            // the run time is the local clock at the moment of writing.
            writer.WriteLine("Version {0} Compiled: {1} {2}", Application.ProductVersion, BuildDateTime.ToShortDateString(), BuildDateTime.ToShortTimeString());
            var dt = DateTime.Now;
            writer.WriteLine("Run at: {0} {1}", dt.ToShortDateString(), dt.ToShortTimeString());

            writer.WriteLine();
            // Column widths 20 + 60 match the 80-character banner lines.
            writer.WriteLine("{0,-20}{1,60}", "Input parameters", "values");
            writer.WriteLine(new string('*', 80));

            _optProcessor.OutputParameters(writer);
        }

        /// <summary>
        /// Decodes automatic version numbers: Build counts days and Revision counts two-second
        /// steps from the base date in the code. Build 100 and Revision 3600 give 100 days plus
        /// 7200 seconds, two hours, past the base.
        /// </summary>
        private static DateTime CalcBuildDateTime()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            DateTime builtDateTime = new DateTime(2000, 1, 1) + new TimeSpan(version.Build, 0, 0, version.Revision * 2);
            TimeZone zone = TimeZone.CurrentTimeZone;
            // One hour is added when that moment falls in daylight saving time in the local zone.
            if (zone.IsDaylightSavingTime(builtDateTime))
            {
                builtDateTime += TimeSpan.FromHours(1);
            }
            return builtDateTime;
        }

        /// <summary>
        /// Rebuilds a printable command line; includeProgName is true for the real command line and
        /// false for the override file, which has no program path.
        /// </summary>
        private string GetCommandline(string[] args, bool includeProgName)
        {
            StringBuilder sb = new StringBuilder();
            if (includeProgName)
                sb.Append(Application.ExecutablePath);
            for (int argIter = 0; argIter < args.Length; argIter++)
            {
                sb.Append(' ');
                if (args[argIter].Contains("\\/"))
                    sb.Append(String.Format("\"{0}\"", Path.GetFullPath(args[argIter])));
                // Arguments containing spaces are wrapped in double quotes so they read as single
                // tokens.
                if (args[argIter].Contains(' '))
                    sb.AppendFormat("\"{0}\"", args[argIter]);
                else
                    sb.Append(args[argIter]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Looks up one key. A miss is written to the error text and clears the caller's allFound,
        /// which a hit leaves untouched, so one flag can gather the results of many lookups.
        /// </summary>
        private bool GetParam(Dictionary<string, string> paramMap, string keyName, ref bool allFound, out string strValue)
        {
            bool found = paramMap.TryGetValue(keyName, out strValue);
            if (!found)
            {
                _errorStream.AppendFormat("Param Name = \"{0}\" not found{1}", keyName, Environment.NewLine);
                allFound = false;
            }
            return found;
        }

        /// <summary>
        /// Streams the XML file and returns the first element below the root whose name matches,
        /// read with its subtree. Read moves past the root before the first test, so the root
        /// element itself is never matched.
        /// </summary>
        private static XElement GetParams(string inputUrl, string matchName)
        {
            using (var reader = System.Xml.XmlReader.Create(inputUrl))
            {
                reader.MoveToContent();
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == matchName)
                    {
                        return XNode.ReadFrom(reader) as XElement;
                    }
                }
            }
            return new XElement("Not found");
        }

        /// <summary>
        /// Groups arguments under the most recent key. A token starting with '-' is a key unless it
        /// parses as a number, so negative values stay values: "-massDefectOffset -0.027 -maxCPUs
        /// 4" gives -massDefectOffset → [-0.027] and -maxCPUs → [4]. A key that appears again
        /// starts a new, empty list and drops its earlier values.
        /// </summary>
        private void MapArgs(string[] args, Dictionary<string, List<string>> argMap)
        {
            string currKey = "";
            float temp;
            foreach (string arg in args)
            {
                if (arg.Length > 0 && arg[0] == '-' && !float.TryParse(arg, out temp))
                {
                    currKey = arg;
                    argMap[currKey] = new List<string>();
                }
                else
                {
                    argMap[currKey].Add(arg);
                }
            }
        }

        /// <summary>
        /// An explicit IsotopeModelFile is used when it exists; otherwise isotopeModel.xml beside
        /// the executable is tried. If neither exists, _isotopeModel stays empty and the
        /// IsotopeModel property serves the built-in model.
        /// </summary>
        private void GetIsotopeModel()
        {
            bool modelExists = false;
            if (string.IsNullOrEmpty(IsotopeModelFile))
            {
                var exeDir = Path.GetDirectoryName(Application.ExecutablePath);
                var modelFile = Path.Combine(exeDir, "isotopeModel.xml");
                modelExists = File.Exists(modelFile);
                if (modelExists)
                {
                    // Storing the path makes IsotopeModelFile name the file that was actually
                    // read.
                    IsotopeModelFile = modelFile;
                }
            }
            else
            {
                modelExists = File.Exists(IsotopeModelFile);
            }

            if (modelExists)
            {
                // The whole file text is kept, and the IsotopeModel property returns it in place
                // of the built-in model.
                _isotopeModel = File.ReadAllText(IsotopeModelFile);
            }
        }

        /// <summary>
        /// Finds an override parameter file and parses it as a second command line. Six candidates
        /// are tried in turn, the first existing one wins: plain relative names, then the
        /// executable directory, then the current directory, each as &lt;program&gt;_params.txt
        /// before &lt;program&gt;.exe_params.txt.
        /// </summary>
        private void OverrideCmdline()
        {
            // The extension is removed so both the plain and the .exe forms of the file name can
            // be built from it.
            string progName = Path.GetFileNameWithoutExtension(Path.GetFileName(Application.ExecutablePath));
            string appDirName = Path.GetDirectoryName(Application.ExecutablePath);
            string overrideFilename = progName + "_params.txt";
            bool found = File.Exists(overrideFilename);
            if (!found)
            {
                overrideFilename = progName + ".exe_params.txt";
                found = File.Exists(overrideFilename);
            }
            if (!found)
            {
                overrideFilename = Path.Combine(appDirName, progName + "_params.txt");
                found = File.Exists(overrideFilename);
            }
            if (!found)
            {
                overrideFilename = Path.Combine(appDirName, progName + ".exe_params.txt");
                found = File.Exists(overrideFilename);
            }
            if (!found)
            {
                overrideFilename = Path.Combine(Environment.CurrentDirectory, progName + "_params.txt");
                found = File.Exists(overrideFilename);
            }
            if (!found)
            {
                overrideFilename = Path.Combine(Environment.CurrentDirectory, progName + ".exe_params.txt");
                found = File.Exists(overrideFilename);
            }

            if (found)
            {
                char[] spaceChar = new char[] { ' ', '\t' };
                char[] quoteChar = new char[] { '"' };
                // Tokens from all lines go into one list, so a switch and its value may sit on
                // different lines.
                List<string> resultLines = new List<string>();
                using (StreamReader reader = File.OpenText(overrideFilename))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Splitting on double quotes gives alternating segments: even positions
                        // lie outside quotes and are split on spaces and tabs, and odd positions
                        // are quoted text kept whole. The line -outputDirName "my dir" -maxCPUs 2
                        // yields -outputDirName, my dir, -maxCPUs and 2.
                        string[] splitLine = line.Split(quoteChar, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < splitLine.Length; i++)
                        {
                            if (i % 2 == 0)
                            {
                                resultLines.AddRange(splitLine[i].Split(spaceChar, StringSplitOptions.RemoveEmptyEntries));
                            }
                            else
                            {
                                resultLines.Add(splitLine[i]);
                            }
                        }
                    }
                }

                string[] args = resultLines.ToArray();
                // Kept for the report, without a program path.
                _overrideCmdline = GetCommandline(args, false);

                Dictionary<string, List<string>> argMap = new Dictionary<string, List<string>>(StringComparer.CurrentCultureIgnoreCase);
                MapArgs(args, argMap);
                bool ignoreDefaults = true;
                // Parsed with the flag true, unlike the command line in the constructor.
                _optProcessor.ParseCommandLine(argMap, ignoreDefaults);
            }
        }

        /// <summary>
        /// Loads run settings from the first record of each type in the binary input file. A
        /// missing peak-detection, acquisition or function record marks the settings invalid; a
        /// missing instrument or bin record only leaves the earlier values in place.
        /// </summary>
        private void ReadBinaryParams(string filename)
        {
            var reader = new BinaryFormat.BinaryFileReader(filename);

            var peakDetectResult = reader.GetRecords<Schema.PeakDetectResult>().FirstOrDefault();
            // Peak widths and detection thresholds replace the values from SetDefaults and the
            // field initializers.
            if (peakDetectResult != null)
            {
                _chromFWHM = peakDetectResult.nominalChromFWHM;
                _msResolution = peakDetectResult.msResolution;
                _mobilityFWHMStart = (float)peakDetectResult.driftFwhmStart;
                _mobilityFWHMEnd = (float)peakDetectResult.driftFwhmEnd;
                _threshold3dLE = peakDetectResult.leThreshold3D;
                _threshold3dHE = peakDetectResult.heThreshold3D;
                _threshold4dLE = peakDetectResult.leThreshold4D;
                _threshold4dHE = peakDetectResult.heThreshold3D;
            }
            else
            {
                _isValid = false;
            }

            // Binary input is set to response units whether or not an acquisition record exists.
            _adcInResponseUnits = true;
            var acquistionParameters = reader.GetRecords<Schema.AcquistionParameters>().FirstOrDefault();
            if (acquistionParameters != null)
            {
                _rawFile = acquistionParameters.inputFile;
                // The base name drives every output file name; a raw file named sample01.raw gives
                // sample01.
                _baseFilename = Path.GetFileNameWithoutExtension(_rawFile);
                _isADC = acquistionParameters.isADC;
                _adcAveIonIntensity = acquistionParameters.ADCAveIonIntensity;
                _adcIonOffset = acquistionParameters.ADCIonOffset;
                _adcIntenCalZ = acquistionParameters.ADCCalZ;
                _adcIntenCalMz = acquistionParameters.ADCCalMz;
                _interScanTimeMin = acquistionParameters.interScanTimeMin;
                AcquiredName = acquistionParameters.acquiredName;
                SampleDescription = acquistionParameters.sampleDescription;
                // The stored time is marked UTC without conversion, then formatted with the
                // invariant culture so month names do not depend on the machine locale.
                var utcTime = DateTime.SpecifyKind(acquistionParameters.acquiredDateTime, DateTimeKind.Utc);
                AcquiredDate = utcTime.ToString("dd-MMM-yyy", CultureInfo.InvariantCulture);
                AcquiredTime = utcTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                _isDDA = false;
            }
            else
            {
                _isValid = false;
            }

            var instrumentInfo = reader.GetRecords<Schema.InstrumentInfo>().FirstOrDefault();
            if (instrumentInfo != null)
            {
                InstrumentModel = instrumentInfo.Model;
                InstrumentSerialNumber = instrumentInfo.SerialNumber;
                var schema = reader.GetRecordSchema<Schema.InstrumentInfo>();
                // Only schema versions newer than 1.0 carry the TOF flag; records from older
                // versions are taken as TOF.
                if (schema.majorVersion > 1 || (schema.majorVersion == 1 && schema.minorVersion > 0))
                {
                    IsTOF = instrumentInfo.isTOF;
                }
                else
                {
                    IsTOF = true;
                }
            }

            // Dead-time channels are not read from the binary records; the default is restated.
            _deadTimeChannels = 14;

            var funcParams = reader.GetRecords<Schema.FunctionParameter>().FirstOrDefault();
            if (funcParams != null)
            {
                _scanTimeSeconds = funcParams.scanTimeSeconds;
                _pusherFrequency = funcParams.pusherFrequency;
                // Whole pulses per spectrum after truncation: a scan time of 0.5 and a pusher
                // frequency of 20000 give 10000, and 0.5 with 333 gives 166 from 166.5.
                _pulsesPerSpectrum = (int)(_scanTimeSeconds  * _pusherFrequency);
                _mobilityChannels = funcParams.driftChannelCount;
                IsNegIonMode = funcParams.isNegIonMode;
                // A drift channel count of 0 marks data without mobility.
                HasMobility = (_mobilityChannels == 0) ? false : true;
            }
            else
            {
                _isValid = false;
            }

            var binParams = reader.GetRecords<Schema.BinParameter>().FirstOrDefault();
            if (binParams != null)
            {
                // A zero or negative stored fraction keeps the current bin fraction.
                if (binParams.rtBinWindowFractionFWHM > 0)
                    _binFractionChrFwhm = binParams.rtBinWindowFractionFWHM;
            }
        }

        /// <summary>
        /// Applies name/value pairs from an XML parameter list. Descriptive keys are optional; the
        /// keys checked through GetParam with allFound are required, and a miss in any of them
        /// clears _isValid at the end. Keys checked with allFoundOptional are still logged in the
        /// error text when absent but do not change validity.
        /// </summary>
        private void ParseXMLParams(Dictionary<string, string> paramMap)
        {
            bool allFound = true;
            string strValue;

            if (paramMap.TryGetValue("AcquiredName", out strValue))
            {
                AcquiredName = strValue;
            }
            if (paramMap.TryGetValue("AcquiredDate", out strValue))
            {
                AcquiredDate = strValue;
            }
            if (paramMap.TryGetValue("AcquiredTime", out strValue))
            {
                AcquiredTime = strValue;
            }
            if (paramMap.TryGetValue("SampleDescription", out strValue))
            {
                SampleDescription = strValue;
            }
            // An Instrument value such as ModelX#1234 is split at the first '#' into model ModelX
            // and serial number 1234; without a '#' the whole value is the model.
            if (paramMap.TryGetValue("Instrument", out strValue))
            {
                InstrumentModel = strValue;
                int ser = strValue.IndexOf('#');
                if (ser != -1)
                {
                    InstrumentSerialNumber = strValue.Substring(ser + 1);
                    InstrumentModel = strValue.Substring(0, ser);
                }
            }
            if (GetParam(paramMap, "InputFile", ref allFound, out strValue))
            {
                _rawFile = strValue;
                _baseFilename = Path.GetFileNameWithoutExtension(strValue);
            }
            if (GetParam(paramMap, "ChromFWHM_Min", ref allFound, out strValue))
            {
                // A value that does not parse sets the field to 0, because TryParse writes its
                // default on failure; the same holds for every TryParse below.
                float.TryParse(strValue, out _chromFWHM);
            }
            if (GetParam(paramMap, "msResolution", ref allFound, out strValue))
            {
                double.TryParse(strValue, out _msResolution);
            }
            if (GetParam(paramMap, "isDDA", ref allFound, out strValue))
            {
                int result;
                int.TryParse(strValue, out result);
                // Any nonzero integer means DDA; text that does not parse counts as 0.
                _isDDA = (result == 0) ? false : true;
            }

            bool allFoundOptional = true;
            GetParam(paramMap, "BIN_INTEN_THRESHOLD", ref allFoundOptional, out strValue);

            if (GetParam(paramMap, "IS_ADC", ref allFoundOptional, out strValue))
            {
                int result;
                int.TryParse(strValue, out result);
                _isADC = (result == 0) ? false : true;
            }
            if (GetParam(paramMap, "ADC_AVE_ION_INTENSITY", ref allFoundOptional, out strValue))
            {
                float result;
                float.TryParse(strValue, out result);
                _adcAveIonIntensity = result;
            }
            if (GetParam(paramMap, "ADC_ION_OFFSET", ref allFoundOptional, out strValue))
            {
                float result;
                float.TryParse(strValue, out result);
                _adcIonOffset = result;
            }
            if (GetParam(paramMap, "ADC_INTEN_CAL_Z", ref allFoundOptional, out strValue))
            {
                int.TryParse(strValue, out _adcIntenCalZ);
            }
            if (GetParam(paramMap, "ADC_INTEN_CAL_MZ", ref allFoundOptional, out strValue))
            {
                double.TryParse(strValue, out _adcIntenCalMz);
            }
            // Only the presence of ADC_INTEN_RESPONSE matters: its value is never read, and its
            // absence turns response units off.
            if (GetParam(paramMap, "ADC_INTEN_RESPONSE", ref allFoundOptional, out strValue))
            {
                _adcInResponseUnits = true;
            }
            else
            {
                _adcInResponseUnits = false;
            }

            if (GetParam(paramMap, "DRIFT_FWHM_START", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _mobilityFWHMStart);
            }
            if (GetParam(paramMap, "DRIFT_FWHM_END", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _mobilityFWHMEnd);
            }
            if (GetParam(paramMap, "DRIFT_CHANNELS", ref allFoundOptional, out strValue))
            {
                int.TryParse(strValue, out _mobilityChannels);
                // Drift channel counts below 200, including unparseable text read as 0, are raised
                // to 200.
                if (_mobilityChannels < 200)
                {
                    _mobilityChannels = 200;
                }
            }
            // Each energy level needs one of two threshold keys, and the settings become invalid
            // when neither exists; a miss on the first key is logged even when the second key
            // supplies the value.
            if (GetParam(paramMap, "LOW_ENERGY_THRESHOLD", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _threshold3dLE);
            }
            else if (GetParam(paramMap, "LOW_ENERGY_3DTHRESHOLD", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _threshold3dLE);
            }
            else allFound = false;
            if (GetParam(paramMap, "HIGH_ENERGY_THRESHOLD", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _threshold3dHE);
            }
            else if (GetParam(paramMap, "HIGH_ENERGY_3DTHRESHOLD", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _threshold3dHE);
            }
            else allFound = false;
            // Mobility counts as absent unless at least one 4D threshold key is present.
            HasMobility = false;
            if (GetParam(paramMap, "LOW_ENERGY_4DTHRESHOLD", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _threshold4dLE);
                HasMobility = true;
            }
            if (GetParam(paramMap, "HIGH_ENERGY_4DTHRESHOLD", ref allFoundOptional, out strValue))
            {
                float.TryParse(strValue, out _threshold4dHE);
                HasMobility = true;
            }
            if (GetParam(paramMap, "deadTimeChannels", ref allFound, out strValue))
            {
                int.TryParse(strValue, out _deadTimeChannels);
            }
            if (GetParam(paramMap, "pusherFrequencyHz", ref allFound, out strValue))
            {
                float.TryParse(strValue, out _pusherFrequency);
            }
            if (GetParam(paramMap, "pulsesPerSpectrum", ref allFound, out strValue))
            {
                int.TryParse(strValue, out _pulsesPerSpectrum);
            }
            if (GetParam(paramMap, "scanTimeSeconds", ref allFound, out strValue))
            {
                float.TryParse(strValue, out _scanTimeSeconds);
            }
            if (GetParam(paramMap, "interScanTimeMin", ref allFound, out strValue))
            {
                float.TryParse(strValue, out _interScanTimeMin);
            }
            if (!allFound)
            {
                _isValid = false;
            }
        }

        /// <summary>
        /// Reads every PARAM element inside the first PARAMS element of the file into _paramMap,
        /// then applies them. Each PARAM needs NAME and VALUE attributes, and a later PARAM with
        /// the same name replaces an earlier one.
        /// </summary>
        private void ReadXMLParams(string filename)
        {
            var parser = from el in GetParams(filename, "PARAMS").Elements("PARAM")
                         select new Pair<string, string> { First = el.Attribute("NAME").Value, Second = el.Attribute("VALUE").Value };

            foreach (var pair in parser)
            {
                _paramMap[pair.First] = pair.Second;
            }
            ParseXMLParams(_paramMap);
        }

        /// <summary>
        /// Runs the option processor's checks first, then the two output rules of this class, but
        /// only if the file steps left the settings valid.
        /// </summary>
        private void ValidateParameters()
        {
            ValidateOptions();

            if (_isValid)
            {
                // At least one of XML, binary, PKL or MGF output must be enabled.
                if (!OutputXMLFile && !OutputBinaryFile && !OutputPKL && !OutputMGF)
                {
                    _errorStream.AppendFormat("-WriteBinary or -WriteXML or -bPKLOutput or -bMGFOutput must be set to 1");
                    _errorStream.AppendLine();
                    _isValid = false;
                }
                // Without a binary input file, binary output is refused unless XML output is also
                // enabled.
                if (String.IsNullOrEmpty(_inputBinaryFile) && OutputBinaryFile && !OutputXMLFile)
                {
                    _errorStream.AppendFormat("Cannot output binary file with xml input file");
                    _errorStream.AppendLine();
                    _isValid = false;
                }
            }
        }

    }
}
