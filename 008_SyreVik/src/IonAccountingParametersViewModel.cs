using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Nonlinear.Atlanta.MVVM;
using Nonlinear.Rothbury.Core;
using ReactiveUI;

namespace SyreVik
{
    /// <summary>
    /// The search parameters of the Ion Accounting view: the databank, the digest reagent and its
    /// missed cleavages, the modifications (each fixed, variable or not used), the tolerances (blank
    /// lets IADBs choose them), the match minimums, the maximum protein mass and the false discovery
    /// rate. They are saved to, and loaded from, the analysis folder.
    /// </summary>
    public class IonAccountingParametersViewModel : ReactiveObject
    {
        private readonly IIonAccountingSearch model;
        private readonly IManageAllPostTranslationalModifications modifications;
        private readonly IIonAccountingParametersPersister persister;
        private FastaDatabase selectedDatabase;
        private DigestReagent selectedDigestReagent;
        private MassUnit maximumProteinMassUnit = MassUnit.KiloDalton;

        public IonAccountingParametersViewModel(
            IIonAccountingSearch model,
            IManageAllPostTranslationalModifications modifications,
            IStoreDatabanks databankStore,
            IDigestReagentLibrary reagentLibrary,
            IIonAccountingParametersPersister persister)
        {
            this.model = model;
            this.modifications = modifications;
            this.persister = persister;
            Databases = new ObservableCollection<FastaDatabase>(databankStore.Load());
            DigestReagents = new ObservableCollection<DigestReagent>(reagentLibrary.LoadDigestReagents());
            // Each edit of the library reloads the reagent list and keeps the chosen reagent when
            // it can.
            reagentLibrary.Changed += (sender, e) => ReloadDigestReagents(reagentLibrary);
            // The first databank and reagent are chosen at the start. When a list is empty the
            // choice is null and ParametersAreValid is false.
            selectedDatabase = Databases.FirstOrDefault();
            selectedDigestReagent = DigestReagents.FirstOrDefault();

            MaxMissedCleavages = new RangedIntegerViewModel("number of missed cleavages", 1, 0, 2);
            // -1 starts the tolerance at the value IADBs chooses itself, which ToleranceText shows
            // blank.
            PeptideMassTolerance = new PositiveDoubleViewModel("peptide tolerance (ppm)", -1);
            FragmentIonMassTolerance = new PositiveDoubleViewModel("fragment tolerance (ppm)", -1);
            MinimumFragmentsPerPeptide = new PositiveIntegerViewModel("minimum fragment ion matches per peptide", 1);
            MinimumFragmentsPerProtein = new PositiveIntegerViewModel("minimum fragment ion matches per protein", 3);
            MinimumPeptidesPerProtein = new PositiveIntegerViewModel("minimum peptide matches per protein", 1);
            MaximumProteinMass = new PositiveIntegerViewModel("maximum protein mass", 250);
            FalseDiscoveryRate = new RangedIntegerViewModel("false discovery rate (%)", 4, 1, 100);

            // Each WhenAnyValue gives its current value when subscribed, so CombineLatest emits at
            // once. The databank file is checked only when the selection changes, so a file
            // removed later is not noticed until the databank is chosen again.
            ParametersAreValid = new[]
                {
                    this.WhenAnyValue(me => me.SelectedDatabase).Select(database => database != null && model.ProteinDatabaseFile(database.Filename).Exists),
                    this.WhenAnyValue(me => me.SelectedDigestReagent).Select(reagent => reagent != null),
                    this.WhenAnyValue(me => me.MaxMissedCleavages.IsValid),
                    this.WhenAnyValue(me => me.PeptideMassTolerance.IsValid),
                    this.WhenAnyValue(me => me.FragmentIonMassTolerance.IsValid),
                    this.WhenAnyValue(me => me.MinimumFragmentsPerPeptide.IsValid),
                    this.WhenAnyValue(me => me.MinimumFragmentsPerProtein.IsValid),
                    this.WhenAnyValue(me => me.MinimumPeptidesPerProtein.IsValid),
                    this.WhenAnyValue(me => me.MaximumProteinMass.IsValid),
                    this.WhenAnyValue(me => me.FalseDiscoveryRate.IsValid)
                }
                .CombineLatest(values => values.All(valid => valid))
                .DistinctUntilChanged();
        }

        public ObservableCollection<FastaDatabase> Databases { get; }

        public FastaDatabase SelectedDatabase
        {
            get { return selectedDatabase; }
            set { this.RaiseAndSetIfChanged(ref selectedDatabase, value); }
        }

        public ObservableCollection<DigestReagent> DigestReagents { get; }

        public DigestReagent SelectedDigestReagent
        {
            get { return selectedDigestReagent; }
            set { this.RaiseAndSetIfChanged(ref selectedDigestReagent, value); }
        }

        /// <summary>
        /// Every known modification; those whose Requirement is Fixed or Variable are searched.
        /// </summary>
        public ExtendedObservableCollection<PostTranslationalModification> Modifications
        {
            get { return modifications.Modifications; }
        }

        public RangedIntegerViewModel MaxMissedCleavages { get; }
        public PositiveDoubleViewModel PeptideMassTolerance { get; }
        public PositiveDoubleViewModel FragmentIonMassTolerance { get; }
        public PositiveIntegerViewModel MinimumFragmentsPerPeptide { get; }
        public PositiveIntegerViewModel MinimumFragmentsPerProtein { get; }
        public PositiveIntegerViewModel MinimumPeptidesPerProtein { get; }
        public PositiveIntegerViewModel MaximumProteinMass { get; }
        public RangedIntegerViewModel FalseDiscoveryRate { get; }

        public IEnumerable<MassUnit> MassUnits
        {
            get { return new[] { MassUnit.Dalton, MassUnit.KiloDalton }; }
        }

        public MassUnit MaximumProteinMassUnit
        {
            get { return maximumProteinMassUnit; }
            set { this.RaiseAndSetIfChanged(ref maximumProteinMassUnit, value); }
        }

        /// <summary>
        /// Whether the runs of the experiment have drift times, as last told to LoadParameters.
        /// </summary>
        protected bool ExperimentHasDriftTime { get; private set; }

        /// <summary>
        /// True while a databank whose file is there and a digest reagent are chosen and every
        /// number is valid.
        /// </summary>
        public IObservable<bool> ParametersAreValid { get; }

        public IonAccountingParameters GetParameters()
        {
            return new IonAccountingParameters
            {
                Database = SelectedDatabase,
                DigestReagent = SelectedDigestReagent,
                MaxMissedCleavages = MaxMissedCleavages.Value,
                Modifications = Modifications.Where(modification => modification.Requirement != ModificationRequirement.None).ToList(),
                PeptideMassTolerance = PeptideMassTolerance.Value,
                FragmentIonMassTolerance = FragmentIonMassTolerance.Value,
                MinimumFragmentsPerPeptide = MinimumFragmentsPerPeptide.Value,
                MinimumFragmentsPerProtein = MinimumFragmentsPerProtein.Value,
                MinimumPeptidesPerProtein = MinimumPeptidesPerProtein.Value,
                MaximumProteinMass = MaximumProteinMass.Value,
                MaximumProteinMassUnit = MaximumProteinMassUnit,
                FalseDiscoveryRate = FalseDiscoveryRate.Value
            };
        }

        public void SaveParameters()
        {
            persister.Persist(GetParameters(), model.AnalysisFolder);
        }

        /// <summary>
        /// Shows the parameters last saved in the analysis folder, when there are any. A databank,
        /// reagent or modification no longer in the user's lists is added back to them.
        /// </summary>
        public void LoadParameters(IDirectoryInfo analysisFolder, bool experimentHasDriftTime)
        {
            // Stored before the early return, so the flag is kept even when nothing was saved.
            ExperimentHasDriftTime = experimentHasDriftTime;
            IonAccountingParameters parameters = persister.Load(analysisFolder);
            // With nothing saved, the current values stay as they are.
            if (parameters == null)
            {
                return;
            }

            // An equivalent databank in the list is reused. Otherwise the saved one is appended
            // and chosen. Reagents are handled the same way.
            SelectedDatabase = Databases.FirstOrDefault(database => database.IsEquivalentTo(parameters.Database)) ?? Added(Databases, parameters.Database);
            SelectedDigestReagent = DigestReagents.FirstOrDefault(reagent => reagent.IsEquivalentTo(parameters.DigestReagent)) ?? Added(DigestReagents, parameters.DigestReagent);
            // Values go back through Text in the current culture, as if typed, so each field's own
            // checks apply to them.
            MaxMissedCleavages.Text = parameters.MaxMissedCleavages.ToString(CultureInfo.CurrentCulture);
            PeptideMassTolerance.Text = ToleranceText(parameters.PeptideMassTolerance);
            FragmentIonMassTolerance.Text = ToleranceText(parameters.FragmentIonMassTolerance);
            MinimumFragmentsPerPeptide.Text = parameters.MinimumFragmentsPerPeptide.ToString(CultureInfo.CurrentCulture);
            MinimumFragmentsPerProtein.Text = parameters.MinimumFragmentsPerProtein.ToString(CultureInfo.CurrentCulture);
            MinimumPeptidesPerProtein.Text = parameters.MinimumPeptidesPerProtein.ToString(CultureInfo.CurrentCulture);
            MaximumProteinMass.Text = parameters.MaximumProteinMass.ToString(CultureInfo.CurrentCulture);
            MaximumProteinMassUnit = parameters.MaximumProteinMassUnit;
            FalseDiscoveryRate.Text = parameters.FalseDiscoveryRate.ToString(CultureInfo.CurrentCulture);

            var comparer = new ModificationComparer();
            // Everything is reset to None first, so a modification missing from the saved list
            // ends up not used.
            foreach (PostTranslationalModification modification in Modifications)
            {
                modification.Requirement = ModificationRequirement.None;
            }
            // Null entries are skipped. A modification not yet known is added with its saved
            // requirement.
            foreach (PostTranslationalModification loaded in parameters.Modifications.Where(modification => modification != null))
            {
                // Matched by ModificationComparer, not by reference.
                PostTranslationalModification known = Modifications.FirstOrDefault(modification => comparer.Equals(modification, loaded));
                if (known == null)
                {
                    Modifications.Add(loaded);
                }
                else
                {
                    known.Requirement = loaded.Requirement;
                }
            }
        }

        /// <summary>
        /// A tolerance IADBs is to choose itself is saved as -1 and shown blank.
        /// </summary>
        private static string ToleranceText(double tolerance)
        {
            // "R" keeps the double's exact value in the text. Zero or a negative value shows
            // blank: -1 gives "", 10 gives "10".
            return tolerance > 0 ? tolerance.ToString("R", CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// Returns the item so it can stand on the right of ??.
        /// </summary>
        private static T Added<T>(ICollection<T> collection, T item)
        {
            collection.Add(item);
            return item;
        }

        /// <summary>
        /// The reagent chosen stays chosen after an edit of the library when one of that name
        /// remains.
        /// </summary>
        private void ReloadDigestReagents(IDigestReagentLibrary reagentLibrary)
        {
            // Matched by name because the reloaded reagents are new objects. If the name is gone,
            // the first reagent is chosen, or null when the library is empty.
            string selectedName = SelectedDigestReagent?.Name;
            DigestReagents.Clear();
            foreach (DigestReagent reagent in reagentLibrary.LoadDigestReagents())
            {
                DigestReagents.Add(reagent);
            }
            SelectedDigestReagent = DigestReagents.FirstOrDefault(reagent => reagent.Name == selectedName) ?? DigestReagents.FirstOrDefault();
        }
    }
}
