/*
 * Edits the report date range and playback options of a shared AuditSummaryState. Read stores the
 * state and picks a Calendar Assistant preset from the preferred-calendar setting. Choosing a
 * preset fills both pickers through AdvertiserUtils, and Previous and Next shift the range by one
 * period of that preset. Enter copies the state's dates and playback flag into the controls, and
 * Leave copies the pickers and both check boxes back. IsValid only requires the start to be no
 * later than the end.
 */
using System;
using System.Windows.Forms;
using ContentManager.Services;

namespace ContentManager.UI.Advertising
{
    public partial class AuditSummaryDateRangeControl : ContentManager.UI.EntityPropertiesControl
    {
        /// <summary>
        /// Shared state assigned by Read; Enter and Leave read and write it directly.
        /// </summary>
        private AuditSummaryState _state;

        public AuditSummaryDateRangeControl()
        {
            InitializeComponent();
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _state = (AuditSummaryState)value;
            // Selecting an index here raises listBoxDateHelper_SelectedIndexChanged, which fills
            // the pickers with that preset's range. Index 0 is Calendar Month; any other setting
            // value picks index 1, Standard Broadcast Month.
            if (AdvertisingSettings.Default.PreferredCalendar.Equals("Calendar"))
            {
                this.listBoxDateHelper.SetSelected(0, true);
            }
            else
            {
                this.listBoxDateHelper.SetSelected(1, true);
            }
            RaiseStateChanged();
        }

        public override bool IsValid
        {
            get
            {
                var valid = false;
                // The comparison uses the full DateTime values, including time of day. Equal
                // values count as valid, so a range that starts and ends on the same day is
                // accepted.
                if (dateTimePickerFrom.Value.CompareTo(dateTimePickerTo.Value)<=0)
                {
                    valid = true;
                }
                return valid;
            }
        }

        private void AuditSummaryDateRangeControl_Enter(object sender, EventArgs e)
        {
            // Enter replaces whatever range the preset selection in Read put in the pickers with
            // the dates held in the state.
            dateTimePickerFrom.Value = _state.StartDate;
            dateTimePickerTo.Value = _state.EndDate;
            _includePlaybackTimesCheckBox.Checked = _state.IncludePlaybackTimes;
            RaiseStateChanged();
        }

        private void AuditSummaryDateRangeControl_Leave(object sender, EventArgs e)
        {
            _state.StartDate = dateTimePickerFrom.Value;
            _state.EndDate = dateTimePickerTo.Value;
            _state.CheckNewData = chkNewData.Checked;
            _state.IncludePlaybackTimes = _includePlaybackTimesCheckBox.Checked;
        }

        private void listBoxDateHelper_SelectedIndexChanged(object sender, EventArgs e)
        {
            string item = (string)listBoxDateHelper.SelectedItem;
            if (item.Equals("Calendar Month"))
            {
                dateTimePickerFrom.Value = AdvertiserUtils.CalendarMonthStart();
                dateTimePickerTo.Value = AdvertiserUtils.CalendarMonthEnd();
            }
            else if (item.Equals("Standard Broadcast Month"))
            {
                dateTimePickerFrom.Value = AdvertiserUtils.StandardMonthStart();
                dateTimePickerTo.Value = AdvertiserUtils.StandardMonthEnd();
            }
            else if (item.Equals("One Week"))
            {
                dateTimePickerFrom.Value = AdvertiserUtils.GetMonday();
                dateTimePickerTo.Value = dateTimePickerFrom.Value.AddDays(6);
            }
            else if (item.Equals("Two Weeks"))
            {
                // To is set first, to six days after GetMonday's result, and From is then set 13
                // days earlier, giving a 14-day inclusive span. For example, if GetMonday returns
                // the 8th, To becomes the 14th and From the 1st.
                dateTimePickerTo.Value = AdvertiserUtils.GetMonday().AddDays(6);
                dateTimePickerFrom.Value = dateTimePickerTo.Value.AddDays(-13);
            }
            RaiseStateChanged();
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            string item = (string)listBoxDateHelper.SelectedItem;
            if (item.Equals("Calendar Month"))
            {
                // Month presets anchor on the first day of the To date's month and then step back
                // one month; for a range ending in March, the helpers receive 1 February.
                var start = new DateTime(dateTimePickerTo.Value.Year, dateTimePickerTo.Value.Month, 1);
                start = start.AddMonths(-1);
                dateTimePickerFrom.Value = AdvertiserUtils.CalendarMonthStart(start);
                dateTimePickerTo.Value = AdvertiserUtils.CalendarMonthEnd(start);
            }
            else if (item.Equals("Standard Broadcast Month"))
            {
                var start = new DateTime(dateTimePickerTo.Value.Year, dateTimePickerTo.Value.Month, 1);
                start = start.AddMonths(-1);
                dateTimePickerFrom.Value = AdvertiserUtils.StandardMonthStart(start);
                dateTimePickerTo.Value = AdvertiserUtils.StandardMonthEnd(start);
            }
            else if (item.Equals("One Week"))
            {
                // Week presets realign to GetMonday's result for the current From date before
                // stepping, so a range that was edited by hand is replaced. From moves back seven
                // days and To is set six days after it.
                var start = AdvertiserUtils.GetMonday(dateTimePickerFrom.Value);
                dateTimePickerFrom.Value = start.AddDays(-7);
                dateTimePickerTo.Value = dateTimePickerFrom.Value.AddDays(6);
            }
            else if (item.Equals("Two Weeks"))
            {
                var start = AdvertiserUtils.GetMonday(dateTimePickerFrom.Value);
                // Two Weeks steps back 14 days and keeps a 14-day inclusive span, with To set 13
                // days after From.
                dateTimePickerFrom.Value = start.AddDays(-14);
                dateTimePickerTo.Value = dateTimePickerFrom.Value.AddDays(13);
            }
            RaiseStateChanged();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            string item = (string)listBoxDateHelper.SelectedItem;
            if (item.Equals("Calendar Month"))
            {
                // Same anchoring as Previous but one month forward; a range ending in March passes
                // 1 April to the helpers.
                var start = new DateTime(dateTimePickerTo.Value.Year, dateTimePickerTo.Value.Month, 1);
                start = start.AddMonths(1);
                dateTimePickerFrom.Value = AdvertiserUtils.CalendarMonthStart(start);
                dateTimePickerTo.Value = AdvertiserUtils.CalendarMonthEnd(start);
            }
            else if (item.Equals("Standard Broadcast Month"))
            {
                var start = new DateTime(dateTimePickerTo.Value.Year, dateTimePickerTo.Value.Month, 1);
                start = start.AddMonths(1);
                dateTimePickerFrom.Value = AdvertiserUtils.StandardMonthStart(start);
                dateTimePickerTo.Value = AdvertiserUtils.StandardMonthEnd(start);
            }
            else if (item.Equals("One Week"))
            {
                 var start = AdvertiserUtils.GetMonday(dateTimePickerFrom.Value);
                dateTimePickerFrom.Value = start.AddDays(7);
                dateTimePickerTo.Value = dateTimePickerFrom.Value.AddDays(6);
            }
            else if (item.Equals("Two Weeks"))
            {
                var start = AdvertiserUtils.GetMonday(dateTimePickerFrom.Value);
                dateTimePickerFrom.Value = start.AddDays(14);
                dateTimePickerTo.Value = dateTimePickerFrom.Value.AddDays(13);
            }
            RaiseStateChanged();
        }

        private void dateTimePickerFrom_ValueChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }

        private void dateTimePickerTo_ValueChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }
    }

}
