namespace ContentManager.UI.Schedules
{
    partial class InterruptionForm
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
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.timeGroupBox = new System.Windows.Forms.GroupBox();
            this.timeOfDayPicker = new System.Windows.Forms.DateTimePicker();
            this.timeOfDayLabel = new System.Windows.Forms.Label();
            this.patternGroupBox = new System.Windows.Forms.GroupBox();
            this.patternComboBox = new System.Windows.Forms.ComboBox();
            this.repeatsLabel = new System.Windows.Forms.Label();
            this.weeklyPatternPanel = new System.Windows.Forms.Panel();
            this.sundayCheckBox = new Forms.Controls.CheckLabel();
            this.saturdayCheckBox = new Forms.Controls.CheckLabel();
            this.fridayCheckBox = new Forms.Controls.CheckLabel();
            this.thursdayCheckBox = new Forms.Controls.CheckLabel();
            this.wednesdayCheckBox = new Forms.Controls.CheckLabel();
            this.tuesdayCheckBox = new Forms.Controls.CheckLabel();
            this.mondayCheckBox = new Forms.Controls.CheckLabel();
            this.daysLabel = new System.Windows.Forms.Label();
            this.weeksLabel = new System.Windows.Forms.Label();
            this.frequencyUpDown = new System.Windows.Forms.NumericUpDown();
            this.everyLabel = new System.Windows.Forms.Label();
            this.monthlyPatternPanel = new System.Windows.Forms.Panel();
            this.onLabel = new System.Windows.Forms.Label();
            this.specificDayUpDown = new System.Windows.Forms.NumericUpDown();
            this.dayOfWeekComboBox = new System.Windows.Forms.ComboBox();
            this.ofEveryMonthLabel2 = new System.Windows.Forms.Label();
            this.weekOfMonthComboBox = new System.Windows.Forms.ComboBox();
            this.dayOfMonthRadioButton = new System.Windows.Forms.RadioButton();
            this.specificDayRadioButton = new System.Windows.Forms.RadioButton();
            this.ofEveryMonthLabel = new System.Windows.Forms.Label();
            this.rangeGroupBox = new System.Windows.Forms.GroupBox();
            this.occurrenceUpDown = new System.Windows.Forms.NumericUpDown();
            this.endByRangePicker = new System.Windows.Forms.DateTimePicker();
            this.occurrenceLabel = new System.Windows.Forms.Label();
            this.endByRadioButton = new System.Windows.Forms.RadioButton();
            this.endAfterRadioButton = new System.Windows.Forms.RadioButton();
            this.noEndDateRadioButton = new System.Windows.Forms.RadioButton();
            this.oneTimeOnlyRadioButton = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.copyButton = new System.Windows.Forms.Button();
            this.pasteButton = new System.Windows.Forms.Button();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.timeGroupBox.SuspendLayout();
            this.patternGroupBox.SuspendLayout();
            this.weeklyPatternPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.frequencyUpDown)).BeginInit();
            this.monthlyPatternPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.specificDayUpDown)).BeginInit();
            this.rangeGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.occurrenceUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // timeGroupBox
            // 
            this.timeGroupBox.Controls.Add(this.timeOfDayPicker);
            this.timeGroupBox.Controls.Add(this.timeOfDayLabel);
            this.timeGroupBox.Location = new System.Drawing.Point(12, 12);
            this.timeGroupBox.Name = "timeGroupBox";
            this.timeGroupBox.Size = new System.Drawing.Size(576, 58);
            this.timeGroupBox.TabIndex = 0;
            this.timeGroupBox.TabStop = false;
            this.timeGroupBox.Text = "Date and time of first occurrence";
            // 
            // timeOfDayPicker
            // 
            this.timeOfDayPicker.CustomFormat = "M/dd/yyyy h:mm tt";
            this.timeOfDayPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.timeOfDayPicker.Location = new System.Drawing.Point(87, 23);
            this.timeOfDayPicker.Name = "timeOfDayPicker";
            this.timeOfDayPicker.Size = new System.Drawing.Size(160, 20);
            this.timeOfDayPicker.TabIndex = 1;
            this.timeOfDayPicker.ValueChanged += new System.EventHandler(this.TimeOfDayPicker_ValueChanged);
            // 
            // timeOfDayLabel
            // 
            this.timeOfDayLabel.AutoSize = true;
            this.timeOfDayLabel.Location = new System.Drawing.Point(7, 27);
            this.timeOfDayLabel.Name = "timeOfDayLabel";
            this.timeOfDayLabel.Size = new System.Drawing.Size(65, 13);
            this.timeOfDayLabel.TabIndex = 0;
            this.timeOfDayLabel.Text = "Time of day:";
            // 
            // patternGroupBox
            // 
            this.patternGroupBox.Controls.Add(this.patternComboBox);
            this.patternGroupBox.Controls.Add(this.repeatsLabel);
            this.patternGroupBox.Controls.Add(this.weeklyPatternPanel);
            this.patternGroupBox.Controls.Add(this.monthlyPatternPanel);
            this.patternGroupBox.Location = new System.Drawing.Point(12, 204);
            this.patternGroupBox.Name = "patternGroupBox";
            this.patternGroupBox.Size = new System.Drawing.Size(576, 112);
            this.patternGroupBox.TabIndex = 3;
            this.patternGroupBox.TabStop = false;
            this.patternGroupBox.Text = "Pattern";
            // 
            // patternComboBox
            // 
            this.patternComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.patternComboBox.FormattingEnabled = true;
            this.patternComboBox.Items.AddRange(new object[] {
            PatternHourly,
            PatternDaily,
            PatternWeekly,
            PatternMonthly});
            this.patternComboBox.Location = new System.Drawing.Point(87, 23);
            this.patternComboBox.Name = "patternComboBox";
            this.patternComboBox.Size = new System.Drawing.Size(160, 21);
            this.patternComboBox.TabIndex = 1;
            this.patternComboBox.SelectedIndexChanged += new System.EventHandler(this.PatternComboBox_SelectedIndexChanged);
            // 
            // repeatsLabel
            // 
            this.repeatsLabel.AutoSize = true;
            this.repeatsLabel.Location = new System.Drawing.Point(7, 27);
            this.repeatsLabel.Name = "repeatsLabel";
            this.repeatsLabel.Size = new System.Drawing.Size(50, 13);
            this.repeatsLabel.TabIndex = 0;
            this.repeatsLabel.Text = "Repeats:";
            // 
            // weeklyPatternPanel
            // 
            this.weeklyPatternPanel.Controls.Add(this.sundayCheckBox);
            this.weeklyPatternPanel.Controls.Add(this.saturdayCheckBox);
            this.weeklyPatternPanel.Controls.Add(this.fridayCheckBox);
            this.weeklyPatternPanel.Controls.Add(this.thursdayCheckBox);
            this.weeklyPatternPanel.Controls.Add(this.wednesdayCheckBox);
            this.weeklyPatternPanel.Controls.Add(this.tuesdayCheckBox);
            this.weeklyPatternPanel.Controls.Add(this.mondayCheckBox);
            this.weeklyPatternPanel.Controls.Add(this.daysLabel);
            this.weeklyPatternPanel.Controls.Add(this.weeksLabel);
            this.weeklyPatternPanel.Controls.Add(this.frequencyUpDown);
            this.weeklyPatternPanel.Controls.Add(this.everyLabel);
            this.weeklyPatternPanel.Location = new System.Drawing.Point(10, 50);
            this.weeklyPatternPanel.Name = "weeklyPatternPanel";
            this.weeklyPatternPanel.Size = new System.Drawing.Size(466, 55);
            this.weeklyPatternPanel.TabIndex = 10;
            // 
            // sundayCheckBox
            // 
            this.sundayCheckBox.AutoSize = false;
            this.sundayCheckBox.Location = new System.Drawing.Point(281, 27);
            this.sundayCheckBox.Name = "sundayCheckBox";
            this.sundayCheckBox.Size = new System.Drawing.Size(30, 20);
            this.sundayCheckBox.TabIndex = 17;
            this.sundayCheckBox.Text = "Su";
            this.sundayCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // saturdayCheckBox
            // 
            this.saturdayCheckBox.AutoSize = false;
            this.saturdayCheckBox.Location = new System.Drawing.Point(247, 27);
            this.saturdayCheckBox.Name = "saturdayCheckBox";
            this.saturdayCheckBox.Size = new System.Drawing.Size(30, 20);
            this.saturdayCheckBox.TabIndex = 16;
            this.saturdayCheckBox.Text = "Sa";
            this.saturdayCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // fridayCheckBox
            // 
            this.fridayCheckBox.AutoSize = false;
            this.fridayCheckBox.Location = new System.Drawing.Point(213, 27);
            this.fridayCheckBox.Name = "fridayCheckBox";
            this.fridayCheckBox.Size = new System.Drawing.Size(30, 20);
            this.fridayCheckBox.TabIndex = 15;
            this.fridayCheckBox.Text = "Fr";
            this.fridayCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // thursdayCheckBox
            // 
            this.thursdayCheckBox.AutoSize = false;
            this.thursdayCheckBox.Location = new System.Drawing.Point(179, 27);
            this.thursdayCheckBox.Name = "thursdayCheckBox";
            this.thursdayCheckBox.Size = new System.Drawing.Size(30, 20);
            this.thursdayCheckBox.TabIndex = 14;
            this.thursdayCheckBox.Text = "Th";
            this.thursdayCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // wednesdayCheckBox
            // 
            this.wednesdayCheckBox.AutoSize = false;
            this.wednesdayCheckBox.Location = new System.Drawing.Point(145, 27);
            this.wednesdayCheckBox.Name = "wednesdayCheckBox";
            this.wednesdayCheckBox.Size = new System.Drawing.Size(30, 20);
            this.wednesdayCheckBox.TabIndex = 13;
            this.wednesdayCheckBox.Text = "We";
            this.wednesdayCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tuesdayCheckBox
            // 
            this.tuesdayCheckBox.AutoSize = false;
            this.tuesdayCheckBox.Location = new System.Drawing.Point(111, 27);
            this.tuesdayCheckBox.Name = "tuesdayCheckBox";
            this.tuesdayCheckBox.Size = new System.Drawing.Size(30, 20);
            this.tuesdayCheckBox.TabIndex = 12;
            this.tuesdayCheckBox.Text = "Tu";
            this.tuesdayCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // mondayCheckBox
            // 
            this.mondayCheckBox.AutoSize = false;
            this.mondayCheckBox.Location = new System.Drawing.Point(77, 27);
            this.mondayCheckBox.Name = "mondayCheckBox";
            this.mondayCheckBox.Size = new System.Drawing.Size(30, 20);
            this.mondayCheckBox.TabIndex = 11;
            this.mondayCheckBox.Text = "Mo";
            this.mondayCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // daysLabel
            // 
            this.daysLabel.AutoSize = true;
            this.daysLabel.Location = new System.Drawing.Point(-2, 30);
            this.daysLabel.Name = "daysLabel";
            this.daysLabel.Size = new System.Drawing.Size(34, 13);
            this.daysLabel.TabIndex = 10;
            this.daysLabel.Text = "Days:";
            // 
            // weeksLabel
            // 
            this.weeksLabel.AutoSize = true;
            this.weeksLabel.Location = new System.Drawing.Point(125, 6);
            this.weeksLabel.Name = "weeksLabel";
            this.weeksLabel.Size = new System.Drawing.Size(44, 13);
            this.weeksLabel.TabIndex = 2;
            this.weeksLabel.Text = "week(s)";
            // 
            // frequencyUpDown
            // 
            this.frequencyUpDown.Location = new System.Drawing.Point(77, 1);
            this.frequencyUpDown.Maximum = new decimal(new int[] {
            52,
            0,
            0,
            0});
            this.frequencyUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.frequencyUpDown.Name = "frequencyUpDown";
            this.frequencyUpDown.Size = new System.Drawing.Size(42, 20);
            this.frequencyUpDown.TabIndex = 1;
            this.frequencyUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.frequencyUpDown.ValueChanged += new System.EventHandler(this.FrequencyUpDown_ValueChanged);
            // 
            // everyLabel
            // 
            this.everyLabel.AutoSize = true;
            this.everyLabel.Location = new System.Drawing.Point(-2, 4);
            this.everyLabel.Name = "everyLabel";
            this.everyLabel.Size = new System.Drawing.Size(37, 13);
            this.everyLabel.TabIndex = 0;
            this.everyLabel.Text = "Every:";
            // 
            // monthlyPatternPanel
            // 
            this.monthlyPatternPanel.Controls.Add(this.onLabel);
            this.monthlyPatternPanel.Controls.Add(this.specificDayUpDown);
            this.monthlyPatternPanel.Controls.Add(this.dayOfWeekComboBox);
            this.monthlyPatternPanel.Controls.Add(this.ofEveryMonthLabel2);
            this.monthlyPatternPanel.Controls.Add(this.weekOfMonthComboBox);
            this.monthlyPatternPanel.Controls.Add(this.dayOfMonthRadioButton);
            this.monthlyPatternPanel.Controls.Add(this.specificDayRadioButton);
            this.monthlyPatternPanel.Controls.Add(this.ofEveryMonthLabel);
            this.monthlyPatternPanel.Location = new System.Drawing.Point(10, 50);
            this.monthlyPatternPanel.Name = "monthlyPatternPanel";
            this.monthlyPatternPanel.Size = new System.Drawing.Size(466, 55);
            this.monthlyPatternPanel.TabIndex = 11;
            // 
            // onLabel
            // 
            this.onLabel.AutoSize = true;
            this.onLabel.Location = new System.Drawing.Point(-2, 5);
            this.onLabel.Name = "onLabel";
            this.onLabel.Size = new System.Drawing.Size(24, 13);
            this.onLabel.TabIndex = 0;
            this.onLabel.Text = "On:";
            // 
            // specificDayUpDown
            // 
            this.specificDayUpDown.Location = new System.Drawing.Point(127, 2);
            this.specificDayUpDown.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
            this.specificDayUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.specificDayUpDown.Name = "specificDayUpDown";
            this.specificDayUpDown.Size = new System.Drawing.Size(42, 20);
            this.specificDayUpDown.TabIndex = 4;
            this.specificDayUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.specificDayUpDown.ValueChanged += new System.EventHandler(this.SpecificDayUpDown_ValueChanged);
            // 
            // dayOfWeekComboBox
            // 
            this.dayOfWeekComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dayOfWeekComboBox.FormattingEnabled = true;
            this.dayOfWeekComboBox.Location = new System.Drawing.Point(209, 28);
            this.dayOfWeekComboBox.Name = "dayOfWeekComboBox";
            this.dayOfWeekComboBox.Size = new System.Drawing.Size(76, 21);
            this.dayOfWeekComboBox.TabIndex = 7;
            this.dayOfWeekComboBox.SelectedIndexChanged += new System.EventHandler(this.DayOfWeekComboBox_SelectedIndexChanged);
            // 
            // ofEveryMonthLabel2
            // 
            this.ofEveryMonthLabel2.AutoSize = true;
            this.ofEveryMonthLabel2.Location = new System.Drawing.Point(291, 31);
            this.ofEveryMonthLabel2.Name = "ofEveryMonthLabel2";
            this.ofEveryMonthLabel2.Size = new System.Drawing.Size(77, 13);
            this.ofEveryMonthLabel2.TabIndex = 8;
            this.ofEveryMonthLabel2.Text = "of every month";
            // 
            // weekOfMonthComboBox
            // 
            this.weekOfMonthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.weekOfMonthComboBox.FormattingEnabled = true;
            this.weekOfMonthComboBox.Location = new System.Drawing.Point(127, 28);
            this.weekOfMonthComboBox.Name = "weekOfMonthComboBox";
            this.weekOfMonthComboBox.Size = new System.Drawing.Size(76, 21);
            this.weekOfMonthComboBox.TabIndex = 6;
            this.weekOfMonthComboBox.SelectedIndexChanged += new System.EventHandler(this.WeekOfMonthComboBox_SelectedIndexChanged);
            // 
            // dayOfMonthRadioButton
            // 
            this.dayOfMonthRadioButton.AutoSize = true;
            this.dayOfMonthRadioButton.Location = new System.Drawing.Point(77, 29);
            this.dayOfMonthRadioButton.Name = "dayOfMonthRadioButton";
            this.dayOfMonthRadioButton.Size = new System.Drawing.Size(44, 17);
            this.dayOfMonthRadioButton.TabIndex = 3;
            this.dayOfMonthRadioButton.Text = "The";
            this.dayOfMonthRadioButton.UseVisualStyleBackColor = true;
            this.dayOfMonthRadioButton.CheckedChanged += new System.EventHandler(this.DayOfMonthRadioButton_CheckedChanged);
            // 
            // specificDayRadioButton
            // 
            this.specificDayRadioButton.AutoSize = true;
            this.specificDayRadioButton.Checked = true;
            this.specificDayRadioButton.Location = new System.Drawing.Point(77, 3);
            this.specificDayRadioButton.Name = "specificDayRadioButton";
            this.specificDayRadioButton.Size = new System.Drawing.Size(44, 17);
            this.specificDayRadioButton.TabIndex = 2;
            this.specificDayRadioButton.TabStop = true;
            this.specificDayRadioButton.Text = "Day";
            this.specificDayRadioButton.UseVisualStyleBackColor = true;
            this.specificDayRadioButton.CheckedChanged += new System.EventHandler(this.SpecificDayRadioButton_CheckedChanged);
            // 
            // ofEveryMonthLabel
            // 
            this.ofEveryMonthLabel.AutoSize = true;
            this.ofEveryMonthLabel.Location = new System.Drawing.Point(175, 5);
            this.ofEveryMonthLabel.Name = "ofEveryMonthLabel";
            this.ofEveryMonthLabel.Size = new System.Drawing.Size(77, 13);
            this.ofEveryMonthLabel.TabIndex = 5;
            this.ofEveryMonthLabel.Text = "of every month";
            // 
            // rangeGroupBox
            // 
            this.rangeGroupBox.Controls.Add(this.occurrenceUpDown);
            this.rangeGroupBox.Controls.Add(this.endByRangePicker);
            this.rangeGroupBox.Controls.Add(this.occurrenceLabel);
            this.rangeGroupBox.Controls.Add(this.endByRadioButton);
            this.rangeGroupBox.Controls.Add(this.endAfterRadioButton);
            this.rangeGroupBox.Controls.Add(this.noEndDateRadioButton);
            this.rangeGroupBox.Controls.Add(this.oneTimeOnlyRadioButton);
            this.rangeGroupBox.Location = new System.Drawing.Point(12, 76);
            this.rangeGroupBox.Name = "rangeGroupBox";
            this.rangeGroupBox.Size = new System.Drawing.Size(576, 122);
            this.rangeGroupBox.TabIndex = 2;
            this.rangeGroupBox.TabStop = false;
            this.rangeGroupBox.Text = "Range";
            // 
            // occurrenceUpDown
            // 
            this.occurrenceUpDown.Location = new System.Drawing.Point(87, 62);
            this.occurrenceUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.occurrenceUpDown.Name = "occurrenceUpDown";
            this.occurrenceUpDown.Size = new System.Drawing.Size(42, 20);
            this.occurrenceUpDown.TabIndex = 6;
            this.occurrenceUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.occurrenceUpDown.ValueChanged += new System.EventHandler(this.OccurrenceUpDown_ValueChanged);
            // 
            // endByRangePicker
            // 
            this.endByRangePicker.CustomFormat = "";
            this.endByRangePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.endByRangePicker.Location = new System.Drawing.Point(87, 86);
            this.endByRangePicker.Name = "endByRangePicker";
            this.endByRangePicker.Size = new System.Drawing.Size(160, 20);
            this.endByRangePicker.TabIndex = 8;
            this.endByRangePicker.ValueChanged += new System.EventHandler(this.EndByRangePicker_ValueChanged);
            // 
            // occurrenceLabel
            // 
            this.occurrenceLabel.AutoSize = true;
            this.occurrenceLabel.Location = new System.Drawing.Point(135, 67);
            this.occurrenceLabel.Name = "occurrenceLabel";
            this.occurrenceLabel.Size = new System.Drawing.Size(66, 13);
            this.occurrenceLabel.TabIndex = 7;
            this.occurrenceLabel.Text = "occurrences";
            // 
            // endByRadioButton
            // 
            this.endByRadioButton.AutoSize = true;
            this.endByRadioButton.Location = new System.Drawing.Point(9, 88);
            this.endByRadioButton.Name = "endByRadioButton";
            this.endByRadioButton.Size = new System.Drawing.Size(61, 17);
            this.endByRadioButton.TabIndex = 5;
            this.endByRadioButton.Text = "End by:";
            this.endByRadioButton.UseVisualStyleBackColor = true;
            this.endByRadioButton.CheckedChanged += new System.EventHandler(this.EndByRadioButton_CheckedChanged);
            // 
            // endAfterRadioButton
            // 
            this.endAfterRadioButton.AutoSize = true;
            this.endAfterRadioButton.Location = new System.Drawing.Point(9, 65);
            this.endAfterRadioButton.Name = "endAfterRadioButton";
            this.endAfterRadioButton.Size = new System.Drawing.Size(71, 17);
            this.endAfterRadioButton.TabIndex = 4;
            this.endAfterRadioButton.Text = "End after:";
            this.endAfterRadioButton.UseVisualStyleBackColor = true;
            this.endAfterRadioButton.CheckedChanged += new System.EventHandler(this.EndAfterRadioButton_CheckedChanged);
            // 
            // noEndDateRadioButton
            // 
            this.noEndDateRadioButton.AutoSize = true;
            this.noEndDateRadioButton.Checked = true;
            this.noEndDateRadioButton.Location = new System.Drawing.Point(9, 42);
            this.noEndDateRadioButton.Name = "noEndDateRadioButton";
            this.noEndDateRadioButton.Size = new System.Drawing.Size(84, 17);
            this.noEndDateRadioButton.TabIndex = 3;
            this.noEndDateRadioButton.TabStop = true;
            this.noEndDateRadioButton.Text = "No end date";
            this.noEndDateRadioButton.UseVisualStyleBackColor = true;
            this.noEndDateRadioButton.CheckedChanged += new System.EventHandler(this.NoEndDateRadioButton_CheckedChanged);
            // 
            // oneTimeOnlyRadioButton
            // 
            this.oneTimeOnlyRadioButton.AutoSize = true;
            this.oneTimeOnlyRadioButton.Location = new System.Drawing.Point(9, 19);
            this.oneTimeOnlyRadioButton.Name = "oneTimeOnlyRadioButton";
            this.oneTimeOnlyRadioButton.Size = new System.Drawing.Size(143, 17);
            this.oneTimeOnlyRadioButton.TabIndex = 2;
            this.oneTimeOnlyRadioButton.Text = "One time only, no pattern";
            this.oneTimeOnlyRadioButton.UseVisualStyleBackColor = true;
            this.oneTimeOnlyRadioButton.CheckedChanged += new System.EventHandler(this.OneTimeOnlyRadioButton_CheckedChanged);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(428, 356);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 21;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(509, 356);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 22;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // deleteButton
            // 
            this.deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.deleteButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.deleteButton.Location = new System.Drawing.Point(347, 356);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(75, 23);
            this.deleteButton.TabIndex = 20;
            this.deleteButton.Text = "&Delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // copyButton
            // 
            this.copyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.copyButton.Location = new System.Drawing.Point(12, 356);
            this.copyButton.Name = "copyButton";
            this.copyButton.Size = new System.Drawing.Size(75, 23);
            this.copyButton.TabIndex = 10;
            this.copyButton.Text = "&Copy";
            this.copyButton.UseVisualStyleBackColor = true;
            this.copyButton.Click += new System.EventHandler(this.CopyButton_Click);
            // 
            // pasteButton
            // 
            this.pasteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pasteButton.Location = new System.Drawing.Point(93, 356);
            this.pasteButton.Name = "pasteButton";
            this.pasteButton.Size = new System.Drawing.Size(75, 23);
            this.pasteButton.TabIndex = 11;
            this.pasteButton.Text = "&Paste";
            this.pasteButton.UseVisualStyleBackColor = true;
            this.pasteButton.Click += new System.EventHandler(this.PasteButton_Click);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new System.Drawing.Point(12, 323);
            this.descriptionLabel.Margin = new System.Windows.Forms.Padding(0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(576, 26);
            this.descriptionLabel.TabIndex = 4;
            this.descriptionLabel.Text = "Description...";
            this.descriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // InterruptionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(595, 391);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.pasteButton);
            this.Controls.Add(this.copyButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.rangeGroupBox);
            this.Controls.Add(this.patternGroupBox);
            this.Controls.Add(this.timeGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InterruptionForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Interruption";
            this.timeGroupBox.ResumeLayout(false);
            this.timeGroupBox.PerformLayout();
            this.patternGroupBox.ResumeLayout(false);
            this.patternGroupBox.PerformLayout();
            this.weeklyPatternPanel.ResumeLayout(false);
            this.weeklyPatternPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.frequencyUpDown)).EndInit();
            this.monthlyPatternPanel.ResumeLayout(false);
            this.monthlyPatternPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.specificDayUpDown)).EndInit();
            this.rangeGroupBox.ResumeLayout(false);
            this.rangeGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.occurrenceUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox timeGroupBox;
        private System.Windows.Forms.GroupBox patternGroupBox;
        private System.Windows.Forms.GroupBox rangeGroupBox;
        private System.Windows.Forms.RadioButton endByRadioButton;
        private System.Windows.Forms.RadioButton endAfterRadioButton;
        private System.Windows.Forms.RadioButton noEndDateRadioButton;
        private System.Windows.Forms.RadioButton oneTimeOnlyRadioButton;
        private System.Windows.Forms.Label occurrenceLabel;
        private System.Windows.Forms.DateTimePicker endByRangePicker;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Panel weeklyPatternPanel;
        private System.Windows.Forms.Panel monthlyPatternPanel;
        private System.Windows.Forms.Label ofEveryMonthLabel;
        private System.Windows.Forms.RadioButton specificDayRadioButton;
        private System.Windows.Forms.ComboBox weekOfMonthComboBox;
        private System.Windows.Forms.RadioButton dayOfMonthRadioButton;
        private System.Windows.Forms.ComboBox dayOfWeekComboBox;
        private System.Windows.Forms.Label ofEveryMonthLabel2;
        private System.Windows.Forms.NumericUpDown specificDayUpDown;
        private System.Windows.Forms.NumericUpDown occurrenceUpDown;
        private System.Windows.Forms.DateTimePicker timeOfDayPicker;
        private System.Windows.Forms.Label timeOfDayLabel;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button copyButton;
        private System.Windows.Forms.Button pasteButton;
        private System.Windows.Forms.Label repeatsLabel;
        private System.Windows.Forms.ComboBox patternComboBox;
        private System.Windows.Forms.Label onLabel;
        private System.Windows.Forms.Label everyLabel;
        private System.Windows.Forms.NumericUpDown frequencyUpDown;
        private System.Windows.Forms.Label weeksLabel;
        private System.Windows.Forms.Label daysLabel;
        private Forms.Controls.CheckLabel mondayCheckBox;
        private Forms.Controls.CheckLabel sundayCheckBox;
        private Forms.Controls.CheckLabel saturdayCheckBox;
        private Forms.Controls.CheckLabel fridayCheckBox;
        private Forms.Controls.CheckLabel thursdayCheckBox;
        private Forms.Controls.CheckLabel wednesdayCheckBox;
        private Forms.Controls.CheckLabel tuesdayCheckBox;
        private System.Windows.Forms.Label descriptionLabel;
    }
}
