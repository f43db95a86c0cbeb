/*
 * Configures the shared drift-time reader for the CoMet method. It supplies a fixed method
 * identifier and links to the single-bin reader's identifier. It sets the two filter-strength
 * multipliers that the base class passes to the raw-file reader and to the tag generator, and it
 * reports that no background processing is needed.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using Nonlinear.RawDataReader.Interfaces;

namespace SyreVik
{
    [Export(typeof(ICoMetMultiBinRawSampleReader2))]
    public class CoMetDriftTimeReaderApi : DriftTimeReaderApi, ICoMetMultiBinRawSampleReader2
    {
        public override string MethodIdentifier
        {
            get { return "B11045D8-451F-42AE-A12B-BB4F0AF07A9A"; }
        }

        public override string MethodIdentifierOfSingleBinEquivalent
        {
            get { return CoMetSingleBinReaderApi.Identifier; }
        }

        /// <summary>
        /// CreateReader in the base class passes this as the centroid multiplier; the LCMS variant
        /// uses 1.
        /// </summary>
        protected override double CentroidScanFilterStrengthMultiplier
        {
            get { return 1.5; }
        }

        /// <summary>
        /// Feeds both the drift-time reader and, for binned data, the generated file tag, so
        /// changing it changes the tags of newly chosen samples.
        /// </summary>
        protected override double DriftTimeScanFilterStrengthMultiplier
        {
            get { return 0.125; }
        }

        public override bool IsBackgroundProcessingRequired(string fileName, DirectoryInfo analysisFolder, byte[] parameters)
        {
            return false;
        }

        public override BackgroundProcessingAvailability CanBackgroundProcessingBePerformed(string fileName, byte[] parameters)
        {
            // Callers consult IsBackgroundProcessingRequired first, and it always returns false
            // here, so reaching this method throws.
            throw new InvalidOperationException("Should never get here if IsBackgroundProcessingRequired returns false");
        }

        /// <summary>
        /// Does nothing, which matches IsBackgroundProcessingRequired always returning false.
        /// </summary>
        public override void EnsureAnyBackgroundProcessingGetsDone(string fileName, byte[] parameters, DirectoryInfo analysisFolder, CancellationToken cancellation, Func<TimeSpan> ticPeakFinder, bool force = false)
        {
        }
    }
}
