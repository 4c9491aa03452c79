using System.Drawing;
using System.Windows.Forms;
namespace ContentManager.UI.Schedules;

partial class RecurrenceForm : Form
{
    private System.ComponentModel.IContainer? components = null;

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        timeGroupBox = new GroupBox();
        startDatePicker = new DateTimePicker();
        startDateLabel = new Label();
        patternGroupBox = new GroupBox();
        patternComboBox = new ComboBox();
        repeatsLabel = new Label();
        weeklyPatternPanel = new Panel();
        sundayCheckBox = new Forms.Controls.CheckLabel();
        saturdayCheckBox = new Forms.Controls.CheckLabel();
        fridayCheckBox = new Forms.Controls.CheckLabel();
        thursdayCheckBox = new Forms.Controls.CheckLabel();
        wednesdayCheckBox = new Forms.Controls.CheckLabel();
        tuesdayCheckBox = new Forms.Controls.CheckLabel();
        mondayCheckBox = new Forms.Controls.CheckLabel();
        daysLabel = new Label();
        weeksLabel = new Label();
        frequencyUpDown = new NumericUpDown();
        everyLabel = new Label();
        monthlyPatternPanel = new Panel();
        onLabel = new Label();
        specificDayUpDown = new NumericUpDown();
        dayOfWeekComboBox = new ComboBox();
        ofEveryMonthLabel2 = new Label();
        weekOfMonthComboBox = new ComboBox();
        dayOfMonthRadioButton = new RadioButton();
        specificDayRadioButton = new RadioButton();
        ofEveryMonthLabel = new Label();
        rangeGroupBox = new GroupBox();
        occurrenceUpDown = new NumericUpDown();
        endByRangePicker = new DateTimePicker();
        occurrenceLabel = new Label();
        endByRadioButton = new RadioButton();
        endAfterRadioButton = new RadioButton();
        noEndDateRadioButton = new RadioButton();
        oneTimeOnlyRadioButton = new RadioButton();
        okButton = new Button();
        cancelButton = new Button();
        deleteButton = new Button();
        durationGroupBox = new GroupBox();
        daysToSpanUpDown = new NumericUpDown();
        daysToSpanLabel = new Label();
        durationLabel = new Label();
        endTimePicker = new DateTimePicker();
        endTimeLabel = new Label();
        startTimePicker = new DateTimePicker();
        allDayCheckBox = new CheckBox();
        startTimeLabel = new Label();
        copyButton = new Button();
        pasteButton = new Button();
        descriptionLabel = new Label();
        timeGroupBox.SuspendLayout();
        patternGroupBox.SuspendLayout();
        weeklyPatternPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)frequencyUpDown).BeginInit();
        monthlyPatternPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)specificDayUpDown).BeginInit();
        rangeGroupBox.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)occurrenceUpDown).BeginInit();
        durationGroupBox.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)daysToSpanUpDown).BeginInit();
        SuspendLayout();
        // 
        // timeGroupBox
        // 
        timeGroupBox.Controls.Add(startDatePicker);
        timeGroupBox.Controls.Add(startDateLabel);
        timeGroupBox.Location = new Point(12, 12);
        timeGroupBox.Name = "timeGroupBox";
        timeGroupBox.Size = new Size(576, 58);
        timeGroupBox.TabIndex = 0;
        timeGroupBox.TabStop = false;
        timeGroupBox.Text = "Date of first occurrence";
        // 
        // startDatePicker
        // 
        startDatePicker.Format = DateTimePickerFormat.Custom;
        startDatePicker.Location = new Point(87, 23);
        startDatePicker.Name = "startDatePicker";
        startDatePicker.Size = new Size(140, 20);
        startDatePicker.TabIndex = 1;
        startDatePicker.ValueChanged += StartDatePicker_ValueChanged;
        // 
        // startDateLabel
        // 
        startDateLabel.AutoSize = true;
        startDateLabel.Location = new Point(7, 27);
        startDateLabel.Name = "startDateLabel";
        startDateLabel.Size = new Size(56, 13);
        startDateLabel.TabIndex = 0;
        startDateLabel.Text = "Start date:";
        // 
        // patternGroupBox
        // 
        patternGroupBox.Controls.Add(patternComboBox);
        patternGroupBox.Controls.Add(repeatsLabel);
        patternGroupBox.Controls.Add(weeklyPatternPanel);
        patternGroupBox.Controls.Add(monthlyPatternPanel);
        patternGroupBox.Location = new Point(12, 318);
        patternGroupBox.Name = "patternGroupBox";
        patternGroupBox.Size = new Size(576, 112);
        patternGroupBox.TabIndex = 3;
        patternGroupBox.TabStop = false;
        patternGroupBox.Text = "Pattern";
        // 
        // patternComboBox
        // 
        patternComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        patternComboBox.FormattingEnabled = true;
        patternComboBox.Items.AddRange(new object[] { PatternDaily, PatternWeekly, PatternMonthly });
        patternComboBox.Location = new Point(87, 23);
        patternComboBox.Name = "patternComboBox";
        patternComboBox.Size = new Size(140, 21);
        patternComboBox.TabIndex = 1;
        patternComboBox.SelectedIndexChanged += PatternComboBox_SelectedIndexChanged;
        // 
        // repeatsLabel
        // 
        repeatsLabel.AutoSize = true;
        repeatsLabel.Location = new Point(7, 27);
        repeatsLabel.Name = "repeatsLabel";
        repeatsLabel.Size = new Size(50, 13);
        repeatsLabel.TabIndex = 0;
        repeatsLabel.Text = "Repeats:";
        // 
        // weeklyPatternPanel
        // 
        weeklyPatternPanel.Controls.Add(sundayCheckBox);
        weeklyPatternPanel.Controls.Add(saturdayCheckBox);
        weeklyPatternPanel.Controls.Add(fridayCheckBox);
        weeklyPatternPanel.Controls.Add(thursdayCheckBox);
        weeklyPatternPanel.Controls.Add(wednesdayCheckBox);
        weeklyPatternPanel.Controls.Add(tuesdayCheckBox);
        weeklyPatternPanel.Controls.Add(mondayCheckBox);
        weeklyPatternPanel.Controls.Add(daysLabel);
        weeklyPatternPanel.Controls.Add(weeksLabel);
        weeklyPatternPanel.Controls.Add(frequencyUpDown);
        weeklyPatternPanel.Controls.Add(everyLabel);
        weeklyPatternPanel.Location = new Point(10, 50);
        weeklyPatternPanel.Name = "weeklyPatternPanel";
        weeklyPatternPanel.Size = new Size(466, 55);
        weeklyPatternPanel.TabIndex = 10;
        // 
        // sundayCheckBox
        // 
        sundayCheckBox.AutoSize = false;
        sundayCheckBox.Location = new Point(281, 27);
        sundayCheckBox.Name = "sundayCheckBox";
        sundayCheckBox.Size = new Size(30, 20);
        sundayCheckBox.TabIndex = 17;
        sundayCheckBox.Text = "Su";
        sundayCheckBox.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // saturdayCheckBox
        // 
        saturdayCheckBox.AutoSize = false;
        saturdayCheckBox.Location = new Point(247, 27);
        saturdayCheckBox.Name = "saturdayCheckBox";
        saturdayCheckBox.Size = new Size(30, 20);
        saturdayCheckBox.TabIndex = 16;
        saturdayCheckBox.Text = "Sa";
        saturdayCheckBox.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // fridayCheckBox
        // 
        fridayCheckBox.AutoSize = false;
        fridayCheckBox.Location = new Point(213, 27);
        fridayCheckBox.Name = "fridayCheckBox";
        fridayCheckBox.Size = new Size(30, 20);
        fridayCheckBox.TabIndex = 15;
        fridayCheckBox.Text = "Fr";
        fridayCheckBox.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // thursdayCheckBox
        // 
        thursdayCheckBox.AutoSize = false;
        thursdayCheckBox.Location = new Point(179, 27);
        thursdayCheckBox.Name = "thursdayCheckBox";
        thursdayCheckBox.Size = new Size(30, 20);
        thursdayCheckBox.TabIndex = 14;
        thursdayCheckBox.Text = "Th";
        thursdayCheckBox.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // wednesdayCheckBox
        // 
        wednesdayCheckBox.AutoSize = false;
        wednesdayCheckBox.Location = new Point(145, 27);
        wednesdayCheckBox.Name = "wednesdayCheckBox";
        wednesdayCheckBox.Size = new Size(30, 20);
        wednesdayCheckBox.TabIndex = 13;
        wednesdayCheckBox.Text = "We";
        wednesdayCheckBox.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // tuesdayCheckBox
        // 
        tuesdayCheckBox.AutoSize = false;
        tuesdayCheckBox.Location = new Point(111, 27);
        tuesdayCheckBox.Name = "tuesdayCheckBox";
        tuesdayCheckBox.Size = new Size(30, 20);
        tuesdayCheckBox.TabIndex = 12;
        tuesdayCheckBox.Text = "Tu";
        tuesdayCheckBox.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // mondayCheckBox
        // 
        mondayCheckBox.AutoSize = false;
        mondayCheckBox.Location = new Point(77, 27);
        mondayCheckBox.Name = "mondayCheckBox";
        mondayCheckBox.Size = new Size(30, 20);
        mondayCheckBox.TabIndex = 11;
        mondayCheckBox.Text = "Mo";
        mondayCheckBox.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // daysLabel
        // 
        daysLabel.AutoSize = true;
        daysLabel.Location = new Point(-2, 30);
        daysLabel.Name = "daysLabel";
        daysLabel.Size = new Size(34, 13);
        daysLabel.TabIndex = 10;
        daysLabel.Text = "Days:";
        // 
        // weeksLabel
        // 
        weeksLabel.AutoSize = true;
        weeksLabel.Location = new Point(125, 6);
        weeksLabel.Name = "weeksLabel";
        weeksLabel.Size = new Size(44, 13);
        weeksLabel.TabIndex = 2;
        weeksLabel.Text = "week(s)";
        // 
        // frequencyUpDown
        // 
        frequencyUpDown.Location = new Point(77, 1);
        frequencyUpDown.Maximum = new decimal(new int[] { 52, 0, 0, 0 });
        frequencyUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        frequencyUpDown.Name = "frequencyUpDown";
        frequencyUpDown.Size = new Size(42, 20);
        frequencyUpDown.TabIndex = 1;
        frequencyUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        frequencyUpDown.ValueChanged += FrequencyUpDown_ValueChanged;
        // 
        // everyLabel
        // 
        everyLabel.AutoSize = true;
        everyLabel.Location = new Point(-2, 4);
        everyLabel.Name = "everyLabel";
        everyLabel.Size = new Size(37, 13);
        everyLabel.TabIndex = 0;
        everyLabel.Text = "Every:";
        // 
        // monthlyPatternPanel
        // 
        monthlyPatternPanel.Controls.Add(onLabel);
        monthlyPatternPanel.Controls.Add(specificDayUpDown);
        monthlyPatternPanel.Controls.Add(dayOfWeekComboBox);
        monthlyPatternPanel.Controls.Add(ofEveryMonthLabel2);
        monthlyPatternPanel.Controls.Add(weekOfMonthComboBox);
        monthlyPatternPanel.Controls.Add(dayOfMonthRadioButton);
        monthlyPatternPanel.Controls.Add(specificDayRadioButton);
        monthlyPatternPanel.Controls.Add(ofEveryMonthLabel);
        monthlyPatternPanel.Location = new Point(10, 50);
        monthlyPatternPanel.Name = "monthlyPatternPanel";
        monthlyPatternPanel.Size = new Size(466, 55);
        monthlyPatternPanel.TabIndex = 11;
        // 
        // onLabel
        // 
        onLabel.AutoSize = true;
        onLabel.Location = new Point(-2, 5);
        onLabel.Name = "onLabel";
        onLabel.Size = new Size(24, 13);
        onLabel.TabIndex = 0;
        onLabel.Text = "On:";
        // 
        // specificDayUpDown
        // 
        specificDayUpDown.Location = new Point(127, 2);
        specificDayUpDown.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
        specificDayUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        specificDayUpDown.Name = "specificDayUpDown";
        specificDayUpDown.Size = new Size(42, 20);
        specificDayUpDown.TabIndex = 4;
        specificDayUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        specificDayUpDown.ValueChanged += SpecificDayUpDown_ValueChanged;
        // 
        // dayOfWeekComboBox
        // 
        dayOfWeekComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        dayOfWeekComboBox.FormattingEnabled = true;
        dayOfWeekComboBox.Location = new Point(209, 28);
        dayOfWeekComboBox.Name = "dayOfWeekComboBox";
        dayOfWeekComboBox.Size = new Size(76, 21);
        dayOfWeekComboBox.TabIndex = 7;
        dayOfWeekComboBox.SelectedIndexChanged += DayOfWeekComboBox_SelectedIndexChanged;
        // 
        // ofEveryMonthLabel2
        // 
        ofEveryMonthLabel2.AutoSize = true;
        ofEveryMonthLabel2.Location = new Point(291, 31);
        ofEveryMonthLabel2.Name = "ofEveryMonthLabel2";
        ofEveryMonthLabel2.Size = new Size(77, 13);
        ofEveryMonthLabel2.TabIndex = 8;
        ofEveryMonthLabel2.Text = "of every month";
        // 
        // weekOfMonthComboBox
        // 
        weekOfMonthComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        weekOfMonthComboBox.FormattingEnabled = true;
        weekOfMonthComboBox.Location = new Point(127, 28);
        weekOfMonthComboBox.Name = "weekOfMonthComboBox";
        weekOfMonthComboBox.Size = new Size(76, 21);
        weekOfMonthComboBox.TabIndex = 6;
        weekOfMonthComboBox.SelectedIndexChanged += WeekOfMonthComboBox_SelectedIndexChanged;
        // 
        // dayOfMonthRadioButton
        // 
        dayOfMonthRadioButton.AutoSize = true;
        dayOfMonthRadioButton.Location = new Point(77, 29);
        dayOfMonthRadioButton.Name = "dayOfMonthRadioButton";
        dayOfMonthRadioButton.Size = new Size(44, 17);
        dayOfMonthRadioButton.TabIndex = 3;
        dayOfMonthRadioButton.Text = "The";
        dayOfMonthRadioButton.UseVisualStyleBackColor = true;
        dayOfMonthRadioButton.CheckedChanged += DayOfMonthRadioButton_CheckedChanged;
        // 
        // specificDayRadioButton
        // 
        specificDayRadioButton.AutoSize = true;
        specificDayRadioButton.Checked = true;
        specificDayRadioButton.Location = new Point(77, 3);
        specificDayRadioButton.Name = "specificDayRadioButton";
        specificDayRadioButton.Size = new Size(44, 17);
        specificDayRadioButton.TabIndex = 2;
        specificDayRadioButton.TabStop = true;
        specificDayRadioButton.Text = "Day";
        specificDayRadioButton.UseVisualStyleBackColor = true;
        specificDayRadioButton.CheckedChanged += SpecificDayRadioButton_CheckedChanged;
        // 
        // ofEveryMonthLabel
        // 
        ofEveryMonthLabel.AutoSize = true;
        ofEveryMonthLabel.Location = new Point(175, 5);
        ofEveryMonthLabel.Name = "ofEveryMonthLabel";
        ofEveryMonthLabel.Size = new Size(77, 13);
        ofEveryMonthLabel.TabIndex = 5;
        ofEveryMonthLabel.Text = "of every month";
        // 
        // rangeGroupBox
        // 
        rangeGroupBox.Controls.Add(occurrenceUpDown);
        rangeGroupBox.Controls.Add(endByRangePicker);
        rangeGroupBox.Controls.Add(occurrenceLabel);
        rangeGroupBox.Controls.Add(endByRadioButton);
        rangeGroupBox.Controls.Add(endAfterRadioButton);
        rangeGroupBox.Controls.Add(noEndDateRadioButton);
        rangeGroupBox.Controls.Add(oneTimeOnlyRadioButton);
        rangeGroupBox.Location = new Point(12, 190);
        rangeGroupBox.Name = "rangeGroupBox";
        rangeGroupBox.Size = new Size(576, 122);
        rangeGroupBox.TabIndex = 2;
        rangeGroupBox.TabStop = false;
        rangeGroupBox.Text = "Range";
        // 
        // occurrenceUpDown
        // 
        occurrenceUpDown.Location = new Point(87, 62);
        occurrenceUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        occurrenceUpDown.Name = "occurrenceUpDown";
        occurrenceUpDown.Size = new Size(42, 20);
        occurrenceUpDown.TabIndex = 6;
        occurrenceUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
        occurrenceUpDown.ValueChanged += OccurrenceUpDown_ValueChanged;
        // 
        // endByRangePicker
        // 
        endByRangePicker.CustomFormat = "";
        endByRangePicker.Format = DateTimePickerFormat.Short;
        endByRangePicker.Location = new Point(87, 86);
        endByRangePicker.Name = "endByRangePicker";
        endByRangePicker.Size = new Size(140, 20);
        endByRangePicker.TabIndex = 8;
        endByRangePicker.ValueChanged += EndByRangePicker_ValueChanged;
        // 
        // occurrenceLabel
        // 
        occurrenceLabel.AutoSize = true;
        occurrenceLabel.Location = new Point(135, 67);
        occurrenceLabel.Name = "occurrenceLabel";
        occurrenceLabel.Size = new Size(66, 13);
        occurrenceLabel.TabIndex = 7;
        occurrenceLabel.Text = "occurrences";
        // 
        // endByRadioButton
        // 
        endByRadioButton.AutoSize = true;
        endByRadioButton.Location = new Point(9, 88);
        endByRadioButton.Name = "endByRadioButton";
        endByRadioButton.Size = new Size(61, 17);
        endByRadioButton.TabIndex = 5;
        endByRadioButton.Text = "End by:";
        endByRadioButton.UseVisualStyleBackColor = true;
        endByRadioButton.CheckedChanged += EndByRadioButton_CheckedChanged;
        // 
        // endAfterRadioButton
        // 
        endAfterRadioButton.AutoSize = true;
        endAfterRadioButton.Location = new Point(9, 65);
        endAfterRadioButton.Name = "endAfterRadioButton";
        endAfterRadioButton.Size = new Size(71, 17);
        endAfterRadioButton.TabIndex = 4;
        endAfterRadioButton.Text = "End after:";
        endAfterRadioButton.UseVisualStyleBackColor = true;
        endAfterRadioButton.CheckedChanged += EndAfterRadioButton_CheckedChanged;
        // 
        // noEndDateRadioButton
        // 
        noEndDateRadioButton.AutoSize = true;
        noEndDateRadioButton.Checked = true;
        noEndDateRadioButton.Location = new Point(9, 42);
        noEndDateRadioButton.Name = "noEndDateRadioButton";
        noEndDateRadioButton.Size = new Size(84, 17);
        noEndDateRadioButton.TabIndex = 3;
        noEndDateRadioButton.TabStop = true;
        noEndDateRadioButton.Text = "No end date";
        noEndDateRadioButton.UseVisualStyleBackColor = true;
        noEndDateRadioButton.CheckedChanged += NoEndDateRadioButton_CheckedChanged;
        // 
        // oneTimeOnlyRadioButton
        // 
        oneTimeOnlyRadioButton.AutoSize = true;
        oneTimeOnlyRadioButton.Location = new Point(9, 19);
        oneTimeOnlyRadioButton.Name = "oneTimeOnlyRadioButton";
        oneTimeOnlyRadioButton.Size = new Size(143, 17);
        oneTimeOnlyRadioButton.TabIndex = 2;
        oneTimeOnlyRadioButton.Text = "One time only, no pattern";
        oneTimeOnlyRadioButton.UseVisualStyleBackColor = true;
        oneTimeOnlyRadioButton.CheckedChanged += OneTimeOnlyRadioButton_CheckedChanged;
        // 
        // okButton
        // 
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.Location = new Point(428, 472);
        okButton.Name = "okButton";
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 21;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OkButton_Click;
        // 
        // cancelButton
        // 
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(509, 472);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 22;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        // 
        // deleteButton
        // 
        deleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        deleteButton.DialogResult = DialogResult.OK;
        deleteButton.Location = new Point(347, 472);
        deleteButton.Name = "deleteButton";
        deleteButton.Size = new Size(75, 23);
        deleteButton.TabIndex = 20;
        deleteButton.Text = "&Delete";
        deleteButton.UseVisualStyleBackColor = true;
        deleteButton.Click += DeleteButton_Click;
        // 
        // durationGroupBox
        // 
        durationGroupBox.Controls.Add(daysToSpanUpDown);
        durationGroupBox.Controls.Add(daysToSpanLabel);
        durationGroupBox.Controls.Add(durationLabel);
        durationGroupBox.Controls.Add(endTimePicker);
        durationGroupBox.Controls.Add(endTimeLabel);
        durationGroupBox.Controls.Add(startTimePicker);
        durationGroupBox.Controls.Add(allDayCheckBox);
        durationGroupBox.Controls.Add(startTimeLabel);
        durationGroupBox.Location = new Point(12, 76);
        durationGroupBox.Name = "durationGroupBox";
        durationGroupBox.Size = new Size(576, 108);
        durationGroupBox.TabIndex = 1;
        durationGroupBox.TabStop = false;
        durationGroupBox.Text = "Time and duration of each occurrence";
        // 
        // daysToSpanUpDown
        // 
        daysToSpanUpDown.Location = new Point(87, 75);
        daysToSpanUpDown.Maximum = new decimal(new int[] { 365, 0, 0, 0 });
        daysToSpanUpDown.Name = "daysToSpanUpDown";
        daysToSpanUpDown.Size = new Size(140, 20);
        daysToSpanUpDown.TabIndex = 9;
        daysToSpanUpDown.ValueChanged += DaysToSpanUpDown_ValueChanged;
        // 
        // daysToSpanLabel
        // 
        daysToSpanLabel.AutoSize = true;
        daysToSpanLabel.Location = new Point(7, 77);
        daysToSpanLabel.Name = "daysToSpanLabel";
        daysToSpanLabel.Size = new Size(72, 13);
        daysToSpanLabel.TabIndex = 8;
        daysToSpanLabel.Text = "Days to span:";
        // 
        // durationLabel
        // 
        durationLabel.AutoSize = true;
        durationLabel.Location = new Point(247, 53);
        durationLabel.Margin = new Padding(2, 0, 2, 0);
        durationLabel.Name = "durationLabel";
        durationLabel.Size = new Size(50, 13);
        durationLabel.TabIndex = 7;
        durationLabel.Text = "Duration:";
        // 
        // endTimePicker
        // 
        endTimePicker.CustomFormat = "h:mm tt";
        endTimePicker.Format = DateTimePickerFormat.Time;
        endTimePicker.Location = new Point(87, 49);
        endTimePicker.Name = "endTimePicker";
        endTimePicker.ShowUpDown = true;
        endTimePicker.Size = new Size(140, 20);
        endTimePicker.TabIndex = 6;
        endTimePicker.ValueChanged += EndTimePicker_ValueChanged;
        // 
        // endTimeLabel
        // 
        endTimeLabel.AutoSize = true;
        endTimeLabel.Location = new Point(7, 51);
        endTimeLabel.Name = "endTimeLabel";
        endTimeLabel.Size = new Size(51, 13);
        endTimeLabel.TabIndex = 5;
        endTimeLabel.Text = "End time:";
        // 
        // startTimePicker
        // 
        startTimePicker.CustomFormat = "h:mm tt";
        startTimePicker.Format = DateTimePickerFormat.Time;
        startTimePicker.Location = new Point(87, 23);
        startTimePicker.Name = "startTimePicker";
        startTimePicker.ShowUpDown = true;
        startTimePicker.Size = new Size(140, 20);
        startTimePicker.TabIndex = 1;
        startTimePicker.ValueChanged += StartTimePicker_ValueChanged;
        // 
        // allDayCheckBox
        // 
        allDayCheckBox.AutoSize = true;
        allDayCheckBox.Checked = true;
        allDayCheckBox.CheckState = CheckState.Checked;
        allDayCheckBox.Location = new Point(250, 25);
        allDayCheckBox.Name = "allDayCheckBox";
        allDayCheckBox.Size = new Size(59, 17);
        allDayCheckBox.TabIndex = 4;
        allDayCheckBox.Text = "All Day";
        allDayCheckBox.UseVisualStyleBackColor = true;
        allDayCheckBox.CheckedChanged += AllDayCheckBox_CheckedChanged;
        // 
        // startTimeLabel
        // 
        startTimeLabel.AutoSize = true;
        startTimeLabel.Location = new Point(7, 27);
        startTimeLabel.Name = "startTimeLabel";
        startTimeLabel.Size = new Size(54, 13);
        startTimeLabel.TabIndex = 0;
        startTimeLabel.Text = "Start time:";
        // 
        // copyButton
        // 
        copyButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        copyButton.Location = new Point(12, 472);
        copyButton.Name = "copyButton";
        copyButton.Size = new Size(75, 23);
        copyButton.TabIndex = 10;
        copyButton.Text = "&Copy";
        copyButton.UseVisualStyleBackColor = true;
        copyButton.Click += CopyButton_Click;
        // 
        // pasteButton
        // 
        pasteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        pasteButton.Location = new Point(93, 472);
        pasteButton.Name = "pasteButton";
        pasteButton.Size = new Size(75, 23);
        pasteButton.TabIndex = 11;
        pasteButton.Text = "&Paste";
        pasteButton.UseVisualStyleBackColor = true;
        pasteButton.Click += PasteButton_Click;
        // 
        // descriptionLabel
        // 
        descriptionLabel.Location = new Point(12, 437);
        descriptionLabel.Margin = new Padding(0);
        descriptionLabel.Name = "descriptionLabel";
        descriptionLabel.Size = new Size(576, 26);
        descriptionLabel.TabIndex = 4;
        descriptionLabel.Text = "Description...";
        descriptionLabel.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // RecurrenceForm
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(595, 507);
        Controls.Add(descriptionLabel);
        Controls.Add(pasteButton);
        Controls.Add(copyButton);
        Controls.Add(durationGroupBox);
        Controls.Add(deleteButton);
        Controls.Add(cancelButton);
        Controls.Add(okButton);
        Controls.Add(rangeGroupBox);
        Controls.Add(patternGroupBox);
        Controls.Add(timeGroupBox);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RecurrenceForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        Text = "Recurrence";
        timeGroupBox.ResumeLayout(false);
        timeGroupBox.PerformLayout();
        patternGroupBox.ResumeLayout(false);
        patternGroupBox.PerformLayout();
        weeklyPatternPanel.ResumeLayout(false);
        weeklyPatternPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)frequencyUpDown).EndInit();
        monthlyPatternPanel.ResumeLayout(false);
        monthlyPatternPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)specificDayUpDown).EndInit();
        rangeGroupBox.ResumeLayout(false);
        rangeGroupBox.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)occurrenceUpDown).EndInit();
        durationGroupBox.ResumeLayout(false);
        durationGroupBox.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)daysToSpanUpDown).EndInit();
        ResumeLayout(false);
    }

    private GroupBox timeGroupBox;
    private GroupBox patternGroupBox;
    private GroupBox rangeGroupBox;
    private RadioButton endByRadioButton;
    private RadioButton endAfterRadioButton;
    private RadioButton noEndDateRadioButton;
    private RadioButton oneTimeOnlyRadioButton;
    private Label occurrenceLabel;
    private DateTimePicker endByRangePicker;
    private Button okButton;
    private Button cancelButton;
    private Panel weeklyPatternPanel;
    private Panel monthlyPatternPanel;
    private Label ofEveryMonthLabel;
    private RadioButton specificDayRadioButton;
    private ComboBox weekOfMonthComboBox;
    private RadioButton dayOfMonthRadioButton;
    private ComboBox dayOfWeekComboBox;
    private Label ofEveryMonthLabel2;
    private NumericUpDown specificDayUpDown;
    private NumericUpDown occurrenceUpDown;
    private DateTimePicker startDatePicker;
    private Label startDateLabel;
    private Button deleteButton;
    private GroupBox durationGroupBox;
    private Label durationLabel;
    private DateTimePicker endTimePicker;
    private Label endTimeLabel;
    private DateTimePicker startTimePicker;
    private CheckBox allDayCheckBox;
    private Label startTimeLabel;
    private NumericUpDown daysToSpanUpDown;
    private Label daysToSpanLabel;
    private Button copyButton;
    private Button pasteButton;
    private Label repeatsLabel;
    private ComboBox patternComboBox;
    private Label onLabel;
    private Label everyLabel;
    private NumericUpDown frequencyUpDown;
    private Label weeksLabel;
    private Label daysLabel;
    private Forms.Controls.CheckLabel mondayCheckBox;
    private Forms.Controls.CheckLabel sundayCheckBox;
    private Forms.Controls.CheckLabel saturdayCheckBox;
    private Forms.Controls.CheckLabel fridayCheckBox;
    private Forms.Controls.CheckLabel thursdayCheckBox;
    private Forms.Controls.CheckLabel wednesdayCheckBox;
    private Forms.Controls.CheckLabel tuesdayCheckBox;
    private Label descriptionLabel;
}
