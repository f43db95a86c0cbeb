/*
 * Gives Ion Accounting a FASTA database it can parse. Create returns the original unchanged unless
 * it uses the Uniprot, UniRef or Ensembl rules. In those cases FastaConverter writes a defline
 * copy during construction, placed under local application data and named after the original with
 * "_def" appended. The wrapper reports its own "DEF" rules and passes the name and built-in flag
 * through from the original.
 */
using System;
using System.IO;
using Nonlinear.Atlanta.Program;
using Nonlinear.Rothbury.Core;

namespace SyreVik
{
    public class IonAccountingCompatibleDatabase : IFastaDatabase
    {
        /// <summary>
        /// This instance is outside FastaParsingRules.All, so Lookup("DEF") returns null.
        /// </summary>
        private static readonly FastaParsingRules parsingRules = new FastaParsingRules("DEF");

        private readonly IFastaDatabase incompatibleDatabase;

        public static IFastaDatabase Create(IFastaDatabase originalFastaDatabase, Func<string, IFileInfo> createFileInfo)
        {
            if (!IsIncompatibleWithIonAccounting(originalFastaDatabase))
            {
                return originalFastaDatabase;
            }

            // Construction rewrites the file, so each call converts again and overwrites any
            // earlier copy.
            var database = new IonAccountingCompatibleDatabase(originalFastaDatabase, createFileInfo);
            return database;
        }

        private static bool IsIncompatibleWithIonAccounting(IFastaDatabase fastaDatabase)
        {
            // Compares by reference against the static rule instances.
            return fastaDatabase.ParsingRules == FastaParsingRules.Uniprot ||
                   fastaDatabase.ParsingRules == FastaParsingRules.UniRef ||
                   fastaDatabase.ParsingRules == FastaParsingRules.Ensembl;
        }

        private IonAccountingCompatibleDatabase([JetBrains.Annotations.NotNullAttribute] IFastaDatabase incompatibleDatabase, Func<string, IFileInfo> createFileInfo)
        {
            this.incompatibleDatabase = incompatibleDatabase;

            // createFileInfo maps a path to the file object used both for reading the original and
            // for writing the copy.
            var converter = new FastaConverter(createFileInfo(incompatibleDatabase.Filename), incompatibleDatabase.ParsingRules);

            converter.SaveAsDefline(createFileInfo(Filename));
        }

        public string Name
        {
            get
            {
                return incompatibleDatabase.Name;
            }
        }

        public FastaParsingRules ParsingRules
        {
            get
            {
                return parsingRules;
            }
        }

        public bool IsBuiltin
        {
            get
            {
                return incompatibleDatabase.IsBuiltin;
            }
        }

        public string Filename
        {
            get
            {
                var applicationDataFolder = new ApplicationDataFolder();
                var directoryInfo = new DiskDirectoryInfo(applicationDataFolder.LocalApplicationData);
                var original = Path.GetFileName(incompatibleDatabase.Filename);
                // Computed on every read: an original named human.fasta maps to human.fasta_def in
                // the local application data folder.
                return directoryInfo.CreateChildFileInfo(original).FullName + "_def";
            }
        }
    }
}
