/*
 * Extends the multi-bin scan reader to set a filter strength multiplier on each converted scan and
 * to make dead-time correction optional. The constructor decodes the same parameter bytes given to
 * the base reader into ProcessingParameters. Their dead-time setting decides whether PostProcessMs
 * and PostProcessMsms run the base post-processing or return the scan unchanged. PostProcessMs
 * also checks that a scan spanning several bins still does so afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Nonlinear.RawDataReader.Interfaces;
using WcfRawDataReaderClient;
using nonlinear.wcfrawdatareaderservice;

namespace SyreVik
{
    public class TalrelorApplicationSideDriftTimeScanReader : ApplicationSideMultiBinScanReader
    {
        public TalrelorApplicationSideDriftTimeScanReader(double centroidScanFilterStrengthMultiplier, double driftTimeScanFilterStrengthMultiplier, string filename, byte[] parameters, FileSystemInfo servicePath,
                                               string additionalCommandLineArguments)
            : base(filename, parameters, servicePath, additionalCommandLineArguments)
        {
            processingParameters = new ProcessingParameters(parameters);
            this.centroidScanFilterStrengthMultiplier = centroidScanFilterStrengthMultiplier;
            this.driftTimeScanFilterStrengthMultiplier = driftTimeScanFilterStrengthMultiplier;
        }

        /// <summary>
        /// Centroided scans take the centroid multiplier. Other scans with more than one mass take
        /// the drift-time multiplier at low energy and half of it otherwise, so 2.0 becomes 1.0.
        /// Scans with zero or one mass get 1 at low energy and 0.8 otherwise.
        /// </summary>
        protected override IMultiBinExportedScan Convert(RemoteSideScanData current)
        {
            var converted = base.Convert(current);
            if (converted.ScanDescription.IndicatedDataType == ProfiledOrCentroided.Centroided)
            {
                converted.FilterStrengthMultiplier = centroidScanFilterStrengthMultiplier;
            }
            else if (converted.Masses.Length > 1)
            {
                converted.FilterStrengthMultiplier = (converted.ScanDescription.EnergyLevel == EnergyLevel.Low ? driftTimeScanFilterStrengthMultiplier
                                                                                                               : driftTimeScanFilterStrengthMultiplier / 2);
            }
            else
            {
                converted.FilterStrengthMultiplier = (converted.ScanDescription.EnergyLevel == EnergyLevel.Low ? 1
                                                                                                               : 0.8);
            }
            return converted;
        }

        public override IProcessedMsScan PostProcessMs(IProcessedMsScan scan)
        {
            var postProcessMs = processingParameters.DeadTimeCorrection.DoDeadTimeCorrection ? base.PostProcessMs(scan) : scan;
            // A multi-bin scan that comes back single-binned has lost its drift time dimension, so
            // processing stops with an exception rather than going on with it.
            if (IsMultiScan(scan) && !IsMultiScan(postProcessMs))
                throw new InvalidOperationException("Drift time information was lost during post processing");
            return postProcessMs;
        }

        public override IProcessedMsmsScan PostProcessMsms(IProcessedMsmsScan scan)
        {
            return processingParameters.DeadTimeCorrection.DoDeadTimeCorrection ? base.PostProcessMsms(scan) : scan;
        }

        private static bool IsMultiScan(IProcessedMsScan scan)
        {
            // Multi-bin means the first lowest and highest bins differ; an empty LowestBin counts
            // as single-bin. HighestBin must have an entry whenever LowestBin does.
            return scan.LowestBin.Any() && (scan.LowestBin[0] != scan.HighestBin[0]);
        }

        private readonly ProcessingParameters processingParameters;
        private readonly double centroidScanFilterStrengthMultiplier;
        private readonly double driftTimeScanFilterStrengthMultiplier;
    }
}
