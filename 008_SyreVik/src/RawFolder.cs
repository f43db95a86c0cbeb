/*
 * Wraps a raw data folder on disk. It finds drift-time files for each function, opens the header
 * and extern files, and answers lock-mass questions from the function description file. The
 * constructor reads that whole file into memory and hashes the folder name, so a folder must
 * contain the file to be wrapped. A missing header or extern file gives an empty stream rather
 * than an error.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Nonlinear.Rothbury.Core;
using Nonlinear.Encryption;

namespace SyreVik
{
    public class RawFolder : IRawFolder
    {
        private readonly DirectoryInfo directory;
        private readonly FunctionDescriptionReader functionDescriptionReader;
        private readonly string hash;

        public RawFolder(string rawFolderPath)
            : this(new DirectoryInfo(rawFolderPath)) { }

        public RawFolder(DirectoryInfo directory)
        {
            this.directory = directory;
            functionDescriptionReader = new FunctionDescriptionReader(ReadFunctionDescriptionFile());
            // Only the folder's own name is hashed, not its path, so two folders with the same
            // name share a hash.
            hash = StringExtensions.ToMd5Hash(directory.Name);
        }

        public bool ContainsDriftTimeFiles()
        {
            var searchPattern = DriftTimeFileName("*");
            // The "*" specifier gives the pattern "_func*.cdt", matching a drift-time file for any
            // function.
            return this.directory.GetFiles(searchPattern).Length != 0;
        }

        public IFileInfo GetDriftTimeFile(int functionNumber)
        {
            var pattern = DriftTimeFileName(functionNumber);
            var files = this.directory.GetFiles(pattern);
            // Returns a file only when exactly one file matches; with no match it gives null.
            return files.Length == 1 ? new DiskFileInfo(files[0]) : null;
        }

        public bool FunctionHasDriftTimeData(int functionNumber)
        {
            var driftTimeFile = GetDriftTimeFile(functionNumber);
            // A null result from GetDriftTimeFile counts as no data, and so does a file that does
            // not exist.
            return driftTimeFile != null && driftTimeFile.Exists;
        }

        public bool IsLockMassFunciton(int functionNumber)
        {
            return functionDescriptionReader.IsLockMassFunction(functionNumber);
        }

        private byte[] ReadFunctionDescriptionFile()
        {
            // Reads the whole file in one call; a file of 2 GB or more would not fit the int cast.
            using (var stream = this.directory.GetFiles("_FUNCTNS.INF").SingleOrDefault().OpenRead())
            using (var reader = new BinaryReader(stream))
                return reader.ReadBytes((int)stream.Length);
        }

        public Stream OpenHeaderFile()
        {
            return OpenFile("_HEADER.TXT");
        }

        public Stream OpenExternDotInf()
        {
            return OpenFile("_extern.inf");
        }

        public bool HasExternInf
        {
            get { return this.directory.GetFiles("_extern.inf").Length != 0; }
        }

        public string FullName
        {
            get { return this.directory.FullName; }
        }

        public string Hash
        {
            get { return hash; }
        }

        private Stream OpenFile(string fileName)
        {
            var file = this.directory.GetFiles(fileName).SingleOrDefault();
            // The empty MemoryStream lets callers read a missing file as if it had no content.
            return file != null ? file.OpenRead() : new MemoryStream();
        }

        private static string DriftTimeFileName(string functionSpecifier)
        {
            return string.Format(CultureInfo.InvariantCulture, "_func{0}.cdt", functionSpecifier);
        }

        private static string DriftTimeFileName(int functionNumber)
        {
            // Pads to three digits: function 3 gives "_func003.cdt", while 1234 keeps all four
            // digits as "_func1234.cdt".
            return DriftTimeFileName(string.Format(CultureInfo.InvariantCulture, "{0:000}", functionNumber));
        }
    }
}
