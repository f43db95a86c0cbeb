/*
 * Opens each file for reading with sharing limited to readers, and holds the streams so other
 * handles cannot write to the files until Close. A file that fails to open with a security,
 * argument, I/O or access exception is skipped without notice, so the lock covers only the files
 * that opened.
 */
namespace DalroVoService
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class FileLock
    {
        readonly List<System.IO.Stream> lockedFiles;

        public FileLock(IEnumerable<FileInfo> files)
        {
            lockedFiles = new List<Stream>();

            foreach (var f in files)
            {
                try
                {
                    this.lockedFiles.Add(f.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
                }
                catch (System.Security.SecurityException) { }
                catch (ArgumentException) { }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Each stream is removed from the list before it is disposed. A second call therefore does
        /// nothing, and if Dispose throws, the streams still listed can be closed by a later call.
        /// </summary>
        public void Close()
        {
            while (this.lockedFiles.Count > 0)
            {
                var stream = this.lockedFiles[0];
                this.lockedFiles.RemoveAt(0);
                stream.Dispose();
            }
        }
    }
}
