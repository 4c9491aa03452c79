/*
 * Dialog that edits a ScheduledInterval: start and end time of day, priority and an hourly flag.
 * The Interval setter loads the controls and the getter builds a new object from them. Moving the
 * start picker shifts the end by the stored duration, and editing the end recomputes that
 * duration. Toggling hourly resets both pickers to midnight and switches them to a minutes and
 * seconds display.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Schedules
{
	public class ScheduleIntervalForm : Form
	{
		/// <summary>
		/// End minus start as time of day; it is negative when end is earlier, such as 09:00 minus
		/// 10:00 giving minus one hour.
		/// </summary>
		private TimeSpan _pickerDuration = TimeSpan.Zero;

		private IContainer components;
		private NumericUpDown _priorityControl;
		private Label _priorityLabel;
		private DateTimePicker _endTimePicker;
		private Label _endTimeLabel;
		private DateTimePicker _startTimePicker;
		private Label _startTimeLabel;
		private Button cancelButton;
		private Button okButton;
		private CheckBox _hourlyCheckBox;

		public ScheduleIntervalForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Only the TimeOfDay part of each picker is kept; the date is dropped.
		/// </summary>
		public ScheduledInterval Interval
		{
			get
			{
				return new ScheduledInterval
				       	{
				       		Start = this._startTimePicker.Value.TimeOfDay,
				       		End = this._endTimePicker.Value.TimeOfDay,
				       		Priority = (int)this._priorityControl.Value,
							IsHourly = this._hourlyCheckBox.Checked
				       	};
			}
			// A null value loads a default interval. Hourly is set first because its handler
			// resets both pickers to midnight and would overwrite the times set after it.
			set
			{
				if (value == null)
				{
					value = new ScheduledInterval();
				}

				this._hourlyCheckBox.Checked = value.IsHourly;
				this._startTimePicker.Value = DateTime.Today + value.Start;
				this._endTimePicker.Value = DateTime.Today + value.End;
				this._priorityControl.Value = value.Priority;
			}
		}

		/// <summary>
		/// With start 9:00 and end 10:00, moving start to 9:30 sets end to 10:30; that change fires
		/// EndTimePicker_ValueChanged, which recomputes the duration.
		/// </summary>
		private void StartTimePicker_ValueChanged(object sender, EventArgs e)
		{
			this._endTimePicker.Value = this._startTimePicker.Value + this._pickerDuration;
			this.CheckOkButton();
		}

		private void EndTimePicker_ValueChanged(object sender, EventArgs e)
		{
			this._pickerDuration = this._endTimePicker.Value.TimeOfDay - this._startTimePicker.Value.TimeOfDay;
			this.CheckOkButton();
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Always enables OK; no values are checked here.
		/// </summary>
		private void CheckOkButton()
		{
			this.okButton.Enabled = true;
		}

		/// <summary>
		/// Setting both pickers fires their change handlers, so the stored duration ends at zero.
		/// </summary>
		private void HourlyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			this._startTimePicker.Value = DateTime.Today + TimeSpan.Zero;
			this._endTimePicker.Value = DateTime.Today + TimeSpan.Zero;

			if (this._hourlyCheckBox.Checked)
			{
				this._startTimePicker.Format = DateTimePickerFormat.Custom;
				this._startTimePicker.CustomFormat = "mm:ss";
				this._endTimePicker.Format = DateTimePickerFormat.Custom;
				this._endTimePicker.CustomFormat = "mm:ss";
			}
			else
			{
				this._startTimePicker.Format = DateTimePickerFormat.Time;
				this._endTimePicker.Format = DateTimePickerFormat.Time;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._priorityControl = new System.Windows.Forms.NumericUpDown();
			this._priorityLabel = new System.Windows.Forms.Label();
			this._endTimePicker = new System.Windows.Forms.DateTimePicker();
			this._endTimeLabel = new System.Windows.Forms.Label();
			this._startTimePicker = new System.Windows.Forms.DateTimePicker();
			this._startTimeLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this._hourlyCheckBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this._priorityControl)).BeginInit();
			this.SuspendLayout();
			// 
			// _priorityControl
			// 
			this._priorityControl.Location = new System.Drawing.Point(127, 90);
			this._priorityControl.Name = "_priorityControl";
			this._priorityControl.Size = new System.Drawing.Size(140, 20);
			this._priorityControl.TabIndex = 6;
			// 
			// _priorityLabel
			// 
			this._priorityLabel.AutoSize = true;
			this._priorityLabel.Location = new System.Drawing.Point(10, 92);
			this._priorityLabel.Name = "_priorityLabel";
			this._priorityLabel.Size = new System.Drawing.Size(41, 13);
			this._priorityLabel.TabIndex = 5;
			this._priorityLabel.Text = "&Priority:";
			// 
			// _endTimePicker
			// 
			this._endTimePicker.CustomFormat = "h:mm tt";
			this._endTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this._endTimePicker.Location = new System.Drawing.Point(127, 64);
			this._endTimePicker.Name = "_endTimePicker";
			this._endTimePicker.ShowUpDown = true;
			this._endTimePicker.Size = new System.Drawing.Size(140, 20);
			this._endTimePicker.TabIndex = 4;
			this._endTimePicker.ValueChanged += new System.EventHandler(this.EndTimePicker_ValueChanged);
			// 
			// _endTimeLabel
			// 
			this._endTimeLabel.AutoSize = true;
			this._endTimeLabel.Location = new System.Drawing.Point(10, 66);
			this._endTimeLabel.Name = "_endTimeLabel";
			this._endTimeLabel.Size = new System.Drawing.Size(51, 13);
			this._endTimeLabel.TabIndex = 3;
			this._endTimeLabel.Text = "&End time:";
			// 
			// _startTimePicker
			// 
			this._startTimePicker.CustomFormat = "h:mm tt";
			this._startTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this._startTimePicker.Location = new System.Drawing.Point(127, 38);
			this._startTimePicker.Name = "_startTimePicker";
			this._startTimePicker.ShowUpDown = true;
			this._startTimePicker.Size = new System.Drawing.Size(140, 20);
			this._startTimePicker.TabIndex = 2;
			this._startTimePicker.ValueChanged += new System.EventHandler(this.StartTimePicker_ValueChanged);
			// 
			// _startTimeLabel
			// 
			this._startTimeLabel.AutoSize = true;
			this._startTimeLabel.Location = new System.Drawing.Point(10, 40);
			this._startTimeLabel.Name = "_startTimeLabel";
			this._startTimeLabel.Size = new System.Drawing.Size(54, 13);
			this._startTimeLabel.TabIndex = 1;
			this._startTimeLabel.Text = "Start &time:";
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(192, 122);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.okButton.Location = new System.Drawing.Point(111, 122);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// _hourlyCheckBox
			// 
			this._hourlyCheckBox.AutoSize = true;
			this._hourlyCheckBox.Location = new System.Drawing.Point(12, 14);
			this._hourlyCheckBox.Name = "_hourlyCheckBox";
			this._hourlyCheckBox.Size = new System.Drawing.Size(56, 17);
			this._hourlyCheckBox.TabIndex = 0;
			this._hourlyCheckBox.Text = "Hourly";
			this._hourlyCheckBox.UseVisualStyleBackColor = true;
			this._hourlyCheckBox.CheckedChanged += new System.EventHandler(this.HourlyCheckBox_CheckedChanged);
			// 
			// ScheduleIntervalForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(284, 157);
			this.Controls.Add(this._hourlyCheckBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this._priorityControl);
			this.Controls.Add(this._priorityLabel);
			this.Controls.Add(this._endTimePicker);
			this.Controls.Add(this._endTimeLabel);
			this.Controls.Add(this._startTimePicker);
			this.Controls.Add(this._startTimeLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScheduleIntervalForm";
			this.ShowInTaskbar = false;
			this.Text = "Scheduled Interval";
			((System.ComponentModel.ISupportInitialize)(this._priorityControl)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
