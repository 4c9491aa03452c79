namespace ContentManager.UI.Settings
{
    partial class SettingsGeneralControl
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
            _groupBoxAutoSave = new System.Windows.Forms.GroupBox();
            _labelMinutes = new System.Windows.Forms.Label();
            _autosaveMinutesUpDown = new System.Windows.Forms.NumericUpDown();
            _checkBoxAutosave = new System.Windows.Forms.CheckBox();
            _groupBoxCache = new System.Windows.Forms.GroupBox();
            _cacheStatusLabel = new System.Windows.Forms.Label();
            _contentErrorsLabel = new System.Windows.Forms.Label();
            _diskCacheLabel = new System.Windows.Forms.Label();
            _memoryCacheLabel = new System.Windows.Forms.Label();
            _clearDiskCacheButton = new System.Windows.Forms.Button();
            _clearMemoryCacheButton = new System.Windows.Forms.Button();
            _clearContentErrorsButton = new System.Windows.Forms.Button();
            _groupBoxAutoSave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) _autosaveMinutesUpDown).BeginInit();
            _groupBoxCache.SuspendLayout();
            SuspendLayout();
            // 
            // _groupBoxAutoSave
            // 
            _groupBoxAutoSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _groupBoxAutoSave.Controls.Add(_labelMinutes);
            _groupBoxAutoSave.Controls.Add(_autosaveMinutesUpDown);
            _groupBoxAutoSave.Controls.Add(_checkBoxAutosave);
            _groupBoxAutoSave.Location = new System.Drawing.Point(5, 6);
            _groupBoxAutoSave.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _groupBoxAutoSave.Name = "_groupBoxAutoSave";
            _groupBoxAutoSave.Padding = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _groupBoxAutoSave.Size = new System.Drawing.Size(643, 98);
            _groupBoxAutoSave.TabIndex = 1;
            _groupBoxAutoSave.TabStop = false;
            _groupBoxAutoSave.Text = "Autosave";
            // 
            // _labelMinutes
            // 
            _labelMinutes.AutoSize = true;
            _labelMinutes.Location = new System.Drawing.Point(278, 40);
            _labelMinutes.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            _labelMinutes.Name = "_labelMinutes";
            _labelMinutes.Size = new System.Drawing.Size(75, 25);
            _labelMinutes.TabIndex = 2;
            _labelMinutes.Text = "minutes";
            // 
            // _autosaveMinutesUpDown
            // 
            _autosaveMinutesUpDown.Location = new System.Drawing.Point(188, 37);
            _autosaveMinutesUpDown.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _autosaveMinutesUpDown.Maximum = new decimal(new int[] { 600, 0, 0, 0 });
            _autosaveMinutesUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            _autosaveMinutesUpDown.Name = "_autosaveMinutesUpDown";
            _autosaveMinutesUpDown.Size = new System.Drawing.Size(80, 31);
            _autosaveMinutesUpDown.TabIndex = 1;
            _autosaveMinutesUpDown.Value = new decimal(new int[] { 5, 0, 0, 0 });
            _autosaveMinutesUpDown.ValueChanged += _autosaveMinutesUpDown_ValueChanged;
            // 
            // _checkBoxAutosave
            // 
            _checkBoxAutosave.AutoSize = true;
            _checkBoxAutosave.Checked = true;
            _checkBoxAutosave.CheckState = System.Windows.Forms.CheckState.Checked;
            _checkBoxAutosave.Location = new System.Drawing.Point(12, 38);
            _checkBoxAutosave.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _checkBoxAutosave.Name = "_checkBoxAutosave";
            _checkBoxAutosave.Size = new System.Drawing.Size(159, 29);
            _checkBoxAutosave.TabIndex = 0;
            _checkBoxAutosave.Text = "&Autosave every";
            _checkBoxAutosave.UseVisualStyleBackColor = true;
            // 
            // _groupBoxCache
            // 
            _groupBoxCache.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _groupBoxCache.Controls.Add(_cacheStatusLabel);
            _groupBoxCache.Controls.Add(_contentErrorsLabel);
            _groupBoxCache.Controls.Add(_diskCacheLabel);
            _groupBoxCache.Controls.Add(_memoryCacheLabel);
            _groupBoxCache.Controls.Add(_clearDiskCacheButton);
            _groupBoxCache.Controls.Add(_clearMemoryCacheButton);
            _groupBoxCache.Controls.Add(_clearContentErrorsButton);
            _groupBoxCache.Location = new System.Drawing.Point(5, 115);
            _groupBoxCache.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _groupBoxCache.Name = "_groupBoxCache";
            _groupBoxCache.Padding = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _groupBoxCache.Size = new System.Drawing.Size(643, 235);
            _groupBoxCache.TabIndex = 3;
            _groupBoxCache.TabStop = false;
            _groupBoxCache.Text = "Cache";
            // 
            // _cacheStatusLabel
            // 
            _cacheStatusLabel.AutoSize = true;
            _cacheStatusLabel.Location = new System.Drawing.Point(10, 31);
            _cacheStatusLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            _cacheStatusLabel.Name = "_cacheStatusLabel";
            _cacheStatusLabel.Size = new System.Drawing.Size(177, 25);
            _cacheStatusLabel.TabIndex = 0;
            _cacheStatusLabel.Text = "<Cache status label>";
            // 
            // _contentErrorsLabel
            // 
            _contentErrorsLabel.AutoSize = true;
            _contentErrorsLabel.Location = new System.Drawing.Point(213, 183);
            _contentErrorsLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            _contentErrorsLabel.Name = "_contentErrorsLabel";
            _contentErrorsLabel.Size = new System.Drawing.Size(178, 25);
            _contentErrorsLabel.TabIndex = 6;
            _contentErrorsLabel.Text = "<Content error info>";
            // 
            // _diskCacheLabel
            // 
            _diskCacheLabel.AutoSize = true;
            _diskCacheLabel.Location = new System.Drawing.Point(213, 127);
            _diskCacheLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            _diskCacheLabel.Name = "_diskCacheLabel";
            _diskCacheLabel.Size = new System.Drawing.Size(155, 25);
            _diskCacheLabel.TabIndex = 4;
            _diskCacheLabel.Text = "<Disk cache info>";
            // 
            // _memoryCacheLabel
            // 
            _memoryCacheLabel.AutoSize = true;
            _memoryCacheLabel.Location = new System.Drawing.Point(213, 71);
            _memoryCacheLabel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            _memoryCacheLabel.Name = "_memoryCacheLabel";
            _memoryCacheLabel.Size = new System.Drawing.Size(188, 25);
            _memoryCacheLabel.TabIndex = 2;
            _memoryCacheLabel.Text = "<Memory cache info>";
            // 
            // _clearDiskCacheButton
            // 
            _clearDiskCacheButton.Location = new System.Drawing.Point(10, 117);
            _clearDiskCacheButton.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _clearDiskCacheButton.Name = "_clearDiskCacheButton";
            _clearDiskCacheButton.Size = new System.Drawing.Size(193, 44);
            _clearDiskCacheButton.TabIndex = 3;
            _clearDiskCacheButton.Text = "Clear &Disk Cache";
            _clearDiskCacheButton.UseVisualStyleBackColor = true;
            _clearDiskCacheButton.Click += new System.EventHandler(_clearDiskCacheButton_Click);
            // 
            // _clearMemoryCacheButton
            // 
            _clearMemoryCacheButton.Location = new System.Drawing.Point(10, 62);
            _clearMemoryCacheButton.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _clearMemoryCacheButton.Name = "_clearMemoryCacheButton";
            _clearMemoryCacheButton.Size = new System.Drawing.Size(193, 44);
            _clearMemoryCacheButton.TabIndex = 1;
            _clearMemoryCacheButton.Text = "Clear &Memory Cache";
            _clearMemoryCacheButton.UseVisualStyleBackColor = true;
            _clearMemoryCacheButton.Click += new System.EventHandler(_clearMemoryCacheButton_Click);
            // 
            // _clearContentErrorsButton
            // 
            _clearContentErrorsButton.Location = new System.Drawing.Point(10, 173);
            _clearContentErrorsButton.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            _clearContentErrorsButton.Name = "_clearContentErrorsButton";
            _clearContentErrorsButton.Size = new System.Drawing.Size(192, 44);
            _clearContentErrorsButton.TabIndex = 5;
            _clearContentErrorsButton.Text = "Clear Content &Errors";
            _clearContentErrorsButton.UseVisualStyleBackColor = true;
            _clearContentErrorsButton.Click += new System.EventHandler(_clearContentErrorsButton_Click);
            // 
            // SettingsGeneralControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(_groupBoxCache);
            Controls.Add(_groupBoxAutoSave);
            Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            Name = "SettingsGeneralControl";
            Size = new System.Drawing.Size(653, 763);
            _groupBoxAutoSave.ResumeLayout(false);
            _groupBoxAutoSave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) _autosaveMinutesUpDown).EndInit();
            _groupBoxCache.ResumeLayout(false);
            _groupBoxCache.PerformLayout();
            ResumeLayout(false);
        }


        #endregion

        private System.Windows.Forms.GroupBox _groupBoxAutoSave;
        private System.Windows.Forms.Label _labelMinutes;
        private System.Windows.Forms.NumericUpDown _autosaveMinutesUpDown;
        private System.Windows.Forms.CheckBox _checkBoxAutosave;
        private System.Windows.Forms.GroupBox _groupBoxCache;
        private System.Windows.Forms.Label _cacheStatusLabel;
        private System.Windows.Forms.Label _contentErrorsLabel;
        private System.Windows.Forms.Label _diskCacheLabel;
        private System.Windows.Forms.Label _memoryCacheLabel;
        private System.Windows.Forms.Button _clearDiskCacheButton;
        private System.Windows.Forms.Button _clearMemoryCacheButton;
        private System.Windows.Forms.Button _clearContentErrorsButton;
    }
}
