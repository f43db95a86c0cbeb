/*
 * Either starts one of three remote reader services or runs a console diagnostic against a raw
 * folder. Start needs at least two arguments. When the first argument is "DebugingRun", everything
 * goes to DebugingRun; otherwise the second argument selects the preview, reader or
 * driftTimeReader service, and the first is passed to Server.Start with it. DebugingRun has three
 * modes: print the folder's preview information, read every scan with the requested corrections
 * while printing progress, or render one spectrum's m/z against drift bin as a greyscale TIFF.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public static class TalrelorDataReaderProgram
    {
        public static void Start(string[] args, Func<IRawFolder, IDataAccessRun> create)
        {
            // With fewer than two arguments, or a mode that matches none of the branches, nothing
            // is started and the method simply returns.
            if (args.Length > 1)
            {
                if (args[0] == "DebugingRun")
                    DebugingRun(args, create);
                else  if (args[1] == "preview")
                {
                    Server.Start(args[0], new TalrelorRemoteFolderPreviewService(create));
                }
                else if (args[1] == "reader")
                {
                    Server.Start(args[0], new TalrelorRemoteReaderService(create));
                }
                else if (args[1] == "driftTimeReader")
                {
                    Server.Start(args[0], new TalrelorRemoteDriftTimeReaderService(create));
                }
            }
        }

        static void DebugingRun(string[] args, Func<IRawFolder, IDataAccessRun> create)
        {
		if (args[1] == "preview" && args.Length > 2)
		{
			var info = TalrelorScanDataReader.Peek(new RawFolder(args[2]), create);
			Console.WriteLine("Has lock mass function: {0}", info.HasLockMassFunction);
			Console.WriteLine("Has lock mass already applied: {0}", info.LockMassCalibrationAlreadyApplied);
			Console.WriteLine("Lteff: set {0}, value {1}", info.DeadTimeParameters.Lteff.IsSet, info.DeadTimeParameters.Lteff.Value);
			Console.WriteLine("Veff: set {0}, value {1}", info.DeadTimeParameters.Veff.IsSet, info.DeadTimeParameters.Veff.Value);
			Console.WriteLine("Resolution: set {0}, value {1}", info.DeadTimeParameters.Resolution.IsSet, 
				                  info.DeadTimeParameters.Resolution.Value);
			Console.WriteLine("Is ADC {0}", info.DeadTimeParameters.IsAdc);
		}
		else if (args[1] == "reader" && args.Length > 5)
		{
			var rawFolder = new DirectoryInfo(args[2]);
			// Reader mode expects the folder, a lock mass flag, the expected lock mass m/z, then a
			// dead-time flag. Numbers are parsed with the invariant culture, so the decimal
			// separator is always '.'.
			var lockMassParameters = new LockMassCorrectionParameters {
				DoCorrection = bool.Parse(args[3]), ExpectedMz = double.Parse(args[4], CultureInfo.InvariantCulture)
			};
			var deadTimeParameters = new DeadTimeCorrectionFolderParameters {
				UserHasRequestedDeadTimeCorrection = bool.Parse(args[5]) && args.Length > 8					
			};
			if (deadTimeParameters.UserHasRequestedDeadTimeCorrection)
			{
				deadTimeParameters.IsAdc = false;
                deadTimeParameters.Lteff.Value = double.Parse(args[6], CultureInfo.InvariantCulture);
                deadTimeParameters.Veff.Value = double.Parse(args[7], CultureInfo.InvariantCulture);
                deadTimeParameters.Resolution.Value = double.Parse(args[8], CultureInfo.InvariantCulture);
			}
			var processingParameters = new ProcessingParameters(deadTimeParameters, lockMassParameters, new ApexParameters());
			var reader = TalrelorScanDataReader.Open(rawFolder, processingParameters, create);
			while (reader.MoveNext())
			{
				var currentScan = reader.CurrentSingleBinData();
				// The printed peak count is the length of the first mass array of the single-bin
				// data.
				Console.WriteLine("Done {0}%, Scan number {1}, peakCount {2}",
				                  currentScan.RemoteScanDescription.PercentComplete, currentScan.RemoteScanDescription.ScanNumber,
				                  currentScan.Masses[0].Length);
			}
		}
		else if (args[1] == "snapshot")
		{
			var rawFolder = new DirectoryInfo(args[2]);
			var lockMassParameters = new LockMassCorrectionParameters {
				DoCorrection = false
			};
			var deadTimeParameters = new DeadTimeCorrectionFolderParameters {
				UserHasRequestedDeadTimeCorrection = false
			};
			var processingParameters = new ProcessingParameters(deadTimeParameters, lockMassParameters, new ApexParameters());
			// Snapshot mode applies no corrections. The last argument is the output file and the
			// one before it is the retention time in minutes.
			string snapshotFileName = args.Last();
			TimeSpan snapshotTime = TimeSpan.FromMinutes(double.Parse(args[args.Length - 2], CultureInfo.InvariantCulture));
			double maximumValue = double.MinValue;
			BinnedScanData spectrum;
			using (var reader = TalrelorScanDataReader.Open(rawFolder, processingParameters, create))
			{
			    // Advances until the first scan at or after the snapshot time. If no scan reaches
			    // that time, Current is left at the last scan read. With the empty body, MoveNext
			    // runs before Current is ever inspected.
			    do 
			    {
			    } while (reader.MoveNext() && reader.Current.RetentionTime < snapshotTime);
			    spectrum = reader.Current;
		    }
		    var driftTimeData = spectrum.DriftTimeData;
		    var span = driftTimeData.MzRange;
		    var numBins = driftTimeData.NumberOfBins;
			// The grid has 10000 columns spread across the m/z range and one row per drift bin.
			double[,] bitmap = new double[10000, numBins];
			double xscale = 9999.0 / (span.Maximum - span.Minimum);
			float minMass = span.Minimum;
			for (int bin = 0; bin < numBins; ++bin)
			{
	            var measurements = driftTimeData.Measurements(bin);
	            for (var i = 0; i < measurements.PeakCount; ++i)
	            {
					// Maps m/z linearly onto columns 0 to 9999, and peaks landing in the same cell
					// are summed. For example, with range 100 to 1100 the scale is 9.999, so m/z
					// 350 gives 250 × 9.999 = 2499.75, which rounds to column 2500.
					int xValue = (int)Math.Round((measurements.GetPeakAt(i).Mz -  minMass) * xscale);
					bitmap[xValue, bin] += measurements.GetPeakAt(i).Intensity;
					if (bitmap[xValue, bin] > maximumValue)
						maximumValue = bitmap[xValue, bin];
				}
			}
	        // The factor is chosen so that a cell at one ten-thousandth of the maximum already
	        // reaches 255. For example, a maximum of 2,000,000 gives a factor of 1.275.
	        double magnificationFactor = 255.0 / maximumValue * 10000;
			using (var image = new Bitmap(10000, numBins, PixelFormat.Format32bppArgb))
			{
				for (int x = 0; x < 10000; ++x)
				{
					for (int y = 0; y < numBins; ++y)
					{
						// Inverted greyscale: empty cells are white and more intensity is darker.
						// With factor 1.275, a cell of 40 gives 255 − 51 = 204, and anything above
						// 200 clamps to black.
						int c = Math.Max(0, 255 - (int)Math.Round(bitmap[x, y] * magnificationFactor));
						image.SetPixel(x, y, Color.FromArgb(c, c, c));
					}
				}
				image.Save(snapshotFileName, ImageFormat.Tiff);
			}
		}
        }
    }
}
