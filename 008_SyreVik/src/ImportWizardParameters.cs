/*
 * Holds the settings an import wizard collects and turns them into per-folder
 * ProcessingParameters. Global options are read from application settings on construction and
 * written back by SaveSettings, with the lock mass kept in a slot chosen by the requested
 * polarity. Assigning SelectedFolders resets the per-folder parameters and examines the folders.
 * Each examination result is copied into that folder's parameters, may be recorded as usage data,
 * and is re-raised through ExaminedFolder. GetProcessingParameters then merges the global options
 * into the examined values, and values found in the data win over the global dead-time settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.Encryption;
using Nonlinear.RawDataReader.Interfaces;
using SyreVik.Properties;

namespace SyreVik
{
    public class ImportWizardParameters
    {
        /// <summary>
        /// Per-folder parameters keyed through FileNameComparer, so lookups here and in
        /// OnExaminedFolder match folders by that comparer rather than by object identity. The keys
        /// also back SelectedFolders.
        /// </summary>
        private readonly Dictionary<System.IO.FileSystemInfo, ProcessingParameters> folderParameters =
            new Dictionary<System.IO.FileSystemInfo, ProcessingParameters>
                (new FileNameComparer());
        private readonly Polarity requestedIonizationPolarity;
        /// <summary>
        /// May be null, in which case OnExaminedFolder skips usage recording.
        /// </summary>
        private readonly IRecordPluginUsageData recorder;

        public ImportWizardParameters(Polarity requestedIonizationPolarity, IRecordPluginUsageData recorder)
        {
            this.requestedIonizationPolarity = requestedIonizationPolarity;
            this.recorder = recorder;
            // Settings are loaded before ApexParameters is created. ApexParameters always starts
            // as a new default instance and is not read from settings.
            LoadSettings();
            ApexParameters = new ApexParameters();
        }

        private void LoadSettings()
        {
            UseLockMassCalibration = Settings.Default.UseLockmassCorrection;
            LoadLockMassValue();
            ApplyDeadTimeCorrection = Settings.Default.ApplyDeadTimeCorrection;
            Lteff = Settings.Default.Lteff;
            Veff = Settings.Default.Veff;
            Resolution = Settings.Default.Resolution;
        }

        /// <summary>
        /// Writes every global option back, including the lock mass into its polarity slot, then
        /// persists with Save. Without that final call the values would stay only in memory.
        /// </summary>
        public void SaveSettings()
        {
            Settings.Default.UseLockmassCorrection = UseLockMassCalibration;
            SaveLockMassValue();
            Settings.Default.ApplyDeadTimeCorrection = ApplyDeadTimeCorrection;
            Settings.Default.Lteff = Lteff;
            Settings.Default.Veff = Veff;
            Settings.Default.Resolution = Resolution;
            Settings.Default.Save();
        }

        /// <summary>
        /// Positive and negative polarity each keep their own remembered lock mass, and any other
        /// polarity uses the shared LockMassValue setting. SaveLockMassValue uses the same mapping,
        /// so a value saved under one polarity is loaded again under it.
        /// </summary>
        private void LoadLockMassValue()
        {
            switch (requestedIonizationPolarity)
            {
                case Polarity.Positive:
                    LockMassValue = Settings.Default.PositivePolarityLockMassValue;
                    return;
                case Polarity.Negative:
                    LockMassValue = Settings.Default.NegativePolarityLockMassValue;
                    return;
            }

            // Any other case
            LockMassValue = Settings.Default.LockMassValue;
        }

        private void SaveLockMassValue()
        {
            switch (requestedIonizationPolarity)
            {
                case Polarity.Positive:
                    Settings.Default.PositivePolarityLockMassValue = LockMassValue;
                    return;
                case Polarity.Negative:
                    Settings.Default.NegativePolarityLockMassValue = LockMassValue;
                    return;
            }

            // Any other case
            Settings.Default.LockMassValue = LockMassValue;
        }

        public ImportingProduct ImportingProduct { get; set; }
        public bool UseLockMassCalibration { get; set; }
        public decimal LockMassValue { get; set; }
        public bool ApplyDeadTimeCorrection { get; set; }
        public decimal Lteff { get; set; }
        public decimal Veff { get; set; }
        public decimal Resolution { get; set; }
        public ApexParameters ApexParameters { get; set; }
        public AvailableProcessingOptions AvailableProcessingOptions { get; private set; }

        public IEnumerable<System.IO.FileSystemInfo> SelectedFolders
        {
            get { return folderParameters.Keys; }
            set
            {
                // Assigning the same folders in the same order keeps the existing per-folder
                // parameters and skips re-examination. Any other list discards them all.
                if (value.SequenceEqual(SelectedFolders))
                {
                    return;
                }

                folderParameters.Clear();
                foreach (var folder in value)
                {
                    // Each folder starts with fresh default parameters. Add throws if two entries
                    // in the value are equal under FileNameComparer.
                    folderParameters.Add(folder,
                                         new ProcessingParameters(new DeadTimeCorrectionFolderParameters(),
                                                                  new LockMassCorrectionParameters(),
                                                                  new ApexParameters()));
                }

                // Fills the fresh parameters from the data, so GetProcessingParameters returns
                // whatever examination has filled in by the time it is called.
                ExamineFolders();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a folder that is not in SelectedFolders. The stored
        /// object is changed in place and returned, so repeated calls act on the same instance.
        /// </summary>
        public ProcessingParameters GetProcessingParameters(System.IO.FileSystemInfo folder)
        {
            var result = folderParameters[folder];
            var lockMassParameters = result.LockMassCorrection;
            // Lock-mass correction is done only when examination proposed it and the user turned
            // it on. For example, true from examination and false from the user gives false.
            lockMassParameters.DoCorrection = lockMassParameters.DoCorrection && UseLockMassCalibration;
            lockMassParameters.ExpectedMz = (double) LockMassValue;
            var deadTimeParameters = result.DeadTimeCorrection;
            // Set before DoDeadTimeCorrection is read, so the user's choice can take part in that
            // decision.
            deadTimeParameters.UserHasRequestedDeadTimeCorrection = ApplyDeadTimeCorrection;
            if (deadTimeParameters.DoDeadTimeCorrection)
            {
                // A value read from the data during examination is kept. The global setting,
                // converted from decimal to double, only fills a value the data left unset.
                if (!deadTimeParameters.Lteff.IsSet)
                {
                    deadTimeParameters.Lteff.Value = (double) Lteff;
                }

                if (!deadTimeParameters.Veff.IsSet)
                {
                    deadTimeParameters.Veff.Value = (double) Veff;
                }

                if (!deadTimeParameters.Resolution.IsSet)
                {
                    deadTimeParameters.Resolution.Value = (double) Resolution;
                }
            }

            // Every folder receives the wizard's ApexParameters and the product-derived HD DDA
            // flag as they are at the time of the call.
            result.ApexParameters = ApexParameters;
            result.TreatHdDdaAsTofDda = TreatHdDdaAsTofDda;
            return result;
        }

        /// <summary>
        /// A new AvailableProcessingOptions replaces the previous one each time. The handler is
        /// attached only while ExamineFolders runs, so only examinations reported during that call
        /// update folderParameters.
        /// </summary>
        private void ExamineFolders()
        {
            AvailableProcessingOptions = new AvailableProcessingOptions();
            AvailableProcessingOptions.ExaminedFolder += OnExaminedFolder;
            AvailableProcessingOptions.ExamineFolders(SelectedFolders);
            AvailableProcessingOptions.ExaminedFolder -= OnExaminedFolder;
        }

        private void OnExaminedFolder(object sender, ExaminedFolderEventArgs eventArgs)
        {
            ProcessingParameters folderProcesingParameters;
            // A folder that is not in the dictionary is neither updated nor recorded, but it is
            // still re-raised below.
            if (folderParameters.TryGetValue(eventArgs.Folder, out folderProcesingParameters))
            {
                // Correction is proposed only when the data has a lock mass function and
                // calibration was not already applied. GetProcessingParameters later combines this
                // with the user's choice.
                folderProcesingParameters.LockMassCorrection.DoCorrection = eventArgs.Information.HasLockMassFunction &&
                                                                         !eventArgs.Information.
                                                                              LockMassCalibrationAlreadyApplied;
                var examinedDeadTimeParameters = eventArgs.Information.DeadTimeParameters;
                folderProcesingParameters.DeadTimeCorrection.IsAdc = examinedDeadTimeParameters.IsAdc;
                // Only the values the examination set overwrite the folder's dead-time values.
                // Unset ones stay unset, so GetProcessingParameters can fill them from the global
                // settings.
                if (examinedDeadTimeParameters.Lteff.IsSet)
                {
                    folderProcesingParameters.DeadTimeCorrection.Lteff.Value = examinedDeadTimeParameters.Lteff.Value;
                }

                if (examinedDeadTimeParameters.Veff.IsSet)
                {
                    folderProcesingParameters.DeadTimeCorrection.Veff.Value = examinedDeadTimeParameters.Veff.Value;
                }

                if (examinedDeadTimeParameters.Resolution.IsSet)
                {
                    folderProcesingParameters.DeadTimeCorrection.Resolution.Value =
                        examinedDeadTimeParameters.Resolution.Value;
                }

                if (recorder != null)
                {
                    // The diagnostic info may be absent. Each attribute derived from it, and each
                    // null instrument string, is recorded as <unknown>, so the action always
                    // carries the same attribute set. The folder name goes through ToMd5Hash
                    // instead of being recorded as is.
                    var calibrationInfo = eventArgs.Information.PrecursorCalibrationDiagnosticInfo;
                    recorder.RecordAction(
                        new RecordPluginUserAction("FolderExamined",
                                                   attributes: new[]
                                                                   {
                                                                       new XAttribute("FolderName",
                                                                                      eventArgs.Folder.Name.ToMd5Hash()
                                                                           ),
                                                                       new XAttribute("IsDataRealTimeLockMassCorrected",
                                                                                      calibrationInfo == null
                                                                                          ? "<unknown>"
                                                                                          : (object) calibrationInfo.Value.
                                                                                                IsDataRealTimeLockMassCorrected),
                                                                       new XAttribute("IsDataHD",
                                                                                      calibrationInfo == null
                                                                                          ? "<unknown>"
                                                                                          : (object) calibrationInfo.Value.
                                                                                                IsDataHD),
                                                                       new XAttribute
                                                                           ("IsDataFastDDA",
                                                                            calibrationInfo == null
                                                                                ? "<unknown>"
                                                                                : (object) calibrationInfo.Value.IsDataFastDda),
                                                                       new XAttribute
                                                                           ("DoPrecursorsNeedCalibration",
                                                                            calibrationInfo == null ||
                                                                            calibrationInfo.Value.
                                                                                DoPrecursorsNeedCalibration == null
                                                                                ? "<unknown>"
                                                                                : (object) calibrationInfo.Value.
                                                                                      DoPrecursorsNeedCalibration.Value),
                                                                       new XAttribute("InstrumentString",
                                                                                      eventArgs.Information.
                                                                                                InstrumentString
                                                                                          ??
                                                                                          "<unknown>"),
                                                                       new XAttribute
                                                                           ("MassLynxSCN",
                                                                            eventArgs.Information.MassLynxScn ??
                                                                            "<unknown>"),
                                                                   }
                            )
                        );
                }
            }

            // Listeners see each examination after the folder's parameters have been updated.
            RaiseExaminedFolder(eventArgs);
        }

        public event EventHandler<ExaminedFolderEventArgs> ExaminedFolder;

        private void RaiseExaminedFolder(ExaminedFolderEventArgs eventArgs)
        {
            // Copied to a local so that the null check and the call use the same delegate.
            var handler = ExaminedFolder;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Reads the current ApexParameters object each time, so assigning a different
        /// ApexParameters changes the answer.
        /// </summary>
        public bool CustomApexParameters
        {
            get { return ApexParameters.IsCustomised; }
        }

        /// <summary>
        /// True only when importing a peak list. GetProcessingParameters copies this into each
        /// folder's parameters.
        /// </summary>
        public bool TreatHdDdaAsTofDda
        {
            get { return ImportingProduct == ImportingProduct.PeakList; }
        }
    }
}
