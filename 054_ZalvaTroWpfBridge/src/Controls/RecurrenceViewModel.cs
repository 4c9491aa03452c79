using System;
using ContentManager.DataModel;
using ZalvaTro.PlayerManagerLink;

namespace ZalvaTro.WpfBridge.Controls
{
    /// <summary>
    /// One editable recurrence of a deployment's polling schedule: how it repeats (pattern) and
    /// how it ends (range), read from and written back to a <see cref="Recurrence"/>.
    /// </summary>
    public class RecurrenceViewModel : ConfigurationViewModel
    {
        private RecurrenceRangeKind _rangeKind = RecurrenceRangeKind.Eternal;
        private RecurrencePatternKind _patternKind;
        private RecurrencePatternMonthlyKind _monthlyPatternKind;
        private int _occurrenceCount = 1;
        private DateTime _endDate = DateTime.Today;
        private int _dayOfMonth = 1;
        private WeekOfMonth _weekOfMonth;
        private DayOfWeek _dayOfWeek;
        private Recurrence _recurrence = new Recurrence();

        public RecurrenceRangeKind RangeKind
        {
            get { return _rangeKind; }
            set { Change(nameof(RangeKind), ref _rangeKind, value); }
        }

        public RecurrencePatternKind PatternKind
        {
            get { return _patternKind; }
            set { Change(nameof(PatternKind), ref _patternKind, value); }
        }

        public RecurrencePatternMonthlyKind MonthlyPatternKind
        {
            get { return _monthlyPatternKind; }
            set { Change(nameof(MonthlyPatternKind), ref _monthlyPatternKind, value); }
        }

        public int OccurrenceCount
        {
            get { return _occurrenceCount; }
            set { Change(nameof(OccurrenceCount), ref _occurrenceCount, value); }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { Change(nameof(EndDate), ref _endDate, value); }
        }

        public int DayOfMonth
        {
            get { return _dayOfMonth; }
            set { Change(nameof(DayOfMonth), ref _dayOfMonth, value); }
        }

        public WeekOfMonth WeekOfMonth
        {
            get { return _weekOfMonth; }
            set { Change(nameof(WeekOfMonth), ref _weekOfMonth, value); }
        }

        public DayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; }
            set { Change(nameof(DayOfWeek), ref _dayOfWeek, value); }
        }

        private void Change<T>(string propertyName, ref T field, T value)
        {
            if (Set(propertyName, ref field, value))
            {
                MarkDirty();
                IsValid = (_rangeKind != RecurrenceRangeKind.OccurrenceCount || _occurrenceCount > 0)
                    && (_patternKind != RecurrencePatternKind.Monthly || _monthlyPatternKind != RecurrencePatternMonthlyKind.SpecificDay
                        || (_dayOfMonth >= 1 && _dayOfMonth <= 31));
            }
        }

        public void Read(Recurrence recurrence)
        {
            _recurrence = new Recurrence();
            _recurrence.Assign(recurrence);

            switch (recurrence.Range)
            {
                case OccurrenceCountRange count: OccurrenceCount = count.Count; RangeKind = RecurrenceRangeKind.OccurrenceCount; break;
                case EndDateRange end: EndDate = end.EndDate; RangeKind = RecurrenceRangeKind.EndDate; break;
                case NoRange _: RangeKind = RecurrenceRangeKind.None; break;
                default: RangeKind = RecurrenceRangeKind.Eternal; break;
            }

            switch (recurrence.Pattern)
            {
                case WeeklyRecurrencePattern _: PatternKind = RecurrencePatternKind.Weekly; break;
                case HourlyRecurrencePattern _: PatternKind = RecurrencePatternKind.Hourly; break;
                case MonthlyRecurrencePattern monthly:
                    DayOfMonth = monthly.SpecificDay;
                    WeekOfMonth = monthly.Week;
                    DayOfWeek = monthly.Day;
                    MonthlyPatternKind = monthly.IsSpecificDay ? RecurrencePatternMonthlyKind.SpecificDay : RecurrencePatternMonthlyKind.SpecificWeek;
                    PatternKind = RecurrencePatternKind.Monthly;
                    break;
                default: PatternKind = RecurrencePatternKind.Daily; break;
            }

            MarkClean();
        }

        /// <summary>
        /// Writes the recurrence read, with the pattern and range this view model now holds.
        /// </summary>
        public void Write(Recurrence recurrence)
        {
            recurrence.Assign(_recurrence);

            switch (PatternKind)
            {
                case RecurrencePatternKind.Weekly:
                    if (!(recurrence.Pattern is WeeklyRecurrencePattern)) { recurrence.Pattern = new WeeklyRecurrencePattern(); }
                    break;
                case RecurrencePatternKind.Hourly:
                    if (!(recurrence.Pattern is HourlyRecurrencePattern)) { recurrence.Pattern = new HourlyRecurrencePattern(); }
                    break;
                case RecurrencePatternKind.Monthly:
                    recurrence.Pattern = new MonthlyRecurrencePattern
                    {
                        IsSpecificDay = MonthlyPatternKind == RecurrencePatternMonthlyKind.SpecificDay,
                        SpecificDay = DayOfMonth,
                        Week = WeekOfMonth,
                        SerializableDay = DayOfWeek,
                    };
                    break;
                default:
                    if (!(recurrence.Pattern is DailyRecurrencePattern)) { recurrence.Pattern = new DailyRecurrencePattern(); }
                    break;
            }

            switch (RangeKind)
            {
                case RecurrenceRangeKind.OccurrenceCount: recurrence.Range = new OccurrenceCountRange { Count = OccurrenceCount }; break;
                case RecurrenceRangeKind.EndDate: recurrence.Range = new EndDateRange { EndDate = EndDate }; break;
                case RecurrenceRangeKind.None: recurrence.Range = new NoRange(); break;
                default: recurrence.Range = new EternalRange(); break;
            }
        }
    }
}
