/*
 * Collects dead-time correction settings for one acquisition function: folder-level parameters
 * plus a scan duration read from the experiment info text. CreateDeadTimeCorrectionProcessor
 * returns a real correction processor built from those values and the scan. When the folder
 * disables correction, it returns a no-op processor instead. Required parameters are checked only
 * when a real processor is built.
 */
using System;
using System.Globalization;
using System.IO;

namespace DalroVoService
{
    public class DeadTimeCorrectionFunctionParameters
    {
        public SyreVik.DeadTimeCorrectionFolderParameters Folder { get; private set; }
        public SyreVik.DeadTimeCorrectionParameter<double> ScanTime { get; private set; }

        public DeadTimeCorrectionFunctionParameters(SyreVik.IDeadTimeInstrumentScanInformation deadTimeCorrectionInformation, int functionNumber)
        {
            Folder = deadTimeCorrectionInformation.FolderParameters;
            ScanTime = ParseScanTime(deadTimeCorrectionInformation.ExperimentInfoText, functionNumber);
        }

        public bool DoDeadTimeCorrection
        {
            get { return Folder.DoDeadTimeCorrection; }
        }

        public IDeadTimeCorrectionProcessor CreateDeadTimeCorrectionProcessor(IDataAccessSpectrum scanStats, BinnedScanData scan)
        {
            // The cast gives both branches of the conditional the interface type, so they share
            // one result type.
            return DoDeadTimeCorrection
                       ? (IDeadTimeCorrectionProcessor) new DoDeadTimeCorrection(CreateDeadTimeCorrection(scanStats), new EstimateCountsFromScan(scan), (float) Folder.Resolution.Value)
                       : new NoDeadTimeCorrection();
        }

        DtCorrectWrap.IDeadTimeCorrection CreateDeadTimeCorrection(IDataAccessSpectrum scanStats)
        {
            // Each missing value throws InvalidOperationException naming it, so the first unset
            // value in this order is the one reported.
            ThrowIfParamterNotSet(Folder.Lteff, "Lteff");
            ThrowIfParamterNotSet(Folder.Veff, "Veff");
            ThrowIfParamterNotSet(Folder.Resolution, "Resolution");
            ThrowIfParamterNotSet(ScanTime, "Scan time");
            return new DtCorrectWrap.DeadTimeCorrection(ScanTime.Value, scanStats.TransportRf, Folder.Lteff.Value, Folder.Veff.Value, Folder.Resolution.Value);
        }

        static void ThrowIfParamterNotSet<T>(SyreVik.DeadTimeCorrectionParameter<T> parameter, string parameterName)
        {
            if (!parameter.IsSet)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Could not perform dead time correction because no value for '{0}' could be found", parameterName));
        }

        static SyreVik.DeadTimeCorrectionParameter<double> ParseScanTime(string experimentInfo, int functionNumber)
        {
            var scanTime = new SyreVik.DeadTimeCorrectionParameter<double>();
            // Null or empty text leaves the scan time unset, which only matters later if
            // correction is requested.
            if (!string.IsNullOrEmpty(experimentInfo))
            {
                var reader = new StringReader(experimentInfo);
                // For example, function number 2 gives the heading "Function 2", which also
                // matches "FUNCTION 2" because the comparison ignores case.
                var heading = string.Format(CultureInfo.InvariantCulture, "Function {0}", functionNumber);
                string lineText;
                while (SyreVik.DeadTimeCorrectionFolderParameters.TryReadNextLine(out lineText, reader))
                {
                    if (StringComparer.OrdinalIgnoreCase.Equals(heading, lineText))
                    {
                        scanTime = ParseScanTime(reader);
                        break;
                    }
                }
            }
            return scanTime;
        }

        static SyreVik.DeadTimeCorrectionParameter<double> ParseScanTime(TextReader reader)
        {
            var scanTime = new SyreVik.DeadTimeCorrectionParameter<double>();
            string lineText;
            // Reads on from the current position until a "Scan duration (secs)" line sets the
            // value or the text runs out. The last space-separated token on that line becomes the
            // scan time.
            while (!scanTime.IsSet && SyreVik.DeadTimeCorrectionFolderParameters.TryReadNextLine(out lineText, reader))
            {
                if (lineText.StartsWith("Scan duration (secs)", StringComparison.OrdinalIgnoreCase))
                {
                    scanTime.Value = (float)SyreVik.DeadTimeCorrectionFolderParameters.ReadLastToken(lineText, ' ');
                }
            }
            return scanTime;
        }
    }
}
