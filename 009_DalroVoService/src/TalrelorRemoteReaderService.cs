/*
 * Serves a raw folder's scans to the remote side as single-bin data. OpenReader decodes the
 * processing parameters from bytes, opens a TalrelorScanDataReader, and forwards its experience
 * tracking messages and conversion details. Each later move forwards new details, and
 * post-processing requests go straight to the open reader. OpenReader must run before any member
 * that uses the reader.
 */
using System;
using System.IO;
using SyreVik;
using DalroVoService.Properties;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class TalrelorRemoteReaderService : RemoteSideReaderService
    {
        TalrelorScanDataReader reader;
        readonly Func<IRawFolder, IDataAccessRun> create;

        public TalrelorRemoteReaderService(Func<IRawFolder, IDataAccessRun> create)
        {
            this.create = create;
        }

        protected override void OpenReader(string fileName, byte[] parameters)
        {
            var folder = new DirectoryInfo(fileName);
            var settingParameters = new ProcessingParameters(parameters);
            reader = TalrelorScanDataReader.Open(folder, settingParameters, create);
            reader.ExperienceTrackingMessages.Subscribe(AddExperienceTrackingMessage);
            ConsumeConversionDetails(reader.ConversionDetails);
        }

        protected override bool ReaderMoveNext()
        { 
            var result = reader.MoveNext();
            // Conversion details are drained after every move so that messages raised while
            // reading are forwarded as they appear.
            ConsumeConversionDetails(reader.ConversionDetails);
            return result;
        }

        protected override RemoteSideScanData ReaderCurrentScan
        {
            get { return reader.CurrentSingleBinData(); }
        }

        protected override void CloseReader()
        {
            if (reader != null)
            {
                reader.Dispose();
                // Cleared so that a repeated close does nothing.
                reader = null;
            }
        }

        public override bool RequiresBackgroundProcessing
        {
            // Dereferences the reader, so it is valid only between OpenReader and CloseReader.
            get { return reader.RequiresBackgroundProcessing; }
        }

        public override RemoteSideProcessedMSScan PostProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas, float[] higherAreas, TimeSpan retentionTime)
        {
            return reader.PostProcessMs(masses, intensities, saturated, lowerAreas, higherAreas, retentionTime);
        }

        public override RemoteSideProcessedMsmsScan PostProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber, double precursorMz)
        {
            return reader.PostProcessMsms(masses, intensities, retentionTime, scanNumber, precursorMz);
        }
    }
}
