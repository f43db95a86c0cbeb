using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Extensions.SharedComponents;
using InterfaceBasedSearchPluginsCommon;
using Nonlinear.Atlanta.MVVM;
using Nonlinear.Lcms.Search;
using Nonlinear.RawDataReader.Interfaces;
using Nonlinear.Rothbury.Core;
using ReactiveUI;
using WinForms = System.Windows.Forms;
using IRecordPluginUsageData = Nonlinear.Lcms.Search.IRecordPluginUsageData;

namespace SyreVik
{
    /// <summary>
    /// The Ion Accounting search view: its parameters, the editors of the databanks, modifications
    /// and digest reagents, the import of results searched before, the clear-identifications menu,
    /// and the redo of the runs' background processing with changed Apex3D parameters. While
    /// results are imported it is the view model of the progress window.
    /// </summary>
    public class IonAccountingViewModel : IonAccountingParametersViewModel, IEverlastingProgressViewModel
    {
        private readonly IIonAccountingSearch model;
        private readonly IStoreDatabanks databankStore;
        private readonly IScheduler scheduler;
        private readonly IEverlastingProgressViewFactory progressViewFactory;
        private readonly Action<Window> showDialog;
        private readonly Func<IntPtr> ownerHandle;
        private readonly IRecordPluginUsageData usageDataRecorder;
        private IEnumerable<IRun> runs = Enumerable.Empty<IRun>();
        private bool showSearchIdentificationsUi = true;
        private FastaParsingRules newDatabaseParsingRules = FastaParsingRules.StandardSpaced;
        /// <summary>
        /// Gives CancelCommand a source before the first import. Each import replaces it.
        /// </summary>
        private CancellationTokenSource importCancellation = new CancellationTokenSource();

        public IonAccountingViewModel(
            IIonAccountingSearch model,
            IManageAllPostTranslationalModifications modifications,
            IModificationsEditor modificationsEditor,
            IStoreDatabanks databankStore,
            IDigestReagentLibrary reagentLibrary,
            IDigestReagentEditor reagentEditor,
            IScheduler scheduler,
            IEverlastingProgressViewFactory progressViewFactory,
            IIonAccountingParametersPersister persister,
            Action<Window> showDialog,
            Func<IntPtr> ownerHandle,
            IRecordPluginUsageData usageDataRecorder)
            : base(model, modifications, databankStore, reagentLibrary, persister)
        {
            this.model = model;
            this.databankStore = databankStore;
            this.scheduler = scheduler;
            this.progressViewFactory = progressViewFactory;
            this.showDialog = showDialog;
            this.ownerHandle = ownerHandle;
            this.usageDataRecorder = usageDataRecorder;
            ClearIdentificationsViewModel = new ClearIdentificationsViewModel(usageDataRecorder);

            AddDatabaseCommand = new RelayCommand(parameter => AddDatabase());
            EditModificationsCommand = new RelayCommand(parameter => showDialog(modificationsEditor.CreateDialog()));
            EditDigestReagentsCommand = new RelayCommand(parameter => reagentEditor.EditDigestReagents(reagentLibrary, showDialog));
            ImportResultsCommand = new RelayCommand(parameter => ImportResults());
            // Cancels only the source of the import now running, whose token ReadResults was
            // given.
            CancelCommand = new RelayCommand(parameter => importCancellation.Cancel());
            // Enabled only while the model allows a redo for the current Runs; this is checked
            // again whenever Runs changes.
            RedoBackgroundProcessingCommand = ReactiveCommand.Create(RedoBackgroundProcessing,
                this.WhenAnyValue(me => me.Runs).Select(model.ShouldAllowRedoBackgroundProcessing));
        }

        public ClearIdentificationsViewModel ClearIdentificationsViewModel { get; }

        public IEnumerable<IRun> Runs
        {
            get { return runs; }
            set { this.RaiseAndSetIfChanged(ref runs, value); }
        }

        /// <summary>
        /// False when the host wants only the clear-identifications menu of this view.
        /// </summary>
        public bool ShowSearchIdentificationsUi
        {
            get { return showSearchIdentificationsUi; }
            set { this.RaiseAndSetIfChanged(ref showSearchIdentificationsUi, value); }
        }

        public IEnumerable<FastaParsingRules> ParsingRules
        {
            get { return FastaParsingRules.All; }
        }

        /// <summary>
        /// The parsing rules given to the next databank added.
        /// </summary>
        public FastaParsingRules NewDatabaseParsingRules
        {
            get { return newDatabaseParsingRules; }
            set { this.RaiseAndSetIfChanged(ref newDatabaseParsingRules, value); }
        }

        public ICommand AddDatabaseCommand { get; }
        public ICommand EditModificationsCommand { get; }
        public ICommand EditDigestReagentsCommand { get; }
        public ICommand ImportResultsCommand { get; }
        public ICommand RedoBackgroundProcessingCommand { get; }

        public string Message
        {
            get { return "Importing Ion Accounting results..."; }
        }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// The databank is named after its file, made unique among the databanks, and kept with
        /// the user's databanks.
        /// </summary>
        private void AddDatabase()
        {
            using (var dialog = new WinForms.OpenFileDialog { Filter = "FASTA files (*.fasta;*.fa)|*.fasta;*.fa|All files (*.*)|*.*" })
            {
                // The dialog is owned by the host window through ShowWithOwner.
                if (ShowWithOwner(dialog.ShowDialog) != WinForms.DialogResult.OK)
                {
                    return;
                }

                // Named after the file without its extension and made unique against the names
                // already in the list.
                string name = new UniqueNameGenerator().UniqueName(Databases.Select(database => database.Name), Path.GetFileNameWithoutExtension(dialog.FileName));
                var added = new FastaDatabase(name, NewDatabaseParsingRules, dialog.FileName, false);
                Databases.Add(added);
                // Built-in databanks are never written to the store.
                databankStore.Save(Databases.Where(database => !database.IsBuiltin));
                // Chosen after it is added, so the validity check sees a databank that is in the
                // list.
                SelectedDatabase = added;
            }
        }

        /// <summary>
        /// Reads the results under a chosen folder on a worker thread while the progress window is
        /// shown, then hands them to the host, or reports why there are none.
        /// </summary>
        private void ImportResults()
        {
            string folder;
            using (var dialog = new WinForms.FolderBrowserDialog { Description = "Choose the folder of the Ion Accounting results (*_IA_workflow.xml) to import" })
            {
                if (ShowWithOwner(dialog.ShowDialog) != WinForms.DialogResult.OK)
                {
                    return;
                }
                folder = dialog.SelectedPath;
            }

            // A fresh source for each import, so a Cancel during an earlier import does not cancel
            // this one.
            importCancellation = new CancellationTokenSource();
            CancellationToken token = importCancellation.Token;
            // Created before the work starts so that both the result and the error handlers can
            // close it.
            Window progressView = progressViewFactory.Create(this);
            // ReadResults runs off the calling thread. ObserveOn brings the result or error back
            // onto scheduler.
            Observable.Start(() => model.ReadResults(new[] { folder }, token))
                .ObserveOn(scheduler)
                .Subscribe(results =>
                {
                    // The progress window closes on every outcome before anything is reported.
                    progressView.Close();
                    if (results.Proteins.Count == 0)
                    {
                        model.ReportError(string.Format("No Ion Accounting results were found in {0}.", folder));
                        return;
                    }
                    model.ReportHits(results);
                }, error =>
                {
                    progressView.Close();
                    // A cancelled import ends without an error message.
                    if (!(error is OperationCanceledException))
                    {
                        model.ReportError(error);
                    }
                });
            // Shown after the read has started; the handlers above close it when the read ends.
            showDialog(progressView);
        }

        /// <summary>
        /// The Apex3D parameters start from the defaults for the experiment; once accepted, every
        /// run is processed again with them and the lock-mass and dead-time corrections of the
        /// user's import settings.
        /// </summary>
        private void RedoBackgroundProcessing()
        {
            var changeParameters = new ChangeApex3DParametersViewModel
            {
                MseThresholdSelectionViewModel = new MseThresholdSelectionViewModel(new DiskFileInfoFactory(), scheduler, new FeatureSwitches()),
                MseElutionLimitsSelectionViewModel = new MseElutionLimitsSelectionViewModel()
            };
            // Starts from the defaults with the MSE workflow on and the experiment's drift-time
            // flag.
            changeParameters.SetInitialValues(new ApexParameters { PerformMseWorkflow = true }, ExperimentHasDriftTime);
            var view = new ChangeApex3DParametersView { DataContext = changeParameters };
            showDialog(view);
            // A closed dialog (null) is treated the same as a cancelled one (false).
            if (view.DialogResult != true)
            {
                return;
            }

            // At least one run is needed: the processing parameters come from the first run's
            // source and apply to every run.
            List<IRun> chosenRuns = Runs.ToList();
            var importParameters = new ImportWizardParameters(Polarity.Positive, usageDataRecorder)
            {
                SelectedFolders = chosenRuns.Select(run => run.Source).ToList(),
                ApexParameters = changeParameters.GetUpdatedApexParameters()
            };
            model.RedoBackgroundProcessing(chosenRuns, importParameters.GetProcessingParameters(chosenRuns[0].Source));
        }

        private WinForms.DialogResult ShowWithOwner(Func<WinForms.IWin32Window, WinForms.DialogResult> show)
        {
            // The NativeWindow wraps the host's handle so the WinForms dialog can be owned by it.
            // The handle is released in finally whether or not the dialog throws.
            var owner = new WinForms.NativeWindow();
            owner.AssignHandle(ownerHandle());
            try
            {
                return show(owner);
            }
            finally
            {
                owner.ReleaseHandle();
            }
        }
    }
}
