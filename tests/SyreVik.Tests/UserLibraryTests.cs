/*
 * Round-trips user-defined modifications and digest reagents through an XML file in the temp
 * folder, checks the built-in reagent list returned when nothing is stored, and checks parsing and
 * formatting of cleaving-rule strings. Every Store access wraps the same path in a new TextFile,
 * so saved data is read back by a separate library instance.
 */
using System;
using System.IO;
using System.Linq;
using Extensions.SharedComponents;
using Nonlinear.Rothbury.Core;
using Xunit;

namespace SyreVik.Tests
{
    public class UserLibraryTests : IDisposable
    {
        /// <summary>
        /// The GUID name gives each test instance its own file, and nothing creates it until a save
        /// runs.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

        private TextFile Store => new TextFile(new DiskFileInfo(file));

        [Fact]
        public void UserModifications_AreSavedAndLoadedBack()
        {
            new UserDefinedPostTranslationalModifications(Store).Save(new[]
            {
                new PostTranslationalModificationViewModel("Dimethyl K", ModificationQuantitationReagent.Isotopic, 28.0313, ModificationSite.SideChain, "K"),
                new PostTranslationalModificationViewModel("Formyl N-TERM", ModificationQuantitationReagent.No, 27.9949, ModificationSite.NTerm, "ALL")
            });

            // Loading through a fresh instance means the values must come from the file, not from
            // the object that saved them.
            var loaded = new UserDefinedPostTranslationalModifications(Store).Load().ToList();

            Assert.Equal(new[] { "Dimethyl K", "Formyl N-TERM" }, loaded.Select(m => m.Name.Value));
            Assert.Equal(new[] { "Isotopic", "No" }, loaded.Select(m => m.QuantitationReagent.ToString()));
            Assert.Equal(new[] { 28.0313, 27.9949 }, loaded.Select(m => m.DeltaMass.Value));
            Assert.Equal(new[] { "SideChain", "NTerm" }, loaded.Select(m => m.Site.ToString()));
            Assert.Equal(new[] { "K", "ALL" }, loaded.Select(m => m.AppliesTo));
            Assert.All(loaded, m => Assert.True(m.IsValid));
        }

        [Fact]
        public void DigestReagents_AreSavedAndLoadedBack()
        {
            var library = new DigestReagentLibrary(Store);
            var changed = 0;
            // Counts Changed events; the assertion below expects exactly one for a single save of
            // two reagents.
            library.Changed += (sender, e) => changed++;

            library.SaveDigestReagents(new[] { new DigestReagent("Lys-N", "-/K", false), new DigestReagent("Trypsin", "/K-\\P/R-\\P", true) });
            var loaded = new DigestReagentLibrary(Store).LoadDigestReagents().ToList();

            Assert.Equal(1, changed);
            Assert.Equal(new[] { "Lys-N", "Trypsin" }, loaded.Select(r => r.Name));
            Assert.Equal(new[] { "-/K", "/K-\\P/R-\\P" }, loaded.Select(r => CleavingRules.ToString(r.CleavingRules)));
            Assert.Equal(new[] { false, true }, loaded.Select(r => r.IsReadOnly));
        }

        [Fact]
        public void DigestReagents_NothingStoredGivesTheBuiltInReagents()
        {
            // No save runs here, so the file does not exist and the library is expected to fall
            // back to 11 read-only reagents.
            var loaded = new DigestReagentLibrary(Store).LoadDigestReagents().ToList();

            Assert.Equal(11, loaded.Count);
            Assert.All(loaded, r => Assert.True(r.IsReadOnly));
            Assert.Equal("-/D\\S", CleavingRules.ToString(loaded.Single(r => r.Name == "Asp-N").CleavingRules));
        }

        [Fact]
        public void CleavingRules_ReadEachTerminusAndRejectUnparsedText()
        {
            // Surrounding spaces are tolerated: the string gives two rules, E at CTerm with two
            // NTerm exclusions and D at NTerm with one CTerm exclusion, and formats back without
            // the spaces.
            var rules = CleavingRules.FromString(" /E-\\E-\\P-/D\\S ").ToList();

            Assert.Equal(new[] { 'E', 'D' }, rules.Select(r => r.CleavesAt.AminoAcid));
            Assert.Equal(new[] { PeptideTerminus.CTerm, PeptideTerminus.NTerm }, rules.Select(r => r.CleavesAt.Terminus));
            Assert.Equal(new[] { PeptideTerminus.NTerm, PeptideTerminus.NTerm }, rules[0].Exclusions.Select(e => e.Terminus));
            Assert.Equal(PeptideTerminus.CTerm, rules[1].Exclusions.Single().Terminus);
            Assert.Equal("/E-\\E-\\P-/D\\S", CleavingRules.ToString(rules));
            // This string is expected to be rejected, while an empty string counts as valid.
            Assert.False(CleavingRules.IsValidString("/K-\\P/X"));
            Assert.True(CleavingRules.IsValidString(""));
        }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so cleanup also works for tests that
            // never save.
            File.Delete(file);
        }
    }
}
