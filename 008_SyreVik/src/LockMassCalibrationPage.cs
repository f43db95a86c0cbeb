/*
 * Lets the user turn lock mass calibration on and enter the lock mass m/z as one wizard page,
 * reading from and writing to the shared import parameters. The checkbox enables the numeric
 * field. Each edit revalidates, which shows or clears the error icon, and then raises
 * ValuesChanged. Saved values are loaded only when the page is entered going Next, and choices are
 * stored only when the page is left going Next.
 */
using System;
using System.Windows.Forms;
using WcfRawDataReaderClient;

namespace SyreVik
{
    public partial class LockMassCalibrationPage: UserControl, IWizardPage
    {
        private readonly ImportWizardParameters _parameters;
        
        public LockMassCalibrationPage(ImportWizardParameters  parameters)
        {
            InitializeComponent();
            _parameters = parameters;
        }

        #region IWizardPage Members

        public UserControl PageControl
        {
            get { return this; }
        }
        public bool CanContinue
        {
            get
            {
                // With calibration off any m/z is accepted. With it on, the value must be above
                // zero, so the field's starting value of 0 blocks continuing.
                if (!_useLockMassCheckBox.Checked)
                    return true;
                return _lockMassValue.Value > 0;
            }
        }

        public event EventHandler ValuesChanged;
        private void RaiseValuesChanged(EventArgs e)
        {
            // Copying the delegate to a local keeps a subscriber who leaves between the null check
            // and the call from causing a null invocation.
            var eh = ValuesChanged;
            if (eh != null) eh(this, e);
        }
        public bool IsRelevant
        {
            get
            {
                // The page is skipped only when lock mass correction coverage is None.
                return
                    _parameters.AvailableProcessingOptions.CanFolderBeLockMassCorrected != Coverage.None;
            }
        }
        public bool Deactivate(WizardDirection direction)
        {
                if (direction == WizardDirection.Next)
                {
                    // Going Back stores nothing, and the m/z is stored only when calibration is
                    // checked.
                    _parameters.UseLockMassCalibration = _useLockMassCheckBox.Checked;
                    if (_useLockMassCheckBox.Checked)
                    {
                        _parameters.LockMassValue = _lockMassValue.Value;
                    }
                }
                return true;
         }

        public void Activate(WizardDirection direction)
        {
            if (direction != WizardDirection.Next)
            {
                return;
            }
            // Setting Checked fires CheckedChanged when it changes, which enables the field and
            // revalidates. A Value outside 0 to 9999 throws.
            _useLockMassCheckBox.Checked = _parameters.UseLockMassCalibration;
            _lockMassValue.Value = _parameters.LockMassValue;
        }

        public string Title
        {
            get { return Properties.Resources.LockMassPageTitle; }
        }

        public string Subtitle
        {
            // Any coverage short of All picks the "Some" subtitle.
            get { return _parameters.AvailableProcessingOptions.CanFolderBeLockMassCorrected != Coverage.All
                                     ? Properties.Resources.LockMassPageSubtitleSome
                                   : Properties.Resources.LockMassPageSubtitleAll; }
        }

        #endregion

        private void UseLockMass_CheckedChanged(object sender, EventArgs e)
        {
            _lockMassValue.Enabled = _useLockMassCheckBox.Checked;
            ValidateParameters();
            RaiseValuesChanged(EventArgs.Empty);
        }

        private void lockMassValue_ValueChanged(object sender, EventArgs e)
        {
            ValidateParameters();
            RaiseValuesChanged(EventArgs.Empty);
        }

        private void ValidateParameters()
        {
            if (!CanContinue)
            {
                errorProvider.SetError(_lockMassValue, "You must specify the lockmass m/z");
            }
            else
            {
                // A null message clears the error icon.
                errorProvider.SetError(_lockMassValue, null);
            }
        }
        

    }
}
