using System.Windows.Forms;

namespace SyreVik
{
    partial class LockMassCalibrationPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this._useLockMassCheckBox = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this._lockMassValue = new System.Windows.Forms.NumericUpDown();
            this.lockMassValueLabel = new System.Windows.Forms.Label();
            this.externalCalibrationLabel = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lockMassValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            //
            // panel1
            //
            this.panel1.Controls.Add(this._useLockMassCheckBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(462, 17);
            this.panel1.TabIndex = 1;
            //
            // _useLockMassCheckBox
            //
            this._useLockMassCheckBox.AutoSize = true;
            this._useLockMassCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this._useLockMassCheckBox.Location = new System.Drawing.Point(0, 0);
            this._useLockMassCheckBox.Name = "_useLockMassCheckBox";
            this._useLockMassCheckBox.Size = new System.Drawing.Size(163, 17);
            this._useLockMassCheckBox.TabIndex = 2;
            this._useLockMassCheckBox.Text = "Perform lock mass calibration";
            this._useLockMassCheckBox.UseVisualStyleBackColor = true;
            this._useLockMassCheckBox.CheckedChanged += new System.EventHandler(this.UseLockMass_CheckedChanged);
            //
            // panel2
            //
            this.panel2.Controls.Add(this._lockMassValue);
            this.panel2.Controls.Add(this.lockMassValueLabel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 17);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(462, 34);
            this.panel2.TabIndex = 2;
            //
            // _lockMassValue
            //
            this._lockMassValue.DecimalPlaces = 4;
            this._lockMassValue.Enabled = false;
            this._lockMassValue.Location = new System.Drawing.Point(105, 8);
            this._lockMassValue.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this._lockMassValue.Name = "_lockMassValue";
            this._lockMassValue.Size = new System.Drawing.Size(85, 20);
            this._lockMassValue.TabIndex = 2;
            this._lockMassValue.ValueChanged += new System.EventHandler(this.lockMassValue_ValueChanged);
            //
            // lockMassValueLabel
            //
            this.lockMassValueLabel.AutoSize = true;
            this.lockMassValueLabel.Location = new System.Drawing.Point(17, 10);
            this.lockMassValueLabel.Name = "lockMassValueLabel";
            this.lockMassValueLabel.Size = new System.Drawing.Size(82, 13);
            this.lockMassValueLabel.TabIndex = 0;
            this.lockMassValueLabel.Text = "Lock mass m/z:";
            //
            // externalCalibrationLabel
            //
            this.externalCalibrationLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.externalCalibrationLabel.Location = new System.Drawing.Point(0, 51);
            this.externalCalibrationLabel.Name = "externalCalibrationLabel";
            this.externalCalibrationLabel.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.externalCalibrationLabel.Size = new System.Drawing.Size(462, 36);
            this.externalCalibrationLabel.TabIndex = 3;
            this.externalCalibrationLabel.Text = "Note: If you have already calibrated your data externally, you should not perform" +
                " calibration here.";
            //
            // errorProvider
            //
            this.errorProvider.ContainerControl = this;
            //
            // LockMassCalibrationPage
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.externalCalibrationLabel);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "LockMassCalibrationPage";
            this.Size = new System.Drawing.Size(462, 274);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lockMassValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Panel panel1;
        private CheckBox _useLockMassCheckBox;
        private Panel panel2;
        private Label lockMassValueLabel;
        private NumericUpDown _lockMassValue;
        private Label externalCalibrationLabel;
        private ErrorProvider errorProvider;
    }
}
