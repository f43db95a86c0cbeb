/*
 * Chooses a reader by file extension. A .mol file, in any case, gets a MolfileReader whose
 * DefaultId is the file name without its extension, and that branch ignores the formatter. Any
 * other file gets an SdFileReader using the given formatter. Both readers get a NullSdfRecorder,
 * so SDF text is not kept, and both read from CreateStream, which subclasses can override along
 * with FileLength.
 */
using System;
using System.IO;

namespace Nonlinear.Darlington.Parser
{
    /// <summary>
    /// Gets a reader.
    /// </summary>
    public class ReaderFactory
    {
        /// <summary>
        /// Create a reader for the file. 
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="formatter"></param>
        public MolAndSdFileReader CreateReader(string file, ISdfFormatter formatter)
        {
            if (Path.GetExtension(file).Equals(".mol", StringComparison.OrdinalIgnoreCase))
                return new MolfileReader(CreateStream(file), new NullSdfRecorder()) {DefaultId = Path.GetFileNameWithoutExtension(file)};
            return new SdFileReader(CreateStream(file), formatter, new NullSdfRecorder());
        }

        public virtual Stream CreateStream(string file)
        {
            return File.OpenRead(file);
        }

        public virtual long FileLength(string file)
        {
            return new FileInfo(file).Length;
        }
    }
}
