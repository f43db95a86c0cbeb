/*
 * Implements IDeadTimeCorrectionProcessor as a pass-through: each method builds its result object
 * straight from its arguments with no correction applied. ProcessMS carries masses, intensities,
 * saturation flags, both area arrays and the retention time. ProcessMsms carries double masses and
 * intensities with the retention time, scan number and precursor m/z.
 */
namespace DalroVoService
{
    #region usings

    using System;

    using DtCorrectWrap;
    using WcfRawDataReaderService;

    #endregion

    /// <summary>
    ///     Passes the scan through without performing dead time correction.
    /// </summary>
    public class NoDeadTimeCorrection : IDeadTimeCorrectionProcessor
    {
        #region Public Methods and Operators

        /// <summary>
        /// No checks are made on array lengths or order; the result holds what the caller supplied.
        /// </summary>
        public RemoteSideProcessedMSScan ProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas, float[] higherAreas, TimeSpan retentionTime)
        {
			var processed = new RemoteSideProcessedMSScan
			{
                Masses = masses,
				Intensities = intensities,
                Saturated = saturated,
				HigherAreas = higherAreas,
				LowerAreas = lowerAreas,
				RetentionTime = retentionTime
            };

			return processed;
        }

        public RemoteSideProcessedMsmsScan ProcessMsms(
            double[] masses, 
            double[] intensities, 
            TimeSpan retentionTime, 
            int scanNumber, 
            double precursorMZ)
        {
            var processed = new RemoteSideProcessedMsmsScan
            {
                Masses = masses, 
                Intensities = intensities,
                RetentionTime = retentionTime, 
                ScanNumber = scanNumber, 
                PrecursorMz = precursorMZ
            };
            return processed;
        }

        #endregion
    }
}
