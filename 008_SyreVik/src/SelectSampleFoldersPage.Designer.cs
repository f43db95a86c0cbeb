namespace SyreVik {

	partial class SelectSampleFoldersPage {

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._examinationPanel = new System.Windows.Forms.Panel();
			this._examinationLabel = new System.Windows.Forms.Label();
			this._examinationProgressBar = new System.Windows.Forms.ProgressBar();
			this._folderSelector = new WcfRawDataReaderClient.DataFolderSelector();
			this._examinationPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _examinationPanel
			// 
			this._examinationPanel.Controls.Add(this._examinationLabel);
			this._examinationPanel.Controls.Add(this._examinationProgressBar);
			this._examinationPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._examinationPanel.Location = new System.Drawing.Point(0, 228);
			this._examinationPanel.Name = "_examinationPanel";
			this._examinationPanel.Size = new System.Drawing.Size(462, 46);
			this._examinationPanel.TabIndex = 1;
			this._examinationPanel.Visible = false;
			// 
			// _examinationLabel
			// 
			this._examinationLabel.AutoSize = true;
			this._examinationLabel.Location = new System.Drawing.Point(3, 7);
			this._examinationLabel.Name = "_examinationLabel";
			this._examinationLabel.Size = new System.Drawing.Size(98, 13);
			this._examinationLabel.TabIndex = 1;
			this._examinationLabel.Text = "Examining folders...";
			// 
			// _examinationProgressBar
			// 
			this._examinationProgressBar.Location = new System.Drawing.Point(3, 23);
			this._examinationProgressBar.Name = "_examinationProgressBar";
			this._examinationProgressBar.Size = new System.Drawing.Size(228, 17);
			this._examinationProgressBar.Step = 1;
			this._examinationProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this._examinationProgressBar.TabIndex = 0;
			// 
			// _folderSelector
			// 
			this._folderSelector.Dock = System.Windows.Forms.DockStyle.Fill;
			this._folderSelector.Location = new System.Drawing.Point(0, 0);
			this._folderSelector.Name = "_folderSelector";
			this._folderSelector.Size = new System.Drawing.Size(462, 228);
			this._folderSelector.TabIndex = 0;
			// 
			// SelectSampleFoldersPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._folderSelector);
			this.Controls.Add(this._examinationPanel);
			this.Name = "SelectSampleFoldersPage";
			this.Size = new System.Drawing.Size(462, 274);
			this._examinationPanel.ResumeLayout(false);
			this._examinationPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel _examinationPanel;
		private System.Windows.Forms.Label _examinationLabel;
		private System.Windows.Forms.ProgressBar _examinationProgressBar;
		private WcfRawDataReaderClient.DataFolderSelector _folderSelector;

	}
}
