/*
 * Builds IonAccountingParametersViewModel over a databank store, modification lists and a reagent
 * library. All of these live as XML files in one temporary folder, which is also the search's
 * analysis folder. One test saves chosen parameters, then builds a second view model over the same
 * files and loads them back. The other follows ParametersAreValid as single fields change. Dispose
 * deletes the folder and every file the view models wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Extensions.SharedComponents;
using Nonlinear.Rothbury.Core;
using Xunit;

namespace SyreVik.Tests
{
    /// <summary>
    /// The search parameters of the Ion Accounting view model, over the user's libraries kept in a
    /// temporary folder that is also the analysis folder.
    /// </summary>
    public class IonAccountingViewModelTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Every call reads the same files, so a later view model sees the databanks and parameters
        /// an earlier one saved.
        /// </summary>
        private IonAccountingParametersViewModel ViewModel(params FastaDatabase[] databanks)
        {
            var store = new DatabankStore(new TextFile(new DiskFileInfo(Path.Combine(folder.FullName, "UserDefinedDatabanks.xml"))));
            // The store is written only when databanks are given, so ViewModel() with none keeps
            // what an earlier call saved.
            if (databanks.Length > 0)
            {
                store.Save(databanks);
            }
            var modifications = new PostTranslationalModificationsManager(new DefaultPostTranslationalModifications(),
                new UserDefinedPostTranslationalModifications(new TextFile(new DiskFileInfo(Path.Combine(folder.FullName, "UserDefinedPTMs.xml")))));
            return new IonAccountingParametersViewModel(
                new IonAccountingSearch { AnalysisFolder = new DiskDirectoryInfo(folder) },
                modifications,
                store,
                new DigestReagentLibrary(new TextFile(new DiskFileInfo(Path.Combine(folder.FullName, "ReagentLibrary.xml")))),
                new IonAccountingParametersPersister());
        }

        [Fact]
        public void SavedParameters_AreLoadedBackFromTheAnalysisFolder()
        {
            var yeast = new FastaDatabase("Yeast", FastaParsingRules.Uniprot, "/data/yeast.fasta", false);
            var saved = ViewModel(new FastaDatabase("Human", FastaParsingRules.StandardSpaced, "/data/human.fasta", false), yeast);
            // Databases[1] is the Yeast entry, following the order in which the databanks were
            // saved.
            saved.SelectedDatabase = saved.Databases[1];
            saved.SelectedDigestReagent = saved.DigestReagents.Single(r => r.Name == "Chymotrypsin");
            // Numbers are set as text, the way a user would type them.
            saved.MaxMissedCleavages.Text = "2";
            saved.PeptideMassTolerance.Text = "12.5";
            saved.MinimumFragmentsPerProtein.Text = "5";
            saved.MaximumProteinMass.Text = "300";
            saved.FalseDiscoveryRate.Text = "1";
            saved.Modifications.Single(m => m.Name == "Carbamidomethyl C").Requirement = ModificationRequirement.Fixed;
            saved.Modifications.Single(m => m.Name == "Oxidation M").Requirement = ModificationRequirement.Variable;

            // This writes IA_parameters.xml into the analysis folder, which is the same folder the
            // second view model loads from.
            saved.SaveParameters();
            // The loaded view model is given no databanks of its own, so it must find Yeast in the
            // store saved above.
            var loaded = ViewModel();
            loaded.LoadParameters(new DiskDirectoryInfo(folder), false);

            Assert.True(File.Exists(Path.Combine(folder.FullName, "IA_parameters.xml")));
            // The selection is an equivalent entry of the loaded Databases list, not the original
            // yeast instance.
            Assert.True(loaded.SelectedDatabase.IsEquivalentTo(yeast));
            Assert.Contains(loaded.SelectedDatabase, loaded.Databases);
            Assert.Equal("Chymotrypsin", loaded.SelectedDigestReagent.Name);
            var parameters = loaded.GetParameters();
            // The order is MaxMissedCleavages, MinimumFragmentsPerProtein,
            // MinimumFragmentsPerPeptide, MaximumProteinMass, FalseDiscoveryRate.
            // MinimumFragmentsPerPeptide was never set above and comes back as 1.
            Assert.Equal(new[] { 2, 5, 1, 300, 1 }, new[] { parameters.MaxMissedCleavages, parameters.MinimumFragmentsPerProtein,
                parameters.MinimumFragmentsPerPeptide, parameters.MaximumProteinMass, parameters.FalseDiscoveryRate });
            Assert.Equal(12.5, parameters.PeptideMassTolerance);
            Assert.Equal(-1, parameters.FragmentIonMassTolerance);
            Assert.Same(MassUnit.KiloDalton, parameters.MaximumProteinMassUnit);
            // Only the two modifications given a requirement are returned, each with that
            // requirement.
            Assert.Equal(new[] { "Carbamidomethyl C Fixed", "Oxidation M Variable" }, parameters.Modifications.Select(m => m.Name + " " + m.Requirement));
        }

        [Fact]
        public void Parameters_AreValidOnlyWithADatabankFileAndEveryNumberInRange()
        {
            // "Moved" points at a path with no file, so selecting it must make the parameters
            // invalid.
            var viewModel = ViewModel(new FastaDatabase("Sample", FastaParsingRules.StandardSpaced, ReaderExportTests.Sample("sample.fasta"), false),
                new FastaDatabase("Moved", FastaParsingRules.StandardSpaced, "/data/moved.fasta", false));
            var validity = new List<bool>();
            // Each value ParametersAreValid emits is added to validity. Disposing the subscription
            // stops collection before the assertions.
            using (viewModel.ParametersAreValid.Subscribe(validity.Add))
            {
                viewModel.FalseDiscoveryRate.Text = "101";
                viewModel.FalseDiscoveryRate.Text = "";
                viewModel.PeptideMassTolerance.Text = "0";
                viewModel.PeptideMassTolerance.Text = "10";
                viewModel.MaxMissedCleavages.Text = "one";
                viewModel.MaxMissedCleavages.Text = "0";
                viewModel.SelectedDatabase = viewModel.Databases[1];
                viewModel.SelectedDatabase = viewModel.Databases[0];
                viewModel.SelectedDatabase = null;
            }

            // Trace of the values: the first true is the state at subscription. Then FDR 101 gives
            // false, blank true, tolerance 0 false, 10 true, "one" false, 0 true, Moved false,
            // Sample true, and no databank false.
            Assert.Equal(new[] { true, false, true, false, true, false, true, false, true, false }, validity);
            // A blank FDR still yields parameters, with FalseDiscoveryRate 4.
            Assert.Equal(4, viewModel.GetParameters().FalseDiscoveryRate);
        }

        public void Dispose()
        {
            folder.Delete(true);
        }
    }
}
