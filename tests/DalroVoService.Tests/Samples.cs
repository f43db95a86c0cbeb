/*
 * Locates the samples folder for the tests and counts the scans listed in a raw folder's function
 * text file.
 */
using System;
using System.IO;

namespace DalroVoService.Tests
{
    internal static class Samples
    {
        /// <summary>
        /// Climbs from the test binary's folder until a parent directory contains a samples folder.
        /// </summary>
        public static string Folder(string name)
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "samples")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "samples", name);
        }

        public static int ScanCount(string folder, int function)
        {
            var count = 0;
            // Function 1 reads _func001.txt. Lines starting with # or Type are skipped, and every
            // other line counts as one scan.
            foreach (var line in File.ReadAllLines(Path.Combine(folder, string.Format("_func{0:000}.txt", function))))
            {
                if (!line.StartsWith("#") && !line.StartsWith("Type"))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
