/*
 * Lets the user opt into dead-time correction and enter Lteff, Veff and resolution only where the
 * runs lack them, on a wizard page that shares an ImportWizardParameters object with the rest of
 * the wizard. Moving forward onto the page, Activate loads the shared values into the controls. It
 * then shows the panels for missing values, enables them to match the checkbox, validates them and
 * notifies listeners. Moving forward off the page, Deactivate writes the values back. Validation
 * results stored in the ErrorProvider decide CanContinue.
 */
using System;
using System.Windows.Forms;

namespace SyreVik
{
	public partial class DeadTimeCorrectionPage : UserControl, WcfRawDataReaderClient.IWizardPage
	{
		private readonly ImportWizardParameters _parameters;

		public DeadTimeCorrectionPage(ImportWizardParameters parameters)
		{
			InitializeComponent();
			_parameters = parameters;
		}
		public UserControl PageControl { get { return this; }}
		public bool CanContinue
		{
			get
			{
				// With correction off, the entered values don't matter, so the page never blocks.
				if (!_applyCorrectionCheckBox.Checked)
				{
					return true;
				}
				// Reads only the errors last set by ValidateParameters; nothing is re-validated
				// here.
				if (String.IsNullOrEmpty(errorProvider.GetError(_effectiveTubeLengthValue)) &&
				    String.IsNullOrEmpty(errorProvider.GetError(_effectiveVoltageValue)) &&
				    String.IsNullOrEmpty(errorProvider.GetError(_resolutionValue)))
				{
					return true;
				}
				return false;
			}
		}
		public event EventHandler ValuesChanged;
		private void RaiseValuesChanged(EventArgs e)
		{
			// Copying to a local keeps a listener that unsubscribes between the null check and the
			// call from causing a null invocation.
			EventHandler handler = ValuesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		public bool IsRelevant
		{
			get
			{
				// Any coverage other than None keeps the page in the wizard.
				return _parameters.AvailableProcessingOptions.CanFoldersBeDeadTimeCorrected != Coverage.None;
			}
		}

		public bool Deactivate(WcfRawDataReaderClient.WizardDirection direction)
		{
			if (direction == WcfRawDataReaderClient.WizardDirection.Next)
			{
				// Values go back only when moving forward, so edits made before going Back are not
				// saved.
				_parameters.ApplyDeadTimeCorrection = _applyCorrectionCheckBox.Checked;
				_parameters.Lteff = _effectiveTubeLengthValue.Value;
				_parameters.Veff = _effectiveVoltageValue.Value;
				_parameters.Resolution = _resolutionValue.Value;
			}

			return true;
		}

		public void Activate(WcfRawDataReaderClient.WizardDirection direction)
		{
			if (direction == WcfRawDataReaderClient.WizardDirection.Next)
			{
				_applyCorrectionCheckBox.Checked = _parameters.ApplyDeadTimeCorrection;
				_effectiveTubeLengthValue.Value = _parameters.Lteff;
				_effectiveVoltageValue.Value = _parameters.Veff;
				_resolutionValue.Value = _parameters.Resolution;
				// ValidateParameters tests panel visibility, so the panels must be shown or hidden
				// first.
				ShowMissingParameters();
				EnableParameterEntry();
				ValidateParameters();
				RaiseValuesChanged(EventArgs.Empty);
			}
		}

		private void ValidateParameters()
		{
			// Clears all three errors so a later CanContinue check sees none while correction is
			// off.
			if (!_applyCorrectionCheckBox.Checked)
			{
				errorProvider.SetError(_effectiveTubeLengthValue, null);
				errorProvider.SetError(_effectiveVoltageValue, null);
				errorProvider.SetError(_resolutionValue, null);
				return;
			}
			// A hidden panel is never flagged: Lteff of 0 with its panel hidden sets no error.
			if (_effectiveTubeLengthPanel.Visible &&
				_effectiveTubeLengthValue.Value <= 0)
			{
				errorProvider.SetError(_effectiveTubeLengthValue, "Please enter a valid value for Lteff (effective length of the flight tube)");
			}
			else
			{
				errorProvider.SetError(_effectiveTubeLengthValue, null);
			}
			if (_effectiveVoltagePanel.Visible &&
				_effectiveVoltageValue.Value <= 0)
			{
				errorProvider.SetError(_effectiveVoltageValue, "Please enter a valid value for Veff (effective voltage)");
			}
			else
			{
				errorProvider.SetError(_effectiveVoltageValue, null);
			}
			if (_resolutionPanel.Visible && _resolutionValue.Value <= 0)
			{
				errorProvider.SetError(_resolutionValue, "Please enter a valid value for resolution");
			}
			else
			{
				errorProvider.SetError(_resolutionValue, null);
			}
		}

		private void ShowMissingParameters()
		{
			var options = _parameters.AvailableProcessingOptions;
			// Any coverage other than None, partial or full, shows the panel.
			_effectiveTubeLengthPanel.Visible = options.AreFoldersMissingLteff != Coverage.None;
			_effectiveVoltagePanel.Visible = options.AreFoldersMissingVeff != Coverage.None;
			_resolutionPanel.Visible = options.AreFoldersMissingResolution != Coverage.None;
			bool missingInformation = _effectiveTubeLengthPanel.Visible ||
				_effectiveVoltagePanel.Visible || _resolutionPanel.Visible;
			_missingInformationLabel.Visible = missingInformation;
			// One of the two explanatory labels is always visible, never both.
			_allInformationPresentLabel.Visible = !missingInformation;
		}

		private void EnableParameterEntry()
		{
			bool enable = _applyCorrectionCheckBox.Checked;
			_effectiveTubeLengthPanel.Enabled = enable;
			_effectiveVoltagePanel.Enabled = enable;
			_resolutionPanel.Enabled = enable;
		}
		public string Title
		{
			get { return Properties.Resources.DeadTimePageTitle; }
		}
		public string Subtitle
		{
			get { return Properties.Resources.DeadTimePageSubtitle; }
		}

		/// <summary>
		/// Toggling the checkbox repeats the enable, validate and notify steps of Activate, so
		/// CanContinue follows the new state.
		/// </summary>
		private void _applyCorrectionCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			EnableParameterEntry();
			ValidateParameters();
			RaiseValuesChanged(EventArgs.Empty);
		}
	}
}
