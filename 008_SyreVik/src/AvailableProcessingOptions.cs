/*
 * Previews a set of raw data folders and reports, for each capability, whether none, some or all
 * of them have it. ExamineFolders opens one preview reader, stores each folder's preview
 * information in a shared dictionary and raises ExaminedFolder once per folder. The Coverage
 * properties then count matches over that dictionary through FindHowMany, so they reflect only
 * folders added since the last ExamineFolders call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WcfRawDataReaderClient;

namespace SyreVik
{
    public class ExaminedFolderEventArgs : EventArgs
    {
        public FileSystemInfo Folder { get; private set; }

        public TalrelorFolderPreviewInformation Information { get; set; }

        public ExaminedFolderEventArgs(FileSystemInfo rawFolder, TalrelorFolderPreviewInformation information)
        {
            Folder = rawFolder;
            Information = information;
        }
    }

    public class AvailableProcessingOptions
    {
        /// <summary>
        /// Replaces the stored previews rather than appending, so folders from an earlier call are
        /// dropped; the single reader is disposed once every folder is previewed.
        /// </summary>
        public void ExamineFolders(IEnumerable<FileSystemInfo> rawFolders)
        {
            using (var reader = TalrelorRawControl.StartPreviewReader())
            {
                folderPreviewInformation = new Dictionary<FileSystemInfo, TalrelorFolderPreviewInformation>();
                foreach (var folder in rawFolders)
                {
                    var previewInformation = new TalrelorFolderPreviewInformation(reader.PreviewFile(folder.FullName));
                    AddFolder(folder, previewInformation);
                    // Raised after the folder is added, so a handler reading the Coverage
                    // properties already sees this folder counted.
                    RaiseExaminedFolder(new ExaminedFolderEventArgs(folder, previewInformation));
                }
            }
        }

        public event EventHandler<ExaminedFolderEventArgs> ExaminedFolder;

        private void RaiseExaminedFolder(ExaminedFolderEventArgs eventArgs)
        {
            ExaminedFolder?.Invoke(this, eventArgs);
        }

        public void AddFolder(FileSystemInfo folder, TalrelorFolderPreviewInformation previewInformation)
        {
            // Dictionary.Add throws ArgumentException if the same folder key is added twice.
            folderPreviewInformation.Add(folder, previewInformation);
        }

        public Coverage FolderHasLockMassFunction => FindHowMany(f => f.HasLockMassFunction);

        public Coverage FoldersHaveHadLockMassCalibrationApplied => FindHowMany(f => f.LockMassCalibrationAlreadyApplied);

        public Coverage CanFolderBeLockMassCorrected => FindHowMany(f => f.HasLockMassFunction && !f.LockMassCalibrationAlreadyApplied);

        public Coverage DoFoldersRequireBackgroundProcessing => FindHowMany(f => f.RequiresBackgroundProcessing);

        /// <summary>
        /// True when at least one folder needs background processing, that is when coverage is Some
        /// or All.
        /// </summary>
        public bool IsMseData => DoFoldersRequireBackgroundProcessing != Coverage.None;

        public Coverage CanFoldersBeDeadTimeCorrected => FindHowMany(f => !f.DeadTimeParameters.IsAdc);

        public Coverage AreFoldersMissingLteff => FindHowMany(f => !f.DeadTimeParameters.IsAdc && !f.DeadTimeParameters.Lteff.IsSet);

        public Coverage AreFoldersMissingVeff => FindHowMany(f => !f.DeadTimeParameters.IsAdc && !f.DeadTimeParameters.Veff.IsSet);

        public Coverage AreFoldersMissingResolution => FindHowMany(f => !f.DeadTimeParameters.IsAdc && !f.DeadTimeParameters.Resolution.IsSet);

        private Coverage FindHowMany(Func<TalrelorFolderPreviewInformation, bool> test)
        {
            // Example: with 3 folders and 2 matching, howMany is 2, which is neither 0 nor 3, so
            // the result is Some. With no folders stored, howMany is 0 and the first test returns
            // None before All is considered.
            int howMany = folderPreviewInformation.Values.Count(test);
            Coverage coverage;
            if (howMany == 0)
            {
                coverage = Coverage.None;
            } else if (howMany == folderPreviewInformation.Count)
            {
                coverage = Coverage.All;
            }
            else
            {
                coverage = Coverage.Some;
            }

            return coverage;
        }

        private Dictionary<FileSystemInfo, TalrelorFolderPreviewInformation> folderPreviewInformation = new Dictionary<FileSystemInfo, TalrelorFolderPreviewInformation>();
    }
}
