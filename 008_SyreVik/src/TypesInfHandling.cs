/*
 * Reads the acquisition type of each function from a raw folder's _types.inf file and tells
 * whether any of them is SONAR. Lines are streamed lazily from the file and parsed one at a time.
 * Lines that do not match the expected shape are skipped, not reported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public static class TypesInfHandling
    {
        public static IEnumerable<Tuple<int, AcquisitionType>> ParseTypesInf(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                // Only text after the first '#' is parsed, and it must split on ':' into exactly
                // two parts with an integer second part. For example, '# Function 3 : 5' yields
                // (3, 5).
                var commentIndex = line.IndexOf('#');
                if (commentIndex >= 0)
                {
                    var comment = line.Substring(commentIndex + 1);
                    var commentTerms = comment.Split(':');
                    int acquisitionTypeInt;
                    if (commentTerms.Length == 2 && int.TryParse(commentTerms[1].Trim(), NumberStyles.Integer,
                                                                 CultureInfo.InvariantCulture, out acquisitionTypeInt))
                    {
                        // A null separator array splits on whitespace, so the descriptor must be
                        // exactly two words: 'function' in any case, then an integer.
                        var descriptorTerms = commentTerms[0].Trim().Split((char[]) null,
                                                                           StringSplitOptions.
                                                                               RemoveEmptyEntries);
                        int functionNumber;
                        if (descriptorTerms.Length == 2 && descriptorTerms[0].Equals("function",
                                                                                     StringComparison.OrdinalIgnoreCase)
                            && int.
                                   TryParse(descriptorTerms[1], NumberStyles.Integer, CultureInfo.InvariantCulture,
                                            out functionNumber))
                        {
                            // Any integer is cast, whether or not it names a defined
                            // AcquisitionType member.
                            yield return
                                Tuple.Create(functionNumber, (AcquisitionType) acquisitionTypeInt);
                        }
                    }
                }
            }
        }

        public static IEnumerable<Tuple<int, AcquisitionType>> ReadAcquisitionTypes(this IDirectoryInfo rawFolder)
        {
            // A missing folder or file gives an empty sequence rather than an error.
            if (!rawFolder.Exists)
                return Enumerable.Empty<Tuple<int, AcquisitionType>>();
            var typesInf = rawFolder.GetFiles("_types.inf").FirstOrDefault();
            if (typesInf == null)
                return Enumerable.Empty<Tuple<int, AcquisitionType>>();
            // The file is opened now, but it is read only when the result is enumerated.
            return ParseTypesInf(ReadLines(typesInf.OpenText()));
        }

        private static IEnumerable<string> ReadLines(TextReader reader)
        {
            // The using closes the reader when enumeration finishes or the enumerator is disposed
            // early, as Any does once it finds a match.
            using (reader)
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    yield return line;
                }
            }
        }

        public static bool ContainsSonarData(this IDirectoryInfo rawFolder)
        {
            // Any stops at the first SONAR entry, so later lines are not read.
            return ReadAcquisitionTypes(rawFolder).Any(t => t.Item2 == AcquisitionType.Sonar);
        }
    }
}
