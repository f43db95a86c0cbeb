/*
 * Reads a raw data folder's acquisition functions and merges their scans into one stream ordered
 * by retention time. The constructor asks the data access run for every function and classifies
 * each by type: the first MS function is the survey function and gives the precursor calibrator,
 * later MS functions become high-energy functions, and MS/MS functions need that calibrator. Each
 * function then starts reading, and only the ones that start stay active. Open must run
 * InitializeFolder after construction to install lock mass correction and record conversion
 * messages. MoveNext takes the scan with the earliest retention time and stores a dead-time
 * processor under that time's ticks, which PostProcessMs or PostProcessMsms later removes, so each
 * processor is used once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml.Linq;
using Nonlinear.Atlanta.Extensions;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService
{
	public class TalrelorScanDataReader : IDisposable
	{
		/// <summary>
		/// Functions that still have scans to read; CreateScanLine moves a function to
		/// completedfunctions once ReadNext reports no more scans.
		/// </summary>
		private readonly List<ITalrelorFunction> activefunctions = new List<ITalrelorFunction>();
		private readonly List<ITalrelorFunction> completedfunctions = new List<ITalrelorFunction>();
		private readonly Subject<XElement> experienceTrackingMessages = new Subject<XElement>();
		/// <summary>
		/// Functions whose StartReading returned false; they are never read, but Dispose still
		/// releases them.
		/// </summary>
		private readonly List<ITalrelorFunction> failedFunctions = new List<ITalrelorFunction>();
		/// <summary>
		/// Counts MS functions met during initialization, so that CreateMsFunction can tell the
		/// first one apart from later ones.
		/// </summary>
		private int msFunctionCount;
		private readonly IPrecursorCalibrationParser precursorCalibrationParser;
		/// <summary>
		/// Set from the first MS function, and stays null if no MS function comes before an MS/MS
		/// function.
		/// </summary>
		private ICalibratePrecursors precursorMzCalibration;
		private PrecursorCalibrationDiagnosticInfo? precursorCalibrationDiagnosticInfo;

		public bool RequiresBackgroundProcessing { get; private set; }
		/// <summary>
		/// Builds the reader and then applies folder-level lock mass handling, which the
		/// constructor alone does not do.
		/// </summary>
		public static TalrelorScanDataReader Open(DirectoryInfo rawFolder, ProcessingParameters parameters,
		                                        Func<IRawFolder, IDataAccessRun> create)
		{
			var scanDataReader = new TalrelorScanDataReader(new RawFolder(rawFolder), parameters.DeadTimeCorrection, create,
			                                              parameters.TreatHdDdaAsTofDda);
			scanDataReader.InitializeFolder(parameters.LockMassCorrection);

			return scanDataReader;
		}

		/// <summary>
		/// Builds a temporary reader only to gather folder facts and disposes it before returning;
		/// InitializeFolder is not called, so no lock mass corrector is installed.
		/// </summary>
		public static TalrelorFolderPreviewInformation Peek(IRawFolder rawFolder, Func<IRawFolder, IDataAccessRun> create)
		{
			var folderParameters = new DeadTimeCorrectionFolderParameters(rawFolder, true);
			using (var scanDataReader = new TalrelorScanDataReader(rawFolder, folderParameters, create, true))
			{
				return new TalrelorFolderPreviewInformation(folderParameters, scanDataReader.HasLockMassFunction,
				                                          scanDataReader.LockMassCalibrationAlreadyApplied,
				                                          scanDataReader.RequiresBackgroundProcessing,
				                                          scanDataReader.PrecursorCalibrationDiagnosticInfo, ReadInstrumentString(rawFolder),
				                                          ReadMassLynxScn(rawFolder));
			}
		}

		public string DiagnoseNoMsScansReason
		{
			get { return "The data folder does not contain any MS1 data!"; }
		}

		public IEnumerable<ITalrelorFunction> Functions
		{
			get { return activefunctions; }
		}

		/// <summary>
		/// The run produced by create is passed to IonMobilityControl, and the result is the data
		/// access run that this reader uses and disposes.
		/// </summary>
		public TalrelorScanDataReader(IRawFolder rawFolder,
			DeadTimeCorrectionFolderParameters deadTimeFolderParameters,
			Func<IRawFolder, IDataAccessRun> create, bool treatHdDdaAsTofDda)
			: this(rawFolder, new PrecursorCalibrationParser(rawFolder), new IonMobilityControl(rawFolder, create(rawFolder)),
			       new PolarityParser(rawFolder), deadTimeFolderParameters, treatHdDdaAsTofDda)
		{
		}

		public TalrelorScanDataReader(IRawFolder rawFolder, IPrecursorCalibrationParser precursorCalibrationParser,
			IDataAccessRun dacServer, IPolarityParser polarityParser,
			DeadTimeCorrectionFolderParameters deadTimeFolderParameters, bool treatHdDdaAsTofDda)
		{
			this.precursorCalibrationParser = precursorCalibrationParser;
			this.dacServer = dacServer;
			this.deadTimeFolderParameters = deadTimeFolderParameters;
			this.treatHdDdaAsTofDda = treatHdDdaAsTofDda;
			// Functions receive this holder as their lock mass correction, so replacing its
			// correction in InitializeFolder changes it for every function already created.
			lockMassCorrectionHolder = new LockMassCorrectionHolder(new NoLockMassCorrection());
			this.rawFolder = rawFolder;
			try
			{
				string experimentText = dacServer.ExperimentText;
				var instrumentInformation = new DeadTimeScanInformation(experimentText, deadTimeFolderParameters);
				int functionCount = dacServer.NumberOfFunctions;
				InitializeFunctions(polarityParser, instrumentInformation, functionCount);
				// A null experiment text marks the folder parameters as ADC; this happens after
				// the functions have already been initialized with those parameters.
				if (experimentText == null)
				{
					deadTimeFolderParameters.IsAdc = true;
				}
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				throw new InvalidOperationException("Cannot open Raw folder libraries", e);
			}
		}

		~TalrelorScanDataReader()
		{
			// Dispose(false) releases nothing, because functions and the run are only disposed
			// when disposing is true.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public bool HasLockMassFunction
		{
			get { return FindCalibrationFunction() != null; }
		}

		public bool LockMassCalibrationAlreadyApplied
		{
			// True only when a lock mass function is active and every other active function
			// reports real-time calibration; with the lock mass function alone, All over an empty
			// sequence gives true.
			get
			{
				TalrelorCalibrationFunction lockMassFunciton = FindCalibrationFunction();
				if (lockMassFunciton != null)
				{
					return activefunctions.Where(f => f != lockMassFunciton).All(f => f.RealTimeLockMassCalibrationAlreadyApplied);
				}
				return false;
			}
		}

		private void InitializeFunctions(IPolarityParser polarityParser,
			IDeadTimeInstrumentScanInformation deadTimeInformation, int functionCount)
		{
			var goodfunctions = new List<ITalrelorFunction>();
			var errorfunctions = new List<ITalrelorFunction>();
			try
			{
				// Function numbers are 1-based and cast to short, so a folder with 3 functions
				// asks for functions 1, 2 and 3.
				var functionInformation = Enumerable.Range(1, functionCount).Select(
					functionNumber => dacServer.Function((short) functionNumber, conversionDetails))
				                                    .ToList();
				if (treatHdDdaAsTofDda)
				{
					// With fewer than two MS functions, each function description is replaced by
					// its DacServerReader before classification.
					if (functionInformation.Count(function => function.FunctionType == FunctionType.Ms) < 2)
					{
						functionInformation =
							functionInformation.Select(functionInfo => functionInfo.DacServerReader).ToList();
					}
				}
				foreach (var functionInfo in functionInformation)
				{
					ITalrelorFunction function = InitializeFunction(functionInfo, lockMassCorrectionHolder,
					                                              deadTimeInformation, polarityParser);
					// Each function is started here, in folder order, which matters because MS/MS
					// functions depend on an earlier MS function.
					if (function.StartReading())
					{
						goodfunctions.Add(function);
					}
					else
					{
						errorfunctions.Add(function);
					}
				}
			}
			catch (Exception)
			{
				// Any failure disposes every function created so far and rethrows, leaving the
				// member lists as they were.
				goodfunctions.Concat(errorfunctions).ForEach(f => f.Dispose());
				throw;
			}
			// The lists are replaced only after every function has been created.
			activefunctions.Clear();
			activefunctions.AddRange(goodfunctions);
			failedFunctions.Clear();
			failedFunctions.AddRange(errorfunctions);
			completedfunctions.Clear();
		}

		public string DeadTimeDiscription
		{
			get
			{
				return !deadTimeFolderParameters.DoDeadTimeCorrection ? string.Empty : "Dead time corrected";
			}
		}

		private void InitializeFolder
			(
				LockMassCorrectionParameters lockMassParameters)
		{
			TalrelorCalibrationFunction lockMassFunction = FindCalibrationFunction();

			// Correction is installed only when it is requested and a lock mass function is among
			// the active ones.
			if (lockMassParameters.DoCorrection && lockMassFunction != null)
			{
				lockMassCorrectionHolder.LockMassCorrection = lockMassFunction.CreateLockMassCorrector(lockMassParameters.ExpectedMz);
				AddInformation(lockMassCorrectionHolder.LockMassDescription);
			}

			if (!HasMsScans)
			{
				conversionDetails.AddError(DiagnoseNoMsScansReason);
			}

			AddInformation(DeadTimeDiscription);
		}

		private void AddInformation(string information)
		{
			if (!string.IsNullOrEmpty(information))
			{
				conversionDetails.AddInformation(information);
			}
		}

		private void SendExperienceTrackingMessages<T>
			(string experienceTrackingName,
			 Dictionary<string, T> attributes)
		{
			// Builds an element named experienceTrackingName with a FolderName attribute taken
			// from the folder hash plus one attribute per dictionary entry; keys must be valid XML
			// names or XAttribute throws.
			experienceTrackingMessages.OnNext(new XElement(experienceTrackingName, new[]
				{new XAttribute("FolderName", rawFolder.Hash)}
				.Concat
				(attributes
				.Select
				(x => new XAttribute(x.Key, x.Value))
				)));
		}


		private TalrelorCalibrationFunction FindCalibrationFunction()
		{
			return activefunctions.OfType<TalrelorCalibrationFunction>().FirstOrDefault();
		}

		private ITalrelorFunction CreateMsFunction(IDataAccessFunction functionInfo,
			ILockMassCorrection lockMassCorrection, IDeadTimeInstrumentScanInformation instrumentInformation, IPolarityParser polarityParser)
		{
			// Post-increment: the first call sees 0 and creates the survey function with the
			// calibrator, and the second sees 1, creates a high-energy function and flags
			// background processing.
			if (msFunctionCount++ < 1)
			{
				PrecursorCalibrationDiagnosticInfo diagnosticInfo;
				precursorMzCalibration = precursorCalibrationParser.CreateCalibrator(functionInfo, out diagnosticInfo);
				precursorCalibrationDiagnosticInfo = diagnosticInfo;
				return new TalrelorMSFunction(functionInfo, lockMassCorrection, instrumentInformation, polarityParser);
			}
			RequiresBackgroundProcessing = true;
			return new TalrelorHighEnergyFunction(functionInfo, lockMassCorrection, instrumentInformation, polarityParser);
		}

		private ITalrelorFunction InitializeFunction(IDataAccessFunction functionInfo,
			ILockMassCorrection lockMassCorrection, IDeadTimeInstrumentScanInformation instrumentInformation, IPolarityParser polarityParser)
		{
			switch (functionInfo.FunctionType)
			{
				case FunctionType.Msms:
					// An MS/MS function listed before any MS function stops initialization,
					// because no calibrator exists yet.
					if (precursorMzCalibration == null)
					{
						throw new InvalidOperationException("No Survey scan information was found!");
					}
					return new TalrelorMsmsFunction(functionInfo, lockMassCorrection, instrumentInformation, polarityParser,
					                              precursorMzCalibration);
				case FunctionType.LockMass:
					return new TalrelorCalibrationFunction(functionInfo, instrumentInformation, polarityParser);
				case FunctionType.Ms:
					return CreateMsFunction(functionInfo, lockMassCorrection, instrumentInformation, polarityParser);
				default:
					return new TalrelorIgnoredFunction(functionInfo, instrumentInformation);
			}
		}

		private static ITalrelorFunction FindNext(IEnumerable<ITalrelorFunction> workingFunction)
		{
			// Picks the function with the smallest current retention time; on a tie the earlier
			// one wins, so times 2.0, 1.5, 1.5 pick the second. It returns null for an empty list
			// or when every time is TimeSpan.MaxValue.
			TimeSpan retentionTime = TimeSpan.MaxValue;
			ITalrelorFunction nextFunctionOn = null;
			foreach (ITalrelorFunction function in workingFunction)
			{
				if (function.CurrentRetentionTime < retentionTime)
				{
					retentionTime = function.CurrentRetentionTime;
					nextFunctionOn = function;
				}
			}
			return nextFunctionOn;
		}

        [SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "currentScanNumber+1", Justification = "We are not going to have over 2 billion scans")]
		private BinnedScanData CreateScanLine()
		{
			try
			{
				ITalrelorFunction functionOn = FindNext(activefunctions);
				// The scan number is one more than the count of earlier CreateScanLine calls,
				// including calls that returned no scan.
				int scanNumber = currentScanNumber + 1;
				BinnedScanData scan = functionOn.CurrentScan(scanNumber);
				// Only scans later than the previous registered scan get a processor, which keeps
				// the dictionary keys unique for Add.
				if (scan != null && scan.RetentionTime > lastRetentionTime)
				{
					// The same lock guards removal in GetProcessor, so registering and consuming
					// processors can happen on different threads.
					lock (deadTimeCorrectionProcessors)
					{
						deadTimeCorrectionProcessors.Add(scan.RetentionTime.Ticks, functionOn.CreateDeadTimeProcessor(scan));
					}
					lastRetentionTime = scan.RetentionTime;
				}
				// An exhausted function goes to the completed list, so it still counts in
				// PercentComplete and is still disposed.
				if (!functionOn.ReadNext())
				{
					activefunctions.Remove(functionOn);
					completedfunctions.Add(functionOn);
				}
				return scan;
			}
			catch (ArgumentException e)
			{
				throw new InvalidOperationException("Invalid file", e);
			}
		}

		private double PercentComplete()
		{
			double total = 0;
			double current = 0;
			// Failed functions are left out. With scan counts 100 and 50 and reads 60 and 15, this
			// gives 75/150*100 = 50; with no scans at all, 0/0 gives NaN.
			activefunctions.Concat(completedfunctions).ForEach(f =>
				{
					total += f.ScanCount;
					current += f.ScansReadSoFar;
				});
			return current/total*100.0;
		}

		public IConversionDetailsSource ConversionDetails
		{
			get { return conversionDetails; }
		}

		protected virtual void Dispose
			(bool disposing)
		{
			if (disposing)
			{
				// Releases every function in all three lists and then the data access run.
				activefunctions.Concat(completedfunctions).Concat(failedFunctions).ForEach(f => f.Dispose());
				dacServer.Dispose();
			}
		}

		internal bool MoveNext()
		{
			Current = null;
			// CreateScanLine may return null, so the loop keeps trying until it gets a scan or no
			// active functions remain.
			while (activefunctions.Any() && Current == null)
			{
				Current = CreateScanLine();
				currentScanNumber++;
			}
			bool curStatus = Current != null;
			// Once the stream is exhausted, calibrator usage is published on every call that
			// returns false, if any usage was recorded.
			if (!curStatus && precursorMzCalibration != null && !precursorMzCalibration.CalibratorUsage.IsNullOrEmpty())
			{
				SendExperienceTrackingMessages("SetMassCalibration", precursorMzCalibration.CalibratorUsage);
			}
			return curStatus;
		}

		internal BinnedScanData Current { get; private set; }

		public RemoteSideScanData CurrentSingleBinData()
		{
			// Valid only after MoveNext returned true; otherwise Current is null.
			return Current.ToSingleBinScanData(PercentComplete());
		}

		public RemoteSideScanData CurrentMultiBinDataData()
		{
			return Current.ToMultiBinScanData(PercentComplete());
		}

		/// <summary>
		/// retentionTime must equal the scan's retention time to the tick, or no processor will be
		/// found.
		/// </summary>
		internal RemoteSideProcessedMSScan PostProcessMs(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas,
		                                         float[] higherAreas, TimeSpan retentionTime)
		{
			return GetProcessor(retentionTime).ProcessMS(masses, intensities, saturated, lowerAreas, higherAreas, retentionTime);
		}

		internal RemoteSideProcessedMsmsScan PostProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber,
		                                                double precursorMz)
		{
			return GetProcessor(retentionTime).ProcessMsms(masses, intensities, retentionTime, scanNumber, precursorMz);
		}

		private IDeadTimeCorrectionProcessor GetProcessor(TimeSpan retentionTime)
		{
			IDeadTimeCorrectionProcessor processor;
			lock (deadTimeCorrectionProcessors)
			{
				// The processor is removed after lookup, so a second request for the same time
				// throws KeyNotFoundException from the indexer.
				processor = deadTimeCorrectionProcessors[retentionTime.Ticks];
				deadTimeCorrectionProcessors.Remove(retentionTime.Ticks);
			}
			return processor;
		}

		public bool HasMsScans
		{
			get
			{
				// Only active TalrelorMSFunction instances count. This is called from
				// InitializeFolder before reading starts, when no function has completed yet.
				return activefunctions.OfType<TalrelorMSFunction>().Sum(f => f.ScanCount) > 0;
			}
		}

		public PrecursorCalibrationDiagnosticInfo? PrecursorCalibrationDiagnosticInfo
		{
			get { return precursorCalibrationDiagnosticInfo; }
		}

		/// <summary>
		/// Subscribers receive the SetMassCalibration messages raised from MoveNext.
		/// </summary>
		public IObservable<XElement> ExperienceTrackingMessages
		{
			get { return experienceTrackingMessages.AsObservable(); }
		}

		/// <summary>
		/// Keyed by retention-time ticks; entries are added in CreateScanLine and removed in
		/// GetProcessor.
		/// </summary>
		private readonly Dictionary<long, IDeadTimeCorrectionProcessor> deadTimeCorrectionProcessors =
			new Dictionary<long, IDeadTimeCorrectionProcessor>();
		private int currentScanNumber;
		private readonly LockMassCorrectionHolder lockMassCorrectionHolder;

		private readonly DeadTimeCorrectionFolderParameters deadTimeFolderParameters;
		private readonly ConversionDetailsSource conversionDetails = new ConversionDetailsSource();
		private readonly IDataAccessRun dacServer;
		private readonly bool treatHdDdaAsTofDda = true;

		private TimeSpan lastRetentionTime = TimeSpan.MinValue;
		private readonly IRawFolder rawFolder;

		/// <summary>
		/// Returns the text after the instrument prefix on the first matching header line, or null
		/// if no line matches or the text is blank.
		/// </summary>
		public static string ReadInstrumentString(IRawFolder rawFolder)
		{
			using (var headerFileReader = new StreamReader(rawFolder.OpenHeaderFile()))
			{
				string instrumentLine;
				while ((instrumentLine = headerFileReader.ReadLine()) != null)
				{
					if (instrumentLine.StartsWith("$$ Instrument: ", StringComparison.Ordinal))
					{
						var instrumentString = instrumentLine.Substring("$$ Instrument: ".Length);
						return string.IsNullOrWhiteSpace(instrumentString) ? null : instrumentString;
					}
				}
			}
			return null;
		}

		public static string ReadMassLynxScn(IRawFolder rawFolder)
		{

			// Only the second line of the file is checked; the first line is read and discarded.
			if(rawFolder.HasExternInf)
			{
				using (var headerFileReader = new StreamReader(rawFolder.OpenExternDotInf()))
				{
					headerFileReader.ReadLine();
					string versionLine;
					if ((versionLine = headerFileReader.ReadLine()) != null)
					{
						if (versionLine.StartsWith("Created by ", StringComparison.Ordinal))
						{
							var versionString = versionLine.Substring("Created by ".Length);
							return string.IsNullOrWhiteSpace(versionString) ? null : versionString;
						}
					}
				}
			}
		    return null;
		}
	}
}
