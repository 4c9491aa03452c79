/*
 * Holds a schedule's recurrence range and pattern as flat enum, number, date and day-array
 * properties, so the class can be marked serializable and later turned back into range and pattern
 * objects. The SelectedRange and SelectedPattern setters break an object down into these fields,
 * and their getters build a fresh object from them. The pattern getter reads RangeKind, so a
 * NoRange range gives a null pattern.
 */
using ContentManager.DataModel;
using ZalvaTro.PlayerManagerLink;
using System;
using System.Linq;

namespace ContentManager.UI.Schedules
{
	[Serializable]
	public abstract class ClipboardBase
	{
		/// <summary>
		/// RangeKind picks which range type SelectedRange builds; OccurrenceCount and EndDate are
		/// only read for their matching kind.
		/// </summary>
		public RecurrenceRangeKind RangeKind { get; set; }
		public int OccurrenceCount { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }

		/// <summary>
		/// PatternKind picks the pattern type; the monthly fields, WeeklyPatternDays, Frequency and
		/// HourlyPatternStartDateTime are each read only for their matching kind.
		/// </summary>
		public RecurrencePatternKind PatternKind { get; set; }
		public RecurrencePatternMonthlyKind MonthlyPatternKind { get; set; }
		public int MonthlyPatternSpecificDay { get; set; }
		public WeekOfMonth MonthlyPatternWeekOfMonth { get; set; }
		public DayOfWeek MonthlyPatternDayOfWeek { get; set; }
		public DayOfWeek[] WeeklyPatternDays { get; set; }
		public int Frequency { get; set; }
		public DateTime HourlyPatternStartDateTime { get; set; }

		public RecurrenceRange SelectedRange
		{
			// A new range is built on every read, so edits to the returned object are not kept
			// here; StartDate is applied to every kind after the switch.
			get
			{
				RecurrenceRange range;
				switch (RangeKind)
				{
					case RecurrenceRangeKind.None:
						range = new NoRange();
						break;
					case RecurrenceRangeKind.OccurrenceCount:
						range = new OccurrenceCountRange() { Count = OccurrenceCount };
						break;
					case RecurrenceRangeKind.EndDate:
						range = new EndDateRange();
						((EndDateRange)range).SetStartAndEndDate(StartDate, EndDate);
						break;
					case RecurrenceRangeKind.Eternal:
						range = new EternalRange();
						break;
					default:
						throw new InvalidOperationException("Unknown range type checked.");
				}
				range.StartDate = StartDate;
				return range;
			}
			set
			{
				// Only the date part of the start is kept, so a 14:30 start comes back at midnight
				// of the same day; EndDate is stored as given.
				StartDate = value.StartDate.Date;
				switch (value)
				{
					case NoRange noRange:
						RangeKind = RecurrenceRangeKind.None;
						return;
					case OccurrenceCountRange occurrenceCountRange:
						RangeKind = RecurrenceRangeKind.OccurrenceCount;
						OccurrenceCount = occurrenceCountRange.Count;
						return;
					case EndDateRange endDateRange:
						RangeKind = RecurrenceRangeKind.EndDate;
						EndDate = endDateRange.EndDate;
						return;
					case EternalRange:
						RangeKind = RecurrenceRangeKind.Eternal;
						return;
					default:
						throw new ArgumentException("Unknown range: " + value.GetType());
				}
			}
		}

		public RecurrencePattern SelectedPattern
		{
			get
			{
				RecurrencePattern pattern;
				// With no range there is no pattern, whatever PatternKind holds, so the range must
				// be stored before this getter gives a pattern.
				if (RangeKind == RecurrenceRangeKind.None)
				{
					pattern = null;
				}
				else
				{
					switch (PatternKind)
					{
						case RecurrencePatternKind.Daily:
							pattern = new DailyRecurrencePattern();
							break;
						case RecurrencePatternKind.Weekly:
							var weeklyPattern = new WeeklyRecurrencePattern()
							{
								Frequency = Frequency
							};
							// Days travel as strings in SerializableDays; if none were stored, the
							// new pattern keeps its own default days.
							if (WeeklyPatternDays != null)
								weeklyPattern.SerializableDays = WeeklyPatternDays.Select(d => d.ToString()).ToArray();
							pattern = weeklyPattern;
							break;
						case RecurrencePatternKind.Monthly:
							var monthlyPattern = new MonthlyRecurrencePattern();
							// The monthly kind decides which stored fields are used: the day
							// number, or the week and weekday pair.
							switch (MonthlyPatternKind)
							{
								case RecurrencePatternMonthlyKind.SpecificDay:
									monthlyPattern.IsSpecificDay = true;
									monthlyPattern.SpecificDay = MonthlyPatternSpecificDay;
									break;
								case RecurrencePatternMonthlyKind.SpecificWeek:
									monthlyPattern.SetWeekAndDay(MonthlyPatternWeekOfMonth, MonthlyPatternDayOfWeek);
									break;
								default:
									throw new InvalidOperationException("Unknown monthly pattern day type selected.");
							}
							pattern = monthlyPattern;
							break;
						case RecurrencePatternKind.Hourly:
							pattern = new HourlyRecurrencePattern() { StartDateTime = HourlyPatternStartDateTime };
							break;
						default:
							throw new InvalidOperationException("Unknown pattern selected.");
					}
				}
				return pattern;
			}
			set
			{
				// A null pattern only resets PatternKind to Daily; the other pattern fields keep
				// their old values.
				if (value == null)
				{
					PatternKind = RecurrencePatternKind.Daily;
					return;
				}
				switch (value)
				{
					case DailyRecurrencePattern daily:
						PatternKind = RecurrencePatternKind.Daily;
						return;
					case WeeklyRecurrencePattern weekly:
						PatternKind = RecurrencePatternKind.Weekly;
						// ToArray copies the days, so later changes to the pattern's Days do not
						// reach these fields.
						WeeklyPatternDays = weekly.Days.ToArray();
						Frequency = weekly.Frequency;
						return;
					case MonthlyRecurrencePattern monthly:
						PatternKind = RecurrencePatternKind.Monthly;
						// The day number and the week and weekday pair are both saved, whichever
						// kind is active.
						MonthlyPatternKind = monthly.IsSpecificDay ? RecurrencePatternMonthlyKind.SpecificDay : RecurrencePatternMonthlyKind.SpecificWeek;
						MonthlyPatternSpecificDay = monthly.SpecificDay;
						MonthlyPatternWeekOfMonth = monthly.Week;
						MonthlyPatternDayOfWeek = monthly.Day;
						return;
					case HourlyRecurrencePattern hourly:
						PatternKind = RecurrencePatternKind.Hourly;
						HourlyPatternStartDateTime = hourly.StartDateTime;
						return;
					default:
						throw new ArgumentException("Unknown pattern: " + value.GetType());
				}
			}
		}
	}
}
