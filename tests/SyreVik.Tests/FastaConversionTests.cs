/*
 * Checks IonAccountingCompatibleDatabase.Create. A database using UniProt, UniRef or Ensembl rules
 * is copied to a new file ending in "_def", with its headers rewritten to the gnl|db| form and DEF
 * rules. A database already using NCBI general rules comes back as the same instance.
 */
using System;
using System.IO;
using Nonlinear.Rothbury.Core;
using Xunit;

namespace SyreVik.Tests
{
    public class FastaConversionTests
    {
        [Theory]
        [InlineData("UNIPROT", ">sp|P02769|ALBU_BOVIN Serum albumin", ">gnl|db|P02769 ALBU_BOVIN Serum albumin")]
        [InlineData("UNIREF", ">UniRef100_P02769 Serum albumin n=1 RepID=ALBU_BOVIN", ">gnl|db|P02769 ALBU_BOVIN Serum albumin n=1")]
        [InlineData("ENSEMBL", ">ENSBTAP00000000001 pep:known", ">gnl|db|ENSBTAP00000000001 ENSBTAP00000000001 pep:known")]
        public void Create_RewritesTheHeadersIntoTheFormIadbsReads(string rules, string header, string converted)
        {
            // Each case writes its own uniquely named FASTA file (a header and two sequence lines)
            // and deletes it in finally, even when an assertion fails.
            var original = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fasta");
            File.WriteAllLines(original, new[] { header, "MKWVTFISLL", "LLFSSAYSRG" });
            try
            {
                var database = IonAccountingCompatibleDatabase.Create(
                    new FastaDatabase("Bovine", FastaParsingRules.Lookup(rules), original, false), path => new DiskFileInfo(path));

                Assert.Equal("DEF", database.ParsingRules.Description);
                Assert.Equal("Bovine", database.Name);
                Assert.EndsWith(Path.GetFileName(original) + "_def", database.Filename);
                // Only the header line is rewritten; both sequence lines are copied unchanged and
                // in order.
                Assert.Equal(new[] { converted, "MKWVTFISLL", "LLFSSAYSRG" }, File.ReadAllLines(database.Filename));
                // The converted copy is a separate file from the original, so it is deleted on its
                // own.
                File.Delete(database.Filename);
            }
            finally
            {
                File.Delete(original);
            }
        }

        [Fact]
        public void Create_KeepsADatabaseIadbsAlreadyReads()
        {
            var database = new FastaDatabase("Yeast", FastaParsingRules.NcbiGeneral, "/data/missing.fasta", false);

            // The path points to no file, so this case runs with no FASTA on disk.
            Assert.Same(database, IonAccountingCompatibleDatabase.Create(database, path => new DiskFileInfo(path)));
        }
    }
}
