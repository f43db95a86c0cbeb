/*
 * Specialises MolAndSdFileReader for SD files, where each record ends at a "$$$$" line. Ordinary
 * reads fail at end of file and treat a separator line as an error, while data-line reads accept
 * it. After a failed record, Salvage skips ahead past the next separator so reading can resume
 * with the following record. The loop reads records until the stream ends or cancellation is
 * requested, and passes on only records whose cached text is not blank.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JetBrains.Annotations;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// A file of SDF molfile and data.
    /// </summary>
    public class SdFileReader : MolAndSdFileReader
    {
        private readonly ISdfFormatter formatter;

        public SdFileReader(Stream input, ISdfFormatter formatter, [NotNull] IRecordCompoundSdfs recordCompoundSdfs)
            : base(input, recordCompoundSdfs)
        {
            this.formatter = formatter;
        }

        protected override IDataFieldsReadingStrategy GetDataFieldsReadingStrategy(Dictionary<string, string> dataFields)
        {
            return new SdFileDataFieldsReadingStrategy(formatter);
        }

        protected override void ValidateFinalLine(string finalLine)
        {
            // A null final line means the stream ended before a separator closed the last record.
            if (finalLine == null)
                throw new FileFormatException("SDF separator was missing.");
        }

        protected override string ReadNextDataLine(CachingStreamReader streamReader)
        {
            return ReadNextLine(streamReader, true);
        }

        protected override string ReadNextLine(CachingStreamReader streamReader, bool canBeSdfSeperator = false)
        {
            var line = streamReader.ReadLine();
            if (line == null)
                throw new FileFormatException("Unexpected end of file. Are you missing an SDF separator ($$$$)?");
            // The line is trimmed before comparing, so a separator with surrounding spaces is
            // still caught; data lines pass true because the separator ends their section.
            if (!canBeSdfSeperator && line.Trim().Equals(SdfFormat.RecordSeparator))
                throw new CompoundException("Unexpected SDF separator.", 0, line.Length);
            return line;
        }

        protected override void Salvage(CachingStreamReader cachingStream)
        {
            // If the last line read was exactly the separator, the failed record has already ended
            // and nothing is skipped. Otherwise lines are read until one trims to the separator or
            // the stream ends.
            if (string.IsNullOrEmpty(cachingStream.LastLine) || !cachingStream.LastLine.Equals(SdfFormat.RecordSeparator))
            {
                for (var skipLine = cachingStream.ReadLine(); !Stream.EndOfStream && !skipLine.Trim().Equals(SdfFormat.RecordSeparator); skipLine = cachingStream.ReadLine())
                {
                }
            }
        }

        protected override void CompoundsPlusDataLooper(CancellationToken isCanceled, System.Action throwIfCancelled, System.Action<SdRecord> record)
        {
            while (!Stream.EndOfStream)
            {
                // throwIfCancelled may throw first; the token check then ends the loop without an
                // exception, and the records already passed on are kept.
                throwIfCancelled();
                if (isCanceled.IsCancellationRequested)
                    break;

                var sdRecordCache = ReadNextCompound();
                // Records whose cached text is empty or whitespace are not passed on.
                if (!string.IsNullOrWhiteSpace(sdRecordCache.Cache))
                {
                    record(sdRecordCache);
                }
            }
        }
    }
}
