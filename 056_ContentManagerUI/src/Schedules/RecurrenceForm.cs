/*
 * Edits a Recurrence through a dialog whose controls stand in for its parts. The Recurrence setter
 * spreads a model over the date and time pickers, the range radio buttons and the weekly or
 * monthly pattern panel. The getter builds a new Recurrence from those controls through
 * SelectedPattern and SelectedRange. Each control event handler, skipped while _initializing is
 * set, re-runs the Check helpers that enable or show dependent controls, then CheckOkButton, which
 * also rewrites the description by reading Recurrence back. Copy and Paste carry the recurrence
 * through the clipboard inside a ClipboardRecurrence stored under a format named after that type.
 */
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Schedules;

/// <summary>
/// GUI for interacting with <see cref="Recurrence">Recurrences</see> for <see cref="ContentManager.DataModel.ScheduleEntities.RecurringScheduleEntity">schedule entities</see>.
/// </summary>
public partial class RecurrenceForm
{
    /// <summary>
    /// These strings are the combo box items added in InitializeComponent, and the
    /// Is*PatternChecked properties compare the selection against them, so the item text and these
    /// constants must stay identical.
    /// </summary>
    private const string PatternDaily = "Daily";
    private const string PatternWeekly = "Weekly";
    private const string PatternMonthly = "Monthly";
    private readonly bool _initializing;
    /// <summary>
    /// Indexed by (int)DayOfWeek, so the order must follow the enum from Sunday (0) to Saturday
    /// (6); for example Wednesday is 3 and maps to wednesdayCheckBox.
    /// </summary>
    private readonly Forms.Controls.CheckLabel[] _weeklyPatternCheckBoxes;
    /// <summary>
    /// Gap between end and start time of day, recorded when the end picker changes and reapplied
    /// when the start picker moves: start 9:00 and end 10:30 give 1:30, so moving the start to
    /// 11:00 sets the end to 12:30.
    /// </summary>
    private TimeSpan _pickerDuration = TimeSpan.Zero;

    /// <summary>
    /// Creates a new instance of <see cref="RecurrenceForm"/>.
    /// </summary>
    public RecurrenceForm()
    {
        InitializeComponent();

        AcceptButton = okButton;
        CancelButton = cancelButton;
        // Both pattern panels are placed on the same spot, scaled to device units, so they overlap
        // and only their Visible flags decide which one shows.
        weeklyPatternPanel.Location = monthlyPatternPanel.Location = new(LogicalToDeviceUnits(10), LogicalToDeviceUnits(50));

        // Every handler checks this flag, so filling and preselecting the combo boxes below raises
        // no validation or description updates.
        _initializing = true;
        try
        {
            _weeklyPatternCheckBoxes = [sundayCheckBox, mondayCheckBox, tuesdayCheckBox, wednesdayCheckBox, thursdayCheckBox, fridayCheckBox, saturdayCheckBox];

            foreach (Forms.Controls.CheckLabel cb in _weeklyPatternCheckBoxes)
            {
                cb.CheckedChanged += WeeklyPatternCheckBox_CheckedChanged;
            }

            // The combo boxes must be filled before SelectedIndex is set to 0, because selecting
            // an index in an empty list is out of range.
            GenerateWeekOfMonthValues();
            GenerateDayOfWeekValues();

            specificDayUpDown.Value = 1;
            weekOfMonthComboBox.SelectedIndex = 0;
            dayOfWeekComboBox.SelectedIndex = 0;
        }
        finally
        {
            _initializing = false;
        }

        // Runs after _initializing is cleared, so the setter's control changes do fire their
        // handlers and leave the controls in the state of a default Recurrence.
        Recurrence = new();

        // These formats replace the designer formats with the patterns of the culture from
        // Util.I18n.
        startDatePicker.Format = DateTimePickerFormat.Custom;
        startDatePicker.CustomFormat = Util.I18n.LocalCulture.DateTimeFormat.ShortDatePattern;

        startTimePicker.Format = DateTimePickerFormat.Custom;
        startTimePicker.CustomFormat = Util.I18n.LocalCulture.DateTimeFormat.LongTimePattern;

        endTimePicker.Format = DateTimePickerFormat.Custom;
        endTimePicker.CustomFormat = Util.I18n.LocalCulture.DateTimeFormat.LongTimePattern;

        endByRangePicker.Format = DateTimePickerFormat.Custom;
        endByRangePicker.CustomFormat = Util.I18n.LocalCulture.DateTimeFormat.ShortDatePattern;
    }

    private void FrequencyUpDown_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();
        }
    }

    private void WeeklyPatternCheckBox_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();
        }
    }

    private void AllDayCheckBox_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckAllDayCheckBox();
            UpdateDurationLabel();
            CheckOkButton();
        }
    }

    /// <summary>
    /// All-day occurrences take no start time, end time or day span, so those inputs are disabled
    /// while the box is checked.
    /// </summary>
    private void CheckAllDayCheckBox() =>
        startTimePicker.Enabled = endTimePicker.Enabled = daysToSpanUpDown.Enabled = !allDayCheckBox.Checked;

    private void PatternComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckPattern();
            CheckOkButton();
        }
    }

    /// <summary>
    /// The OK button has no DialogResult of its own, so the form closes here. When the data looks
    /// expired, Yes closes with OK, No closes with No, and Cancel leaves the dialog open for more
    /// editing.
    /// </summary>
    private void OkButton_Click(object? sender, EventArgs e)
    {
        if (WouldProduceInvalidData)
        {
            DialogResult dr = MessageBox.Show(this, "The recurrence appears to have expired already. Do you wish to keep it?", "Expired Recurrence", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            if (dr != DialogResult.Cancel)
            {
                DialogResult = dr == DialogResult.Yes ? DialogResult.OK : dr;

                Close();
            }
        }
        else
        {
            DialogResult = DialogResult.OK;
            Close();
        }

    }

    private void WeekOfMonthComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();
        }
    }

    private void DayOfWeekComboBox_SelectedIndexChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();
        }
    }

    private void SpecificDayRadioButton_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckMonthlyPattern();
            CheckOkButton();

            if (specificDayRadioButton.Checked)
            {
                specificDayUpDown.Focus();
            }
        }
    }

    private void DayOfMonthRadioButton_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();

            if (dayOfMonthRadioButton.Checked)
            {
                weekOfMonthComboBox.Focus();
            }
        }
    }

    private void SpecificDayUpDown_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();
        }
    }

    private void StartDatePicker_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();
        }
    }

    private void OccurrenceUpDown_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckOkButton();
        }
    }

    private void StartTimePicker_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            // The end-by date is not allowed before the start date, and the end time moves with
            // the start time to keep the last duration from _pickerDuration.
            endByRangePicker.MinDate = startDatePicker.Value.Date;
            endTimePicker.Value = startTimePicker.Value + _pickerDuration;

            CheckEndRangePicker();
            UpdateDurationLabel();
            CheckOkButton();
        }
    }

    private void EndTimePicker_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            // Only time of day counts here; the whole-day part of the duration comes from
            // daysToSpanUpDown.
            _pickerDuration = endTimePicker.Value.TimeOfDay - startTimePicker.Value.TimeOfDay;
            UpdateDurationLabel();
            CheckOkButton();
        }
    }

    /// <summary>
    /// Computes the same span as the Recurrence getter. Start 22:00 and end 2:00 give minus 20
    /// hours, which wraps to 4 hours. With 1 day to span, the label reads the friendly form of 1
    /// day 4 hours.
    /// </summary>
    private void UpdateDurationLabel()
    {
        if (allDayCheckBox.Checked)
        {
            durationLabel.Visible = false;
            return;
        }

        durationLabel.Visible = true;
        TimeSpan duration = endTimePicker.Value.TimeOfDay - startTimePicker.Value.TimeOfDay;

        if (duration < TimeSpan.Zero)
        {
            duration += TimeSpan.FromDays(1);
        }

        duration += TimeSpan.FromDays((int)daysToSpanUpDown.Value);
        string durationText = Util.TimeUtil.FriendlyTimeSpan(duration);
        durationLabel.Text = $"Duration: {durationText}";
    }

    private void OneTimeOnlyRadioButton_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckRange();
            CheckOkButton();
        }
    }

    private void NoEndDateRadioButton_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckRange();
            CheckOkButton();
        }
    }

    private void EndAfterRadioButton_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckRange();
            CheckOkButton();

            if (endAfterRadioButton.Checked)
            {
                occurrenceUpDown.Focus();
            }
        }
    }

    private void EndByRadioButton_CheckedChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckRange();
            CheckOkButton();

            if (endByRadioButton.Checked)
            {
                endByRangePicker.Focus();
            }
        }
    }

    private void EndByRangePicker_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            CheckEndRangePicker();
            CheckOkButton();
        }
    }

    private void DaysToSpanUpDown_ValueChanged(object? sender, EventArgs e)
    {
        if (!_initializing)
        {
            UpdateDurationLabel();
            CheckOkButton();
        }
    }

    /// <inheritdoc/>
    protected override void OnLoad(EventArgs e)
    {
        // ShowDeleteButton is read only here, so callers must set it before the form is shown.
        base.OnLoad(e);

        CheckShowDeleteButton();
        CheckPasteButton();
        CheckOkButton();
    }

    /// <summary>
    /// Lists every value of DataModel.WeekOfMonth, and the monthly panel later casts SelectedItem
    /// back to that enum.
    /// </summary>
    private void GenerateWeekOfMonthValues()
    {
        weekOfMonthComboBox.Items.Clear();

        foreach (object o in Enum.GetValues(typeof(DataModel.WeekOfMonth)))
        {
            weekOfMonthComboBox.Items.Add(o);
        }
    }

    /// <summary>
    /// Adds the DayOfWeek values in enum order, Sunday first.
    /// </summary>
    private void GenerateDayOfWeekValues()
    {
        dayOfWeekComboBox.Items.Clear();

        foreach (object o in Enum.GetValues(typeof(DayOfWeek)))
        {
            dayOfWeekComboBox.Items.Add(o);
        }
    }

    /// <summary>
    /// Get/set the recurrence.
    /// </summary>
    public Recurrence Recurrence
    {
        // Each read creates a new Recurrence from the current control state, so the result is a
        // snapshot. Later edits in the form do not reach an object already returned.
        get
        {
            Recurrence value = new()
            {
                Pattern = SelectedPattern,
                Range = SelectedRange
            };

            // An end time earlier than the start time is taken as the next day: start 23:00 and
            // end 1:00 give 2 hours, and each day to span adds 24 hours.
            TimeSpan span = endTimePicker.Value.TimeOfDay - startTimePicker.Value.TimeOfDay;

            if (span < TimeSpan.Zero)
            {
                span += TimeSpan.FromDays(1);
            }

            span += TimeSpan.FromDays((int)daysToSpanUpDown.Value);
            value.SetStartTimeAndDuration(startTimePicker.Value.TimeOfDay, span);
            value.IsAllDay = allDayCheckBox.Checked;

            return value;
        }
        set
        {
            // A null assignment is treated as a default Recurrence.
            value ??= new();

            startDatePicker.Value = value.Range.StartDate.Date;
            startTimePicker.Value = value.Range.StartDate.Date + value.StartTime;
            // The end time is the start time plus the duration, kept on the start date. Start 9:00
            // with a duration of 1 day 2 hours gives an end of 11:00, and the 1 whole day goes to
            // daysToSpanUpDown.
            endTimePicker.Value = value.Range.StartDate.Date + (startTimePicker.Value + value.Duration).TimeOfDay;
            daysToSpanUpDown.Value = value.Duration.Days;
            allDayCheckBox.Checked = value.IsAllDay;
            CheckAllDayCheckBox();

            // The range is applied before CheckRange so the enabled states follow the radio button
            // it checks. The pattern is applied before CheckPattern so the right panel becomes
            // visible.
            SelectedRange = value.Range;
            CheckRange();

            SelectedPattern = value.Pattern;
            CheckPattern();
        }
    }

    /// <summary>
    /// A one-time range yields no pattern at all. With nothing selected in the combo box, the
    /// pattern counts as daily.
    /// </summary>
    private RecurrencePattern? SelectedPattern
    {
        get
        {
            if (oneTimeOnlyRadioButton.Checked)
            {
                return null;
            }

            if (IsDailyPatternChecked)
            {
                return new DailyRecurrencePattern();
            }

            if (IsWeeklyPatternChecked)
            {
                return WeeklyPatternFromPanel();
            }

            if (IsMonthlyPatternChecked)
            {
                return MonthlyPatternFromPanel();
            }

            throw new InvalidOperationException("Unknown pattern checked.");
        }
        set
        {
            // A missing pattern belongs to a one-time recurrence. The range radio button already
            // records that case, so the combo box just falls back to Daily.
            if (value == null)
            {
                patternComboBox.SelectedItem = PatternDaily;
                return;
            }

            if (value is DailyRecurrencePattern)
            {
                patternComboBox.SelectedItem = PatternDaily;
                return;
            }

            if (value is WeeklyRecurrencePattern weeklyPattern)
            {
                PopulateWeeklyPatternPanel(weeklyPattern);
                patternComboBox.SelectedItem = PatternWeekly;
                return;
            }

            if (value is MonthlyRecurrencePattern monthlyPattern)
            {
                PopulateMonthlyPatternPanel(monthlyPattern);
                patternComboBox.SelectedItem = PatternMonthly;
                return;
            }

            throw new ArgumentException("Unknown pattern: " + value.GetType());
        }
    }

    /// <summary>
    /// Every branch ends with the start date from startDatePicker, so the date of first occurrence
    /// lives on the range.
    /// </summary>
    private RecurrenceRange SelectedRange
    {
        get
        {
            RecurrenceRange range;

            if (oneTimeOnlyRadioButton.Checked)
            {
                range = new NoRange();
            }
            else if (endAfterRadioButton.Checked)
            {
                range = new OccurrenceCountRange()
                {
                    Count = (int)occurrenceUpDown.Value
                };
            }
            else if (endByRadioButton.Checked)
            {
                // This may move the end-by picker one day later before its value is read, so
                // reading the range can change the control.
                CheckEndRangePicker();

                range = new EndDateRange();
                ((EndDateRange)range).SetStartAndEndDate(startDatePicker.Value.Date, endByRangePicker.Value);
            }
            else if (noEndDateRadioButton.Checked)
            {
                range = new EternalRange();
            }
            else
            {
                throw new InvalidOperationException("Unknown range type checked.");
            }

            range.StartDate = startDatePicker.Value.Date;
            return range;
        }
        set
        {
            startDatePicker.Value = value.StartDate;

            if (value is NoRange)
            {
                oneTimeOnlyRadioButton.Checked = true;
                return;
            }

            if (value is OccurrenceCountRange occurrenceRange)
            {
                endAfterRadioButton.Checked = true;
                occurrenceUpDown.Value = occurrenceRange.Count;
                return;
            }

            if (value is EndDateRange endDateRange)
            {
                endByRadioButton.Checked = true;

                // DateTimePicker rejects values below MinDate, so an earlier end date is raised to
                // MinDate first. The passed range object is changed as well.
                if (endDateRange.EndDate < endByRangePicker.MinDate)
                {
                    endDateRange.EndDate = endByRangePicker.MinDate;
                }

                endByRangePicker.Value = endDateRange.EndDate;

                return;
            }

            if (value is EternalRange)
            {
                noEndDateRadioButton.Checked = true;
                return;
            }

            throw new ArgumentException("Unknown range: " + value.GetType());
        }
    }

    /// <summary>
    /// Collects the names of the checked days through DayOfWeek.ToString: with Monday and Friday
    /// checked, HumanReadableDays becomes Monday, Friday in enum order.
    /// </summary>
    private RecurrencePattern WeeklyPatternFromPanel()
    {
        IList<string> days = new List<string>();

        foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
        {
            string day = d.ToString();

            if (_weeklyPatternCheckBoxes[(int)d].Checked)
            {
                days.Add(day);
            }
        }

        // The frequency comes from frequencyUpDown, which the designer limits to between 1 and 52
        // weeks.
        return new WeeklyRecurrencePattern
        {
            Frequency = (int)frequencyUpDown.Value,
            HumanReadableDays = days
        };
    }

    private RecurrencePattern MonthlyPatternFromPanel()
    {
        MonthlyRecurrencePattern pattern = new();

        if (specificDayRadioButton.Checked)
        {
            pattern.SpecificDay = (int)specificDayUpDown.Value;
            pattern.IsSpecificDay = true;
        }
        else if (dayOfMonthRadioButton.Checked)
        {
            pattern.SetWeekAndDay((DataModel.WeekOfMonth)weekOfMonthComboBox.SelectedItem, (DayOfWeek)dayOfWeekComboBox.SelectedItem);
        }
        else
        {
            throw new InvalidOperationException("Unknown monthly pattern day type checked.");
        }

        return pattern;
    }

    private void PopulateWeeklyPatternPanel(WeeklyRecurrencePattern wrp)
    {
        // NumericUpDown rejects values outside its range, so a frequency outside 1 to 52 makes
        // this assignment throw.
        frequencyUpDown.Value = wrp.Frequency;
        List<DayOfWeek> days = [.. wrp.Days];

        foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
        {
            _weeklyPatternCheckBoxes[(int)day].Checked = days.Contains(day);
        }
    }

    /// <summary>
    /// All three monthly inputs are filled whichever mode is set, so switching between the two
    /// radio buttons shows the stored values, not defaults.
    /// </summary>
    private void PopulateMonthlyPatternPanel(MonthlyRecurrencePattern mrp)
    {
        if (mrp.IsSpecificDay)
        {
            specificDayRadioButton.Checked = true;
        }
        else
        {
            dayOfMonthRadioButton.Checked = true;
        }

        specificDayUpDown.Value = mrp.SpecificDay;
        dayOfWeekComboBox.SelectedItem = mrp.Day;
        weekOfMonthComboBox.SelectedItem = mrp.Week;
    }

    /// <summary>
    /// A null selection counts as daily, which matches the fallback used in SelectedPattern.
    /// </summary>
    private bool IsDailyPatternChecked => patternComboBox.SelectedItem == null || PatternDaily.Equals(patternComboBox.SelectedItem.ToString(), StringComparison.InvariantCulture);

    private bool IsWeeklyPatternChecked => PatternWeekly.Equals(patternComboBox.SelectedItem?.ToString(), StringComparison.InvariantCulture);

    private bool IsMonthlyPatternChecked => PatternMonthly.Equals(patternComboBox.SelectedItem?.ToString(), StringComparison.InvariantCulture);

    /// <summary>
    /// The daily pattern has no options, so when it is selected both panels are hidden.
    /// </summary>
    private void CheckPattern()
    {
        weeklyPatternPanel.Visible = IsWeeklyPatternChecked;
        monthlyPatternPanel.Visible = IsMonthlyPatternChecked;

        if (IsMonthlyPatternChecked)
        {
            CheckMonthlyPattern();
        }
    }

    private void CheckMonthlyPattern()
    {
        specificDayUpDown.Enabled = specificDayRadioButton.Checked;
        weekOfMonthComboBox.Enabled = dayOfMonthRadioButton.Checked;
        dayOfWeekComboBox.Enabled = dayOfMonthRadioButton.Checked;
    }

    /// <summary>
    /// Only a one-time recurrence starting before today's local date is flagged. Ranges that repeat
    /// are never treated as expired here.
    /// </summary>
    private bool WouldProduceInvalidData
    {
        get
        {
            if (oneTimeOnlyRadioButton.Checked)
            {
                return startDatePicker.Value.Date < DateTime.Now.Date;
            }

            return false;
        }
    }

    /// <summary>
    /// A weekly pattern needs at least one checked day before OK is enabled. The description is
    /// rebuilt through the Recurrence getter on every call.
    /// </summary>
    private void CheckOkButton()
    {
        if (IsWeeklyPatternChecked)
        {
            okButton.Enabled = false;

            foreach (Forms.Controls.CheckLabel cb in _weeklyPatternCheckBoxes)
            {
                if (cb.Checked)
                {
                    okButton.Enabled = true;
                    break;
                }
            }
        }
        else
        {
            okButton.Enabled = true;
        }

        descriptionLabel.Text = Recurrence.ToString();
    }

    /// <summary>
    /// A one-time range disables the whole pattern group, and each end option enables only the
    /// input that belongs to it.
    /// </summary>
    private void CheckRange()
    {
        patternGroupBox.Enabled = !oneTimeOnlyRadioButton.Checked;
        occurrenceUpDown.Enabled = endAfterRadioButton.Checked;
        endByRangePicker.Enabled = endByRadioButton.Checked;
    }

    /// <summary>
    /// When the end-by date is not after the start date, it is moved forward by exactly one day.
    /// Start and end both on the 10th turn the end into the 11th. An end further before the start
    /// moves only one day.
    /// </summary>
    private void CheckEndRangePicker()
    {
        if (endByRangePicker.Enabled)
        {
            if (endByRangePicker.Value.Date <= startDatePicker.Value.Date)
            {
                endByRangePicker.Value = endByRangePicker.Value.AddDays(1);
            }
        }
    }

    /// <summary>
    /// Gets/sets whether the delete button shows.
    /// </summary>
    public bool ShowDeleteButton { get; set; }

    /// <summary>
    /// Visibility is set only from OnLoad.
    /// </summary>
    private void CheckShowDeleteButton() => deleteButton.Visible = ShowDeleteButton;

    /// <summary>
    /// Paste is enabled only while the clipboard holds data under this form's format;
    /// CopyToClipboard calls this again after copying.
    /// </summary>
    private void CheckPasteButton() => pasteButton.Enabled = Clipboard.ContainsData(DataFormatName);

    /// <summary>
    /// Gets whether the recurrence should be deleted.
    /// </summary>
    public bool WantsDelete { get; private set; }

    /// <summary>
    /// The designer gives the Delete button DialogResult.OK, so the dialog closes with OK and
    /// callers must check WantsDelete to tell a delete from a confirm.
    /// </summary>
    private void DeleteButton_Click(object? sender, EventArgs e) => WantsDelete = true;

    private void CopyButton_Click(object? sender, EventArgs e) => CopyToClipboard();

    /// <summary>
    /// The format name is the full name of the ClipboardRecurrence type, so copy and paste use the
    /// same key.
    /// </summary>
    private static string DataFormatName => typeof(ClipboardRecurrence).FullName!;

    private void CopyToClipboard()
    {
        var format = System.Windows.Forms.DataFormats.GetFormat(DataFormatName);
        DataObject dataObj = new();
        // The data is a ClipboardRecurrence built from a fresh snapshot of the form, stored
        // without automatic format conversion.
        dataObj.SetData(format.Name, false, new ClipboardRecurrence(Recurrence));
        // Passing false for copy means the data is not kept on the clipboard after the application
        // exits.
        Clipboard.SetDataObject(dataObj, false);

        CheckPasteButton();
    }

    private void PasteButton_Click(object? sender, EventArgs e) => PasteFromClipboard();

    /// <summary>
    /// Does nothing when the clipboard lacks the format or holds null. Otherwise the data is
    /// written into a new Recurrence, and assigning it through the setter refreshes every control.
    /// </summary>
    private void PasteFromClipboard()
    {
        var dataObj = Clipboard.GetDataObject();

        if (dataObj is not null && dataObj.GetDataPresent(DataFormatName))
        {
            ClipboardRecurrence? cr = (ClipboardRecurrence?)dataObj.GetData(DataFormatName);

            if (cr is not null)
            {
                Recurrence recurrence = new();
                cr.Write(recurrence);

                Recurrence = recurrence;
            }
        }
    }
}
