/*
 * Chooses how precursor m/z values from the MS1 function are calibrated.
 * DoPrecurorsNeedCalibration gives a three-way answer. False selects a fixed PrecursorCalibrator
 * with no calibration, and true selects one with the header-file calibration. Null defers the
 * choice to ChooseBestPrecursorCalibration, which gets both named candidates and a scan lookup on
 * the MS1 function. The decision reads extern.inf for a Fast DDA function line and for the SCN and
 * build numbers, and reads the header file for the instrument line.
 */
using JetBrains.Annotations;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using SyreVik;

namespace DalroVoService
{
    public class PrecursorCalibrationParser : IPrecursorCalibrationParser
    {
        private readonly IRawFolder rawFolder;

        public PrecursorCalibrationParser(IRawFolder rawFolder)
        {
            this.rawFolder = rawFolder;
        }

        public ICalibratePrecursors CreateCalibrator(IDataAccessFunction ms1FunctionInfo, out PrecursorCalibrationDiagnosticInfo diagnosticInfo)
        {
            var doPrecursorCalibration = DoPrecurorsNeedCalibration(ms1FunctionInfo, out diagnosticInfo);
            // Null means neither fixed choice applies, so both candidates go to
            // ChooseBestPrecursorCalibration.
            if (doPrecursorCalibration != null)
            {
                if (doPrecursorCalibration.Value == false)
                {
                    return new PrecursorCalibrator(MassLynxMzCalibration.NoCalibration());
                }
                return new PrecursorCalibrator(MassLynxMzCalibration.FromHeaderFile(rawFolder, ms1FunctionInfo.FunctionNumber));
            }
            return new ChooseBestPrecursorCalibration(new IntensityLookupFactory(new ScanLookup(ms1FunctionInfo)),
                                                      new Tuple<string, IMassLynxMzCalibration>(
                                                          "MassLynxMzCalibration.FromHeaderFile",
                                                          MassLynxMzCalibration.FromHeaderFile(rawFolder, ms1FunctionInfo.FunctionNumber)),
                                                      new Tuple<string, IMassLynxMzCalibration>(
                                                          "MassLynxMzCalibration.NoCalibration",
                                                          MassLynxMzCalibration.NoCalibration()));
        }

        /// <summary>
        /// The answer is false unless real-time lock mass is not applied, the function has no drift
        /// time data, and it is Fast DDA. In that case a Xevo G2-XS or SCN ≥ 923 gives false, SCN
        /// 902 with build 70 gives true, and anything else, including a missing SCN, gives null.
        /// For example, SCN918 build 1 gives null and SCN925 gives false. The diagnostic record
        /// receives the inputs and the answer in every case.
        /// </summary>
        private bool? DoPrecurorsNeedCalibration(IDataAccessFunction ms1FunctionInfo, out PrecursorCalibrationDiagnosticInfo diagnosticInfo)
        {
            bool hasRealTimeLockMassCalibrationApplied = ms1FunctionInfo.RealTimeLockMassCalibrationAlreadyApplied;
            bool functionHasDriftTimeData = rawFolder.FunctionHasDriftTimeData(ms1FunctionInfo.FunctionNumber);
            using (var stream = rawFolder.OpenExternDotInf())
            using (var externInfReader = new StreamReader(stream))
            {
                bool isFastDda = IsFastDda(externInfReader, ms1FunctionInfo);

                bool precursorWeightedMeanCalibrationOption =
                    !hasRealTimeLockMassCalibrationApplied && !functionHasDriftTimeData && isFastDda;
                bool? doPrecurorsNeedCalibration = false;
                if (precursorWeightedMeanCalibrationOption)
                {
                    bool isXevoG2Xs = IsFromXevoG2Xs();
                    // IsFastDda has already consumed the reader. The stream is rewound and the
                    // StreamReader's buffer discarded so that the version line is read from the
                    // file's start; without DiscardBufferedData the reader would return text it
                    // had already buffered.
                    stream.Position = 0;
                    externInfReader.DiscardBufferedData();

                    int? scn;
                    int? build;
                    FindScnAndBuildNumbers(externInfReader, out scn, out build);

                    if (isXevoG2Xs || (scn.HasValue && scn.Value >= 923))
                    {
                        doPrecurorsNeedCalibration = false;
                    }
                    else if (scn.HasValue && scn.Value == 902 && build.HasValue && build.Value == 70)
                    {
                        doPrecurorsNeedCalibration = true;
                    }
                    else
                    {
                        doPrecurorsNeedCalibration = null;
                    }
                }

                diagnosticInfo = new PrecursorCalibrationDiagnosticInfo(
                    hasRealTimeLockMassCalibrationApplied, 
                    functionHasDriftTimeData, 
                    isFastDda, 
                    doPrecurorsNeedCalibration);

                return doPrecurorsNeedCalibration;
            }
        }

        /// <summary>
        /// Reads up to the first line matching "Function Parameters - Function n" and reports
        /// whether that line contains "Fast" in any case. No matching line gives false.
        /// </summary>
        private bool IsFastDda(StreamReader externDotInfStreamReader, IDataAccessFunction ms1FunctionInfo)
        {
            bool isFastDda = false;
            Regex functionStartTest = new Regex(String.Format(CultureInfo.InvariantCulture, "Function Parameters - Function {0}", ms1FunctionInfo.FunctionNumber));
            string line = null;
            string foundLine = null;
            while (foundLine == null && (line = externDotInfStreamReader.ReadLine()) != null)
            {
                if (functionStartTest.IsMatch(line))
                {
                    foundLine = line;
                }
            }

            if (foundLine != null)
            {
                Regex contains = new Regex("Fast", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                isFastDda = contains.IsMatch(foundLine);
            }
            return isFastDda;
        }

        /// <summary>
        /// Discards the first line and reads only the second. The build number is looked for only
        /// when an SCN number is found.
        /// </summary>
        private void FindScnAndBuildNumbers(StreamReader externDotInfStreamReader, out int? scn, out int? build)
        {
            Regex scnMatch = new Regex(@"SCN[0-9]+", RegexOptions.CultureInvariant);
            Regex buildMatch = new Regex(@"Build [0-9]+", RegexOptions.CultureInvariant);

            // example .inf comment line "Data file created with software version 2.0 SCN918 (Apr 27 2018, Build 1)"
            externDotInfStreamReader.ReadLine();
            string versionLine = externDotInfStreamReader.ReadLine();
            Match scnMatchResult = scnMatch.Match(versionLine); // eg SCN918
            if (scnMatchResult.Success)
            {
                // Substring(3) drops "SCN" and Substring(6) drops "Build ", so "SCN918 … Build 1"
                // gives scn 918 and build 1.
                scn = int.Parse(scnMatchResult.ToString().Substring(3), CultureInfo.InvariantCulture);
                Match buildMatchResult = buildMatch.Match(versionLine); // eg Build 1
                build = buildMatchResult.Success ? (int?)int.Parse(buildMatchResult.ToString().Substring(6), CultureInfo.InvariantCulture) : null;
            }
            else
            {
                scn = null;
                build = null;
            }
        }

        /// <summary>
        /// Takes the first header line starting with "$$ Instrument: ", ignoring case, and tests
        /// its upper-cased text for "XEVO-G2XSQTOF". Without such a line the result is false.
        /// </summary>
        private bool IsFromXevoG2Xs()
        {
            bool isFromXevoG2Xs = false;
            using (var stream = rawFolder.OpenHeaderFile())
            using (var headerReader = new StreamReader(stream))
            {
                string line = null;
                string foundLine = null;
                while (foundLine == null && (line = headerReader.ReadLine()) != null)
                {
                    if (line.StartsWith("$$ Instrument: ", StringComparison.OrdinalIgnoreCase))
                    {
                        foundLine = line;
                    }
                }
                if (foundLine != null)
                {
                    isFromXevoG2Xs = foundLine.ToUpper(CultureInfo.InvariantCulture).Contains("XEVO-G2XSQTOF");
                }
            }
            return isFromXevoG2Xs;
        }
    }
}
