/*
 * Rewrites a FASTA file line by line into a copy whose header lines use the gnl|db| defline form.
 * The per-line converter is chosen from the file's parsing rules at construction. Only the
 * Uniprot, UniRef and Ensembl rules are supported; any other rule makes the constructor throw
 * ArgumentException.
 */
using System;
using System.IO;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class FastaConverter
    {
        private readonly IFileInfo originalFile;
        private readonly FastaLineConverter lineConverter;

        public FastaConverter(IFileInfo originalFile, FastaParsingRules originalFileParsingRules)
        {
            this.originalFile = originalFile;
            this.lineConverter = CreateLineConverter(originalFileParsingRules);
        }

        public void SaveAsDefline(IFileInfo newFile)
        {
            // Reads the original to its end, copying non-header lines unchanged; the new file is
            // created or truncated and opened without sharing.
            using (var originalStream = originalFile.OpenText())
            {
                using (var newStream = new StreamWriter(newFile.Open(FileMode.Create, FileAccess.Write, FileShare.None)))
                {
                    string line;
                    while ((line = originalStream.ReadLine()) != null)
                    {
                        newStream.WriteLine(lineConverter.ConvertLineToDefline(line));
                    }
                }
            }
        }

        private static FastaLineConverter CreateLineConverter(FastaParsingRules originalFileParsingRules)
        {
            // Rules are compared by reference, which works because callers use the static
            // instances on FastaParsingRules; a separately constructed rule with the same
            // description will not match.
            if (originalFileParsingRules == FastaParsingRules.Uniprot)
            {
                return new UniprotLineConverter();
            }

            if (originalFileParsingRules == FastaParsingRules.UniRef)
            {
                return new UnirefLineConverter();
            }

            if (originalFileParsingRules == FastaParsingRules.Ensembl)
            {
                return new EnsemblLineConverter();
            }

            throw new ArgumentException();
        }
    }
}
