/*
 * Turns a command line of dash-prefixed switches, plus an optional parameter file beside the
 * program, into one object of run settings, then checks them against the Apex3D binary input file.
 * The constructor sets defaults, maps and parses the real arguments, lets the parameter file
 * overwrite them, and then validates. Validation opens the input file and reads acquisition,
 * peak-detect, bin and function records from it. It also decides the output file name and creates
 * the output directories and the log writer. Parse and validation steps add their messages to one
 * shared error buffer and clear IsValid, so a caller builds the object and then checks IsValid and
 * Errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BinaryFormat;
using Talrelor.Schema;

namespace Talrelor.Select3D
{
    /// <summary>
    /// All settings are filled in by the constructor. Apart from the two effective thresholds and
    /// the console, log-name and validity flags, callers can only read them. A caller should check
    /// IsValid before using the values, because failed numeric parses still leave a value (often 0)
    /// in the property.
    /// </summary>
    public class InputParams
    {
        #region Private Variables

        /// <summary>
        /// Set by -help or -?. ValidateParameters then clears IsValid without adding a message of
        /// its own. This flag also stops the _ApexFilter suffix from being added to BaseFileName.
        /// </summary>
        bool _bHelp;
        /// <summary>
        /// Starts true and is cleared only by the first, non-override parse. That happens when
        /// -inputFileName or -outputDirName is absent, or when -matchMassPairs is present without
        /// either delta mass. ValidateParameters checks it before doing any file-based validation.
        /// </summary>
        bool _hasRequiredArgs = true;
        readonly string _assemblyName;
        /// <summary>
        /// Assigned in ValidateParameters only after the extension and existence checks pass, so it
        /// stays null otherwise. LogParameters and the Reader property both depend on it being set.
        /// </summary>
        BinaryFileReader _binaryFileReader;
        string _rawfile;
        string _sampleDescription;
        readonly string _copyright = "";
        /// <summary>
        /// Evaluated once per instance during field initialisation, before the constructor body
        /// runs, from the executing assembly's version numbers.
        /// </summary>
        readonly DateTime _buildDateTime = CalcBuildDateTime();
        /// <summary>
        /// Shared sink for every parse and validation message. Each entry is followed by a line
        /// break, and Errors returns the whole text.
        /// </summary>
        readonly StringBuilder _errorStream = new StringBuilder();
        /// <summary>
        /// Holds switch names that matched none of the known keys. ValidateParameters reports these
        /// ahead of the missing-argument check.
        /// </summary>
        readonly List<string> _unrecognizedArgs = new List<string>();

        #endregion

        #region Constructors
        /// <summary>
        /// The call order matters. Defaults must exist before parsing overwrites them. The
        /// parameter file is read after the command line so its values win. Validation runs last
        /// because it reads the final property values and opens the input file named by them.
        /// MapArgs can throw ApplicationException on a malformed token. Every other problem is
        /// recorded in Errors instead of being thrown.
        /// </summary>
        public InputParams( string[] args )
        {
            _assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(
                typeof( AssemblyCopyrightAttribute ), false);
            if (attributes.Length > 0)
            {
                _copyright = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
            // Progname is the executable's file name with extension. Usage, the banner and the
            // fallback log file name all derive from it.
            Progname = Path.GetFileName(Application.ExecutablePath);
            SetDefaults();
            // Recorded before mapping so the log shows the arguments as typed, joined by single
            // spaces.
            CommandLine = GetCommandline(args);
            // The comparer makes switch lookup case-insensitive, both when storing and in the
            // ContainsKey checks made later. For example, -INPUTFILENAME and -inputFileName share
            // one entry, and a repeated switch overwrites the earlier value.
            var argMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            MapArgs( args, argMap );
            // False marks the primary pass, which is the only pass that runs the required-argument
            // checks at the end of ParseCommandLine.
            ParseCommandLine( argMap, false );
            Override();
            ValidateParameters(argMap);
        }
        #endregion

        #region Properties

        public string CommandLine { get; private set; }
        public string OverrideCmdLine { get; private set; }
        /// <summary>
        /// Null until -inputFileName is parsed, since SetDefaults does not touch it. BaseFileName
        /// is derived from the same value in the same step.
        /// </summary>
        public string InputFileName { get; private set; }
        public string BaseFileName { get; private set; }
        public string OutputDir { get; private set; }
        public string OutputUserDir { get; private set; }
        /// <summary>
        /// Set only in ValidateParameters, as OutputDir combined with the suffixed base name plus
        /// ".bin". It stays null when help was requested or no output directory was given.
        /// </summary>
        public string OutFileName { get; private set; }

        public bool OutputIonsCsv { get; private set; }
        public bool OutputAllIonsToCsv { get; private set; }
        public bool VerboseCsv { get; private set; }

        public int MaxCPUs { get; private set; }

        /// <summary>
        /// Stored as the raw integer from -removeLeakies, so any value other than
        /// LeakyRemovalMethod.None is reported as leak removal being on.
        /// </summary>
        public int RemoveLeakies { get; private set; }
        public int LeakiesLeBinThreshold { get; private set; }
        public int LeakiesHeBinThreshold { get; private set; }
        /// <summary>
        /// The RT, drift and mass limits default to -1, which LogParameters and the range checks in
        /// ValidateParameters treat as "not set".
        /// </summary>
        public float StartingRTMin { get; private set; }
        public float EndingRTMin { get; private set; }
        public double StartingDriftBin { get; private set; }
        public double EndingDriftBin { get; private set; }
        public double StartingMassAmu { get; private set; }
        public double EndingMassAmu { get; private set; }
        public int Le3DThresholdCounts { get; private set; }
        public int He3DThresholdCounts { get; private set; }
        public int Le4DThresholdCounts { get; private set; }
        public int He4DThresholdCounts { get; private set; }
        public int MinLeCenterPixels { get; private set; }
        public int MinHeCenterPixels { get; private set; }
        public int MinLeSumCenterCounts { get; private set; }
        public int MinHeSumCenterCounts { get; private set; }
        /// <summary>
        /// These have public setters and are not parsed from the command line. ValidateParameters
        /// fills them from the file's PeakDetectResult, using the 4D values for IMS data and the 3D
        /// values otherwise.
        /// </summary>
        public int EffectiveLeThreshold { get; set; }
        public int EffectiveHeThreshold { get; set; }

        /// <summary>
        /// Defaults to 0. LogParameters prints 0 as "1 &amp; 2", and the usage text describes 1 and
        /// 2 as the single-function choices.
        /// </summary>
        public int MatchFunction { get; private set; }
        public bool MatchMassPairs { get; private set; }
        public double MatchMass1 { get; private set; }
        public double MatchMass2 { get; private set; }
        public int MatchMassMaxMiscleavages { get; private set; }
        public int MatchMassMaxZ { get; private set; }
        public float MatchRetTimeWindowFactor { get; private set; }
        public float MatchDriftWindowFactor { get; private set; }
        public float MatchMassWindowFactor { get; private set; }
        public bool MatchDriftFwhmUseApexFunc { get; private set; }

        public bool MatchIsotopes { get; private set; }
        public int MatchIsotopesZ { get; private set; }
        public int MatchMinLeIsotopes { get; private set; }
        public int MatchMinHeIsotopes { get; private set; }

        public bool MatchPrecursorProduct { get; private set; }
        public int MaxPrecursorZ { get; private set; }
        public int MinPrecursorZ { get; private set; }
        public float PrecProdMinIntensityRatio { get; private set; }
        public float ProdPrecMaxIntensityRatio { get; private set; }
        public float IsoIntensityRangeFactor { get; private set; }
        public float IsoIntensityThresholdFactor { get; private set; }
        public int BinIntensityThreshold { get; private set; }
        public float ProductDriftOffset { get; private set; }
        public bool EmitDriftOffsetData { get; private set; }
        public bool OutputPrecProdCSV { get; private set; }
        public bool OutputPkl { get; private set; }
        public bool OutputMgf { get; private set; }
        public bool OutputMzMl { get; private set; }

        public string IpcPath { get; private set; }

        /// <summary>
        /// Returns null when validation stopped before opening the input file, for example on a
        /// wrong extension, a missing file, help, or missing arguments.
        /// </summary>
        public BinaryFileReader Reader
        {
            get { return _binaryFileReader; }
        }

        /// <summary>
        /// True only when the first ProcessingProgram row names Apex3D, ignoring case, and its
        /// version string starts with the field "3".
        /// </summary>
        public bool ProcessedByApexVer3 { get; private set; }

        public bool IsADC { get; private set; }
        public float ADCAveIonIntensity { get; private set; }
        public double ADCCalMz { get; private set; }
        public int ADCCalZ { get; private set; }

        public bool HasIMS { get; private set; }
        public float ChromeFwhm { get; private set; }
        public double MsResolution { get; private set; }
        public float MobilityFwhmStart { get; private set; }
        public float MobilityFwhmEnd { get; private set; }
        public int MobilityNumChannels { get; private set; }

        #endregion

        #region Public Properties

        public bool EnableConsoleOutput { get; set; }
        /// <summary>
        /// Only SetDefaults sets this true in this class. Every later check can only set it false,
        /// so one failure anywhere in parsing or validation keeps the object invalid.
        /// </summary>
        public bool IsValid { get; set; }
        public string Progname { get; set; }
        public string AssemblyName { get { return _assemblyName; } }
        public string Copyright { get { return _copyright; } }
        public string Version { get { return Application.ProductVersion; } }
        public DateTime BuildDateTime { get { return _buildDateTime; } }
        public string Errors { get { return _errorStream.ToString(); } }
        /// <summary>
        /// Created near the end of ValidateParameters. It is null when no log path could be formed
        /// or the file could not be created, and this class does not close it.
        /// </summary>
        public TextWriter Log { get; private set; }
        public string Rawfile { get { return _rawfile; } }
        public string SampleDescription { get { return _sampleDescription; } }

        #endregion

        #region Member Functions

        public void ProgBanner(TextWriter writer)
        {
            // The extra NewLine after the version leaves a blank line under the banner.
            writer.WriteLine("{0} version: {1}{2}", Progname, Version, Environment.NewLine);
        }

        /// <summary>
        /// The switch names printed here are matched case-insensitively by ParseCommandLine. A
        /// switch added or renamed there needs its line here changed to match.
        /// </summary>
        public void Usage(TextWriter writer)
        {
            writer.WriteLine("Usage:");
            string shortProgName = Path.GetFileNameWithoutExtension(Progname);
            writer.WriteLine("{0} -inputFileName apex3DBinaryFile -outputDirName outputDir[\\fileName]", shortProgName);
            writer.WriteLine(" [-outputUserDirName userOutputDir]");
            writer.WriteLine(" [-outputVerboseCSV [0|1]]...adds extra columns to CSV productions");
            writer.WriteLine(" [-outputIonsCSV [0|1]]...generates ion CSV file");
            writer.WriteLine(" [-outputAllIonsCSV [0|1]]...includes all ions in CSV, marking those excluded");
            writer.WriteLine(" [-maxCPUs <-1|n>]...if > 0, limits the number of processing cores to n. if <= 0, no limit is imposed");
            writer.WriteLine();
            writer.WriteLine("Screening Functions:");
            writer.WriteLine(" [-removeLeakies [0|1]]...removes ions repeating in retention time at same mass & drift");
            writer.WriteLine(" [-leakiesLeBinThreshold counts]...min number of repeats in mass/drift LE bins for removal");
            writer.WriteLine(" [-leakiesHeBinThreshold counts]...min number of repeats in mass/drift HE bins for removal");
            writer.WriteLine(" [-startingRTMin (startingRT | -1)]       [-endingRTMin (endingRT | -1)]");
            writer.WriteLine(" [-startingDriftBin (startingDrift | -1)] [-endingDriftBin (endingDrift | -1)]");
            writer.WriteLine(" [-startingMassAMU (startingMass | -1)]   [-endingMassAMU (endingMass | -1)]");
            writer.WriteLine(" [-leThresholdCounts (minimum | -1)]      [-heThresholdCounts (minimum | -1)]");
            writer.WriteLine(" [-le3DThresholdCounts (minimum | -1)]    [-he3DThresholdCounts (minimum | -1)]");
            writer.WriteLine(" [-le4DThresholdCounts (minimum | -1)]    [-he4DThresholdCounts (minimum | -1)]");
            writer.WriteLine(" [-minCenterPixels numPixels] [-minLECenterPixels numPixels] [-minHECenterPixels numPixels]");
            writer.WriteLine(" [-minSumCenterCounts counts] [-minLESumCenterCounts counts] [-minHESumCenterCounts counts]");
            writer.WriteLine();
            writer.WriteLine("Matching Functions: (operate on results of above screening functions - only one active at a time)");
            writer.WriteLine();
            writer.WriteLine("Generate MS-MS Spectra for data base searching");
            writer.WriteLine(" [-matchPrecProd [0|1]]...matches precursor-product ion charge clusters, aligned by ret time and drift");
            writer.WriteLine(" for the purpose of generating an MS/MS spectrum query file(s) for data base ions search.");
            writer.WriteLine(" The charge clusters contain ions that are matched by charge state Z, ret time and drift.");
            writer.WriteLine(" Precursor and fragment ion charge clusters are aligned and matched by ret time and drift.");
            writer.WriteLine(" An assortment of filters are used to assure only the fragment ions belonging to their parent");
            writer.WriteLine(" precursor with the highest degree of specificity and confirmation are binned.");
            writer.WriteLine(" The ions contained in the resultant bins are passed to the MS/MS query files and also to the");
            writer.WriteLine(" binary output for Peptide3D processing.");
            writer.WriteLine(" [-maxPrecursorZ <1..8>]...highest precursor deisotope charge state");
            writer.WriteLine(" [-minPrecursorZ <1..8>]...lowest precursor deisotope charge state");
            writer.WriteLine(" [-prodPrecMaxIntensityRatio <ratio>]...sets product ion high intensity cutoff relative to precursor");
            writer.WriteLine(" [-precProdMinIntensityRatio <ratio>]...sets product ion low intensity cutoff relative to precursor");
            writer.WriteLine(" [-isoIntensityRangeFactor <factor>]...applied to isotopic intensity as (1 +/-<factor>)I to set exp acceptance range");
            writer.WriteLine(" [-isoIntensityThresholdFactor <factor>]...sets deisotoping low intensity cutoff as a factor of LE/EE thresholds");
            writer.WriteLine(" [-binIntensityThreshold <counts>]...sets the min threshold in counts for binning LE ions");
            writer.WriteLine(" [-productDriftOffset <bin_offset>].instrument offset of EE drift channel relative to LE. Used to null prec/prod alignment");
            writer.WriteLine(" [-emitDriftOffsetData [0|1]]...emits exp product drift offset between precursor and its residual in CSV format to log file");
            writer.WriteLine(" [-matchRetTimeWindowFactor <FwhmFactor>].ret time matching window is +/- (FwhmFactor * retTimeFWHM)");
            writer.WriteLine(" [-matchDriftFwhmUseApexFunc [0|1]].......assign ion drift FWHM by linear function of drift time, otherwise use measured drift FWHM");
            writer.WriteLine(" [-matchDriftWindowFactor <FwhmFactor>]...drift matching window is +/- (FwhmFactor * driftFWHM)");
            writer.WriteLine(" [-matchMassWindowFactor <FwhmFactor>]....mass matching window is +/- (FwhmFactor * massFWHM)");
            writer.WriteLine(" [-matchMinHeIsotopes <minCount>]...the minimum number of HE matched isotopes in a charge cluster.");
            writer.WriteLine(" [-outputPKL [0|1]]...outputs MS/MS spectrum file in Micromass peak list format.");
            writer.WriteLine(" [-outputMGF [0|1]]...outputs MS/MS spectrum file in Mascot Generic Format.");
            writer.WriteLine(" [-outputMzML [0|1]]..outputs MS/MS spectrum file in XML format in accordance with HUPO PSI specification.");
            writer.WriteLine(" [-outputPrecProdCSV [0|1]]...outputs precursor/product charge clusters in CSV file");
            writer.WriteLine();
            writer.WriteLine("Match Mass Pairs");
            writer.WriteLine(" [-matchMassPairs [0|1]]");
            writer.WriteLine(" [-function <0|1|2>] determines which function(s) (1=LE, 2=EE, 0=LE & EE) to apply the matching functions");
            writer.WriteLine(" [-matchMass1 <deltaMass1>]");
            writer.WriteLine(" [-matchMass2 <deltaMass2>]");
            writer.WriteLine(" [-matchMassMaxMiscleavages <0..3>]");
            writer.WriteLine(" [-matchMassMaxZ <1..8>]");
            writer.WriteLine(" [-matchRetTimeWindowFactor <FwhmFactor>]...ret time matching window is +/- (FwhmFactor * retTimeFWHM)");
            writer.WriteLine(" [-matchDriftFwhmUseApexFunc [0|1]]...assign ion drift FWHM by linear function of drift time, otherwise use measured drift FWHM");
            writer.WriteLine(" [-matchDriftWindowFactor <FwhmFactor>]...drift matching window is +/- (FwhmFactor * driftFWHM)");
            writer.WriteLine(" [-matchMassWindowFactor <FwhmFactor>]...mass matching window is +/- (FwhmFactor * massFWHM)");
            writer.WriteLine();
            writer.WriteLine("Match Isotopes");
            writer.WriteLine(" [-matchIsotopes [0|1]]...match ions by isotopic clusters: by charge state Z, ret time and drift.");
            writer.WriteLine(" [-function <0|1|2>] determines which function(s) (1=LE, 2=EE, 0=LE & EE) to apply the matching functions");
            writer.WriteLine(" [-matchIsotopesZ <1..8>]...match charge state Z = N for function 1 (LE); function 2 (EE) uses Z = 1 to N-1");
            writer.WriteLine(" [-matchMinLeIsotopes <minCount>]...the minimum number of LE matched isotopes in a charge cluster.");
            writer.WriteLine(" [-matchMinHeIsotopes <minCount>]...the minimum number of HE matched isotopes in a charge cluster.");
            writer.WriteLine(" [-matchRetTimeWindowFactor <FwhmFactor>]...ret time matching window is +/- (FwhmFactor * retTimeFWHM)");
            writer.WriteLine(" [-matchDriftFwhmUseApexFunc [0|1]]...assign ion drift FWHM by linear function of drift time, otherwise use measured drift FWHM");
            writer.WriteLine(" [-matchDriftWindowFactor <FwhmFactor>]...drift matching window is +/- (FwhmFactor * driftFWHM)");
            writer.WriteLine(" [-matchMassWindowFactor <FwhmFactor>]...mass matching window is +/- (FwhmFactor * massFWHM)");
            writer.WriteLine();
            writer.WriteLine(" [-help] [-?]");
        }

        /// <summary>
        /// Writes a banner, the command lines, the parameter values grouped into screening and
        /// matching sections, and then raw-file details read through _binaryFileReader. Parameters
        /// still at their -1 default are skipped. The method reads records straight from the
        /// reader, so it expects a run in which ValidateParameters opened the input file.
        /// </summary>
        public void LogParameters( TextWriter writer )
        {
            writer.WriteLine();
            writer.WriteLine( "*******************************************************************************" );
            writer.WriteLine( "--------------------------------- {0} ------------------------------------", _assemblyName );
            writer.WriteLine( "--------------------- {0} ---------------------", _copyright );
            writer.WriteLine( "Version {0} Compiled: {1} {2}", Version, BuildDateTime.ToShortDateString(), BuildDateTime.ToShortTimeString() );
            DateTime now = DateTime.Now;
            writer.WriteLine( "Run at: {0} {1}", now.ToShortDateString(), now.ToShortTimeString());
            writer.WriteLine("Command Line:");
            writer.WriteLine(CommandLine);
            // The override section appears only when a parameter file was found and produced at
            // least one token.
            if (!string.IsNullOrEmpty(OverrideCmdLine))
            {
                writer.WriteLine();
                writer.WriteLine("Over-ride Command Line:");
                writer.WriteLine(OverrideCmdLine);
                writer.WriteLine();
            }
            writer.WriteLine( " Input parameters             values" );
            writer.WriteLine( "*******************************************************************************" );

            // MaxCPUs of -1 is shown with the machine's processor count. On an 8-core machine the
            // line reads "Unlimited: 8 processors".
            string unlimitedString = string.Format("Unlimited: {0}", Environment.ProcessorCount);
            writer.WriteLine(" Max CPUs:                       {0} processors", (MaxCPUs == -1 ? unlimitedString : MaxCPUs.ToString(CultureInfo.InvariantCulture)));
            writer.WriteLine( " InputFilename:                  \"{0}\"", InputFileName );
            writer.WriteLine( " BaseFilename:                   \"{0}\"", BaseFileName );
            writer.WriteLine( " OutputDir:                      \"{0}\"", OutputDir );
            if (OutputUserDir != null)
            {
                writer.WriteLine(" OutputUserDir:                  \"{0}\"", OutputUserDir);
            }
            writer.WriteLine(" Output CSVs in verbose          {0}", VerboseCsv ? "Yes" : "No");
            writer.WriteLine(" Output ions CSV:                {0}", OutputIonsCsv ? "Yes" : "No");
            // This line is printed only when the option is on, so it can only ever show "Yes".
            if (OutputAllIonsToCsv)
            {
                writer.WriteLine(" Output all ions to CSV          {0}", OutputAllIonsToCsv ? "Yes" : "No");
            }
            // The spectrum-file output choices matter only to precursor/product matching, so they
            // are shown only in that mode.
            if (MatchPrecursorProduct)
            {
                writer.WriteLine(" Ouput Precursor-Product CSV:    {0}", OutputPrecProdCSV ? "Yes" : "No");
                writer.WriteLine(" Output PKL:                     {0}", OutputPkl ? "Yes" : "No");
                writer.WriteLine(" Output MGF:                     {0}", OutputMgf ? "Yes" : "No");
                writer.WriteLine(" Output mzML:                    {0}", OutputMzMl ? "Yes" : "No");
            }
            writer.WriteLine();
            writer.WriteLine( "Screening Functions:" );
            // Exact float comparison with -1 works here because -1 is stored exactly and the
            // default sets exactly that value.
            if ( StartingRTMin != -1.0f )
                writer.WriteLine( " StartingRTMin:                  {0} min", StartingRTMin );
            if ( EndingRTMin != -1.0f )
                writer.WriteLine( " EndingRTMin:                    {0} min", EndingRTMin );
            // Drift-bin limits are printed only for IMS data, matching the range check in
            // ValidateParameters, which also ignores drift limits without IMS.
            if (HasIMS)
            {
                if (StartingDriftBin != -1.0f)
                    writer.WriteLine(" StartingDriftBin:               {0}", StartingDriftBin);
                if (EndingDriftBin != -1.0f)
                    writer.WriteLine(" EndingDriftBin:                 {0}", EndingDriftBin);
            }
            if ( StartingMassAmu != -1.0f )
                writer.WriteLine( " StartingMass:                   {0} AMU", StartingMassAmu );
            if ( EndingMassAmu != -1.0f )
                writer.WriteLine( " EndingMass:                     {0} AMU", EndingMassAmu );
            // IMS data is screened by the 4D thresholds and center-pixel and center-sum criteria,
            // and other data by the 3D thresholds, so only the relevant set is listed.
            if (HasIMS)
            {
                if (Le4DThresholdCounts != -1)
                    writer.WriteLine(" Minimum 4D LE threshold:        {0} counts", Le4DThresholdCounts);
                if (He4DThresholdCounts != -1)
                    writer.WriteLine(" Minimum 4D HE threshold:        {0} counts", He4DThresholdCounts);
                if (MinLeCenterPixels != -1)
                    writer.WriteLine(" MinLECenterPixels:              {0} pixels", MinLeCenterPixels);
                if (MinHeCenterPixels != -1)
                    writer.WriteLine(" MinHECenterPixels:              {0} pixels", MinHeCenterPixels);
                if (MinLeSumCenterCounts != -1)
                    writer.WriteLine(" MinLESumCenterCounts:           {0} counts", MinLeSumCenterCounts);
                if (MinHeSumCenterCounts != -1)
                    writer.WriteLine(" MinHESumCenterCounts:           {0} counts", MinHeSumCenterCounts);
            }
            else
            {
                if (Le3DThresholdCounts != -1)
                    writer.WriteLine(" Minimum 3D LE threshold:        {0} counts", Le3DThresholdCounts);
                if (He3DThresholdCounts != -1)
                    writer.WriteLine(" Minimum 3D HE threshold:        {0} counts", He3DThresholdCounts);
            }
            // The effective thresholds come from the file's PeakDetectResult rather than the
            // command line, and are printed whether or not any threshold switch was given.
            writer.WriteLine( " Effective LE threshold:         {0} counts", EffectiveLeThreshold );
            writer.WriteLine( " Effective HE threshold:         {0} counts", EffectiveHeThreshold );
            writer.WriteLine( " RemoveLeakies:                  {0}", RemoveLeakies != LeakyRemovalMethod.None ? "Yes" : "No" );
            if (RemoveLeakies != LeakyRemovalMethod.None)
            {
                writer.WriteLine( " LeakiesLeBinThreshold:          {0} counts", LeakiesLeBinThreshold );
                writer.WriteLine( " LeakiesHeBinThreshold:          {0} counts", LeakiesHeBinThreshold );
            }
            writer.WriteLine();
            writer.WriteLine( "Matching Functions:" );
            writer.WriteLine( " Match mass ion pairs:           {0}", MatchMassPairs ? "Yes" : "No" );
            if ( MatchMassPairs )
            {
                // With MatchFunction 1 the line shows "1", and with 0 it shows "1 & 2".
                writer.WriteLine( " Match Function(s):              {0}", MatchFunction != 0 ? MatchFunction.ToString(CultureInfo.InvariantCulture) : "1 & 2" );
                writer.WriteLine( " Match 1 delta mass:             {0} Da", MatchMass1 );
                writer.WriteLine( " Match 2 delta mass:             {0} Da", MatchMass2 );
                writer.WriteLine( " Match mass max miscleavages:    {0}", MatchMassMaxMiscleavages );
                writer.WriteLine( " Match mass max charge state:    {0}", MatchMassMaxZ );
                writer.WriteLine(" MatchDriftFwhmUseApexFunc:      {0}", MatchDriftFwhmUseApexFunc ? "Yes" : "No");
                // The start and end drift FWHM read from the file are shown only when the apex
                // drift-FWHM function is in use, since only then are they applied.
                if (MatchDriftFwhmUseApexFunc)
                {
                    writer.WriteLine(" Mobility Starting FWHM:         {0}", MobilityFwhmStart);
                    writer.WriteLine(" Mobility Ending FWHM:           {0}", MobilityFwhmEnd);
                }
                writer.WriteLine( " Match ret time window factor:   {0:F3}", MatchRetTimeWindowFactor );
                writer.WriteLine( " Match drift window factor:      {0:F3}", MatchDriftWindowFactor );
                writer.WriteLine( " Match mass window factor:       {0:F3}", MatchMassWindowFactor );
            }
            writer.WriteLine( " Match isotopes:                 {0}", MatchIsotopes ? "Yes" : "No" );
            if ( MatchIsotopes )
            {
                writer.WriteLine( " Match Function(s):              {0}", MatchFunction != 0 ? MatchFunction.ToString(CultureInfo.InvariantCulture) : "1 & 2" );
                writer.WriteLine( " Match isotopes charge state:    {0}", MatchIsotopesZ );
                writer.WriteLine( " Match min LE ions per cluster:  {0}", MatchMinLeIsotopes );
                writer.WriteLine( " Match min HE ions per cluster:  {0}", MatchMinHeIsotopes );
                writer.WriteLine(" MatchDriftFwhmUseApexFunc:      {0}", MatchDriftFwhmUseApexFunc ? "Yes" : "No");
                if (MatchDriftFwhmUseApexFunc)
                {
                    writer.WriteLine(" Mobility Starting FWHM:         {0}", MobilityFwhmStart);
                    writer.WriteLine(" Mobility Ending FWHM:           {0}", MobilityFwhmEnd);
                }
                writer.WriteLine( " Match ret time window factor:   {0:F3}", MatchRetTimeWindowFactor );
                writer.WriteLine( " Match drift window factor:      {0:F3}", MatchDriftWindowFactor );
                writer.WriteLine( " Match mass window factor:       {0:F3}", MatchMassWindowFactor );
            }
            writer.WriteLine( " Match precursor/products:       {0}", MatchPrecursorProduct ? "Yes" : "No" );
            if (MatchPrecursorProduct)
            {
                writer.WriteLine( " Max precursor charge state Z:   {0}", MaxPrecursorZ );
                writer.WriteLine( " Min precursor charge state Z:   {0}", MinPrecursorZ );
                writer.WriteLine( " Prod/Prec Max Intensity Ratio:  {0}", ProdPrecMaxIntensityRatio );
                writer.WriteLine( " Prec/Prod Min Intensity Ratio:  {0}", PrecProdMinIntensityRatio );
                writer.WriteLine( " Iso Intensity Range Factor:     {0}", IsoIntensityRangeFactor );
                writer.WriteLine(" Iso Intensity Threshold Factor: {0}", IsoIntensityThresholdFactor);
                writer.WriteLine(" Bin Intensity Threshold:        {0}", BinIntensityThreshold);
                writer.WriteLine( " Product drift offset:           {0}", ProductDriftOffset );
                writer.WriteLine( " Emit drift offset data          {0}", EmitDriftOffsetData ? "Yes" : "No" );
                writer.WriteLine(" MatchDriftFwhmUseApexFunc:      {0}", MatchDriftFwhmUseApexFunc ? "Yes" : "No");
                if (MatchDriftFwhmUseApexFunc)
                {
                    writer.WriteLine(" Mobility Starting FWHM:         {0}", MobilityFwhmStart);
                    writer.WriteLine(" Mobility Ending FWHM:           {0}", MobilityFwhmEnd);
                }
                writer.WriteLine( " Match ret time window factor:   {0:F3}", MatchRetTimeWindowFactor );
                writer.WriteLine( " Match drift window factor:      {0:F3}", MatchDriftWindowFactor );
                writer.WriteLine( " Match mass window factor:       {0:F3}", MatchMassWindowFactor );
                writer.WriteLine( " Match min HE ions per cluster:  {0}", MatchMinHeIsotopes );
            }

            writer.WriteLine();
            writer.WriteLine( "Raw file info:" );

            // Only the first InstrumentInfo record is used. If there is none, the instrument lines
            // are omitted, and empty model or serial strings are skipped one by one.
            var instrumentInfo = _binaryFileReader.GetRecords<InstrumentInfo>()
                                .FirstOrDefault();
            if (instrumentInfo != null)
            {
                string instrumentModel = instrumentInfo.Model;
                string instrumentSerialNumber = instrumentInfo.SerialNumber;
                if (!string.IsNullOrEmpty(instrumentModel))
                {
                    writer.WriteLine(" Instrument:        {0}", instrumentModel);
                }
                if (!string.IsNullOrEmpty(instrumentSerialNumber))
                {
                    writer.WriteLine(" Serial #:          {0}", instrumentSerialNumber);
                }
            }

            var acquisitionParam = _binaryFileReader.GetRecords<AcquistionParameters>()
                                    .FirstOrDefault();
            if (acquisitionParam != null)
            {
                // SpecifyKind relabels the stored time as UTC without shifting it, so the printed
                // date and time are the stored values unchanged. They use invariant-culture
                // formats, for example 05-Mar-… and 14:07:09.
                DateTime date = DateTime.SpecifyKind(acquisitionParam.acquiredDateTime, DateTimeKind.Utc);
                var dateStr = date.ToString("dd-MMM-yyy", CultureInfo.InvariantCulture);
                var timeStr = date.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                writer.WriteLine(" SampleDescription: {0}", acquisitionParam.sampleDescription);
                writer.WriteLine(" AcquiredName:      {0}", acquisitionParam.acquiredName);
                writer.WriteLine(" AcquiredDate:      {0}", dateStr);
                writer.WriteLine(" AcquiredTime:      {0}", timeStr);
                writer.WriteLine("");
            }

            // Every ProcessingProgram row is listed, showing the program chain that produced the
            // input file, each with its own command line and override line.
            var processingPrograms = _binaryFileReader.ReadTable<ProcessingProgram>()
                                    .ToList();

            if (processingPrograms.Count > 0)
            {
                writer.WriteLine("Processed by:");
                foreach (var pp in processingPrograms)
                {
                    writer.WriteLine(" {0} version {1},  compiled: {2} processed: {3}",
                        pp.program, pp.version, pp.compileTimeStamp.ToShortDateString(), pp.processDateTime.ToShortDateString());
                    writer.WriteLine("    command line: {0}", pp.cmdline);
                    if (!string.IsNullOrEmpty(pp.overrideCmdline))
                    {
                        writer.WriteLine("                  {0}", pp.overrideCmdline);
                    }
                    writer.WriteLine("");
                }
            }
            // Flushed here so the parameter block reaches the log file even if the caller writes
            // nothing more before failing.
            writer.Flush();
        }
        #endregion

        #region Private Function Prototypes

        /// <summary>
        /// Treats the assembly version's Build as days after the fixed base day and Revision as
        /// two-second steps after midnight. For example, Build 10 and Revision 900 give midnight of
        /// the tenth day after the base plus 1800 seconds, which is 00:30. A version with zero
        /// build and revision yields the base day itself.
        /// </summary>
        static DateTime CalcBuildDateTime()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var result = new DateTime(2000, 1, 1).AddDays(version.Build).AddSeconds(version.Revision * 2);
            var zone = TimeZone.CurrentTimeZone;
            // Adds one hour when the computed time falls in daylight saving time for the machine's
            // current time zone.
            if (zone.IsDaylightSavingTime(result)) result = result.AddHours(1);
            return result;
        }

        /// <summary>
        /// Joins the tokens with single spaces and returns an empty string for an empty array.
        /// Tokens that contain spaces are joined as they are, without quotes.
        /// </summary>
        static string GetCommandline( string[] args )
        {
            string commandLine = string.Empty;
            const char delimiter = ' ';
            if (args.Length > 0)
            {
                var builder = new StringBuilder();
                builder.Append(args[0]);
                for (int i = 1; i < args.Length; ++i)
                {
                    builder.Append(delimiter);
                    builder.Append(args[i]);
                }
                commandLine = builder.ToString();
            }
            return commandLine;
        }

        /// <summary>
        /// Walks the tokens in order. A token that starts with '-' and whose second character is
        /// not a digit opens a new key with an empty value, and any other token becomes that key's
        /// value. For example, "-startingRTMin -1.5" maps -startingRTMin to "-1.5", while
        /// "-outputIonsCSV -help" gives two keys with empty values. Any exception while scanning,
        /// such as indexing past a lone "-", is rethrown as an ApplicationException.
        /// </summary>
        void MapArgs( IEnumerable<string> args, Dictionary<string, string> argMap )
        {
            try
            {
                // Starting from an empty name means tokens that appear before the first switch are
                // stored under the empty key, which ParseCommandLine then ignores.
                string currentparameterName = "";
                foreach ( var arg in args )
                {
                    // If we don't have a valid argument value and [1] isn't the first digit of a negative
                    // number, then it must be a command argument
                    if ( (arg.Length > 0) && (arg[0] == '-') && !Char.IsNumber(arg[1]))
                    {
                        // Embedded newline sequences are removed from the switch name so it
                        // matches the known names.
                        currentparameterName = arg.Replace(Environment.NewLine, "");

                        // Init to empty so we can have commands w/o a value
                        argMap[currentparameterName] = string.Empty;
                    }
                    else
                    {
                        // When a switch is followed by several plain tokens, each one overwrites
                        // the previous one, so "-inputFileName a b" keeps only "b".
                        argMap[currentparameterName] = arg.Replace(Environment.NewLine, ""); ;
                    }
                }
            }
            catch
            {
                throw new ApplicationException( "Badly formated command line" );
            }

        }

        /// <summary>
        /// Looks for a parameter file named after the executable. It tries up to four candidate
        /// paths in order and reads the first that exists. The file's tokens go through the same
        /// mapping and parsing as the command line, with isOverride set, so they replace
        /// command-line values but skip the required-argument checks.
        /// </summary>
        void Override()
        {
            // For an executable named "Foo.exe" the first candidate is "Foo_params.txt", then
            // "Foo.exe_params.txt". Relative names resolve against the process's working
            // directory.
            string programName = Path.GetFileNameWithoutExtension(Path.GetFileName(Application.ExecutablePath));
            string overrideFileName = programName + "_params.txt";
            bool fileExists = File.Exists(overrideFileName);
            if (!fileExists)
            {
                overrideFileName = programName + ".exe_params.txt";
                fileExists = File.Exists(overrideFileName);
            }
            if (!fileExists)
            {
                overrideFileName = Path.Combine(Environment.CurrentDirectory, programName + "_params.txt");
                fileExists = File.Exists(overrideFileName);
            }
            if (!fileExists)
            {
                overrideFileName = Path.Combine(Environment.CurrentDirectory, programName + ".exe_params.txt") + "_params.txt";
                fileExists = File.Exists(overrideFileName);
            }

            if (fileExists)
            {
                // read all strings from file and emulate them as a standard command line:
                var args = new List<string>();
                // Lines are split on spaces and tabs with no quoting, so a value in this file
                // cannot contain a space or tab. Switches and values may be spread across lines
                // freely, because all tokens are gathered into one list before mapping.
                using (StreamReader myFile = File.OpenText(overrideFileName))
                {
                    string line;
                    while ((line = myFile.ReadLine()) != null)
                    {
                        // Blank lines and repeated separators would produce empty tokens, which
                        // MapArgs treats as values, so they are dropped here.
                        args.AddRange(line.Split(new[]{' ', '\t'}, StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                var argsArray = args.ToArray();
                // Kept apart from CommandLine so LogParameters can print the two sources
                // separately.
                OverrideCmdLine = GetCommandline(argsArray);

                // A separate map means the ContainsKey checks made during the override parse, such
                // as whether -le4DThresholdCounts was given, see only the file's switches and not
                // the command line's.
                var argMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                MapArgs(argsArray, argMap );
                ParseCommandLine( argMap, true );
            }
        }

        /// <summary>
        /// Matches each mapped key against the known switch names, ignoring case, and writes the
        /// matching property. Flag switches treat an empty or non-integer value as on. Numeric
        /// switches record an error and clear IsValid when the value is empty or unparsable, but
        /// most still store the value. When two switches write the same property, such as
        /// -minCenterPixels and -minLECenterPixels, the one enumerated last wins.
        /// </summary>
        void ParseCommandLine( Dictionary<string, string> argMap, bool isOverride )
        {
            foreach ( var item in argMap )
            {
                // These are reset for every entry. A failed TryParse also sets its out value to
                // zero, which is why a bad "-startingRTMin abc" leaves StartingRTMin at 0
                // alongside the error.
                int intParam = 0;
                float floatParam = 0.0f;
                double doubleParam = 0.0;

                // BaseFileName drops the directory, the extension and a trailing "_Apex3D". For
                // example, "D:\data\Run1_Apex3D.bin" gives "Run1", which ValidateParameters later
                // extends to "Run1_ApexFilter".
                if ( 0 == string.Compare( item.Key, "-inputFileName", true ) )
                {
                    InputFileName = item.Value;
                    string name = Path.GetFileNameWithoutExtension(InputFileName);
                    if (name != null && name.EndsWith("_Apex3D"))
                    {
                        // remove suffix from Apex3D output file name:
                        name = name.Substring(0, name.Length - "_Apex3D".Length);
                    }
                    BaseFileName = name;
                }
                else if ( 0 == string.Compare( item.Key, "-outputDirName", true ) )
                {
                    string outputDir = item.Value;

                    // Add a filename if there isn't one and shouldn't be one
                    int lastCharIdx = outputDir.Length - 1;
                    // Values of length one or zero are not extended. A one-character value then
                    // has no directory part, so the stored directory comes out empty.
                    if (lastCharIdx > 0)
                    {
                        char lastChar = outputDir[lastCharIdx];
                        if (lastChar != '\\' && lastChar != '/')
                        {
                            outputDir += Path.DirectorySeparatorChar;
                        }
                    }

                    // Because a separator has just been appended, GetDirectoryName returns the
                    // full path rather than its parent. Both "C:\out" and "C:\out\" give "C:\out".
                    OutputDir = Path.GetDirectoryName( outputDir );
                }
                else if ( 0 == string.Compare( item.Key, "-outputUserDirName", true ) )
                {
                    string outputDir = item.Value;

                    // Add a filename if there isn't one and shouldn't be one
                    int lastCharIdx = outputDir.Length - 1;
                    if (lastCharIdx > 0)
                    {
                        char lastChar = outputDir[lastCharIdx];
                        if (lastChar != '\\' && lastChar != '/')
                        {
                            outputDir += Path.DirectorySeparatorChar;
                        }
                    }

                    OutputUserDir = Path.GetDirectoryName(outputDir);
                }
                else if (0 == string.Compare(item.Key, "-outputVerboseCSV", true))
                {
                    // The same flag rule applies to all the output switches below.
                    // "-outputVerboseCSV" alone or "-outputVerboseCSV yes" turns the flag on, "0"
                    // turns it off, and any other integer turns it on.
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    VerboseCsv = (intParam != 0);
                }
                else if (0 == string.Compare(item.Key, "-outputIonsCSV", true))
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    OutputIonsCsv = (intParam != 0);
                }
                else if (0 == string.Compare(item.Key, "-outputAllIonsCSV", true))
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    OutputAllIonsToCsv = (intParam != 0);
                }
                else if (0 == string.Compare(item.Key, "-outputPKL", true))
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    OutputPkl = (intParam != 0);
                }
                else if (0 == string.Compare(item.Key, "-outputMGF", true))
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    OutputMgf = (intParam != 0);
                }
                else if (0 == string.Compare(item.Key, "-outputMzML", true))
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    OutputMzMl = (intParam != 0);
                }
                else if (0 == string.Compare(item.Key, "-outputPrecProdCSV", true))
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    OutputPrecProdCSV = (intParam != 0);
                }
                else if (0 == string.Compare(item.Key, "-maxCPUs", true))
                {
                    // Only a positive count or exactly -1 is accepted. Values such as 0, -5 or
                    // text are ignored without an error and leave the previous value, which
                    // defaults to -1.
                    if (int.TryParse(item.Value, out intParam) && (intParam > 0 || intParam == -1))
                    {
                        MaxCPUs = intParam;
                    }
                }
                else if ( 0 == string.Compare( item.Key, "-removeLeakies", true ) )
                {
                    // Uses the flag rule, but keeps the integer itself rather than a boolean, so
                    // "-removeLeakies 2" stores 2 and an empty value stores 1.
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    RemoveLeakies = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-leakiesLeBinThreshold", true ) )
                {
                    // This is the common numeric pattern. A bad or missing value appends a message
                    // and clears IsValid, and the assignment below still runs with the zero left
                    // by TryParse.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    LeakiesLeBinThreshold = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-leakiesHeBinThreshold", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    LeakiesHeBinThreshold = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-startingRTMin", true ) )
                {
                    // The parse uses the current culture's number format, so the decimal separator
                    // in a value must match the machine's locale.
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    StartingRTMin = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-endingRTMin", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    EndingRTMin = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-startingDriftBin", true ) )
                {
                    if ( item.Value.Length == 0 || !double.TryParse( item.Value, out doubleParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to double.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    StartingDriftBin = doubleParam;
                }
                else if ( 0 == string.Compare( item.Key, "-endingDriftBin", true ) )
                {
                    if ( item.Value.Length == 0 || !double.TryParse( item.Value, out doubleParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to double.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    EndingDriftBin = doubleParam;
                }
                else if ( 0 == string.Compare( item.Key, "-startingMassAMU", true ) )
                {
                    if ( item.Value.Length == 0 || !double.TryParse( item.Value, out doubleParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to double.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    StartingMassAmu = doubleParam;
                }
                else if ( 0 == string.Compare( item.Key, "-endingMassAMU", true ) )
                {
                    if ( item.Value.Length == 0 || !double.TryParse( item.Value, out doubleParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to double.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    EndingMassAmu = doubleParam;
                }
                else if ( 0 == string.Compare( item.Key, "-leThresholdCounts", true ) ) // override -leTheshold3DCounts and -leThreshold4DCounts
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else // parsed ok
                    {
                        if (intParam > 0)
                        {
                            Le3DThresholdCounts = intParam;
                            // This lookup uses the map's case-insensitive comparer, so a
                            // differently cased -LE4DThresholdCounts also counts as explicitly
                            // given.
                            if (!argMap.ContainsKey("-le4DThresholdCounts"))
                            {
                                Le4DThresholdCounts = intParam;
                                if (!argMap.ContainsKey("-minSumCenterCounts") &&
                                    !argMap.ContainsKey("-minLESumCenterCounts"))
                                {
                                    MinLeSumCenterCounts = intParam;
                                }
                                if (!argMap.ContainsKey("-minCenterPixels") &&
                                    !argMap.ContainsKey("-minLECenterPixels"))
                                {
                                    MinLeCenterPixels = 2 * intParam;
                                }
                            }
                        }
                    }
                }
                else if ( 0 == string.Compare( item.Key, "-heThresholdCounts", true ) ) // override -heThresold3DCounts and -heThreshold4DCounts
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else // parsed ok
                    {
                        if (intParam > 0)
                        {
                            He3DThresholdCounts = intParam;
                            if (!argMap.ContainsKey("-he4DThresholdCounts"))
                            {
                                He4DThresholdCounts = intParam;
                                if (!argMap.ContainsKey("-minSumCenterCounts") &&
                                    !argMap.ContainsKey("-minHESumCenterCounts"))
                                {
                                    MinHeSumCenterCounts = intParam;
                                }
                                if (!argMap.ContainsKey("-minCenterPixels") &&
                                    !argMap.ContainsKey("-minHECenterPixels"))
                                {
                                    MinHeCenterPixels = 2 * intParam;
                                }
                            }
                        }
                    }
                }
                else if ( 0 == string.Compare( item.Key, "-le3DThresholdCounts", true ) )
                {
                    // Unlike the combined switch, this assigns whatever integer parses, including
                    // 0 or -1. It also shares Le3DThresholdCounts with -leThresholdCounts, so the
                    // entry enumerated last wins.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    Le3DThresholdCounts = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-he3DThresholdCounts", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    He3DThresholdCounts = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-le4DThresholdCounts", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam > 0)
                    {
                        Le4DThresholdCounts = intParam;
                        if (!argMap.ContainsKey("-minSumCenterCounts") &&
                            !argMap.ContainsKey("-minLESumCenterCounts"))
                        {
                            MinLeSumCenterCounts = intParam;
                        }
                        if (!argMap.ContainsKey("-minCenterPixels") &&
                            !argMap.ContainsKey("-minLECenterPixels"))
                        {
                            MinLeCenterPixels = 2 * intParam;
                        }
                    }
                }
                else if ( 0 == string.Compare( item.Key, "-he4DThresholdCounts", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam > 0)
                    {
                        He4DThresholdCounts = intParam;
                        if (!argMap.ContainsKey("-minSumCenterCounts") &&
                            !argMap.ContainsKey("-minHESumCenterCounts"))
                        {
                            MinHeSumCenterCounts = intParam;
                        }
                        if (!argMap.ContainsKey("-minCenterPixels") &&
                            !argMap.ContainsKey("-minHECenterPixels"))
                        {
                            MinHeCenterPixels = 2 * intParam;
                        }
                    }
                }
                else if ( 0 == string.Compare( item.Key, "-minCenterPixels", true ) ) // overrides -minLECenterPixels, -minHECenterPixels
                {
                    // Writes both LE and HE pixel minimums. The threshold switches above check for
                    // this key, so their derived pixel values never replace it, whatever the
                    // enumeration order.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MinLeCenterPixels = MinHeCenterPixels = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-minLECenterPixels", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MinLeCenterPixels = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-minHECenterPixels", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MinHeCenterPixels = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-minSumCenterCounts", true ) ) // overrides -minLESumCenterCounts, -minHESumCenterCounts
                {
                    // Writes both LE and HE sum minimums, and the threshold switches leave them
                    // alone when this key is present.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MinLeSumCenterCounts = MinHeSumCenterCounts = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-minLESumCenterCounts", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MinLeSumCenterCounts = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-minHESumCenterCounts", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MinHeSumCenterCounts = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-function", true ) )
                {
                    // A value outside 0 to 2 is reported and IsValid is cleared, but the
                    // out-of-range value is still stored in MatchFunction.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 0 || intParam > 2)
                    {
                        _errorStream.AppendFormat("{0} argument must be between 0 and 2, inclusive.", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchFunction = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchMassPairs", true ) )
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    MatchMassPairs = (intParam != 0);
                }
                else if ( 0 == string.Compare( item.Key, "-matchMass1", true ) )
                {
                    // Parsed as a double although the error text says float. Presence of either
                    // -matchMass1 or -matchMass2 satisfies the required-argument check for
                    // -matchMassPairs.
                    if ( item.Value.Length == 0 || !double.TryParse( item.Value, out doubleParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchMass1 = doubleParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchMass2", true ) )
                {
                    if ( item.Value.Length == 0 || !double.TryParse( item.Value, out doubleParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchMass2 = doubleParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchMassMaxMiscleavages", true ) )
                {
                    // Range 0 to 3 inclusive. Out-of-range values are reported but still assigned,
                    // as with the other range-checked switches.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 0 || intParam > 3)
                    {
                        _errorStream.AppendFormat("{0} argument must be between 0 and 3, inclusive.", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchMassMaxMiscleavages = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchMassMaxZ", true ) )
                {
                    // Range 1 to 8 inclusive. The default, set in SetDefaults, is 3.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 1 || intParam > 8)
                    {
                        _errorStream.AppendFormat("{0} argument must be between 1 and 8, inclusive.", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchMassMaxZ = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchRetTimeWindowFactor", true ) )
                {
                    // The window factors multiply a measured FWHM. With the default 0.2 and a 0.5
                    // min retention-time FWHM, for example, the window is ±0.1 min.
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchRetTimeWindowFactor = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchDriftWindowFactor", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchDriftWindowFactor = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchMassWindowFactor", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchMassWindowFactor = floatParam;
                }
                else if (0 == string.Compare(item.Key, "-matchDriftFwhmUseApexFunc", true))
                {
                    // The default is on, so in practice this switch only matters as
                    // "-matchDriftFwhmUseApexFunc 0". A non-integer value turns it on.
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    MatchDriftFwhmUseApexFunc = (intParam != 0);
                }
                else if ( 0 == string.Compare( item.Key, "-matchIsotopes", true ) )
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    MatchIsotopes = (intParam != 0);
                }
                else if ( 0 == string.Compare( item.Key, "-matchIsotopesZ", true ) )
                {
                    // Accepted range is 1 to 5 inclusive. The default is 3.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 1 || intParam > 5)
                    {
                        _errorStream.AppendFormat("{0} argument must be between 1 and 5, inclusive.", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchIsotopesZ = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchMinLeIsotopes", true ) )
                {
                    // Values below 1 are reported. The LE default is 2 and the HE default is 1.
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 1)
                    {
                        _errorStream.AppendFormat("{0} argument must be greater than 1", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchMinLeIsotopes = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-matchMinHeIsotopes", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 1)
                    {
                        _errorStream.AppendFormat("{0} argument must be greater than 1", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MatchMinHeIsotopes = intParam;
                }
                else if (0 == string.Compare(item.Key, "-matchPrecProd", true))
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    MatchPrecursorProduct = (intParam != 0);
                }
                else if ( 0 == string.Compare( item.Key, "-maxPrecursorZ", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 1 || intParam > 8)
                    {
                        _errorStream.AppendFormat("{0} argument must be between 1 and 8, inclusive.", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MaxPrecursorZ = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-minPrecursorZ", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else if (intParam < 1 || intParam > 8)
                    {
                        _errorStream.AppendFormat("{0} argument must be between 1 and 8, inclusive.", item.Key);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    MinPrecursorZ = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-precProdMinIntensityRatio", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    PrecProdMinIntensityRatio = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-prodPrecMaxIntensityRatio", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    ProdPrecMaxIntensityRatio = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-isoIntensityRangeFactor", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    IsoIntensityRangeFactor = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-isoIntensityThresholdFactor", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    IsoIntensityThresholdFactor = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-binIntensityThreshold", true ) )
                {
                    if ( item.Value.Length == 0 || !int.TryParse( item.Value, out intParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to integer.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    BinIntensityThreshold = intParam;
                }
                else if ( 0 == string.Compare( item.Key, "-productDriftOffset", true ) )
                {
                    if ( item.Value.Length == 0 || !float.TryParse( item.Value, out floatParam ) )
                    {
                        _errorStream.AppendFormat( "Unable to convert {0} argument '{1}' to float.", item.Key, item.Value );
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    ProductDriftOffset = floatParam;
                }
                else if ( 0 == string.Compare( item.Key, "-emitDriftOffsetData", true ) )
                {
                    if (item.Value.Length == 0 || !int.TryParse(item.Value, out intParam))
                    {
                        intParam = 1;
                    }
                    EmitDriftOffsetData = (intParam != 0);
                }
                else if ( 0 == string.Compare( item.Key, "-help", true ) || 0 == string.CompareOrdinal(item.Key, "-?") )
                {
                    _bHelp = true;
                }
                else if (!string.IsNullOrEmpty(item.Key))
                {
                    _unrecognizedArgs.Add(item.Key);
                }
            }

            // Only the primary pass checks required switches, so a parameter file can neither
            // supply a missing required switch nor cause one to be reported.
            if ( !isOverride )
            {
                if ( !argMap.ContainsKey( "-inputFileName" ) )
                {
                    _hasRequiredArgs = false;
                    // Returning early leaves the later checks unrun. ValidateParameters then
                    // inspects the final properties to word the messages.
                    return;
                }
                if ( !argMap.ContainsKey( "-outputDirName" ) )
                {
                    _hasRequiredArgs = false;
                    return;
                }
                // This tests the key's presence, whatever its value, so "-matchMassPairs 0"
                // without delta masses also counts as missing arguments.
                if ( argMap.ContainsKey( "-matchMassPairs" ) && !argMap.ContainsKey( "-matchMass1" ) && !argMap.ContainsKey( "-matchMass2" ) )
                {
                    _hasRequiredArgs = false;
                }
            }
        }

        /// <summary>
        /// The first four branches are exclusive and checked in order: help, unrecognized switches,
        /// missing required switches, then full validation against the input file. Whatever branch
        /// ran, the method then fixes the output file name, prepares the user directory and opens
        /// the log. Errors accumulate in _errorStream, and IsValid only ever moves to false.
        /// </summary>
        void ValidateParameters(Dictionary<string, string> argMap)
        {
            if (_bHelp)
            {
                IsValid = false;
            }
            else if (_unrecognizedArgs.Count > 0)
            {
                _errorStream.AppendLine("Unrecognized command arguments were specified: ");
                foreach (var arg in _unrecognizedArgs)
                {
                    _errorStream.Append(arg);
                    _errorStream.Append(' ');
                }
                _errorStream.AppendLine();
                IsValid = false;
            }
            // Check for required command line arguments are given
            else if (!_hasRequiredArgs)
            {
                _errorStream.AppendLine("Some required arguments are missing.");
                // These messages look at the final property values after the override pass, so
                // they name only what is still absent.
                if (string.IsNullOrEmpty(InputFileName))
                {
                    _errorStream.AppendLine("Must provide name of Apex3D binary input file with -inputFileName");
                }
                if (string.IsNullOrEmpty(OutputDir))
                {
                    _errorStream.AppendLine("Must provide an output file path with -outputDirName");
                }
                if (MatchMassPairs && !argMap.ContainsKey("-matchMass1") && !argMap.ContainsKey("-matchMass2"))
                {
                    _errorStream.AppendLine("Must provide -MatchMass1 or -matchMass2 delta mass values");
                }
                IsValid = false;
            }
            else
            {
                // Check for valid command line arguments
                string inputFileExt = Path.GetExtension(InputFileName);
                // The extension must be ".bin", ignoring case, so "run.BIN" passes. An empty file
                // name has no extension and fails here.
                if (string.Compare(inputFileExt, ".bin", true) != 0)
                {
                    _errorStream.AppendFormat("Invalid input file extension type: \"{0}\"...only binary files are supported", Path.GetFileName(InputFileName));
                    _errorStream.AppendLine();
                    IsValid = false;
                }
                else if (!File.Exists(InputFileName))
                {
                    _errorStream.AppendFormat("Unable to find input file \"{0}\"", InputFileName);
                    _errorStream.AppendLine();
                    IsValid = false;
                }
                else
                {
                    // open up the binary file and read some stuff from it.
                    _binaryFileReader = new BinaryFileReader(InputFileName);
                    // The file's database name must be "ApexResults", ignoring case. Otherwise
                    // none of its tables are read.
                    if (string.Compare(_binaryFileReader.DbName, "ApexResults", true) != 0)
                    {
                        _errorStream.AppendFormat("Invalid input file \"{0}\" of type '{1}' is not an 'ApexResults' type", InputFileName, _binaryFileReader.DbName);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                    else
                    {
                        // Check ProcessingProgram table to see if the Apex3D version run was proper
                        ProcessedByApexVer3 = false;
                        // Only the first ProcessingProgram row is examined. A version of "3.1.2"
                        // splits to "3", "1", "2" and sets the flag, while "30.1" does not.
                        var processingProgram = _binaryFileReader.ReadTable<ProcessingProgram>()
                                        .FirstOrDefault();
                        if (processingProgram != null)
                        {
                            string programName = processingProgram.program;
                            if (0 == string.Compare("Apex3D", programName, true))
                            {
                                string version = processingProgram.version;
                                var versionFields = version.Split(new[] {'.'});
                                ProcessedByApexVer3 = (versionFields[0] == "3");
                            }
                        }

                        // The first acquisition record supplies the raw file name, the
                        // description, and the IMS and ADC flags. Without it the file is rejected
                        // and the later IMS-dependent checks are skipped.
                        var acquisitionParams = _binaryFileReader.GetRecords<AcquistionParameters>()
                                                .FirstOrDefault();
                        if (acquisitionParams != null)
                        {
                            _rawfile = acquisitionParams.inputFile;
                            _sampleDescription = acquisitionParams.sampleDescription;
                            HasIMS = acquisitionParams.hasIMS;
                            IsADC = acquisitionParams.isADC;
                            // ADC calibration read from the file must be usable: a positive
                            // average ion intensity, a positive calibration m/z, and a charge of
                            // at least 1. Each failure adds its own message.
                            if (IsADC)
                            {
                                ADCAveIonIntensity = acquisitionParams.ADCAveIonIntensity;
                                ADCCalMz = acquisitionParams.ADCCalMz;
                                ADCCalZ = acquisitionParams.ADCCalZ;
                                if (ADCAveIonIntensity <= 0.0f)
                                {
                                    _errorStream.AppendFormat("ADC AveIonIntensity parameter <{0}> from schema is not valid", ADCAveIonIntensity);
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                                if (ADCCalMz <= 0.0)
                                {
                                    _errorStream.AppendFormat("ADC CalMz parameter <{0}> from schema is not valid", ADCCalMz);
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                                if (ADCCalZ < 1)
                                {
                                    _errorStream.AppendFormat("ADC CalZ parameter <{0}> from schema is not valid", ADCCalZ);
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                            }

                            // verify 4d params
                            if (argMap.ContainsKey("-startingDriftBin") || argMap.ContainsKey("-endingDriftBin"))
                            {
                                if (!HasIMS)
                                {
                                    _errorStream.AppendFormat("4D parameters were specified but input file has no IMS data");
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                            }
                            // 4D thresholds need IMS data, ADC response data and a PeakEx table.
                            // Each missing requirement adds a separate message. A 4D value derived
                            // from -leThresholdCounts does not trigger this check, since only the
                            // explicit keys are tested.
                            if (argMap.ContainsKey("-le4DThresholdCounts") || argMap.ContainsKey("-he4DThresholdCounts"))
                            {
                                if (!HasIMS)
                                {
                                    _errorStream.AppendFormat("4D parameters were specified but input file has no IMS data");
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                                if (!IsADC)
                                {
                                    _errorStream.AppendFormat("4D parameters were specified but input file has no ADC response data");
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                                if (!_binaryFileReader.HasTable("PeakEx"))
                                {
                                    _errorStream.AppendFormat("4D parameters were specified but input file has no peak extension data");
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                            }
                            // The center-pixel and center-sum criteria have the same three
                            // requirements as the explicit 4D thresholds.
                            if (argMap.ContainsKey("-minCenterPixels") ||
                                argMap.ContainsKey("-minLECenterPixels") ||
                                argMap.ContainsKey("-minHECenterPixels") ||
                                argMap.ContainsKey("-minSumCenterCounts") ||
                                argMap.ContainsKey("-minLESumCenterCounts") ||
                                argMap.ContainsKey("-minHESumCenterCounts"))
                            {
                                if (!HasIMS)
                                {
                                    _errorStream.AppendFormat("4D parameters were specified but input file has no IMS data");
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                                if (!IsADC)
                                {
                                    _errorStream.AppendFormat("4D parameters were specified but input file has no ADC response data");
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                                if (!_binaryFileReader.HasTable("PeakEx"))
                                {
                                    _errorStream.AppendFormat("4D parameters were specified but input file has no peak extension data");
                                    _errorStream.AppendLine();
                                    IsValid = false;
                                }
                            }

                            // Key presence triggers these checks even with a value of 0, so
                            // "-matchIsotopes 0" on non-IMS data is still rejected.
                            if (argMap.ContainsKey("-matchIsotopes") && !HasIMS)
                            {
                                _errorStream.AppendFormat("-matchIsotopes was specified but input file has no IMS data");
                                _errorStream.AppendLine();
                                IsValid = false;
                            }
                            if (argMap.ContainsKey("-matchPrecProd") && !HasIMS)
                            {
                                _errorStream.AppendFormat("-matchPrecProd was specified but input file has no IMS data");
                                _errorStream.AppendLine();
                                IsValid = false;
                            }
                        }
                        else
                        {
                            _errorStream.AppendFormat("Could not read AcquisitionParameters from input file \"{0}\"", InputFileName);
                            _errorStream.AppendLine();
                            IsValid = false;
                        }

                        // Each table read below runs only while IsValid is still true. Any earlier
                        // error, including a parse error from the command line, stops the
                        // remaining reads.
                        if (IsValid)
                        {
                            // read the peak detect results table:
                            var peakDetectResult = _binaryFileReader.GetRecords<PeakDetectResult>()
                                                .FirstOrDefault();
                            if (peakDetectResult != null)
                            {

                                ChromeFwhm = peakDetectResult.nominalChromFWHM;
                                MsResolution = peakDetectResult.msResolution;
                                // The drift FWHM bounds are narrowed to float here. LogParameters
                                // shows them when the apex drift-FWHM function is in use.
                                MobilityFwhmStart = (float)peakDetectResult.driftFwhmStart;
                                MobilityFwhmEnd = (float)peakDetectResult.driftFwhmEnd;

                                // The casts truncate, so a stored threshold of 12.9 becomes 12.
                                if (HasIMS)
                                {
                                    EffectiveLeThreshold = (int)peakDetectResult.leThreshold4D;
                                    EffectiveHeThreshold = (int)peakDetectResult.heThreshold4D;
                                }
                                else
                                {
                                    EffectiveLeThreshold = (int)peakDetectResult.leThreshold3D;
                                    EffectiveHeThreshold = (int)peakDetectResult.heThreshold3D;
                                }
                            }
                            else
                            {
                                _errorStream.AppendFormat("Could not read PeakDetectResult from input file \"{0}\"", InputFileName);
                                _errorStream.AppendLine();
                                IsValid = false;
                            }
                        }

                        if (IsValid)
                        {
                            // read the bin parameters table:
                            var binParameter = _binaryFileReader.GetRecords<BinParameter>()
                                                .FirstOrDefault();
                            if (binParameter != null)
                            {
                                // The file's bin threshold is used only when the command line left
                                // BinIntensityThreshold negative. An explicit non-negative value
                                // keeps precedence.
                                float threshold = binParameter.binIntensityThreshold;
                                if (BinIntensityThreshold < 0)
                                {
                                    // No threshold set, so set it to the default value
                                    BinIntensityThreshold = (int)threshold;
                                }
                            }
                            else
                            {
                                _errorStream.AppendFormat("Could not read BinParameters from input file \"{0}\"", InputFileName);
                                _errorStream.AppendLine();
                                IsValid = false;
                            }
                        }

                        if (IsValid)
                        {
                            // read the function parameters table:
                            var funcParam = _binaryFileReader.GetRecords<FunctionParameter>()
                                                .FirstOrDefault();
                            if (funcParam != null)
                            {
                                // Stores the drift channel count from the first FunctionParameter
                                // record. A missing record is reported as an error.
                                MobilityNumChannels = funcParam.driftChannelCount;
                            }
                            else
                            {
                                _errorStream.AppendFormat("Could not read FunctionParameter from input file \"{0}\"", InputFileName);
                                _errorStream.AppendLine();
                                IsValid = false;
                            }
                        }
                    }
                }

                // Make up directory as well
                if (!Directory.Exists(OutputDir))
                {
                    try
                    {
                        Directory.CreateDirectory(OutputDir);
                    }
                    catch
                    {
                        _errorStream.AppendFormat("Unable to create output directory \"{0}\"", OutputDir);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                }

                // A range is checked only when both ends are set. Equal values are rejected: 10
                // and 10 fail, while 10 and -1 pass because -1 means "not set".
                if ((StartingRTMin != -1.0f) && (EndingRTMin != -1.0f) && (StartingRTMin >= EndingRTMin))
                {
                    _errorStream.AppendFormat( "-startingRTMin time must be less than -endingRTMin time" );
                    _errorStream.AppendLine();
                    IsValid = false;
                }
                // Drift limits are compared only for IMS data. Without IMS, the earlier drift-bin
                // check has already reported the switches.
                if (HasIMS && (StartingDriftBin != -1.0f) && (EndingDriftBin != -1.0f) && (StartingDriftBin >= EndingDriftBin))
                {
                    _errorStream.AppendFormat("-startingDriftBin must be less than -endingDriftBin");
                    _errorStream.AppendLine();
                    IsValid = false;
                }
                if ((StartingMassAmu != -1.0f) && (EndingMassAmu != -1.0f) && (StartingMassAmu >= EndingMassAmu))
                {
                    _errorStream.AppendFormat( "-startingMassAMU must be less than -endingMassAMU" );
                    _errorStream.AppendLine();
                    IsValid = false;
                }

                // only one active function at a time
                var matches = new[] 
                {
                    new { Key="-matchMassPairs", Value=MatchMassPairs},
                    new { Key="-matchIsotopes", Value=MatchIsotopes},
                    new { Key="-matchPrecProd", Value=MatchPrecursorProduct}
                };
                // Counts how many of the three matching modes are switched on. More than one is an
                // error.
                int totalMatches = matches.Count(x => x.Value);
                // The message lists the active switches in array order. With mass pairs and
                // precursor/product both on it reads "-matchMassPairs, and -matchPrecProd are all
                // set:". With all three it reads "-matchMassPairs, -matchIsotopes, and
                // -matchPrecProd".
                if (totalMatches > 1)
                {
                    var match = new StringBuilder();
                    int activeCount = 0;
                    foreach (var item in matches)
                    {
                        if (item.Value)
                        {
                            ++activeCount;
                            if (activeCount > 1)
                            {
                                match.Append(", ");
                            }
                            if (activeCount == totalMatches)
                            {
                                match.Append("and ");
                            }
                            match.AppendFormat("{0}", item.Key);
                        }
                    }
                    match.AppendLine(" are all set:");
                    match.AppendLine(" only one function may be set at a time.");
                    _errorStream.Append(match);
                    IsValid = false;
                }
            }

            // This also runs for invalid settings, provided help was not requested and an output
            // directory exists. For example, base "Run1" and directory "C:\out" give
            // "Run1_ApexFilter" and "C:\out\Run1_ApexFilter.bin". The suffixed base name also
            // feeds the log file name below.
            if (!_bHelp && !string.IsNullOrEmpty(OutputDir))
            {
                BaseFileName += "_ApexFilter";
                OutFileName = Path.Combine(OutputDir, BaseFileName + ".bin");
            }

            // Without a user output directory the three CSV outputs are forced off, even if they
            // were requested, because CSV files have no place to go.
            if (!string.IsNullOrEmpty(OutputUserDir))
            {
                if (!Directory.Exists(OutputUserDir))
                {
                    try
                    {
                        Directory.CreateDirectory(OutputUserDir);
                    }
                    catch
                    {
                        _errorStream.AppendFormat("Unable to create output user directory \"{0}\"", OutputUserDir);
                        _errorStream.AppendLine();
                        IsValid = false;
                    }
                }
            }
            else
            {
                OutputIonsCsv = false;
                OutputAllIonsToCsv = false;
                OutputPrecProdCSV = false;
            }

            // For example, the log file becomes "Run1_ApexFilter_Log.txt". With no base name it
            // becomes "_Foo_Log.txt" for an executable named "Foo.exe".
            string logFilename;
            if (!string.IsNullOrEmpty(BaseFileName))
            {
                logFilename = BaseFileName + "_Log.txt";
            }
            else
            {
                logFilename = "_" + Path.GetFileNameWithoutExtension(Progname) + "_Log.txt";
            }

            // The log goes to the user output directory if one is set, and otherwise next to the
            // executable. The main output directory is not used for it.
            string logPathName = null;
            if (!string.IsNullOrEmpty(OutputUserDir))
            {
                logPathName = Path.Combine(OutputUserDir, logFilename);
            }
            else
            {
                var outPath = Path.GetDirectoryName(Application.ExecutablePath);
                if (outPath != null)
                {
                    logPathName = Path.Combine(outPath, logFilename);
                }
            }

            if (logPathName != null)
            {
                // File.CreateText overwrites an existing log of the same name. If creation fails,
                // Log is left null and IsValid is not affected.
                try
                {
                    Log = File.CreateText(logPathName);
                }
                catch 
                {
                    Log = null;
                }
            }

            // The trailing blank line separates the error block from whatever the caller prints
            // after it.
            if (_errorStream.Length > 0)
            {
                _errorStream.AppendLine();
            }
        }

        /// <summary>
        /// Sets the baseline that parsing overwrites. Many range, threshold and center settings use
        /// -1 to mean "not set", which LogParameters and ValidateParameters test for. It is also
        /// the only place in this class that sets IsValid to true, so it must run before any
        /// parsing.
        /// </summary>
        void SetDefaults()
        {
            OutputDir = null;
            OutputUserDir = null;
            OutputIonsCsv = false;
            OutputAllIonsToCsv = false;
            VerboseCsv = false;

            // -1 is the only non-positive value accepted from -maxCPUs, and LogParameters prints
            // it as unlimited.
            MaxCPUs = -1; // all

            IsValid = true;

            IsADC = false;
            ADCAveIonIntensity = -1.0f;
            ADCCalMz = -1.0;
            ADCCalZ = -1;
            HasIMS = false;

            // Leak removal starts off, and the two bin thresholds of 10 apply only once
            // -removeLeakies turns it on.
            RemoveLeakies = LeakyRemovalMethod.None;
            LeakiesLeBinThreshold = 10;
            LeakiesHeBinThreshold = 10;
            StartingRTMin = -1.0f;
            EndingRTMin = -1.0f;
            StartingDriftBin = -1.0;
            EndingDriftBin = -1.0;
            StartingMassAmu = -1.0;
            EndingMassAmu = -1.0;

            Le3DThresholdCounts = -1;
            He3DThresholdCounts = -1;
            Le4DThresholdCounts = -1;
            He4DThresholdCounts = -1;

            MinLeCenterPixels = -1;
            MinHeCenterPixels = -1;
            MinLeSumCenterCounts = -1;
            MinHeSumCenterCounts = -1;

            // 0 means both the LE and HE functions, as LogParameters prints it.
            MatchFunction = 0; // both functions
            MatchMassPairs = false;
            MatchMass1 = 0.0;
            MatchMass2 = 0.0;
            MatchMassMaxMiscleavages = 0;
            MatchMassMaxZ = 3;
            MatchRetTimeWindowFactor = 0.2f;
            MatchDriftWindowFactor = 0.5f;
            MatchMassWindowFactor = 0.6667f;
            MatchDriftFwhmUseApexFunc = true;

            MatchIsotopes = false;
            MatchIsotopesZ = 3;
            MatchMinLeIsotopes = 2;
            MatchMinHeIsotopes = 1;

            MatchPrecursorProduct = false;
            MaxPrecursorZ = 8;
            MinPrecursorZ = 1;
            ProductDriftOffset = -2.5f;
            EmitDriftOffsetData = false;
            IsoIntensityRangeFactor = 0.5f;
            IsoIntensityThresholdFactor = 0.0f;
            // -1 tells ValidateParameters to take this threshold from the file's BinParameter
            // record.
            BinIntensityThreshold = -1;
            ProdPrecMaxIntensityRatio = -1.0f;
            PrecProdMinIntensityRatio = 250.0f;
            OutputPkl = false;
            // MGF output starts on while PKL and mzML start off, so "-outputMGF 0" is needed to
            // suppress it.
            OutputMgf = true;
            OutputMzMl = false;

            OutputPrecProdCSV = false;

            // GetDirectoryName can return null, for example for a root path, so an empty string is
            // stored instead.
            IpcPath = Path.GetDirectoryName(Application.ExecutablePath) ?? "";
        }
        #endregion
    }
}
