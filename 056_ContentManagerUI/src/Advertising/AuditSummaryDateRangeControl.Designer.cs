using System;
using System.Windows.Forms;

namespace ContentManager.UI.Advertising
{
    partial class AuditSummaryDateRangeControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DateTimePicker dateTimePickerFrom;
        private DateTimePicker dateTimePickerTo;
        private Label lblFromDate;
        private Label lblToDate;
        private ListBox listBoxDateHelper;
        private Button btnPrevious;
        private Button btnNext;
        private CheckBox chkNewData;
        private GroupBox _advancedSettingsGroupBox;
        private CheckBox _includePlaybackTimesCheckBox;
        private GroupBox _calendarAssistantGroupBox;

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
            this.dateTimePickerFrom = new System.Windows.Forms.DateTimePicker();
            this.dateTimePickerTo = new System.Windows.Forms.DateTimePicker();
            this.lblFromDate = new System.Windows.Forms.Label();
            this.lblToDate = new System.Windows.Forms.Label();
            this.listBoxDateHelper = new System.Windows.Forms.ListBox();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.chkNewData = new System.Windows.Forms.CheckBox();
            this._advancedSettingsGroupBox = new System.Windows.Forms.GroupBox();
            this._includePlaybackTimesCheckBox = new System.Windows.Forms.CheckBox();
            this._calendarAssistantGroupBox = new System.Windows.Forms.GroupBox();
            this._advancedSettingsGroupBox.SuspendLayout();
            this._calendarAssistantGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // dateTimePickerFrom
            // 
            this.dateTimePickerFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerFrom.Location = new System.Drawing.Point(15, 24);
            this.dateTimePickerFrom.Name = "dateTimePickerFrom";
            this.dateTimePickerFrom.Size = new System.Drawing.Size(171, 20);
            this.dateTimePickerFrom.TabIndex = 0;
            this.dateTimePickerFrom.ValueChanged += new System.EventHandler(this.dateTimePickerFrom_ValueChanged);
            // 
            // dateTimePickerTo
            // 
            this.dateTimePickerTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerTo.Location = new System.Drawing.Point(215, 24);
            this.dateTimePickerTo.Name = "dateTimePickerTo";
            this.dateTimePickerTo.Size = new System.Drawing.Size(171, 20);
            this.dateTimePickerTo.TabIndex = 1;
            this.dateTimePickerTo.ValueChanged += new System.EventHandler(this.dateTimePickerTo_ValueChanged);
            // 
            // lblFromDate
            // 
            this.lblFromDate.AutoSize = true;
            this.lblFromDate.Location = new System.Drawing.Point(12, 6);
            this.lblFromDate.Name = "lblFromDate";
            this.lblFromDate.Size = new System.Drawing.Size(33, 13);
            this.lblFromDate.TabIndex = 2;
            this.lblFromDate.Text = "From:";
            // 
            // lblToDate
            // 
            this.lblToDate.AutoSize = true;
            this.lblToDate.Location = new System.Drawing.Point(215, 5);
            this.lblToDate.Name = "lblToDate";
            this.lblToDate.Size = new System.Drawing.Size(23, 13);
            this.lblToDate.TabIndex = 3;
            this.lblToDate.Text = "To:";
            // 
            // listBoxDateHelper
            // 
            this.listBoxDateHelper.FormattingEnabled = true;
            this.listBoxDateHelper.Items.AddRange(new object[] {
            "Calendar Month",
            "Standard Broadcast Month",
            "One Week",
            "Two Weeks"});
            this.listBoxDateHelper.Location = new System.Drawing.Point(22, 19);
            this.listBoxDateHelper.Name = "listBoxDateHelper";
            this.listBoxDateHelper.Size = new System.Drawing.Size(171, 56);
            this.listBoxDateHelper.TabIndex = 4;
            this.listBoxDateHelper.SelectedIndexChanged += new System.EventHandler(this.listBoxDateHelper_SelectedIndexChanged);
            // 
            // btnPrevious
            // 
            this.btnPrevious.Location = new System.Drawing.Point(22, 83);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new System.Drawing.Size(30, 23);
            this.btnPrevious.TabIndex = 6;
            this.btnPrevious.Text = "<<";
            this.btnPrevious.UseVisualStyleBackColor = true;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(58, 83);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(30, 23);
            this.btnNext.TabIndex = 7;
            this.btnNext.Text = ">>";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // chkNewData
            // 
            this.chkNewData.AutoSize = true;
            this.chkNewData.Checked = true;
            this.chkNewData.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkNewData.Location = new System.Drawing.Point(22, 19);
            this.chkNewData.Name = "chkNewData";
            this.chkNewData.Size = new System.Drawing.Size(139, 17);
            this.chkNewData.TabIndex = 8;
            this.chkNewData.Text = "Check for new play logs";
            this.chkNewData.UseVisualStyleBackColor = true;
            // 
            // _advancedSettingsGroupBox
            // 
            this._advancedSettingsGroupBox.Controls.Add(this._includePlaybackTimesCheckBox);
            this._advancedSettingsGroupBox.Controls.Add(this.chkNewData);
            this._advancedSettingsGroupBox.Location = new System.Drawing.Point(218, 64);
            this._advancedSettingsGroupBox.Name = "_advancedSettingsGroupBox";
            this._advancedSettingsGroupBox.Size = new System.Drawing.Size(200, 112);
            this._advancedSettingsGroupBox.TabIndex = 9;
            this._advancedSettingsGroupBox.TabStop = false;
            this._advancedSettingsGroupBox.Text = "Advanced Settings";
            // 
            // _includePlaybackTimesCheckBox
            // 
            this._includePlaybackTimesCheckBox.AutoSize = true;
            this._includePlaybackTimesCheckBox.Location = new System.Drawing.Point(22, 43);
            this._includePlaybackTimesCheckBox.Name = "_includePlaybackTimesCheckBox";
            this._includePlaybackTimesCheckBox.Size = new System.Drawing.Size(175, 17);
            this._includePlaybackTimesCheckBox.TabIndex = 9;
            this._includePlaybackTimesCheckBox.Text = "Include playback times in report";
            this._includePlaybackTimesCheckBox.UseVisualStyleBackColor = true;
            // 
            // _calendarAssistantGroupBox
            // 
            this._calendarAssistantGroupBox.Controls.Add(this.listBoxDateHelper);
            this._calendarAssistantGroupBox.Controls.Add(this.btnNext);
            this._calendarAssistantGroupBox.Controls.Add(this.btnPrevious);
            this._calendarAssistantGroupBox.Location = new System.Drawing.Point(15, 64);
            this._calendarAssistantGroupBox.Name = "_calendarAssistantGroupBox";
            this._calendarAssistantGroupBox.Size = new System.Drawing.Size(200, 112);
            this._calendarAssistantGroupBox.TabIndex = 10;
            this._calendarAssistantGroupBox.TabStop = false;
            this._calendarAssistantGroupBox.Text = "Calendar Assistant";
            // 
            // AuditSummaryDateRangeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this._calendarAssistantGroupBox);
            this.Controls.Add(this._advancedSettingsGroupBox);
            this.Controls.Add(this.lblToDate);
            this.Controls.Add(this.lblFromDate);
            this.Controls.Add(this.dateTimePickerTo);
            this.Controls.Add(this.dateTimePickerFrom);
            this.Name = "AuditSummaryDateRangeControl";
            this.Size = new System.Drawing.Size(427, 190);
            this.Enter += new System.EventHandler(this.AuditSummaryDateRangeControl_Enter);
            this.Leave += new System.EventHandler(this.AuditSummaryDateRangeControl_Leave);
            this._advancedSettingsGroupBox.ResumeLayout(false);
            this._advancedSettingsGroupBox.PerformLayout();
            this._calendarAssistantGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
