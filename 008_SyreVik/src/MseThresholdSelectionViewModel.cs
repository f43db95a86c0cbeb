namespace SyreVik
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.Linq;
   using System.Reactive.Concurrency;
   using System.Reactive.Linq;
   using System.Windows;
   using System.Windows.Input;

   using MsmsImportExport;
   using Nonlinear.Atlanta.Extensions;
   using Nonlinear.Atlanta.MVVM;
   using Nonlinear.Rothbury.Core;
   using Extensions.SharedComponents;
   using ReactiveUI;
   using Microsoft.Win32;

   /// <summary>
   /// ViewModel for the threshold selection panel for MSE analysis.
   /// </summary>
   public class MseThresholdSelectionViewModel : ReactiveObject
   {
      #region Private members

      private const string badPathMessage = "The file with this path could not be found.";
      /// <summary>
      /// Lower bound for the intensity threshold input; the upper bound is int.MaxValue.
      /// </summary>
      private const int minimumIntensityThreshold = 500;
      private readonly IFileInfoFactory diskFileInfoFactory;

      private ApexThresholdMode apexThresholdMode;
      private bool lowEnergyThresholdEnabled;
      private bool elevatedEnergyThresholdEnabled;
      private bool intensityThresholdEnabled;
      private int defaultLowEnergyThreshold;
      private int defaultElevatedEnergyThreshold;
      private int defaultIntensityThreshold;
      private string fastaFile;
      private DigestReagent digestReagent;
      private FastaParsingRules selectedParsingRules;
      private string pathError;
      private bool userHasSetPath;
      private readonly ObservableAsPropertyHelper<bool> hasErrors;
      private string lowEnergyThresholdError;
      private string elevatedEnergyThresholdError;
      private string intensityThresholdError;
      private readonly ReactiveCommand<object, object> showHelpCommand = ReactiveCommand.Create<object, object>(parameter => parameter);

      #endregion Private members

      private IFeatureSwitches FeatureSwitches { get; }

      public bool PlgsRollbackEnabled => this.FeatureSwitches.PlgsRollbackEnabled;

      /// <summary>
      /// Initializes a new instance of the <see cref="MseThresholdSelectionViewModel"/> class.
      /// </summary>
      /// <param name="diskFileInfoFactory">
      /// The disk file info factory used to create IFileInfo objects.
      /// </param>
      /// <param name="dispatcherScheduler">
      /// The dispatcher scheduler.
      /// </param>
      public MseThresholdSelectionViewModel(IFileInfoFactory diskFileInfoFactory, IScheduler dispatcherScheduler, IFeatureSwitches featureSwitches)
      {
         this.FeatureSwitches = featureSwitches;
         this.diskFileInfoFactory = diskFileInfoFactory;
         ApexThresholdMode = ApexThresholdMode.Automatic;
         ParsingRules = FastaParsingRules.All;
         selectedParsingRules = FastaParsingRules.Uniprot;
         LowEnergyThreshold = new PositiveIntegerViewModel("low energy threshold", DefaultLowEnergyThreshold);
         ElevatedEnergyThreshold = new PositiveIntegerViewModel("elevated energy threshold", DefaultElevatedEnergyThreshold);
         IntensityThreshold = new RangedIntegerViewModel("intensity threshold", DefaultIntensityThreshold, minimumIntensityThreshold, int.MaxValue);

         // IsValid reads every value watched here, so any new input that affects validity must be
         // added to this list or the HasErrors binding will go stale.
         this.WhenAnyValue(
               me => me.LowEnergyThreshold.Error,
               me => me.ElevatedEnergyThreshold.Error,
               me => me.IntensityThreshold.Error,
               me => me.PathError,
               me => me.UserHasSetPath,
               me => me.ApexThresholdMode,
               me => me.FastaFile)
         .Subscribe(_ => this.RaisePropertyChanged("IsValid"));

         // HasErrors is the negation of IsValid and updates only because IsValid changes are
         // raised by hand above, since IsValid is a computed property with no backing field.
         hasErrors = this.WhenAnyValue(me => me.IsValid).Select(x => !x).ToProperty(this, me => me.HasErrors);

         this.WhenAnyValue(me => me.LowEnergyThreshold.Error, me => me.LowEnergyThresholdEnabled)
             .Subscribe(_ => UpdateLowEnergyError());

         this.WhenAnyValue(me => me.ElevatedEnergyThreshold.Error, me => me.ElevatedEnergyThresholdEnabled)
             .Subscribe(_ => UpdateElevatedEnergyError());

         this.WhenAnyValue(me => me.IntensityThreshold.Error, me => me.IntensityThresholdEnabled)
             .Subscribe(_ => UpdateIntensityThresholdError());

         // Edits to the path are debounced by 500 ms on the dispatcher so the file check runs once
         // the user pauses typing, not on every keystroke.
         this.ObservableForProperty(me => me.FastaFile)
            .Throttle(TimeSpan.FromMilliseconds(500), dispatcherScheduler)
            .DistinctUntilChanged()
            .SubscribeChecked(
            _ =>
               {
                  // The flag is set before the check so VerifyPath reports an error instead of
                  // skipping the path as untouched.
                  UserHasSetPath = true;
                  VerifyPath();
               });

         // Browsing is offered only in automatic mode, the only mode that reads the FASTA file,
         // and the command parameter must be the owning Window.
         BrowsePathCommand = new RelayCommand(w => BrowsePath((Window)w), _ => this.ApexThresholdMode == ApexThresholdMode.Automatic);
         showHelpCommand.SubscribeChecked(_ => ShowHelp());
      }

      private void UpdateLowEnergyError()
      {
         // A disabled threshold shows no error even if its text is invalid, so the view only flags
         // fields the user chose to set.
         LowEnergyThresholdError = LowEnergyThresholdEnabled ? LowEnergyThreshold.Error : null;
      }

      private void UpdateElevatedEnergyError()
      {
         ElevatedEnergyThresholdError = ElevatedEnergyThresholdEnabled ? ElevatedEnergyThreshold.Error : null;
      }

      private void UpdateIntensityThresholdError()
      {
         IntensityThresholdError = IntensityThresholdEnabled ? IntensityThreshold.Error : null;
      }

      /// <summary>
      /// Sets the default thresholds to be displayed depending on whether the raw data files contain drift time information or not
      /// </summary>
      /// <param name="foldersHaveDriftTime">
      /// Specifies whether the raw data files contain drift time information
      /// </param>
      public void SetDefaultThresholds(bool foldersHaveDriftTime)
      {
         // Data with drift time uses lower defaults, 150 and 30, against 250 and 150 without it;
         // the intensity default of 750 is the same for both and stays above the 500 minimum.
         DefaultLowEnergyThreshold = foldersHaveDriftTime ? 150 : 250;
         DefaultElevatedEnergyThreshold = foldersHaveDriftTime ? 30 : 150;
         DefaultIntensityThreshold = 750;

         // Writing the text resets any user entry, so this must run before saved values are
         // applied.
         LowEnergyThreshold.Text = DefaultLowEnergyThreshold.ToString(CultureInfo.CurrentCulture);
         ElevatedEnergyThreshold.Text = DefaultElevatedEnergyThreshold.ToString(CultureInfo.CurrentCulture);
         IntensityThreshold.Text = DefaultIntensityThreshold.ToString(CultureInfo.CurrentCulture);
      }

      private void BrowsePath(Window window)
      {
         var dialog = new OpenFileDialog { Filter = "FASTA database files|*.fas;*.fasta|All files|*.*", Title = "Find Database File" };
         bool? result = dialog.ShowDialog(window);
         if (result == true)
         {
            UserHasSetPath = true;
            FastaFile = dialog.FileName;
            VerifyPath();
         }
      }

      private bool VerifyPath()
      {
         // In manual mode the path is ignored, and before the user has touched it no error is
         // shown, so both cases clear the message and count as valid.
         if (this.ApexThresholdMode == ApexThresholdMode.Manual || !UserHasSetPath)
         {
            PathError = null;
            return true;
         }

         try
         {
            // An empty or blank path counts as not found; invalid, too long, unsupported or
            // inaccessible paths fall through to the same not-found message via the empty catches.
            if (!String.IsNullOrWhiteSpace(FastaFile) && diskFileInfoFactory.Create(FastaFile).Exists)
            {
               PathError = null;
               return true;
            }
         }
         catch (System.Security.SecurityException)
         {
         }
         catch (ArgumentException)
         {
         }
         catch (UnauthorizedAccessException)
         {
         }
         catch (System.IO.PathTooLongException)
         {
         }
         catch (NotSupportedException)
         {
         }
         PathError = badPathMessage;
         return false;
      }

      public ICommand BrowsePathCommand { get; }

      /// <summary>
      /// Gets or sets the way APEX thresholds should be determined. Automatically determined or manually set.
      /// </summary>
      public ApexThresholdMode ApexThresholdMode
      {
         get { return apexThresholdMode; }
         set
         {
            // The path is checked again on every mode change so a stale error is cleared on
            // switching to manual and raised again on switching back to automatic.
            this.RaiseAndSetIfChanged(ref apexThresholdMode, value);
            VerifyPath();
         }
      }

      /// <summary>
      /// Gets or sets a value indicating the path of the FASTA file used to estimate the thresholds.
      /// </summary>
      public string FastaFile
      {
         get { return fastaFile; }
         set { this.RaiseAndSetIfChanged(ref fastaFile, value); }
      }

      public DigestReagent DigestReagent
      {
         get { return digestReagent; }
         set { this.RaiseAndSetIfChanged(ref digestReagent, value); }
      }

      public FastaParsingRules SelectedParsingRules
      {
         get { return selectedParsingRules; }
         set { this.RaiseAndSetIfChanged(ref selectedParsingRules, value); }
      }

      public IEnumerable<FastaParsingRules> ParsingRules { get; }


      public string PathError
      {
         get { return pathError; }
         private set { this.RaiseAndSetIfChanged(ref pathError, value); }
      }

      /// <summary>
      /// Gets or sets a value indicating whether a low energy threshold need to be specified.
      /// </summary>
      /// <remarks>
      /// This variable is only used to be able to bind widgets from the view representing this low energy threshold.
      /// </remarks>
      public bool LowEnergyThresholdEnabled
      {
         get { return lowEnergyThresholdEnabled; }
         set { this.RaiseAndSetIfChanged(ref lowEnergyThresholdEnabled, value); }
      }

      /// <summary>
      /// Gets or sets a value indicating whether an elevated energy threshold need to be specified.
      /// </summary>
      /// <remarks>
      /// This variable is only used to be able to bind widgets from the view representing this elevated energy threshold.
      /// </remarks>
      public bool ElevatedEnergyThresholdEnabled
      {
         get { return elevatedEnergyThresholdEnabled; }
         set { this.RaiseAndSetIfChanged(ref elevatedEnergyThresholdEnabled, value); }
      }

      /// <summary>
      /// Gets or sets a value indicating whether a threshold on the peak intensity in chromatographic need to be specified.
      /// </summary>
      /// <remarks>
      /// This variable is only used to be able to bind widgets from the view representing this intensity threshold.
      /// </remarks>
      public bool IntensityThresholdEnabled
      {
         get { return intensityThresholdEnabled; }
         set { this.RaiseAndSetIfChanged(ref intensityThresholdEnabled, value); }
      }

      /// <summary>
      /// Gets or sets the default low energy threshold based on whether the raw data files contain drift time information or not.
      /// </summary>
      /// <remarks>
      /// This variable is only used to display the default threshold and to determine whether the low energy threshold was modified.
      /// </remarks>
      public int DefaultLowEnergyThreshold
      {
         get { return defaultLowEnergyThreshold; }
         private set { this.RaiseAndSetIfChanged(ref defaultLowEnergyThreshold, value); }
      }

      /// <summary>
      /// Gets or sets the default elevated energy threshold based on whether the raw data files contain drift time information or not.
      /// </summary>
      /// <remarks>
      /// This variable is only used to display the default threshold and to determine whether the elevated energy threshold was modified.
      /// </remarks>
      public int DefaultElevatedEnergyThreshold
      {
         get { return defaultElevatedEnergyThreshold; }
         private set { this.RaiseAndSetIfChanged(ref defaultElevatedEnergyThreshold, value); }
      }

      /// <summary>
      /// Gets or sets the default intensity threshold.
      /// </summary>
      /// <remarks>
      /// This variable is only used to display the default threshold and to determine whether the intensity threshold was modified.
      /// </remarks>
      public int DefaultIntensityThreshold
      {
         get { return defaultIntensityThreshold; }
         private set { this.RaiseAndSetIfChanged(ref defaultIntensityThreshold, value); }
      }

      /// <summary>
      /// Gets a value indicating whether the low energy threshold was modified by the user or not.
      /// </summary>
      public bool LowEnergyThresholdModified => LowEnergyThresholdEnabled && !LowEnergyThreshold.IsDefaulted;

      /// <summary>
      /// Gets a value indicating whether the elevated energy threshold was modified by the user or not.
      /// </summary>
      public bool ElevatedEnergyThresholdModified => ElevatedEnergyThresholdEnabled && !ElevatedEnergyThreshold.IsDefaulted;

      /// <summary>
      /// Gets a value indicating whether the intensity threshold was modified by the user or not.
      /// </summary>
      public bool IntensityThresholdModified => IntensityThresholdEnabled && !IntensityThreshold.IsDefaulted;

      /// <summary>
      /// Gets the indicator of whether the user has interacted with the path input or not. This is only used to prevent premature error display which would occur if he path
      /// was verified by the initial FastaFile throttler invocation, which occurs before the user has altered the path.
      /// </summary>
      private bool UserHasSetPath
      {
         get { return userHasSetPath; }
         set { this.RaiseAndSetIfChanged(ref userHasSetPath, value); }
      }

      /// <summary>
      /// Gets a value indicating whether the manual values for low energy threshold, elevated energy threshold and intensity threshold, or the FastaFile path are valid.
      /// </summary>
      public bool IsValid
      {
         get
         {
            if (this.ApexThresholdMode == ApexThresholdMode.Automatic)
            {
               // In automatic mode a path is required, so an untouched path is invalid even though
               // VerifyPath itself treats it as acceptable and shows no error.
               return UserHasSetPath && VerifyPath();
            }

            // In manual mode all three thresholds must parse, even those whose checkbox is off,
            // because their values are checked regardless of being enabled.
            return LowEnergyThreshold.IsValid && ElevatedEnergyThreshold.IsValid && IntensityThreshold.IsValid;
         }
      }

      public bool HasErrors => hasErrors.Value;

      public PositiveIntegerViewModel LowEnergyThreshold { get; }

      public PositiveIntegerViewModel ElevatedEnergyThreshold { get; }

      public RangedIntegerViewModel IntensityThreshold { get; }

      public string LowEnergyThresholdError
      {
         get { return lowEnergyThresholdError; }
         private set { this.RaiseAndSetIfChanged(ref lowEnergyThresholdError, value); }
      }

      public string ElevatedEnergyThresholdError
      {
         get { return elevatedEnergyThresholdError; }
         private set { this.RaiseAndSetIfChanged(ref elevatedEnergyThresholdError, value); }
      }

      public string IntensityThresholdError
      {
         get { return intensityThresholdError; }
         private set { this.RaiseAndSetIfChanged(ref intensityThresholdError, value); }
      }

      /// <summary>
      /// Gets the view title.
      /// </summary>
      public string Title => Properties.Resources.MseThresholdSelectionViewTitle;

      public ICommand ShowHelpCommand => showHelpCommand;

      /// <summary>
      /// Sets the view's initial values from the specified file parameters.
      /// </summary>
      /// <param name="parameters">
      /// The parameters.
      /// </param>
      /// <param name="foldersHaveDriftTime">
      /// Specifies whether the raw data files contain drift time information.
      /// </param>
      public void SetInitialValues(ApexParameters parameters, bool foldersHaveDriftTime)
      {
         // Defaults are set first so that stored thresholds below can overwrite the text; a
         // threshold absent from the parameters keeps the default and stays disabled.
         SetDefaultThresholds(foldersHaveDriftTime);
         if (parameters.ThresholdParameters.ThresholdMode.HasValue)
         {
            // Setting the mode runs VerifyPath, which does nothing until the user has set a path.
            ApexThresholdMode = parameters.ThresholdParameters.ThresholdMode.Value;
         }
         if (!String.IsNullOrWhiteSpace(parameters.ThresholdParameters.FastaFile))
         {
            // Setting the path here also fires the debounced watcher, which marks the path as
            // user-set and checks it.
            FastaFile = parameters.ThresholdParameters.FastaFile;
         }
         if(parameters.ThresholdParameters.FastaParsingRules != null)
         {
            SelectedParsingRules = parameters.ThresholdParameters.FastaParsingRules;
         }
         if(parameters.ThresholdParameters.DigestReagent != null)
         {
            DigestReagent = parameters.ThresholdParameters.DigestReagent;
         }
         if (parameters.ThresholdParameters.LowEnergyThreshold.HasValue)
         {
            LowEnergyThresholdEnabled = true;
            LowEnergyThreshold.Text = parameters.ThresholdParameters.LowEnergyThreshold.Value.ToString(CultureInfo.CurrentCulture);
         }
         if (parameters.ThresholdParameters.ElevatedEnergyThreshold.HasValue)
         {
            ElevatedEnergyThresholdEnabled = true;
            ElevatedEnergyThreshold.Text = parameters.ThresholdParameters.ElevatedEnergyThreshold.Value.ToString(CultureInfo.CurrentCulture);
         }
         if (parameters.ThresholdParameters.IntensityThreshold.HasValue)
         {
            IntensityThresholdEnabled = true;
            IntensityThreshold.Text = parameters.ThresholdParameters.IntensityThreshold.Value.ToString(CultureInfo.CurrentCulture);
         }
      }

      /// <summary>
      /// Gets the values specified by the view.
      /// </summary>
      /// <remarks>
      /// If the default threshold was not modified by the user, the default value is returned.
      /// </remarks>
      /// <returns>
      /// The threshold parameters.
      /// </returns>
      public ApexThresholdParameters GetValues()
      {
         // An unmodified or disabled threshold returns the default rather than the text box, so a
         // value the user left alone always follows the drift-time default.
         return new ApexThresholdParameters
         {
            LowEnergyThreshold = LowEnergyThresholdModified ? LowEnergyThreshold.Value : DefaultLowEnergyThreshold,
            ElevatedEnergyThreshold = ElevatedEnergyThresholdModified ? ElevatedEnergyThreshold.Value : DefaultElevatedEnergyThreshold,
            IntensityThreshold = IntensityThresholdModified ? IntensityThreshold.Value : DefaultIntensityThreshold,
            ThresholdMode = ApexThresholdMode,
            FastaFile = FastaFile,
            FastaParsingRules = SelectedParsingRules,
            DigestReagent = DigestReagent
         };
      }

      private static void ShowHelp()
      {
         WebLink.OpenFaq("MseThresholdAutomation");
      }
   }
}
