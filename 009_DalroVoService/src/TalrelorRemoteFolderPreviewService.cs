/*
 * Answers file preview requests only. PreviewFile peeks at the raw folder and returns its
 * information as arrays of parameter names and values. The reader members do nothing, so a session
 * yields no scans and post-processing returns null. RequiresBackgroundProcessing throws
 * InvalidOperationException.
 */
using System;
using System.Linq;
using SyreVik;
using WcfRawDataReaderService;

namespace DalroVoService
{
    public class TalrelorRemoteFolderPreviewService : RemoteSideReaderService
    {
        readonly Func<IRawFolder, IDataAccessRun> create;

        public TalrelorRemoteFolderPreviewService(Func<IRawFolder, IDataAccessRun> create)
        {
            this.create = create;
        }

        protected override void OpenReader(string fileName, byte[] parameters)
        {
        }

        protected override bool ReaderMoveNext()
        {
            // No scans are ever produced: the first move already reports the end.
            return false;
        }

        protected override RemoteSideScanData ReaderCurrentScan
        {
            get { return null; }
        }

        protected override void CloseReader()
        {
        }

        public override bool RequiresBackgroundProcessing
        {
            get { throw new InvalidOperationException(); }
        }

        public override RemoteSideFilePreview PreviewFile(string fileName)
        {
            // Each call peeks at the folder afresh; nothing from OpenReader is used.
            var dictionary = TalrelorScanDataReader.Peek(new RawFolder(fileName), create).ToDictionary();
            return new RemoteSideFilePreview {
                ParameterNames = dictionary.Keys.ToArray(),
                ParameterValues = dictionary.Values.ToArray()
            };
        }

        public override RemoteSideProcessedMSScan PostProcessMS(float[] masses, float[] intensities, bool[] saturated, float[] lowerAreas,
                                                   float[] higherAreas, TimeSpan retentionTime)
        {
            return null;
        }

        public override RemoteSideProcessedMsmsScan PostProcessMsms(double[] masses, double[] intensities, TimeSpan retentionTime, int scanNumber, double precursorMZ)
        {
            return null;
        }
    }
}
