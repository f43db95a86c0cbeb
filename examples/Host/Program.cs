/*
 * Drives the plug-in's readers, background processing and search from the command line, as the
 * LC-MS host would. Main splits the arguments into positional folders and key=value pairs,
 * composes a MEF container over a fixed list of plug-in types, and dispatches on the first
 * argument to one command, which takes its exports from that container. Read and TicPeak both
 * choose between the drift-time reader and its single-bin equivalent by whether the sample's data
 * is binned. ReadScans passes each scan through FindPeaks and then through the reader's
 * post-processing. Exit code 0 means success, 1 an exception or unavailable processing, and 2 bad
 * usage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Xml.Linq;
using Nonlinear.RawDataReader.Interfaces;
using Nonlinear.Rothbury.Core;
using SyreVik;
using IRun = Nonlinear.Lcms.Search.IRun;
using ISearchResults = Nonlinear.Lcms.Search.ISearchResults;
using SearchProgressDescription = Nonlinear.Lcms.Search.SearchProgressDescription;

namespace Host
{
    /// <summary>
    /// Does the LC-MS host's part for the plug-in: composes the plug-in's MEF exports and calls
    /// them. Mono cannot load the plug-in's classes that hold WPF types, so only the parts called
    /// here are composed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Only these types go into the catalog. The container is built with
        /// DisableSilentRejection, so a listed part whose imports cannot be met raises an error
        /// instead of being dropped quietly; an export not supplied by these types cannot be found
        /// at all.
        /// </summary>
        private static readonly Type[] PluginParts =
        {
            typeof(ExecutingAssemblyInfo),
            typeof(SystemEnvironment),
            typeof(FeatureSwitches),
            typeof(MseToolRunnerFactory),
            typeof(LcmsSingleBinReaderApi),
            typeof(LcmsDriftTimeReaderApi),
            typeof(LcmsReaderApi),
            typeof(CoMetSingleBinReaderApi),
            typeof(CoMetDriftTimeReaderApi),
            typeof(CoMetReaderApi)
        };

        /// <summary>
        /// Printed when no case in Main returns; the when guards there encode the folder counts
        /// given here, so the two must be changed together.
        /// </summary>
        private const string Usage = "usage: Host.exe list | preview <folder>... | import <folder>... [<key>=<value>...] | read <folder> [<key>=<value>...]" +
                                     " | process|redo <folder> <analysis folder> [<key>=<value>...]" +
                                     " | search <analysis folder> <fasta> <raw folder>... | results <folder>...";

        public static int Main(string[] args)
        {
            // The arguments after the command are split by whether they contain '='. Those without
            // one are positional folders, kept in their given order.
            var folders = args.Skip(1).Where(arg => !arg.Contains("=")).ToList();
            // A pair splits at its first '=', so a=b=c gives key a and value b=c. Values stay
            // strings, and Value casts them back.
            var pairs = args.Skip(1).Where(arg => arg.Contains("="))
                            .Select(arg => new KeyValuePair<string, object>(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1)))
                            .ToList();
            // The plug-in's Trace output goes to the console; the true argument sends it to
            // standard error, which the Console.SetOut swap in BackgroundProcessing does not
            // touch.
            Trace.Listeners.Add(new ConsoleTraceListener(true));
            var catalog = new TypeCatalog(PluginParts);
            // The container, and with it every export it created, lives until the chosen command
            // has returned.
            using (var container = new CompositionContainer(catalog, CompositionOptions.DisableSilentRejection))
            {
                // Any exception from composition or from a command becomes a one-line message with
                // exit code 1, and usage is not printed in that case.
                try
                {
                    // With no arguments, FirstOrDefault gives null, which matches no case. A case
                    // whose guard fails also falls through to usage; for example, read with two
                    // folders does this.
                    switch (args.FirstOrDefault())
                    {
                        case "list":
                            return List(catalog, container);
                        case "preview" when folders.Count > 0:
                            return Preview(folders);
                        case "import" when folders.Count > 0:
                            return Import(container.GetExportedValue<ILcmsMultiBinRawSampleReader2>(), folders, pairs);
                        case "read" when folders.Count == 1:
                            return Read(container, folders[0], pairs);
                        case "process" when folders.Count == 2:
                            return BackgroundProcessing(container, folders[0], folders[1], pairs, false);
                        case "redo" when folders.Count == 2:
                            return BackgroundProcessing(container, folders[0], folders[1], pairs, true);
                        case "search" when folders.Count > 2:
                            // The positional order is the analysis folder, then the FASTA file,
                            // then one or more raw folders.
                            return Search(folders[0], folders[1], folders.Skip(2));
                        case "results" when folders.Count > 0:
                            // Reads saved results from the given folders instead of running a
                            // search.
                            return PrintResults(new IonAccountingSearch().ReadResults(folders, CancellationToken.None));
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("error: {0}", e.Message);
                    return 1;
                }
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }

        /// <summary>
        /// Prints each export of the plug-in with its contract, its name and identifier metadata,
        /// and the type the container composed for it; a reader also gives its name and method
        /// identifiers.
        /// </summary>
        private static int List(TypeCatalog catalog, CompositionContainer container)
        {
            // Each export definition of every part is resolved on its own through an ExactlyOne
            // import of its contract. If two parts export the same contract, that import cannot be
            // met and List throws.
            foreach (var export in catalog.Parts.SelectMany(part => part.ExportDefinitions))
            {
                var import = new ContractBasedImportDefinition(export.ContractName, null, null,
                    ImportCardinality.ExactlyOne, false, false, CreationPolicy.Any);
                var value = container.GetExports(import).Single().Value;
                // The type-identity metadata carried by every export is left out; the rest is
                // printed as key=value.
                var metadata = export.Metadata
                    .Where(item => item.Key != CompositionConstants.ExportTypeIdentityMetadataName)
                    .Select(item => string.Format("{0}={1}", item.Key, item.Value)).ToList();
                // A value that is both kinds of reader gets both sets of entries.
                var reader = value as IRawSampleReader;
                if (reader != null)
                {
                    metadata.Add(string.Format("Name={0}", reader.Name));
                    metadata.Add(string.Format("MethodIdentifier={0}", reader.MethodIdentifier));
                }
                var multiBinReader = value as IMultiBinRawSampleReader2;
                if (multiBinReader != null)
                {
                    metadata.Add(string.Format("MethodIdentifierOfSingleBinEquivalent={0}", multiBinReader.MethodIdentifierOfSingleBinEquivalent));
                }
                Console.WriteLine("{0}\t{1}\t{2}", export.ContractName, value.GetType().FullName, string.Join(" ", metadata));
            }
            return 0;
        }

        /// <summary>
        /// Examines the folders as the import wizard does, through the service's preview, and prints
        /// what each holds and what the processing options cover.
        /// </summary>
        private static int Preview(IEnumerable<string> folders)
        {
            // The handler must be attached before ExamineFolders is called, so that it prints each
            // folder as it is examined.
            var options = new AvailableProcessingOptions();
            options.ExaminedFolder += (sender, e) =>
            {
                Console.WriteLine(e.Folder.Name);
                foreach (var item in e.Information.ToDictionary())
                {
                    Console.WriteLine("  {0}: {1}", item.Key, item.Value ?? "<none>");
                }
            };
            options.ExamineFolders(folders.Select(folder => new DirectoryInfo(folder)));
            // These summary properties are read only after every folder has been examined, so they
            // describe the folders taken together.
            Console.WriteLine("lock mass function: {0}", options.FolderHasLockMassFunction);
            Console.WriteLine("lock mass calibration already applied: {0}", options.FoldersHaveHadLockMassCalibrationApplied);
            Console.WriteLine("can be lock mass corrected: {0}", options.CanFolderBeLockMassCorrected);
            Console.WriteLine("background processing required: {0} (MSe data: {1})", options.DoFoldersRequireBackgroundProcessing, options.IsMseData);
            Console.WriteLine("can be dead-time corrected: {0}", options.CanFoldersBeDeadTimeCorrected);
            Console.WriteLine("missing Lteff: {0}, Veff: {1}, Resolution: {2}", options.AreFoldersMissingLteff, options.AreFoldersMissingVeff, options.AreFoldersMissingResolution);
            return 0;
        }

        /// <summary>
        /// Imports without the wizard: the reader's default parameters, set from the key/value
        /// pairs, give one sample a folder.
        /// </summary>
        private static int Import(ILcmsMultiBinRawSampleReader2 reader, IEnumerable<string> folders, IEnumerable<KeyValuePair<string, object>> pairs)
        {
            // The export must be a DriftTimeReaderApi; any other class makes this cast throw, and
            // Main reports the exception.
            var importer = (DriftTimeReaderApi)reader;
            var parameters = importer.CreateDefaultParameters();
            // Polarity is set before the pairs are applied, and CreateSamples is always given
            // positive polarity.
            parameters.Polarity = Polarity.Positive;
            parameters.PopulateFromKeyValuePairs(pairs);
            foreach (var sample in importer.CreateSamples(Polarity.Positive, folders, parameters))
            {
                PrintSample(sample);
                // Each sample's parameters are printed as processing-parameter XML.
                Console.WriteLine(new ProcessingParameters(sample.Parameters).ToXml());
            }
            return 0;
        }

        private static void PrintSample(ISampleSelectedForImport sample)
        {
            Console.WriteLine("sample {0}: {1}", sample.Name, sample.FileName);
            Console.WriteLine("  tag: {0}", sample.FileNameTag);
            Console.WriteLine("  MSe data: {0}, binned: {1}, quad-time bins: {2}", sample.IsMseData, sample.IsDataBinned, sample.AreBinsQuadTime);
        }

        /// <summary>
        /// Chooses the sample with the key/value pairs and reads every scan: binned data through
        /// the drift-time reader, other data through its single-bin equivalent. Each scan's peaks
        /// are post-processed by the reader, and a drift-time reader's calibration sets give the
        /// ion mobility calculator.
        /// </summary>
        private static int Read(CompositionContainer container, string folder, IEnumerable<KeyValuePair<string, object>> pairs)
        {
            var driftTimeReader = container.GetExportedValue<ILcmsMultiBinRawSampleReader2>();
            // Every usage action the reader records is printed through UsageDataPrinter.
            driftTimeReader.SetUsageDataRecorder(new UsageDataPrinter());
            var sample = driftTimeReader.ChooseSample(folder, Polarity.Positive, pairs);
            PrintSample(sample);
            if (sample.IsDataBinned)
            {
                // The reader is disposed only after the conversion details and the ion mobility
                // values below have been printed from it.
                using (var reader = driftTimeReader.CreateReader(sample.FileName, sample.Parameters))
                {
                    var brightest = ReadScans(reader, scan => Tuple.Create(scan.ScanDescription, scan.Masses, scan.Intensities, scan.Saturated));
                    PrintConversionDetails(reader);
                    // The brightest peak's scan supplies the transport RF. If no scan yielded a
                    // peak, brightest is null, so this line throws and Main exits with code 1.
                    var calculator = driftTimeReader.CreateIonMobilityCalculator(reader.ExtraProcessingParameters, brightest.Item1.TransportRf);
                    // The bin is the midpoint of the peak's lowest and highest drift bins, found
                    // with integer division: bins 10 and 13 give 11.
                    var bin = (brightest.Item4 + brightest.Item5) / 2;
                    Console.WriteLine("ion mobility calibration: {0}", calculator.HasCalibration);
                    // The cross section is computed for charge 2, at the peak's m/z and the
                    // retention time of its scan.
                    Console.WriteLine("most intense peak: m/z {0:F4} at {1:F4} min, drift bins {2}-{3}, drift time {4:F3} ms, 2+ cross section {5:F1}",
                                      brightest.Item2, brightest.Item1.RetentionTime.TotalMinutes, brightest.Item4, brightest.Item5,
                                      calculator.ConvertBinToDriftTime(bin), calculator.ConvertBinToCalibratedValue(bin, brightest.Item2, 2, brightest.Item1.RetentionTime));
                }
            }
            else
            {
                // Single throws unless exactly one single-bin reader has the method identifier
                // that the drift-time reader names as its equivalent.
                var singleBinReader = container.GetExportedValues<ILcmsSingleBinRawSampleReader2>()
                                               .Single(reader => reader.MethodIdentifier == driftTimeReader.MethodIdentifierOfSingleBinEquivalent);
                using (var reader = singleBinReader.CreateReader(sample.FileName, sample.Parameters))
                {
                    // Unbinned scan arrays are wrapped as one bin, so the same ReadScans and
                    // FindPeaks serve both kinds of data.
                    ReadScans(reader, scan => Tuple.Create(scan.ScanDescription, new[] { scan.Masses }, new[] { scan.Intensities }, new[] { scan.Saturated }));
                    PrintConversionDetails(reader);
                }
            }
            return 0;
        }

        /// <summary>
        /// The MSe background processing of one sample, as the host asks for it after the import:
        /// whether it is needed and can be done, then EnsureAnyBackgroundProcessingGetsDone with the
        /// parameters the wizard's MSe pages give (the MSe workflow on; ThresholdMode,
        /// LowEnergyThreshold, ElevatedEnergyThreshold, FastaFile and FastaParsingRules from the
        /// pairs). CancelAfter=&lt;ms&gt; cancels the processing that long after it starts. Redo first
        /// marks the run's results for deletion, as the plug-in's RedoBackgroundProcessing does
        /// before it asks the host for the processing again.
        /// </summary>
        private static int BackgroundProcessing(CompositionContainer container, string folder, string analysisFolder, IList<KeyValuePair<string, object>> pairs, bool redo)
        {
            var reader = container.GetExportedValue<ILcmsMultiBinRawSampleReader2>();
            var sample = reader.ChooseSample(folder, Polarity.Positive, pairs);
            // The processing parameters start from the chosen sample's own parameters and are then
            // changed below.
            var processing = new ProcessingParameters(sample.Parameters);
            processing.ApexParameters.PerformMseWorkflow = true;
            var thresholds = processing.ApexParameters.ThresholdParameters;
            // ThresholdMode defaults to Manual. Enum.Parse is case-sensitive here and throws on a
            // name that is not a member.
            thresholds.ThresholdMode = (ApexThresholdMode)Enum.Parse(typeof(ApexThresholdMode), Value(pairs, "ThresholdMode") ?? "Manual");
            // A threshold missing from the pairs stays null rather than taking a number.
            thresholds.LowEnergyThreshold = Value(pairs, "LowEnergyThreshold") == null ? (int?)null : int.Parse(Value(pairs, "LowEnergyThreshold"), CultureInfo.InvariantCulture);
            thresholds.ElevatedEnergyThreshold = Value(pairs, "ElevatedEnergyThreshold") == null ? (int?)null : int.Parse(Value(pairs, "ElevatedEnergyThreshold"), CultureInfo.InvariantCulture);
            // A relative FASTA path is resolved against the current directory.
            thresholds.FastaFile = Value(pairs, "FastaFile") == null ? null : Path.GetFullPath(Value(pairs, "FastaFile"));
            // Without a FastaParsingRules pair, the standard spaced rules are looked up by their
            // description.
            thresholds.FastaParsingRules = FastaParsingRules.Lookup(Value(pairs, "FastaParsingRules") ?? FastaParsingRules.StandardSpaced.Description);
            // Serialization happens after every threshold setting, so any change made after this
            // line would not reach the reader.
            var parameters = processing.Serialize();
            // CreateDirectory also returns a directory that already exists, so rerunning into the
            // same analysis folder works.
            var analysis = Directory.CreateDirectory(analysisFolder);

            if (redo)
            {
                // The tool runner factory export is cast to its concrete class, and the cast
                // throws if the container supplies another class. The marking is done before the
                // first required check is printed.
                MseDataProcessing.Create(sample.Name, new DiskDirectoryInfo(analysis), CancellationToken.None,
                                         (MseToolRunnerFactory)container.GetExportedValue<IMseToolRunnerFactory>()).MarkBackgroundProcessingDataForDeletion();
                Console.WriteLine("marked for deletion: {0}", sample.Name);
            }
            // Printed both before and after the processing, so the change it makes shows in the
            // output.
            Console.WriteLine("background processing required: {0}", reader.IsBackgroundProcessingRequired(sample.FileName, analysis, parameters));
            var availability = reader.CanBackgroundProcessingBePerformed(sample.FileName, parameters);
            // When processing is unavailable the command stops here with exit code 1, and nothing
            // is run.
            if (!availability.IsAvailable)
            {
                Console.WriteLine("background processing not available: {0}", availability.Reason);
                return 1;
            }

            var cancelAfter = Value(pairs, "CancelAfter");
            // CancelAfter is in milliseconds, and its timer starts when the source is created:
            // CancelAfter=5000 cancels about 5 s after this line. Without the pair the token is
            // never cancelled.
            using (var cancellation = cancelAfter == null ? new CancellationTokenSource() : new CancellationTokenSource(int.Parse(cancelAfter, CultureInfo.InvariantCulture)))
            {
                var stopwatch = Stopwatch.StartNew();
                // The host has no console: what Select3D writes to it while it runs in process is dropped.
                var output = Console.Out;
                // The swap lasts only for the call. The finally block restores the writer even if
                // the call throws, so later output and the summary lines still reach the console.
                Console.SetOut(TextWriter.Null);
                try
                {
                    // TicPeak is passed as a callback, so it reads the whole sample only if the
                    // reader calls it, and it opens its own reader to do so.
                    reader.EnsureAnyBackgroundProcessingGetsDone(sample.FileName, parameters, analysis, cancellation.Token, () => TicPeak(container, sample));
                }
                finally
                {
                    Console.SetOut(output);
                }
                // The cancelled flag shows whether the timer had fired by the time the call
                // returned, even if the processing had already finished.
                Console.WriteLine("background processing returned after {0:F1} s{1}", stopwatch.Elapsed.TotalSeconds, cancellation.IsCancellationRequested ? ", cancelled" : "");
            }
            Console.WriteLine("background processing required: {0}", reader.IsBackgroundProcessingRequired(sample.FileName, analysis, parameters));
            // Lists the .msE and .ta folders named after the sample, when they exist, with each
            // file's size and last write time, sorted by name.
            foreach (var output in new[] { ".msE", ".ta" }.Select(extension => new DirectoryInfo(Path.Combine(analysis.FullName, sample.Name + extension))).Where(output => output.Exists))
            {
                Console.WriteLine("{0}:", output.FullName);
                foreach (var file in output.GetFiles().OrderBy(file => file.Name))
                {
                    Console.WriteLine("  {0}\t{1}\t{2:HH:mm:ss.fff}", file.Name, file.Length, file.LastWriteTime);
                }
            }
            // The automation log inside the .ta folder is printed whole, if it exists.
            var automationLog = new FileInfo(Path.Combine(analysis.FullName, sample.Name + ".ta", "automation_log.csv"));
            if (automationLog.Exists)
            {
                Console.WriteLine(File.ReadAllText(automationLog.FullName));
            }
            return 0;
        }

        private static string Value(IEnumerable<KeyValuePair<string, object>> pairs, string key)
        {
            // The last pair with the key wins, so ThresholdMode=Auto ThresholdMode=Manual gives
            // Manual. Keys match case-sensitively, and a missing key gives null.
            return pairs.Where(pair => pair.Key == key).Select(pair => (string)pair.Value).LastOrDefault();
        }

        /// <summary>
        /// The retention time of the highest total ion current of the low-energy scans, which the
        /// host finds for the automatic thresholds' elution window.
        /// </summary>
        private static TimeSpan TicPeak(CompositionContainer container, ISampleSelectedForImport sample)
        {
            var driftTimeReader = container.GetExportedValue<ILcmsMultiBinRawSampleReader2>();
            // One total ion current per scan, kept with its description so that the energy level
            // and retention time can be read later.
            var tic = new List<Tuple<IScanDescription, double>>();
            if (sample.IsDataBinned)
            {
                using (var reader = driftTimeReader.CreateReader(sample.FileName, sample.Parameters))
                {
                    while (reader.MoveNext())
                    {
                        // For binned data the current sums every intensity of every drift bin in
                        // the scan, in double to limit rounding.
                        tic.Add(Tuple.Create(reader.Current.ScanDescription, reader.Current.Intensities.Sum(bin => bin.Sum(intensity => (double)intensity))));
                    }
                }
            }
            else
            {
                var singleBinReader = container.GetExportedValues<ILcmsSingleBinRawSampleReader2>()
                                               .Single(reader => reader.MethodIdentifier == driftTimeReader.MethodIdentifierOfSingleBinEquivalent);
                using (var reader = singleBinReader.CreateReader(sample.FileName, sample.Parameters))
                {
                    while (reader.MoveNext())
                    {
                        tic.Add(Tuple.Create(reader.Current.ScanDescription, reader.Current.Intensities.Sum(intensity => (double)intensity)));
                    }
                }
            }
            // OrderByDescending is stable, so on equal currents the earliest low-energy scan wins.
            // With no low-energy scan, First throws.
            return tic.Where(scan => scan.Item1.EnergyLevel == EnergyLevel.Low).OrderByDescending(scan => scan.Item2).First().Item1.RetentionTime;
        }

        /// <summary>
        /// Prints one line a scan and returns the most intense peak read: its scan, m/z, height and
        /// drift bins.
        /// </summary>
        private static Tuple<IScanDescription, float, float, int, int> ReadScans<T>(IScanReader<T> reader, Func<T, Tuple<IScanDescription, float[][], float[][], bool[][]>> bins)
        {
            // Stays null until a post-processed peak has been seen.
            Tuple<IScanDescription, float, float, int, int> brightest = null;
            var scans = 0;
            while (reader.MoveNext())
            {
                var scan = bins(reader.Current);
                var description = scan.Item1;
                var peaks = FindPeaks(description, scan.Item2, scan.Item3, scan.Item4);
                // The brightest peak is chosen from the post-processed peaks, not from those
                // FindPeaks returned.
                var processed = reader.PostProcessMs(peaks);
                // The two sums show total peak intensity before and after post-processing.
                Console.WriteLine("scan {0} {1:F4} min {2} {3}: {4} bins, {5} points, {6} peaks, intensity {7:F0} -> {8:F0}",
                                  description.ScanNumber, description.RetentionTime.TotalMinutes, description.EnergyLevel, description.IndicatedDataType,
                                  scan.Item2.Length, scan.Item2.Sum(bin => bin.Length), peaks.Masses.Length, peaks.Intensities.Sum(), processed.Intensities.Sum());
                for (var i = 0; i < processed.Masses.Length; i++)
                {
                    // The comparison is strict, so on equal heights the first peak read is kept.
                    if (brightest == null || processed.Intensities[i] > brightest.Item3)
                    {
                        brightest = Tuple.Create(description, processed.Masses[i], processed.Intensities[i], processed.LowestBin[i], processed.HighestBin[i]);
                    }
                }
                scans++;
            }
            Console.WriteLine("scans read: {0}", scans);
            return brightest;
        }

        /// <summary>
        /// The resolution that gives a centroided peak its width, and so its area.
        /// </summary>
        private const float CentroidResolution = 20000;

        /// <summary>
        /// The host's peak detection, in its plainest form: the drift bins are summed at each m/z,
        /// every point of a centroided scan is a peak, and a profile peak is a local maximum whose
        /// areas run down to the valleys either side. A peak spans the bins that hold its m/z.
        /// </summary>
        private static ProcessedMsScan FindPeaks(IScanDescription description, float[][] masses, float[][] intensities, bool[][] saturated)
        {
            // Sorting by float m/z puts the points in ascending order. Masses that are exactly
            // equal across bins merge into one point; masses that are only nearly equal stay
            // separate.
            var points = new SortedDictionary<float, Point>();
            for (var bin = 0; bin < masses.Length; bin++)
            {
                for (var i = 0; i < masses[bin].Length; i++)
                {
                    Point point;
                    if (!points.TryGetValue(masses[bin][i], out point))
                    {
                        // The sentinels mean that no bin has had positive intensity yet. A point
                        // kept as a peak has a positive summed height, so at least one bin was
                        // positive and both sentinels were replaced.
                        point = points[masses[bin][i]] = new Point { LowestBin = int.MaxValue, HighestBin = -1 };
                    }
                    point.Intensity += intensities[bin][i];
                    // A point is saturated if any of its bins is.
                    point.Saturated |= saturated[bin][i];
                    if (intensities[bin][i] > 0)
                    {
                        point.LowestBin = Math.Min(point.LowestBin, bin);
                        point.HighestBin = Math.Max(point.HighestBin, bin);
                    }
                }
            }
            // Keys and Values enumerate in the same sorted order, so mz[i] and height[i] belong to
            // the same point.
            var mz = points.Keys.ToArray();
            var height = points.Values.Select(point => point.Intensity).ToArray();
            var peaks = new List<int>();
            var lowerAreas = new List<float>();
            var higherAreas = new List<float>();
            for (var i = 0; i < mz.Length; i++)
            {
                // A point whose summed height is zero or negative can never be a peak, in either
                // mode.
                if (height[i] <= 0)
                {
                    continue;
                }
                if (description.IndicatedDataType == ProfiledOrCentroided.Centroided)
                {
                    peaks.Add(i);
                    // A centroided peak's width is m/z divided by the resolution, and each side's
                    // area is height times half that width: m/z 500 at height 1000 gives a width
                    // of 0.025 and 12.5 per side.
                    lowerAreas.Add(height[i] * mz[i] / CentroidResolution / 2);
                    higherAreas.Add(height[i] * mz[i] / CentroidResolution / 2);
                }
                else if ((i == 0 || height[i] >= height[i - 1]) && (i == mz.Length - 1 || height[i] > height[i + 1]))
                {
                    // An apex is at least as high as its left neighbour and strictly higher than
                    // its right one. A flat top of equal points therefore yields only its
                    // rightmost point, and the first and last points qualify against their single
                    // neighbour.
                    peaks.Add(i);
                    lowerAreas.Add(Area(mz, height, i, -1));
                    higherAreas.Add(Area(mz, height, i, 1));
                }
            }
            // Every array is in ascending m/z order, and index i of each array describes the same
            // peak.
            return new ProcessedMsScan
            {
                Masses = peaks.Select(i => mz[i]).ToArray(),
                Intensities = peaks.Select(i => height[i]).ToArray(),
                Saturated = peaks.Select(i => points[mz[i]].Saturated).ToArray(),
                LowerAreas = lowerAreas.ToArray(),
                HigherAreas = higherAreas.ToArray(),
                LowestBin = peaks.Select(i => points[mz[i]].LowestBin).ToArray(),
                HighestBin = peaks.Select(i => points[mz[i]].HighestBin).ToArray(),
                RetentionTime = description.RetentionTime
            };
        }

        /// <summary>
        /// A class, not a struct, so the changes made through the variable filled by TryGetValue
        /// land in the object the dictionary holds.
        /// </summary>
        private class Point
        {
            public float Intensity;
            public bool Saturated;
            public int LowestBin;
            public int HighestBin;
        }

        /// <summary>
        /// The area from the apex down the falling side in one direction, over points no further
        /// apart than 0.05 m/z.
        /// </summary>
        private static float Area(float[] mz, float[] height, int apex, int direction)
        {
            var area = 0f;
            // The walk stops at the array end, where the next point rises, or where the next gap
            // is 0.05 m/z or more; equal heights continue. With the apex at 500.00 (height 100),
            // then 500.01 (60), then 500.02 (80), the walk stops at 500.01 and the area is 0.01 ×
            // 160 / 2 = 0.8.
            for (var i = apex; i + direction >= 0 && i + direction < mz.Length && height[i + direction] <= height[i] && Math.Abs(mz[i + direction] - mz[i]) < 0.05; i += direction)
            {
                // Trapezoid rule on each step; the absolute gap keeps the area positive when
                // walking downward in m/z.
                area += Math.Abs(mz[i + direction] - mz[i]) * (height[i] + height[i + direction]) / 2;
            }
            return area;
        }

        private static void PrintConversionDetails<T>(IScanReader<T> reader)
        {
            // Information, then warnings, then errors are printed, each with its own prefix.
            foreach (var message in reader.ConversionInformation)
            {
                Console.WriteLine("information: {0}", message);
            }
            foreach (var message in reader.ConversionWarnings)
            {
                Console.WriteLine("warning: {0}", message);
            }
            foreach (var message in reader.ConversionErrors)
            {
                Console.WriteLine("error: {0}", message);
            }
            foreach (var parameterSet in reader.ExtraProcessingParameters)
            {
                // Each extra parameter set is printed as unindented XML on one line.
                Console.WriteLine("extra processing parameters: {0}", parameterSet.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// Searches the runs of the raw folders, processed into the analysis folder, against the
        /// FASTA file with the search's default parameters, as PerformSearch does, printing the
        /// progress.
        /// </summary>
        private static int Search(string analysisFolder, string fasta, IEnumerable<string> rawFolders)
        {
            // Fixed search settings; only the database comes from the arguments, named after the
            // FASTA file without its extension.
            var parameters = new IonAccountingParameters
            {
                Database = new FastaDatabase(Path.GetFileNameWithoutExtension(fasta), FastaParsingRules.StandardSpaced, Path.GetFullPath(fasta), false),
                DigestReagent = new DigestReagent("Trypsin", "/K-\\P/R-\\P", true),
                MaxMissedCleavages = 1,
                Modifications = Enumerable.Empty<PostTranslationalModification>(),
                MinimumFragmentsPerPeptide = 1,
                MinimumFragmentsPerProtein = 3,
                MinimumPeptidesPerProtein = 1,
                PeptideMassTolerance = -1,
                FragmentIonMassTolerance = -1,
                MaximumProteinMass = 250,
                MaximumProteinMassUnit = MassUnit.KiloDalton,
                FalseDiscoveryRate = 4
            };
            // The analysis folder is made absolute before the search is given it.
            var search = new IonAccountingSearch { AnalysisFolder = new DiskDirectoryInfo(Path.GetFullPath(analysisFolder)) };
            // One run per raw folder, in the order given.
            var runs = rawFolders.Select(folder => new RawFolderRun(new DirectoryInfo(folder))).ToList();
            // Each progress report is printed with its run index. The results are then printed the
            // same way as the results command prints them.
            var results = search.RunSearch(runs, parameters,
                Observer.Create<SearchProgressDescription>(description => Console.WriteLine("progress {0}: {1}", description.RunIndex, description.Description)),
                CancellationToken.None);
            return PrintResults(results);
        }

        private static int PrintResults(ISearchResults results)
        {
            foreach (var protein in results.Proteins)
            {
                // A protein without a database prints <unknown> in its place.
                Console.WriteLine("protein {0} ({1}) score {2:F1} database {3}", protein.Accession, protein.Description, protein.Score, protein.Database ?? "<unknown>");
            }
            foreach (var peptide in results.Peptides)
            {
                // Modifications follow the sequence as bracketed name-and-position items.
                // Fragments print as their lower-cased ion type, their position and their m/z,
                // such as y5(600.3000).
                Console.WriteLine("peptide {0} {1}{2} of {3}: m/z {4:F4} {5}+ at {6:F2} min, drift {7:F2}, intensity {8:F0}, score {9:F2}; fragments {10}",
                                  peptide.Run, peptide.Sequence,
                                  string.Concat(peptide.Modifications.Select(modification => string.Format(" [{0} at {1}]", modification.Name, modification.Position))),
                                  string.Join(", ", peptide.ProteinAccessions), peptide.Mz, peptide.Charge, peptide.RetentionTime.TotalMinutes, peptide.Drift,
                                  peptide.Intensity, peptide.Score,
                                  string.Join(" ", peptide.Fragments.Select(fragment => string.Format("{0}{1}({2:F4})", fragment.IonType.ToLowerInvariant(), fragment.Position, fragment.Mz))));
            }
            Console.WriteLine("{0} proteins, {1} peptides", results.Proteins.Count, results.Peptides.Count);
            return 0;
        }

        /// <summary>
        /// A run as the host keeps it: named after its raw folder; its reference spectrum index is
        /// its retention time in seconds.
        /// </summary>
        private class RawFolderRun : IRun
        {
            public RawFolderRun(DirectoryInfo source)
            {
                Source = source;
            }

            /// <summary>
            /// Trailing separators are trimmed first, so a folder such as run1.raw given with a
            /// separator at its end still yields run1 instead of an empty name.
            /// </summary>
            public string Name => Path.GetFileNameWithoutExtension(Source.FullName.TrimEnd(Path.DirectorySeparatorChar));
            public DirectoryInfo Source { get; }

            public double ToReferenceSpectrumIndex(TimeSpan retentionTime)
            {
                return retentionTime.TotalSeconds;
            }
        }

        private class UsageDataPrinter : IRecordPluginUsageData
        {
            public void RecordAction(IRecordPluginUserAction action)
            {
                // Prints each recorded action's name with its attributes joined by spaces.
                Console.WriteLine("usage data: {0} {1}", action.Name, string.Join(" ", action.Attributes));
            }
        }
    }
}
