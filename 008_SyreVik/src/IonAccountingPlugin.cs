/*
 * Exposes one shared plugin object in two roles: a peptide search engine whose work is handed to
 * an IonAccountingSearch model and a lazily built view, and an exporter that writes MGF files.
 * ExportBody puts the selected precursors into a spatial index keyed on m/z and spectrum index. It
 * then reads each ready run's Peptide3D output in parallel, turns precursor charge clusters into
 * candidates, and keeps those that fall inside an indexed feature. The matches are written as MGF
 * blocks, either all of them or only the most abundant runs per feature. ExportBody relies on the
 * runs last assigned through Runs, and on export settings that are kept in step with a lazily
 * created parameters view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Extensions.SharedComponents;
using NetTopologySuite.Geometries;
using MascotMSeExportImport;
using MsmsImportExport;
using NetTopologySuite.Index.Strtree;
using Nonlinear.Atlanta;
using Nonlinear.Atlanta.Extensions;
using Nonlinear.Atlanta.Program;
using Nonlinear.Lcms.Search;
using Nonlinear.Rothbury.Core;
using TorneVex.BinaryFormat;

namespace SyreVik
{
    /// <summary>
    /// CreationPolicy.Shared gives one instance per MEF container for both exported contracts, so
    /// state set through the search-engine side, such as Runs, is seen by the exporter side.
    /// </summary>
    [Export(typeof (ILcmsSearchEngine13))]
    [Export(typeof (IPeptideSearchEngineExporter2))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IonAccountingPlugin :
        IPeptideSearchEngineExporter2,
        ILcmsSearchEngine13,
        ILcmsSearchEngineDescription
    {
        public string Title
        {
            get { return "Export Peptide3D spectra to MGF"; }
        }

        public string DefaultExtension
        {
            get { return ".mgf"; }
        }

        public string Filter
        {
            get { return "MGF files (*.mgf)|*.mgf"; }
        }

        public string ProgressText
        {
            get { return "Exporting Peptide3D spectra..."; }
        }

        public string ExperienceTrackingKey
        {
            get { return "Peptide3DMgfExport"; }
        }

        /// <summary>
        /// This is an iterator, so the view model values are read when the sequence is enumerated,
        /// not when the property is read; the first access creates the view model from saved
        /// settings.
        /// </summary>
        public IEnumerable<System.Xml.Linq.XAttribute> ExperienceTrackingAttributes
        {
            get
            {
                MgfExportParametersViewModel viewModel = exportParametersViewModel.Value;
                yield return new System.Xml.Linq.XAttribute("MaxRunsEnabled", viewModel.MaxRunsEnabled);
                yield return new System.Xml.Linq.XAttribute("MaxRunsValue", viewModel.MaxRuns.Value);
                yield return new System.Xml.Linq.XAttribute("MaxFragmentsEnabled", viewModel.MaxFragmentsEnabled);
                yield return new System.Xml.Linq.XAttribute("MaxFragmentsValue", viewModel.MaxFragments.Value);
            }
        }

        public bool AllowAppend
        {
            get { return true; }
        }

        public ExportedItemType ItemType
        {
            get { return ExportedItemType.MSeFeatureFragment; }
        }

        /// <summary>
        /// Saved settings are copied into the shared view model each time a dialog is opened, so
        /// edits left unsaved from an earlier dialog are overwritten; ExportBody later reads the
        /// same view model instance.
        /// </summary>
        public Window CreateParametersDialog()
        {
            var viewModel = exportParametersViewModel.Value;
            CopyExportParametersFromSettingsToViewModel(Properties.Settings.Default, viewModel);
            return new MgfExportParametersDialog {DataContext = viewModel};
        }

        public CultureInfo GetNewFileCulture()
        {
            return CultureInfo.InvariantCulture;
        }

        public CultureInfo GetCultureFrom(string file)
        {
            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Written once per new file; because AllowAppend is true, later exports may add only body
        /// entries to an existing file.
        /// </summary>
        public void ExportHeader(StreamWriter writer)
        {
            writer.WriteLine("SEARCH=MIS");
            writer.WriteLine("MASS=Monoisotopic");
        }

        public void ExportBody(IEnumerable<object> toExport, StreamWriter writer, dynamic progress)
        {
            MgfExportParametersViewModel viewModel = exportParametersViewModel.Value;
            // Stores the chosen limits now so the next dialog, which reloads from settings, starts
            // from them.
            CopyExportParametersFromViewModelToSettings(viewModel, Properties.Settings.Default);
            Properties.Settings.Default.Save();

            // Runs the model does not report as ready for searching are skipped entirely and get
            // no progress branch.
            IRun[] runs = this.runs.Where(run => model.ReadyForSearching(run)).ToArray();
            // One branch for indexing the precursors, one branch for each run and one branch for
            // writing the results.
            int steps = progress.Steps;
            // The incoming step count is moved onto branch 0. For example, with 3 ready runs there
            // are 5 branches: 0 for indexing, 1 to 3 for the runs, and 4 for writing.
            progress.Steps = 0;
            progress.Branch(runs.Length + 2);
            progress.Branches[0].Steps = steps;

            // Envelopes use m/z as X and spectrum index as Y, so a later query can find features
            // by both at once.
            var precursorTree = new STRtree<IPrecursorToIdentify>();
            // Every item in toExport is cast to IPrecursorToIdentify, so any other element type
            // throws an InvalidCastException here.
            foreach (IPrecursorToIdentify precursor in toExport)
            {
                // The m/z span runs from the first isotope's start to the last isotope's end,
                // which assumes the isotopes are ordered by m/z; an empty isotope list throws at
                // First.
                double startMz = precursor.Isotopes.First().StartMz;
                double endMz = precursor.Isotopes.Last().EndMz;
                Tuple<double, double> spectrumIndexRange = precursor.Isotopes.MinAndMax(i => i.StartSpectrumIndex, i => i.EndSpectrumIndex);
                precursorTree.Insert(new Envelope(startMz, endMz, spectrumIndexRange.Item1, spectrumIndexRange.Item2), precursor);
                progress.Branches[0].Step();
            }

            // Branches 1 to runs.Length are paired one-to-one with the runs by the Zip below.
            IEnumerable<object> progressBranches = Enumerable.Take<object>(Enumerable.Skip<object>(progress.Branches, 1), runs.Length);

            try
            {
                // This PLINQ query is deferred and only runs when the writing code below
                // enumerates it. AsOrdered keeps the per-run lists in the same order as the runs
                // array, and worker exceptions arrive wrapped in an AggregateException.
                var results = runs
                    .Zip(progressBranches, (run, progressBranch) => new {run, progressBranch})
                    .AsParallel()
                    .AsOrdered()
                    // result is a list of query results for a single run
                    .Select(runWithProgressBranch =>
                    {
                        // Creates an empty, typed List of the anonymous result shape so that
                        // entries with the same shape can be added later.
                        var runResults = Enumerable.Empty<object>()
                            .Select(_ => new
                            {
                                run = default(IRun),
                                progenesisPrecursor = default(IPrecursorToIdentify),
                                peptide3DPrecursor = default(Peptide3DPrecursor),
                                productSpectrum = default(List<Amrt>)
                            })
                            .ToList();
                        IRun run = runWithProgressBranch.run;
                        dynamic progressBranch = runWithProgressBranch.progressBranch;

                        // Opens the run's Peptide3D output inside the run's output folder under
                        // the analysis folder; the stream is disposed when this run is finished.
                        using (Stream stream = new MseDataProcessingFiles(MseDataProcessing.GetOutputFolder(model.AnalysisFolder, run.Name), run.Name).Peptide3DOutput.OpenRead())
                        {
                            // All three readers share one BinaryFileReader over the same stream,
                            // and the charge clusters are enumerated only after the other two have
                            // been created.
                            var binaryReader = new BinaryFileReader(stream);
                            Peptide3DAmrtReader amrtReader = Peptide3DAmrtReader.Initialise(binaryReader);
                            Dictionary<int, int[]> productSpectra = Peptide3DProductSpectrumReader.ReadAllIndexed(binaryReader);
                            int chargeClusterCount;
                            IEnumerable<ChargeCluster> chargeClusters = Peptide3DChargeClusterReader.ReadSequentially(binaryReader, out chargeClusterCount);
                            // If any part of the file could not be read, the run's branch is
                            // marked complete and the run adds no entries.
                            if (amrtReader == null || productSpectra == null || chargeClusters == null)
                            {
                                progressBranch.ForceCompletion();
                                return runResults;
                            }

                            // One progress step is taken per charge cluster, whether or not it
                            // matches anything.
                            progressBranch.Steps = chargeClusterCount;
                            foreach (ChargeCluster chargeCluster in chargeClusters)
                            {
                                int[] productIndices;
                                // Only precursor clusters that have an entry in the
                                // product-spectrum index with at least one product are considered.
                                if (chargeCluster.AmrtKey.IsPrecursor &&
                                    productSpectra.TryGetValue(chargeCluster.AmrtKey.AmrtID, out productIndices) &&
                                    productIndices.Length != 0)
                                {
                                    // Cluster retention time is in minutes; the run maps it to a
                                    // reference spectrum index so it can be compared with feature
                                    // ranges.
                                    TimeSpan retentionTime = TimeSpan.FromMinutes(chargeCluster.RetentionTime);
                                    var peptide3DPrecursor = new Peptide3DPrecursor(
                                        chargeCluster.AmrtKey.AmrtID,
                                        MassCharge.FromMHPlus(chargeCluster.MHPlus, (int) chargeCluster.Charge),
                                        run.ToReferenceSpectrumIndex(retentionTime),
                                        chargeCluster.Drift,
                                        retentionTime);

                                    // The search window is ±0.01 m/z and ±0.5 spectrum index. For
                                    // example, MZ 500.25 at index 1200 queries [500.24, 500.26] ×
                                    // [1199.5, 1200.5], and the tree returns every feature whose
                                    // envelope overlaps it.
                                    var envelope = new Envelope(
                                        peptide3DPrecursor.MZ - 0.01,
                                        peptide3DPrecursor.MZ + 0.01,
                                        peptide3DPrecursor.ReferenceSpectrumIndex - 0.5,
                                        peptide3DPrecursor.ReferenceSpectrumIndex + 0.5);
                                    // The product spectrum is built at most once per cluster, and
                                    // only when a feature matches; the same list instance is then
                                    // shared by every matching feature.
                                    List<Amrt> productSpectrum = null;
                                    foreach (IPrecursorToIdentify progenesisPrecursor in precursorTree.Query(envelope))
                                    {
                                        if (DriftTimeMatches(progenesisPrecursor, peptide3DPrecursor))
                                        {
                                            // Tree hits are only candidates. A feature counts only
                                            // if the drift bin matches and at least one of its
                                            // isotopes strictly contains the candidate.
                                            if (progenesisPrecursor.Isotopes.Any(isotope => Contains(isotope, peptide3DPrecursor)))
                                            {
                                                if (productSpectrum == null)
                                                {
                                                    productSpectrum = new List<Amrt>(productIndices.Length);
                                                    foreach (int index in productIndices)
                                                    {
                                                        productSpectrum.Add(amrtReader.Read(index, false).Value);
                                                    }

                                                    // Trimming keeps the most intense fragments. For
                                                    // example, with MaxFragments 2 and counts 10, 50,
                                                    // 30, the list is sorted to 50, 30, 10 and the 10 is
                                                    // removed.
                                                    if (viewModel.MaxFragmentsEnabled && productSpectrum.Count > viewModel.MaxFragments.Value)
                                                    {
                                                        productSpectrum.Sort((x, y) => Math.Sign(y.Counts - x.Counts));
                                                        productSpectrum.RemoveRange(viewModel.MaxFragments.Value, productSpectrum.Count - viewModel.MaxFragments.Value);
                                                    }
                                                }
                                                // One entry is added per cluster–feature pair, so a
                                                // cluster inside several features gives several MGF
                                                // blocks.
                                                runResults.Add(new {run, progenesisPrecursor, peptide3DPrecursor, productSpectrum});
                                            }
                                        }
                                    }
                                }
                                progressBranch.Step();
                            }
                        }

                        return runResults;
                    });

                // The writing branch is the last one, at index runs.Length + 1.
                dynamic finalBranch = progress.Branches[runs.Length + 1];

                // The run limit applies only when it is enabled and there are more ready runs than
                // the limit.
                if (viewModel.MaxRunsEnabled && runs.Length > viewModel.MaxRuns.Value)
                {
                    // ToArray forces the whole parallel query to run before any writing. Results
                    // from all runs are then flattened and grouped by feature.
                    var groupedResults = results
                        .SelectMany(result => result)
                        .GroupBy(result => result.progenesisPrecursor)
                        .ToArray();
                    finalBranch.Steps = groupedResults.Length;
                    foreach (var resultsForPrecursor in groupedResults)
                    {
                        IPrecursorToIdentify progenesisPrecursor = resultsForPrecursor.Key;
                        // For each feature, runs are ranked by the feature's normalized abundance
                        // in that run and only the top MaxRuns are kept. For example, with MaxRuns
                        // 2 and abundances A=5, B=9, C=1, all of B's entries are written, then all
                        // of A's.
                        foreach (var result in resultsForPrecursor
                            .GroupBy(result => result.run)
                            .OrderByDescending(resultsForRun => progenesisPrecursor.NormalizedAbundance(resultsForRun.Key))
                            .Take(viewModel.MaxRuns.Value)
                            .SelectMany(resultsForRun => resultsForRun))
                        {
                            WriteEntry(
                                writer, 
                                result.run, 
                                result.progenesisPrecursor, 
                                result.peptide3DPrecursor, 
                                result.productSpectrum);
                        }
                        finalBranch.Step();
                    }
                }
                else
                {
                    // Here each run's results are produced as the loop reaches them, in run order
                    // because of AsOrdered, and there is one progress step per run.
                    finalBranch.Steps = runs.Length;
                    // don't need to order by peak area, because we're exporting everything
                    foreach (var resultsForRun in results)
                    {
                        foreach(var resultForPrecursor in resultsForRun)
                            WriteEntry(
                                writer, 
                                resultForPrecursor.run,
                                resultForPrecursor.progenesisPrecursor,
                                resultForPrecursor.peptide3DPrecursor,
                                resultForPrecursor.productSpectrum);
                        
                        finalBranch.Step();
                    }
                }
            }
            catch (AggregateException aggregateException)
            {
                // A cancellation is unwrapped so the caller sees an OperationCanceledException.
                // Only the first inner exception is checked, and any other AggregateException is
                // rethrown unchanged.
                if (aggregateException.InnerException is OperationCanceledException)
                    throw aggregateException.InnerException;
                throw;
            }
        }

        /// <summary>
        /// A negative drift bin is treated as having no drift information and always matches;
        /// otherwise the bin must lie in the feature's inclusive drift range.
        /// </summary>
        bool DriftTimeMatches(IPrecursorToIdentify progenesisFeature, Peptide3DPrecursor peptide3DPrecursor)
        {
            return peptide3DPrecursor.DriftBin < 0 ||
                (
                    peptide3DPrecursor.DriftBin >= progenesisFeature.StartDriftBin && 
                    peptide3DPrecursor.DriftBin <= progenesisFeature.EndDriftBin
                );
        }

        /// <summary>
        /// All four bounds are strict, so a candidate lying exactly on an isotope edge fails here
        /// even though the envelope query may have returned it.
        /// </summary>
        static bool Contains(IPrecursorIsotope precursorIsotope, Peptide3DPrecursor peptide3DPrecursor)
        {
            return
                peptide3DPrecursor.MZ > precursorIsotope.StartMz &&
                peptide3DPrecursor.MZ < precursorIsotope.EndMz &&
                peptide3DPrecursor.ReferenceSpectrumIndex > precursorIsotope.StartSpectrumIndex &&
                peptide3DPrecursor.ReferenceSpectrumIndex < precursorIsotope.EndSpectrumIndex;
        }

        /// <summary>
        /// Writes one MGF block using invariant culture. The title's ".##" format turns 12.3456
        /// into "12.35" and 0.5 into ".5"; the charge format "#+;#-" writes 2 as "2+" and -3 as
        /// "3-". PEPMASS comes from the feature, and retention time comes from the candidate.
        /// </summary>
        static void WriteEntry(TextWriter writer, IRun run, IPrecursorToIdentify progenesisPrecursor, Peptide3DPrecursor peptide3DPrecursor, List<Amrt> fragmentSpectrum)
        {
            string title = string.Format(CultureInfo.InvariantCulture,
                "{0} (RT={1:.##}min feature={2} intensity={3:.#})", run.Name,
                peptide3DPrecursor.SampleRetentionTime.TotalMinutes, progenesisPrecursor.FeatureID,
                progenesisPrecursor.NormalizedAbundance(run));
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "BEGIN IONS"));
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "TITLE={0}", title));
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "PEPMASS={0}",
                progenesisPrecursor.MZ));
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "CHARGE={0:#+;#-}",
                progenesisPrecursor.Charge));
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "RTINSECONDS={0:.#}",
                peptide3DPrecursor.SampleRetentionTime.TotalSeconds));
            foreach (Amrt fragmentPeak in fragmentSpectrum)
            {
                // Each fragment line holds the MHPlus value to at most five decimals and its
                // counts to at most two.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:.#####} {1:0.##}",
                    fragmentPeak.MHPlus, fragmentPeak.Counts));
            }
            writer.WriteLine("END IONS");
        }

        /// <summary>
        /// Reads the numeric Value of each limit, while the reverse copy below writes its Text in
        /// the current culture.
        /// </summary>
        static void CopyExportParametersFromViewModelToSettings(MgfExportParametersViewModel viewModel, Properties.Settings settings)
        {
            settings.Peptide3DMgfExportMaxRunsEnabled = viewModel.MaxRunsEnabled;
            settings.Peptide3DMgfExportMaxRunsValue = viewModel.MaxRuns.Value;
            settings.Peptide3DMgfExportMaxFragmentsEnabled = viewModel.MaxFragmentsEnabled;
            settings.Peptide3DMgfExportMaxFragmentsValue = viewModel.MaxFragments.Value;
        }

        static void CopyExportParametersFromSettingsToViewModel(Properties.Settings settings, MgfExportParametersViewModel viewModel)
        {
            viewModel.MaxRunsEnabled = settings.Peptide3DMgfExportMaxRunsEnabled;
            viewModel.MaxRuns.Text = settings.Peptide3DMgfExportMaxRunsValue.ToString(CultureInfo.CurrentCulture);
            viewModel.MaxFragmentsEnabled = settings.Peptide3DMgfExportMaxFragmentsEnabled;
            viewModel.MaxFragments.Text = settings.Peptide3DMgfExportMaxFragmentsValue.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The view and its view model are built on first use by CreateView, so members that go
        /// through ViewModel also force the view to be created.
        /// </summary>
        readonly Lazy<IonAccountingView> view;
        private readonly IonAccountingSearch model;
        /// <summary>
        /// Set only through the Runs setter and read by ExportBody.
        /// </summary>
        private IEnumerable<IRun> runs;

        /// <summary>
        /// Created once per plugin instance and initialised from saved settings; the dialog, the
        /// tracking attributes and ExportBody all use this one instance.
        /// </summary>
        readonly Lazy<MgfExportParametersViewModel> exportParametersViewModel = new Lazy<MgfExportParametersViewModel>(() =>
        {
            var viewModel = new MgfExportParametersViewModel();
            CopyExportParametersFromSettingsToViewModel(Properties.Settings.Default, viewModel);
            return viewModel;
        });

        /// <summary>
        /// Passed to the model in PerformSearch and exposed to callers only through AsObservable.
        /// </summary>
        readonly ISubject<SearchProgressDescription> searchProgress = new Subject<SearchProgressDescription>();

        public IonAccountingPlugin()
        {
            this.model = new IonAccountingSearch();
            view = new Lazy<IonAccountingView>(CreateView);
        }

        /// <summary>
        /// The entry assembly can be null, in which case the version is an empty string; the result
        /// is computed once into the static field below.
        /// </summary>
        static string VersionString()
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                return string.Empty;
            }
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Builds the search view. Its user-defined PTM, databank and reagent data come from XML
        /// files in the local application data folder.
        /// </summary>
        IonAccountingView CreateView()
        {
            var folder = new DiskDirectoryInfo(new ApplicationDataFolder().LocalApplicationData);
            IFileInfo userDefinedPtmFile = folder.CreateChildFileInfo("UserDefinedPTMs.xml");
            IFileInfo databankFile = folder.CreateChildFileInfo("UserDefinedDatabanks.xml");
            IFileInfo reagentsFile = folder.CreateChildFileInfo("ReagentLibrary.xml");

            UserDefinedPostTranslationalModifications userDefinedPostTranslationalModifications = new UserDefinedPostTranslationalModifications(new TextFile(userDefinedPtmFile));
            DatabankStore databankStore = new DatabankStore(new TextFile(databankFile));
            PostTranslationalModificationsManager postTranslationalModificationsManager = 
                new PostTranslationalModificationsManager(new DefaultPostTranslationalModifications(), userDefinedPostTranslationalModifications);
            var newView = new IonAccountingView();
            var modificationsEditor = new ModificationsEditor(postTranslationalModificationsManager);
            var reagentLibrary = new DigestReagentLibrary(new TextFile(reagentsFile));
            var reagentEditor = new DigestReagentEditor();
            newView.ViewModel = new IonAccountingViewModel(
                model,
                postTranslationalModificationsManager,
                modificationsEditor,
                databankStore,
                reagentLibrary,
                reagentEditor,
                new SynchronizationContextScheduler(SynchronizationContext.Current),
                new EverlastingProgressViewFactory(),
                new IonAccountingParametersPersister(),
                dialog =>
                {
                    // Dialogs are owned by the window that contains the view, so they open modally
                    // over it.
                    dialog.Owner = Window.GetWindow(newView);
                    dialog.ShowDialog();
                },
                () => new WindowInteropHelper(Window.GetWindow(newView)).Handle,
                UsageDataRecorder);
            return newView;
        }

        IonAccountingViewModel ViewModel
        {
            get { return view.Value.ViewModel; }
        }

        IonAccountingSearch Model
        {
            get { return this.model; }
        }

        public string Name
        {
            get { return "Ion Accounting"; }
        }

        private static readonly string version = VersionString();
        public string Version
        {
            get { return IonAccountingPlugin.version; }
        }

        public string Identifier
        {
            get { return "{7130392D-48FF-4ECE-9BB3-367D7DA9A165}"; }
        }

        public UIElement SearchUi
        {
            get { return this.view.Value; }
        }

        public bool ShowSearchIdentificationsUi
        {
            get { return view.Value.ViewModel.ShowSearchIdentificationsUi; }
            set { view.Value.ViewModel.ShowSearchIdentificationsUi = value; }
        }

        public IEnumerable<IRun> Runs
        {
            get { return ViewModel.Runs; }
            // Stores the sequence both in the view model, which the getter returns, and in the
            // local field that ExportBody reads.
            set { runs = ViewModel.Runs = value; }
        }

        public IObservable<ISearchResults> SearchResultsImported
        {
            get { return Model.SearchResultsImported; }
        }

        public IObservable<ExceptionDescription> Exceptions
        {
            get { return Model.Exceptions; }
        }

        public IObservable<IPeptideSearchDescription> ClearIdentificationsRequests
        {
            get { return ViewModel.ClearIdentificationsViewModel.ClearIdentificationsRequests; }
        }

        public Func<bool> CanClearIdentifications
        {
            get { return ViewModel.ClearIdentificationsViewModel.CanClearIdentificationsFunc; }
            set { ViewModel.ClearIdentificationsViewModel.CanClearIdentificationsFunc = value; }
        }

        public IEnumerable<IPeptideSearchDescription> PeptideSearches
        {
            get { return ViewModel.ClearIdentificationsViewModel.PeptideSearches; }
            set { ViewModel.ClearIdentificationsViewModel.PeptideSearches = value; }
        }

        public IObservable<BackgroundProcessingRequest> BackgroundProcessingRequests
        {
            get { return Model.BackgroundProcessingRequests; }
        }

        public IObservable<Unit> CancelBackgroundProcessingRequests
        {
            get { return Model.CancelBackgroundProcessingRequests; }
        }

        public IRecordPluginUsageData UsageDataRecorder { get; set; }

        public object GetParameters()
        {
            return ViewModel.GetParameters();
        }

        public void SaveParameters()
        {
            ViewModel.SaveParameters();
        }

        public void LoadParameters(bool experimentHasDriftTime)
        {
            // Uses the model's current analysis folder, so AnalysisFolder should be set before
            // parameters are loaded.
            ViewModel.LoadParameters(model.AnalysisFolder, experimentHasDriftTime);
        }

        public IObservable<bool> ParametersAreValid
        {
            get { return ViewModel.ParametersAreValid; }
        }

        public IObservable<SearchProgressDescription> SearchProgress
        {
            get { return searchProgress.AsObservable(); }
        }

        public ISearchResults PerformSearch(IEnumerable<IRun> runs, object parameters, CancellationToken token)
        {
            // The parameters object is cast to IonAccountingParameters, so any other type throws;
            // progress goes to the shared subject.
            return model.RunSearch(runs, (IonAccountingParameters) parameters, searchProgress, token);
        }

        public IEnumerable<IPrecursorToIdentify> PrecursorsToIdentify { get; set; }

        public ISearchableSpectrumCollection SearchableSpectra { get; set; }

        public bool TalrelorSpecific { get { return true; } }

        public DirectoryInfo AnalysisFolder
        {
            // Each read builds a new DirectoryInfo from the model's folder path, and each write
            // wraps the value in a DiskDirectoryInfo for the model.
            get { return new DirectoryInfo(model.AnalysisFolder.FullName); }
            set { model.AnalysisFolder = new DiskDirectoryInfo(value); }
        }
    }
}
