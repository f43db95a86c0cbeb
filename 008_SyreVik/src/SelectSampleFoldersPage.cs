/*
 * Lets the user pick sample folders in a wizard page and treats a folder as a sample only when it
 * holds data files. Each selection change raises ValuesChanged so the wizard can recheck
 * CanContinue. Moving Next saves the folder location, then assigns the selection to the shared
 * parameters while the progress panel counts ExaminedFolder events raised during that assignment.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Globalization;
using WcfLibrary;
using WcfRawDataReaderClient;

namespace SyreVik {
	public partial class SelectSampleFoldersPage : UserControl, IWizardPage {

		public SelectSampleFoldersPage(ImportWizardParameters parameters)
		{
			InitializeComponent();
			_folderSelector.SetFolderExtension(Properties.Resources.TalrelorRawFolderExtension);
			_folderSelector.FolderPath = Properties.Settings.Default.TalrelorFolderLastLocation;
			_folderSelector.FolderSelectionChanged += FolderSelectorFolderSelectionChanged;
			_folderSelector.IsASampleFolder += FolderSelectorIsASampleFolder;
			_parameters = parameters;
		}

		private static void FolderSelectorIsASampleFolder(object sender, IsASampleFolderArgs e)
		{
			e.IsASampleFolder = TalrelorRawControl.DataFiles(e.Folder).Any();
		}

		void FolderSelectorFolderSelectionChanged(object sender, EventArgs e)
		{
			RaisePageValidated(EventArgs.Empty);
		}

		public UserControl PageControl {
			get { return this; }
		}

		public bool CanContinue {
			// Stays false while folders are being examined, even when some are selected.
			get { return _folderSelector.HasFoldersSelected && !_examiningRawFolders; }
		}

		public event EventHandler ValuesChanged;

		private void RaisePageValidated(EventArgs eventArgs)
		{
			if (ValuesChanged != null)
				ValuesChanged(this, eventArgs);
		}

		public bool IsRelevant {
			get { return true; }
		}

		private readonly ImportWizardParameters _parameters;
		
		public bool Deactivate(WizardDirection direction)
		{
			if (direction == WizardDirection.Next) {
				try {
					// The location is saved before examining, so it is kept even if examination
					// then fails.
					Properties.Settings.Default.TalrelorFolderLastLocation = _folderSelector.FolderPath;
					ExamineRawFolders();
				} catch (RemoteServerFailedToStartException) {
					MessageBox.Show(this, Properties.Resources.UnableToOpenTalrelorFolderReader, Properties.Resources.FailedToReadFolders, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
			return true;
		}

		private void ExamineRawFolders()
		{
			_examinationProgressBar.Value = 0;
			_examinationProgressBar.Maximum = _folderSelector.SelectedSamples.Count();
			UpdateProgressText();
			using (new ControlSwitcher(this, null, _examinationPanel)) {
				_parameters.ExaminedFolder += ExaminedRawFolder;
				_examiningRawFolders = true;
				try {
					_parameters.SelectedFolders = _folderSelector.SelectedSamples;
				} finally {
					_examiningRawFolders = false;
					_parameters.ExaminedFolder -= ExaminedRawFolder;
				}
			}
		}

		bool _examiningRawFolders;
		
		private void ExaminedRawFolder(object sender, ExaminedFolderEventArgs e)
		{
			_examinationProgressBar.PerformStep();
			_examinationProgressBar.Invalidate(true);
			UpdateProgressText();
			// Repaints the panel at once, since the examination runs while this page is still
			// handling Next.
			_examinationPanel.Update();
		}

		private void UpdateProgressText()
		{
			// Integer percentage: 1 of 3 folders done gives 1*100/3 = 33.
			_examinationLabel.Text =
				string.Format(CultureInfo.CurrentCulture, "Examining folders: {0}% complete...", _examinationProgressBar.Value*100/_examinationProgressBar.Maximum);
		}

		public void Activate(WizardDirection direction)
		{
		}

		public string Title {
			get { return Properties.Resources.SelectFoldersPageTitle; }
		}

		public string Subtitle {
			get { return Properties.Resources.SelectFoldersPageSubtitle; }
		}

	}
}
