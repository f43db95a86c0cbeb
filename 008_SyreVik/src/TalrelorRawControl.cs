/*
 * Starts the out-of-process raw data reader in preview, single-bin or drift-time mode, and runs
 * the import wizard that turns chosen folders into samples to import. Each reader is launched from
 * the same service executable, found under ServiceFolder relative to this assembly, with a
 * command-line argument naming the mode. OpenFiles upgrades stored settings once per process and
 * shows the wizard. On OK it maps each selected folder through CreateImportedFile, which checks
 * the folder for calibration, drift and SONAR files to build a tag and flags. The file helpers
 * list raw data files by name pattern and open them as read streams in name order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using Nonlinear.Rothbury.Core;
using Nonlinear.RawDataReader.Interfaces;
using WcfLibrary;
using WcfRawDataReaderClient;

namespace SyreVik
{
    public static class TalrelorRawControl
    {
        public static string DriftTimeReaderCommandLineArgument { get { return "driftTimeReader";} }
        public static string ReaderCommandLineArgument { get { return "reader"; } }
        public static string PreviewCommandLineArgument { get { return "preview"; } }

        public static ApplicationSideSingleBinScanReader StartPreviewReader()
        {
            // Preview mode starts with no file name and no parameters.
            return new ApplicationSideSingleBinScanReader(string.Empty, null, ServiceExecutable(), PreviewCommandLineArgument);
        }

        public static ApplicationSideSingleBinScanReader StartSingleBinReader(string fileName, byte[] parameters)
        {
            return new ApplicationSideSingleBinScanReader(fileName, parameters, ServiceExecutable(), ReaderCommandLineArgument);
        }

        /// <summary>
        /// Uses the subclass that sets per-scan filter multipliers and checks that drift time
        /// survives post-processing.
        /// </summary>
        public static ApplicationSideMultiBinScanReader StartDrfitTimeReader(double centroidScanFilterStrengthMultiplier, double driftTimeScanFilterStrengthMulitplier, string fileName, byte[] parameters)
        {
            return new TalrelorApplicationSideDriftTimeScanReader(centroidScanFilterStrengthMultiplier, driftTimeScanFilterStrengthMulitplier, fileName, parameters, ServiceExecutable(), DriftTimeReaderCommandLineArgument);
        }

        public static IEnumerable<ISampleSelectedForImport> OpenFiles(IWin32Window parent, MznldFileTagGenerator tagGenerator, ImportingProduct importingProduct, Polarity requestedIonizationPolarity, IRecordPluginUsageData recorder)
        {
            Upgrade();
            var wizardParams = new ImportWizardParameters(requestedIonizationPolarity, recorder) { ImportingProduct = importingProduct };
            var wizard = new TalrelorImportWizard(wizardParams);
            if (DialogResult.OK == wizard.ShowDialog(parent))
            {
                // Select is lazy, so CreateImportedFile runs and inspects the folders each time
                // the result is enumerated, not when the dialog closes.
                return wizardParams.SelectedFolders.Select(folder => CreateImportedFile(folder, wizardParams, tagGenerator));
            }

            return Enumerable.Empty<ISampleSelectedForImport>();
        }

        public static FileInfo CrossSectionAreaCalibrationFile(FileSystemInfo folder)
        {
            return new FileInfo(Path.Combine(folder.FullName, "mob_cal.csv"));
        }

        public static ISampleSelectedForImport CreateImportedFile(FileSystemInfo folder, ImportWizardParameters wizardParameters,
                                                                  MznldFileTagGenerator tagGenerator)
        {
            var parameters = wizardParameters.GetProcessingParameters(folder);
            var lockMass = parameters.LockMassCorrection;
            var deadtime  = parameters.DeadTimeCorrection;
            // The calibration file only has to exist in the folder; it is not opened here.
            var hasCalFile = CrossSectionAreaCalibrationFile(folder).Exists;
            // Binned means the folder holds at least one drift file. SONAR is checked only for
            // binned data, so AreBinsQuadTime is false whenever IsDataBinned is false.
            var isDataBinned = DriftFiles(new DirectoryInfo(folder.FullName)).Any();
            var areBinsQuadTime = isDataBinned && ContainsSonarData(folder);
            var nameTag = tagGenerator.ImportProcessingTag(lockMass, deadtime,
                                                           wizardParameters.ImportingProduct,
                                                           wizardParameters.AvailableProcessingOptions.IsMseData,
                                                           hasCalFile,
                                                           isDataBinned,
                                                           parameters.TreatHdDdaAsTofDda,
                                                           areBinsQuadTime);
            // Name is the folder name without any extension, and FileName is the full folder path.
            return new RawSampleToImport
            {
                Name = Path.GetFileNameWithoutExtension(folder.FullName),
                FileName = folder.FullName,
                FileNameTag = nameTag,
                Parameters = parameters.Serialize(),
                IsMseData = wizardParameters.AvailableProcessingOptions.IsMseData,
                IsDataBinned = isDataBinned,
                AreBinsQuadTime = areBinsQuadTime
            };
        }

        private static FileSystemInfo ServiceExecutable()
        {
            // ServiceFolder is read at each call, so changing it affects every later reader start.
            return PathFixup.RelativeToExecutingAssembly(Assembly.GetExecutingAssembly(), ServiceFolder,
                                                  "DalroVoService.exe");
        }

        private static string serviceFolder = @".\";
        public static string ServiceFolder
        {
            get { return serviceFolder; }
            set
            {
                serviceFolder = value;
            }
        }

        public static IEnumerable<Stream> Streams(string name)
        {
            try
            {
                // Listing and sorting happen eagerly inside the try, so folder errors become
                // InvalidOperationException here. The streams open lazily as the result is
                // enumerated, outside these handlers, and each enumeration opens new streams that
                // the caller must dispose.
                var files = DataFiles(new DirectoryInfo(name)).ToList();
                // Ordinal, case-insensitive name order, so _FUNC001.DAT comes before _FUNC002.DAT.
                files.Sort((f1, f2) => string.Compare(f1.Name, f2.Name, StringComparison.OrdinalIgnoreCase));
                return files.Select(f => f.Open(FileMode.Open, FileAccess.Read, FileShare.Read));
            }
            catch (ArgumentException e)
            {
                throw new InvalidOperationException("Invalid folder name", e);
            }
            catch (NotSupportedException e)
            {
                throw new InvalidOperationException("Invalid folder name", e);
            }
            catch (SecurityException e)
            {
                throw new InvalidOperationException("Cannot access folder", e);
            }
            catch (PathTooLongException e)
            {
                throw new InvalidOperationException("Path is too long", e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new InvalidOperationException(Properties.Resources.FolderDoesNotExist, e);
            }
        }

        public static IEnumerable<FileInfo> DataFiles(DirectoryInfo folder)
        {
            return folder.GetFiles("_FUNC*.DAT");
        }

        private static IEnumerable<FileInfo> DriftFiles(DirectoryInfo folder)
        {
            // The patterns differ in case from DataFiles, but Windows file name matching ignores
            // case.
            return folder.GetFiles("_func*.cdt");
        }

        private static bool ContainsSonarData(FileSystemInfo rawFolder)
        {
            if (rawFolder.FullName == null)
                return false;
            return new DiskDirectoryInfo(rawFolder.FullName).ContainsSonarData();
        }

        private static void Upgrade()
        {
            // The flag makes the upgrade and save run once per process. A ConfigurationException
            // from Upgrade is swallowed, and Save still runs.
            if (!_hasUpgraded)
            {
                _hasUpgraded = true;
                try { Properties.Settings.Default.Upgrade(); }
                catch (ConfigurationException) { }
                Properties.Settings.Default.Save();
            }
        }

        private static bool _hasUpgraded;
    }
}
