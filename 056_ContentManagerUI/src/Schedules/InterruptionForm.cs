/*
 * Binds a modal dialog to an Interruption: the setter copies a range, a time of day and a
 * recurrence pattern into the controls, and the getter builds a new Interruption from the controls
 * each time it is read. Every control event goes through one of the Check* methods, which show or
 * enable the parts that match the current choice, keep the End By date after the first occurrence,
 * enable OK and refresh the description text. The caller reads Interruption, WantsDelete and
 * DialogResult after the dialog closes. Copy and Paste carry an Interruption through the clipboard
 * in a private data format.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.Schedules
{
    public partial class InterruptionForm : Form
    {
        /// <summary>
        /// These strings are the items added to patternComboBox, and the Is*PatternChecked
        /// properties compare the selected item's text against them, so renaming one changes both
        /// places.
        /// </summary>
        private const string PatternHourly = "Hourly";
        private const string PatternDaily = "Daily";
        private const string PatternWeekly = "Weekly";
        private const string PatternMonthly = "Monthly";

        /// <summary>
        /// True only inside the constructor's try block, so every handler skips its work while the
        /// controls are first filled. Because it is readonly, it cannot be used to suppress
        /// handlers later, for example inside the Interruption setter.
        /// </summary>
        private readonly bool _initializing;
        /// <summary>
        /// Indexed by (int)DayOfWeek, so the order must follow the enum from Sunday (0) to Saturday
        /// (6); for example, Wednesday is 3 and maps to wednesdayCheckBox.
        /// </summary>
        private readonly Forms.Controls.CheckLabel[] _weeklyPatternCheckBoxes;

        public InterruptionForm()
        {
            InitializeComponent();
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // Both panels sit at the same spot inside patternGroupBox, and CheckPattern shows at
            // most one of them.
            weeklyPatternPanel.Location = monthlyPatternPanel.Location = new System.Drawing.Point(10, 50);

            _initializing = true;
            try {
                // This order matches DayOfWeek, which is how WeeklyPatternFromPanel and
                // PopulateWeeklyPatternPanel find a day's box by its enum value.
                _weeklyPatternCheckBoxes = new[] {
                    sundayCheckBox,
                    mondayCheckBox,
                    tuesdayCheckBox,
                    wednesdayCheckBox,
                    thursdayCheckBox,
                    fridayCheckBox,
                    saturdayCheckBox,
                };
                foreach (var cb in _weeklyPatternCheckBoxes) {
                    cb.CheckedChanged += WeeklyPatternCheckBox_CheckedChanged;
                }

                GenerateWeekOfMonthValues();
                GenerateDayOfWeekValues();
                specificDayUpDown.Value = 1;
                weekOfMonthComboBox.SelectedIndex = 0;
                dayOfWeekComboBox.SelectedIndex = 0;
            }
            finally {
                _initializing = false;
            }

            // Runs after _initializing is cleared, so the setter's control changes fire their
            // handlers; for example, TimeOfDayPicker_ValueChanged sets the End By picker's MinDate
            // and the description is filled in.
            Interruption = new Interruption();

            timeOfDayPicker.Format = DateTimePickerFormat.Custom;
            timeOfDayPicker.CustomFormat = I18n.LocalCulture.DateTimeFormat.ShortDatePattern
                + " " + I18n.LocalCulture.DateTimeFormat.LongTimePattern;

            endByRangePicker.Format = DateTimePickerFormat.Custom;
            endByRangePicker.CustomFormat = I18n.LocalCulture.DateTimeFormat.ShortDatePattern;
        }

        // Event Handlers
        private void FrequencyUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckOkButton();
            }
        }

        /// <summary>
        /// Shared by all seven day boxes through the loop in the constructor; the OK button depends
        /// on at least one of them being checked.
        /// </summary>
        private void WeeklyPatternCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckOkButton();
            }
        }

        private void PatternComboBox_SelectedIndexChanged(
            object sender,
            EventArgs e)
        {
            if (!_initializing) {
                CheckPattern();
                CheckOkButton();
            }
        }

        /// <summary>
        /// Leaves the dialog open after showing the error; only valid data sets DialogResult to OK.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            if (WouldProduceInvalidData) {
                MessageBox.Show(
                    "Please select a date on or after today.",
                    "Invalid Data",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void WeekOfMonthComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckOkButton();
            }
        }

        private void DayOfWeekComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckOkButton();
            }
        }

        /// <summary>
        /// The paired day-of-month button needs no CheckMonthlyPattern call, because toggling
        /// either radio fires this handler for the button that is being checked or unchecked.
        /// </summary>
        private void SpecificDayRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckMonthlyPattern();
                CheckOkButton();
                if (specificDayRadioButton.Checked) {
                    specificDayUpDown.Focus();
                }
            }
        }

        private void DayOfMonthRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckOkButton();
                if (dayOfMonthRadioButton.Checked) {
                    weekOfMonthComboBox.Focus();
                }
            }
        }

        private void SpecificDayUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckOkButton();
            }
        }

        private void TimeOfDayPicker_ValueChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                // Keeps the End By picker from offering dates before the new start date;
                // CheckEndRangePicker then pushes an equal end date forward by one day.
                endByRangePicker.MinDate = timeOfDayPicker.Value.Date;
                CheckEndRangePicker();
                CheckOkButton();
            }
        }

        private void OccurrenceUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckOkButton();
            }
        }

        /// <summary>
        /// Each range radio fires CheckedChanged both when it is checked and when it is unchecked,
        /// so CheckRange runs twice per switch; focus moves only for the button that becomes
        /// checked.
        /// </summary>
        private void OneTimeOnlyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckRange();
                CheckOkButton();
            }
        }

        private void NoEndDateRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckRange();
                CheckOkButton();
            }
        }

        private void EndAfterRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckRange();
                CheckOkButton();
                if (endAfterRadioButton.Checked) {
                    occurrenceUpDown.Focus();
                }
            }
        }

        private void EndByRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckRange();
                CheckOkButton();
                if (endByRadioButton.Checked) {
                    endByRangePicker.Focus();
                }
            }
        }

        private void EndByRangePicker_ValueChanged(object sender, EventArgs e)
        {
            if (!_initializing) {
                CheckEndRangePicker();
                CheckOkButton();
            }
        }

        /// <summary>
        /// ShowDeleteButton is read here, so the caller must set it before showing the form. The
        /// clipboard is checked on each load so Paste reflects what is on it now.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CheckShowDeleteButton();
            CheckPasteButton();
            CheckOkButton();
        }

        /// <summary>
        /// The items are boxed WeekOfMonth values rather than strings, so MonthlyPatternFromPanel
        /// can cast SelectedItem straight back to the enum.
        /// </summary>
        private void GenerateWeekOfMonthValues()
        {
            weekOfMonthComboBox.Items.Clear();
            foreach (var week in Enum.GetValues(typeof(WeekOfMonth))) {
                weekOfMonthComboBox.Items.Add(week);
            }
        }

        private void GenerateDayOfWeekValues()
        {
            dayOfWeekComboBox.Items.Clear();
            foreach (var day in Enum.GetValues(typeof(DayOfWeek))) {
                dayOfWeekComboBox.Items.Add(day);
            }
        }

        // Properties
        public Interruption Interruption
        {
            // A new object is built on every read, and reading it can change the form: with End By
            // chosen, SelectedRange calls CheckEndRangePicker, which may move the End By date
            // forward.
            get {
                return new Interruption {
                    TimeOfDay = timeOfDayPicker.Value.TimeOfDay,
                    Pattern = SelectedPattern,
                    Range = SelectedRange
                };
            }
            // The order matters: SelectedRange writes the start date together with the picker's
            // current time, and the next line then keeps that date and swaps in value.TimeOfDay.
            set {
                // Select RadioButtons before timeOfDayPicker, to avoid overwriting date with initial value
                SelectedRange = value.Range;
                CheckRange();
                // For example, with the picker at 5/1 09:00 after the range is set and a TimeOfDay
                // of 14:30, the result is 5/1 14:30.
                timeOfDayPicker.Value = timeOfDayPicker.Value.Date + value.TimeOfDay;
                SelectedPattern = value.Pattern;
                CheckPattern();
            }
        }

        private RecurrencePattern SelectedPattern
        {
            get {
                // A one-time interruption has no pattern even if the combo box shows one. Daily is
                // tested before the others, and it also matches when nothing is selected.
                if (oneTimeOnlyRadioButton.Checked) {
                    return null;
                }
                else if (IsDailyPatternChecked) {
                    return new DailyRecurrencePattern();
                }
                else if (IsWeeklyPatternChecked) {
                    return WeeklyPatternFromPanel();
                }
                else if (IsMonthlyPatternChecked) {
                    return MonthlyPatternFromPanel();
                }
                else if (IsHourlyPatternChecked) {
                    return HourlyPatternFromPanel();
                }
                else {
                    throw new InvalidOperationException("Unknown pattern checked.");
                }
            }
            set {
                // A null pattern, as used for a one-time range, shows Daily in the combo box; the
                // getter still returns null while the one-time button is checked.
                if (value == null) {
                    patternComboBox.SelectedItem = PatternDaily;
                }
                else if (value is DailyRecurrencePattern) {
                    patternComboBox.SelectedItem = PatternDaily;
                }
                else if (value is WeeklyRecurrencePattern wrp) {
                    // The panel is filled before the combo box selection changes, so the handler
                    // that fires on that change already sees the new values.
                    PopulateWeeklyPatternPanel(wrp);
                    patternComboBox.SelectedItem = PatternWeekly;
                }
                else if (value is MonthlyRecurrencePattern mrp) {
                    PopulateMonthlyPatternPanel(mrp);
                    patternComboBox.SelectedItem = PatternMonthly;
                }
                else if (value is HourlyRecurrencePattern) {
                    patternComboBox.SelectedItem = PatternHourly;
                }
                else {
                    throw new ArgumentException("Unknown pattern: " + value?.GetType());
                }
            }
        }

        private RecurrenceRange SelectedRange
        {
            get {
                RecurrenceRange range;
                if (oneTimeOnlyRadioButton.Checked) {
                    range = new NoRange();
                }
                else if (endAfterRadioButton.Checked) {
                    range = OccurrenceCountRangeFromPanel();
                }
                else if (endByRadioButton.Checked) {
                    // This may move the End By date forward by one day before it is read, so the
                    // range it returns can differ from what was on screen.
                    CheckEndRangePicker();
                    range = EndDateRangeFromPanel();
                }
                else if (noEndDateRadioButton.Checked) {
                    range = new EternalRange();
                }
                else {
                    throw new InvalidOperationException("Unknown range type checked.");
                }
                // Every kind of range gets only the date part of the first-occurrence picker as
                // its start date; the time of day is stored on the Interruption.
                range.StartDate = timeOfDayPicker.Value.Date;
                return range;
            }
            set {
                // The date comes from the range and the time from the picker; for example, a
                // picker at 3/4 14:30 and a StartDate of 5/1 give 5/1 14:30.
                var curTime = timeOfDayPicker.Value.TimeOfDay;  // set timeOfDayPicker to keep time-of-day portion
                timeOfDayPicker.Value = value.StartDate + curTime;
                if (value is NoRange) {
                    oneTimeOnlyRadioButton.Checked = true;
                }
                else if (value is OccurrenceCountRange ocr) {
                    endAfterRadioButton.Checked = true;
                    PopulateOccurrenceCountRangePanel(ocr);
                }
                else if (value is EndDateRange edr) {
                    endByRadioButton.Checked = true;
                    PopulateEndDateRangePanel(edr);
                }
                else if (value is EternalRange) {
                    noEndDateRadioButton.Checked = true;
                }
                else {
                    throw new ArgumentException("Unknown range: " + value?.GetType());
                }
            }
        }

        /// <summary>
        /// Days are stored as enum names such as "Monday", listed in DayOfWeek order from Sunday.
        /// No checked box gives an empty list, which CheckOkButton prevents by disabling OK.
        /// </summary>
        private RecurrencePattern WeeklyPatternFromPanel()
        {
            IList<string> days = new List<string>();
            foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek))) {
                string humanReadibleDayOfWeek = d.ToString();
                if (_weeklyPatternCheckBoxes[(int)d].Checked) {
                    days.Add(humanReadibleDayOfWeek);
                }
            }
            return new WeeklyRecurrencePattern {
                Frequency = (int)frequencyUpDown.Value,
                HumanReadableDays = days
            };
        }

        /// <summary>
        /// Unlike the other patterns, this one keeps the full date and time of the first
        /// occurrence.
        /// </summary>
        private RecurrencePattern HourlyPatternFromPanel()
        {
            var start = timeOfDayPicker.Value;
            return new HourlyRecurrencePattern {
                StartDateTime = start
            };
        }

        private RecurrencePattern MonthlyPatternFromPanel()
        {
            var pattern = new MonthlyRecurrencePattern();
            if (specificDayRadioButton.Checked) {
                pattern.SpecificDay = (int)specificDayUpDown.Value;
                pattern.IsSpecificDay = true;
            }
            else if (dayOfMonthRadioButton.Checked) {
                // Both combo boxes get SelectedIndex 0 in the constructor, so SelectedItem has a
                // value here unless a later assignment replaced it.
                pattern.SetWeekAndDay(
                    (WeekOfMonth)weekOfMonthComboBox.SelectedItem,
                    (DayOfWeek)dayOfWeekComboBox.SelectedItem);
            }
            else {
                throw new InvalidOperationException(
                    "Unknown monthly pattern day type checked.");
            }

            return pattern;
        }

        private void PopulateWeeklyPatternPanel(WeeklyRecurrencePattern wrp)
        {
            // NumericUpDown rejects values outside its range, so Frequency must be between 1 and
            // 52 as set in the designer.
            frequencyUpDown.Value = wrp.Frequency;
            var days = wrp.Days.ToList();
            foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek))) {
                // Every box is written, so days checked earlier but absent from the pattern are
                // cleared.
                _weeklyPatternCheckBoxes[(int)d].Checked = days.Contains(d);
            }
        }

        private void PopulateMonthlyPatternPanel(MonthlyRecurrencePattern mrp)
        {
            if (mrp.IsSpecificDay) {
                specificDayRadioButton.Checked = true;
            }
            else {
                dayOfMonthRadioButton.Checked = true;
            }

            // All three controls are filled whatever the mode, so switching between Day and The
            // still shows the stored values. SpecificDay must be within 1 to 31, the range of
            // specificDayUpDown.
            specificDayUpDown.Value = mrp.SpecificDay;
            dayOfWeekComboBox.SelectedItem = mrp.Day;
            weekOfMonthComboBox.SelectedItem = mrp.Week;
        }

        private RecurrenceRange OccurrenceCountRangeFromPanel()
        {
            // occurrenceUpDown has a Minimum of 1 and keeps the default NumericUpDown Maximum, so
            // Count runs from 1 to 100.
            return new OccurrenceCountRange { Count = (int)occurrenceUpDown.Value };
        }

        private RecurrenceRange EndDateRangeFromPanel()
        {
            var range = new EndDateRange();
            // The start is the date part of the first-occurrence picker; the end is the picker's
            // full value.
            range.SetStartAndEndDate(timeOfDayPicker.Value.Date, endByRangePicker.Value);
            return range;
        }

        private void PopulateOccurrenceCountRangePanel(
            OccurrenceCountRange ocr)
        {
            occurrenceUpDown.Value = ocr.Count;
        }

        private void PopulateEndDateRangePanel(
            EndDateRange edr)
        {
            endByRangePicker.Value = edr.EndDate;
        }

        private bool IsHourlyPatternChecked =>
            PatternHourly.Equals(
                patternComboBox.SelectedItem?.ToString(),
                StringComparison.InvariantCulture
            );

        /// <summary>
        /// A null selection counts as Daily, which matches the SelectedPattern setter's choice for
        /// null.
        /// </summary>
        private bool IsDailyPatternChecked =>
            patternComboBox.SelectedItem == null ||
            PatternDaily.Equals(
                patternComboBox.SelectedItem.ToString(), 
                StringComparison.InvariantCulture
            );

        private bool IsWeeklyPatternChecked =>
            PatternWeekly.Equals(
                patternComboBox.SelectedItem?.ToString(), 
                StringComparison.InvariantCulture
            );

        private bool IsMonthlyPatternChecked =>
            PatternMonthly.Equals(
                patternComboBox.SelectedItem?.ToString(),
                StringComparison.InvariantCulture
            );

        /// <summary>
        /// With Hourly or Daily selected, both panels are hidden because neither needs extra input.
        /// </summary>
        private void CheckPattern()
        {
            weeklyPatternPanel.Visible = IsWeeklyPatternChecked;
            monthlyPatternPanel.Visible = IsMonthlyPatternChecked;
            if (IsMonthlyPatternChecked) {
                CheckMonthlyPattern();
            }
        }

        private void CheckMonthlyPattern()
        {
            specificDayUpDown.Enabled = specificDayRadioButton.Checked;
            weekOfMonthComboBox.Enabled = dayOfMonthRadioButton.Checked;
            dayOfWeekComboBox.Enabled = dayOfMonthRadioButton.Checked;
        }

        // Returns true if the definition on the InterruptionForm would produce
        // invalid data.  For example:
        //  - Trying to schedule something one-time and non-recurrent that has already passed.
        private bool WouldProduceInvalidData
        {
            get {
                var prohibiting =
                    oneTimeOnlyRadioButton.Checked &&
                    timeOfDayPicker.Value.Date < DateTime.Today;
                return prohibiting;
            }
        }

        /// <summary>
        /// For the weekly pattern, OK is enabled only when at least one day is checked; every other
        /// pattern leaves it enabled. The description is rebuilt from the Interruption getter, so
        /// it follows every change the handlers pass through here.
        /// </summary>
        private void CheckOkButton()
        {
            if (IsWeeklyPatternChecked) {
                okButton.Enabled = false;
                foreach (var cb in _weeklyPatternCheckBoxes) {
                    if (cb.Checked) {
                        okButton.Enabled = true;
                        break;
                    }
                }
            }
            else {
                okButton.Enabled = true;
            }
            descriptionLabel.Text = Interruption.ToString();
        }

        private void CheckRange()
        {
            // A one-time range disables the whole pattern box, matching SelectedPattern returning
            // null in that case.
            patternGroupBox.Enabled = !oneTimeOnlyRadioButton.Checked;
            occurrenceUpDown.Enabled = endAfterRadioButton.Checked;
            endByRangePicker.Enabled = endByRadioButton.Checked;
        }

        private void CheckEndRangePicker()
        {
            // Does nothing while End By is not selected, so other range choices leave the stored
            // end date alone.
            if (endByRangePicker.Enabled) {
                // Keep the End By date after the date of the first occurrence
                if (endByRangePicker.Value.Date <= timeOfDayPicker.Value.Date) {
                    // Moves the end date forward by a single day; for example, a start of 6/10 and
                    // an end of 6/10 give an end of 6/11.
                    endByRangePicker.Value = endByRangePicker.Value.AddDays(1);
                }
            }
        }

        public bool ShowDeleteButton { get; set; }

        private void CheckShowDeleteButton()
        {
            deleteButton.Visible = ShowDeleteButton;
        }

        public bool WantsDelete { get; private set; }

        /// <summary>
        /// The designer gives this button DialogResult.OK, so the dialog closes as if accepted, and
        /// the caller must check WantsDelete to tell a delete from a normal OK.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            WantsDelete = true;
        }

        private void CopyButton_Click(object sender, EventArgs e)
        {
            CopyToClipboard();
        }

        /// <summary>
        /// The full name of ClipboardInterrupt names the custom clipboard format, so copy and paste
        /// in any form of this type match.
        /// </summary>
        private static string DataFormatName => typeof(ClipboardInterrupt).FullName;

        private void CopyToClipboard()
        {
            var dataFormat = System.Windows.Forms.DataFormats.GetFormat(DataFormatName);
            var dataObject = new DataObject();
            dataObject.SetData(dataFormat.Name, false, new ClipboardInterrupt(Interruption));
            // With copy set to false, the clipboard data is not kept after the application exits.
            Clipboard.SetDataObject(dataObject, false);

            CheckPasteButton();  // probably true, once we have copied something
        }

        private void CheckPasteButton()
        {
            // Checked on load and after a copy, so data copied elsewhere while the form is open
            // does not enable Paste until the form is loaded again.
            pasteButton.Enabled = Clipboard.ContainsData(DataFormatName);
        }

        private void PasteButton_Click(object sender, EventArgs e)
        {
            PasteFromClipboard();
        }

        private void PasteFromClipboard()
        {
            var dataObject = Clipboard.GetDataObject();
            if (dataObject != null && dataObject.GetDataPresent(DataFormatName)) {
                var clipInterrupt = (ClipboardInterrupt)dataObject.GetData(DataFormatName);
                if (clipInterrupt != null) {
                    // The clipboard object writes into a new Interruption, and assigning it
                    // through the property repopulates every control and fires the usual handlers.
                    var dest = new Interruption();
                    clipInterrupt.Write(dest);

                    Interruption = dest;
                }
            }
        }
    }
}
