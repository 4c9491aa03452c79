/*
 * Maps a Recurrence to and from a flat JSON object. It covers a time-of-day window, a range kind
 * (Count, EndDate, Eternal or None) and a pattern kind (Weekly, Monthly or Daily) with their
 * settings. Setters keep the existing range or pattern object when it already has the needed type
 * and otherwise replace it, so setting count alone also switches the range to a count range.
 * Properties are applied in JSON order, so a later key can override the kind chosen by an earlier
 * one. Pattern getters return null unless a real range is set.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalvaTro.Serialization
{
	[Serializable]
	public class RecurrenceModel
	{
		/// <summary>
		/// Starts true and is cleared for good once startTime or duration is set, so a later
		/// isAllDay value is ignored.
		/// </summary>
		bool _canSetIsAllDay = true;

		public RecurrenceModel()
		{
			Recurrence = new ContentManager.DataModel.Recurrence();
		}

		public RecurrenceModel(ContentManager.DataModel.Recurrence recurrence)
		{
			Recurrence = recurrence ?? throw new ArgumentNullException(nameof(recurrence));
		}

		[JsonPropertyName("isAllDay")]
		public bool IsAllDay
		{
			get => Recurrence.IsAllDay;
			set
			{
				// If IsAllDay is true before 
				// setting the start time and the duration 
				// to non zero values we are losing the layout data. 
				if (_canSetIsAllDay)
				{
					// Applied only while neither time has been set. If isAllDay comes first in the
					// JSON, a following startTime or duration still forces it back to false.
					Recurrence.IsAllDay = value;
				}
			}
		}

		[JsonPropertyName("startTime")]
		public string StartTime
		{
			// Time values are emitted only for timed recurrences; an all-day recurrence writes
			// null.
			get =>
				Recurrence.IsAllDay == false ?
					Recurrence.StartTime.ToString() : null;
			set
			{
				// Setting a time forces a timed recurrence and locks out IsAllDay.
				Recurrence.IsAllDay = false;
				_canSetIsAllDay = false;

				// TimeSpan.Parse("09:30") gives 9.5 h, stored as 342,000,000,000 ticks. Bad text
				// throws FormatException, and null throws ArgumentNullException.
				Recurrence.StartTimeTicks = TimeSpan.Parse(value).Ticks;
			}
		}

		[JsonPropertyName("duration")]
		public string Duration
		{
			get =>
			  Recurrence.IsAllDay == false ?
				  Recurrence.Duration.ToString() : null;
			set
			{
				Recurrence.IsAllDay = false;
				_canSetIsAllDay = false;


				// Parsed the same way as StartTime, e.g. "01:00:00" stores 36,000,000,000 ticks.
				Recurrence.DurationTicks = TimeSpan.Parse(value).Ticks;
			}
		}

		[JsonPropertyName("startDate")]
		public DateTime StartDate
		{
			// Goes through Recurrence.Range, which must be non-null for both get and set.
			get => Recurrence.Range.StartDate;
			set => Recurrence.Range.StartDate = value;
		}

		[JsonPropertyName("range")]
		public string RangeType
		{
			get
			{
				// A null range matches no case and falls to "None", as do range types not listed
				// here.
				switch (Recurrence.Range)
				{
					case ContentManager.DataModel.OccurrenceCountRange _:
						return "Count";

					case ContentManager.DataModel.EndDateRange _:
						return "EndDate";

					case ContentManager.DataModel.EternalRange _:
						return "Eternal";

					default: return "None";
				}
			}
			set
			{
				// The start date is captured before Range is replaced, so a newly created range
				// keeps it.
				DateTime start = StartDate;
				switch (value)
				{
					case "Count":
						{
							// A range that is already a count range keeps its count. Otherwise a
							// new one carries over only the start date.
							Recurrence.Range =
								Recurrence.Range as ContentManager.DataModel.OccurrenceCountRange ??
								new ContentManager.DataModel.OccurrenceCountRange()
								{
									StartDate = start
								};
							break;
						}

					case "EndDate":
						{
							Recurrence.Range =
								Recurrence.Range as ContentManager.DataModel.EndDateRange ??
								new ContentManager.DataModel.EndDateRange()
								{
									StartDate = start
								};
							break;
						}

					case "Eternal":
						{
							Recurrence.Range =
								Recurrence.Range as ContentManager.DataModel.EternalRange ??
								new ContentManager.DataModel.EternalRange()
								{
									StartDate = start
								};
							break;
						}

					// Any other string, including null, selects NoRange.
					default:
						{
							Recurrence.Range =
								Recurrence.Range as ContentManager.DataModel.NoRange ??
								new ContentManager.DataModel.NoRange()
								{
									StartDate = start
								};
							break;
						}
				}
			}
		}

		[JsonPropertyName("count")]
		public int? Count
		{
			get
			{
				switch (Recurrence.Range)
				{
					case ContentManager.DataModel.OccurrenceCountRange countRange:
						return countRange.Count;

					default: return null;
				}
			}
			set
			{
				if (value != null)
				{
					// Switches the range to a count range if needed, so count overrides an earlier
					// range kind. The right-hand side reads StartDate from the old range before
					// the assignment, and the assigned value is cast back to reach Count.
					var countRange = (ContentManager.DataModel.OccurrenceCountRange)(Recurrence.Range =
						Recurrence.Range as ContentManager.DataModel.OccurrenceCountRange ??
						new ContentManager.DataModel.OccurrenceCountRange()
						{
							StartDate = StartDate
						});

					countRange.Count = value.Value;
				}
			}
		}

		[JsonPropertyName("endDate")]
		public DateTime? EndDate
		{
			get
			{
				switch (Recurrence.Range)
				{
					case ContentManager.DataModel.EndDateRange dateRange:
						// Without an EndTime, the stored EndDate is returned unchanged.
						if (!dateRange.EndTime.HasValue)
						{
							return dateRange.EndDate;
						}

						DateTime end = dateRange.EndDate;
						// Adds the stored time-of-day, e.g. EndTime 17:30 adds 17.5 h to EndDate.
						return end.AddTicks(dateRange.EndTime.Value.Ticks);

					default: return null;
				}
			}
			set
			{
				if (value != null)
				{
					// Like count, setting endDate switches the range to an EndDateRange, carrying
					// over the old start date.
					var dateRange = (ContentManager.DataModel.EndDateRange)(Recurrence.Range =
						// If there's already a date range use it,
						// otherwise create one and pass the start date if known
						Recurrence.Range as ContentManager.DataModel.EndDateRange ??
						new ContentManager.DataModel.EndDateRange()
						{
							StartDate = StartDate
						});

					dateRange.EndDate = value.Value;

					DateTime end = value.Value;
					// Midnight of the same day with the same Kind, so the difference is exactly
					// the time-of-day part.
					DateTime endDefaultDate =
						new DateTime(
							end.Year, end.Month, end.Day,
							0, 0, 0, end.Kind);

					// An end at 17:30 gives delta 630,000,000,000 ticks and EndTime 17:30. At
					// exactly midnight the delta is 0, and EndTime keeps whatever value it had.
					long delta = end.Ticks - endDefaultDate.Ticks;
					if (delta > 0)
					{
						dateRange.EndTime = TimeSpan.FromTicks(delta);
					}
				}
			}
		}

		[JsonPropertyName("pattern")]
		public string PatternType
		{
			get
			{
				// With no range or NoRange, the pattern is reported as null whatever Pattern
				// holds.
				switch (Recurrence.Range)
				{
					case null: return null;
					case ContentManager.DataModel.NoRange _: return null;
				}

				switch (Recurrence.Pattern)
				{
					case ContentManager.DataModel.WeeklyRecurrencePattern _: return "Weekly";
					case ContentManager.DataModel.MonthlyRecurrencePattern _: return "Monthly";
					case ContentManager.DataModel.DailyRecurrencePattern _: return "Daily";

					default: return null;
				}
			}

			set
			{
				// Unknown strings and null leave Pattern unchanged. An existing pattern of the
				// requested type is kept with its settings.
				switch (value)
				{
					case "Weekly":
						{
							Recurrence.Pattern =
								Recurrence.Pattern as ContentManager.DataModel.WeeklyRecurrencePattern ??
								new ContentManager.DataModel.WeeklyRecurrencePattern();
							break;
						}

					case "Monthly":
						{
							Recurrence.Pattern =
								Recurrence.Pattern as ContentManager.DataModel.MonthlyRecurrencePattern ??
								new ContentManager.DataModel.MonthlyRecurrencePattern();
							break;
						}

					case "Daily":
						{
							Recurrence.Pattern =
								Recurrence.Pattern as ContentManager.DataModel.DailyRecurrencePattern ??
								new ContentManager.DataModel.DailyRecurrencePattern();
							break;
						}
				}

			}
		}

		[JsonPropertyName("weeklyFrequency")]
		public int? Weeklyrequency
		{
			get
			{
				// This range guard is repeated in each pattern getter below, so pattern fields
				// disappear from output when no range is set.
				if (Recurrence.Range != null &&
					(Recurrence.Range is ContentManager.DataModel.NoRange) == false)
				{
					switch (Recurrence.Pattern)
					{
						case ContentManager.DataModel.WeeklyRecurrencePattern pattern:
							return pattern.Frequency;
					}
				}

				return null;
			}
			set
			{
				if (value != null)
				{
					// Any frequency value turns the pattern into a weekly one, replacing a monthly
					// or daily pattern.
					var pattern = (ContentManager.DataModel.WeeklyRecurrencePattern)(Recurrence.Pattern =
						Recurrence.Pattern as ContentManager.DataModel.WeeklyRecurrencePattern ??
						new ContentManager.DataModel.WeeklyRecurrencePattern());

					pattern.Frequency = value.Value;
				}
			}
		}

		[JsonPropertyName("days")]
		public System.Collections.Generic.IEnumerable<int> Days
		{
			get
			{
				if (Recurrence.Range != null &&
					(Recurrence.Range is ContentManager.DataModel.NoRange) == false)
				{
					if (Recurrence.Pattern is ContentManager.DataModel.WeeklyRecurrencePattern pattern)
					{
						// Days are written as numbers, Sunday 0 through Saturday 6.
						var days = new System.Collections.Generic.List<int>(
							pattern.Days.Count());

						foreach (DayOfWeek day in pattern.Days)
						{
							days.Add((int)day);
						}

						return days;
					}
				}

				return null;
			}
			set
			{
				// We support no 'day'.
				// In which case the current weekday of Recurrence.Range.StartDate is used.
				if (value != null &&
					value.Any())
				{
					// The pattern is switched to weekly before the days are checked, so an invalid
					// day throws only after Pattern has already changed.
					var pattern = (ContentManager.DataModel.WeeklyRecurrencePattern)(Recurrence.Pattern =
						Recurrence.Pattern as ContentManager.DataModel.WeeklyRecurrencePattern ??
						new ContentManager.DataModel.WeeklyRecurrencePattern());

					var days = new
						System.Collections.Generic.List<string>(value.Count());

					foreach (int day in value)
					{
						// Only 0 to 6 pass, so 7 or -1 throws JsonException.
						if (day < 0 || day > (int)System.DayOfWeek.Saturday)
						{
							throw new JsonException($"Invalid day number {day} supplied for weekly recurrence pattern. " +
								$"It must be a value in the range from {(int)System.DayOfWeek.Sunday} to {(int)System.DayOfWeek.Saturday} (incl).");
						}

						string humanReadableday = ((DayOfWeek)day).ToString();

						// Duplicates are dropped, so [1, 1, 3] becomes Monday and Wednesday.
						if (days.Contains(humanReadableday) == false)
						{
							days.Add(humanReadableday);
						}
					}

					// Use HumanReadableDays here, because 
					// HumanReadableDays is translated into a list of DayOfWeek objects
					// in the WeeklyRecurrencePattern.
					pattern.HumanReadableDays = days;
				}
			}
		}

		[JsonPropertyName("isSpecificDay")]
		public bool? IsSpecificDay
		{
			get
			{
				if (Recurrence.Range != null &&
					(Recurrence.Range is ContentManager.DataModel.NoRange) == false)
				{
					switch (Recurrence.Pattern)
					{
						case ContentManager.DataModel.MonthlyRecurrencePattern patern:
							// Daily and weekly patterns report null here.
							return patern.IsSpecificDay;
					}
				}

				return null;
			}
			set
			{
				if (value != null)
				{
					var pattern = (ContentManager.DataModel.MonthlyRecurrencePattern)(Recurrence.Pattern =
						Recurrence.Pattern as ContentManager.DataModel.MonthlyRecurrencePattern ??
						new ContentManager.DataModel.MonthlyRecurrencePattern());

					pattern.IsSpecificDay = value.Value;
				}
			}
		}

		[JsonPropertyName("specificDay")]
		public int? SpecificDay
		{
			get
			{
				if (Recurrence.Range != null &&
					(Recurrence.Range is ContentManager.DataModel.NoRange) == false)
				{
					switch (Recurrence.Pattern)
					{
						// Reported only in specific-day mode, so dayOfWeek and weekOfMonth are the
						// alternatives in the other mode.
						case ContentManager.DataModel.MonthlyRecurrencePattern pattern
							when pattern.IsSpecificDay:

							return pattern.SpecificDay;
					}
				}

				return null;
			}
			set
			{
				if (value != null)
				{
					// Throw is day <= 0, because we don't support object in the 
					// blue month.

					var day = value.Value;
					// Checked before the pattern changes. The bound is 31 for every month, so 31
					// passes here for any month.
					if (day < 1 || day > 31)
					{
						throw new JsonException($"Invalid day of month {day} supplied for monthly recurrence pattern. " +
							$"It must be a value in the range from 1 to 31 (incl).");
					}

					var pattern = (ContentManager.DataModel.MonthlyRecurrencePattern)(Recurrence.Pattern =
						Recurrence.Pattern as ContentManager.DataModel.MonthlyRecurrencePattern ??
						new ContentManager.DataModel.MonthlyRecurrencePattern());

					// Setting specificDay alone selects day-of-month mode. A later dayOfWeek or
					// weekOfMonth in the same JSON switches it back off.
					pattern.IsSpecificDay = true;
					pattern.SpecificDay = value.Value;
				}
			}
		}

		[JsonPropertyName("dayOfWeek")]
		public int? DayOfWeek
		{
			get
			{
				if (Recurrence.Range != null &&
					(Recurrence.Range is ContentManager.DataModel.NoRange) == false)
				{
					switch (Recurrence.Pattern)
					{
						// The Day enum is written as its number, e.g. Wednesday gives 3.
						case ContentManager.DataModel.MonthlyRecurrencePattern pattern when
						pattern.IsSpecificDay == false:

							return (int)pattern.Day;
					}
				}

				return null;
			}
			set
			{
				if (value != null)
				{
					var day = value.Value;
					if (day < (int)System.DayOfWeek.Sunday || day > (int)System.DayOfWeek.Saturday)
					{
						throw new JsonException($"Invalid day of week {day} supplied for monthly recurrence pattern. " +
						$"It must be a value in the range from {(int)System.DayOfWeek.Sunday} to {(int)System.DayOfWeek.Saturday} (incl).");
					}

					var pattern = (ContentManager.DataModel.MonthlyRecurrencePattern)(
						Recurrence.Pattern =
						Recurrence.Pattern as ContentManager.DataModel.MonthlyRecurrencePattern ??
						new ContentManager.DataModel.MonthlyRecurrencePattern());

					pattern.IsSpecificDay = false;
					// Stored as the enum name through SerializableDayOfWeek, e.g. 3 becomes
					// "Wednesday".
					pattern.SerializableDayOfWeek = ((System.DayOfWeek)value.Value).ToString();
				}
			}
		}

		[JsonPropertyName("weekOfMonth")]
		public int? WeekOfMonth
		{
			get
			{
				if (Recurrence.Range != null &&
					(Recurrence.Range is ContentManager.DataModel.NoRange) == false)
				{
					switch (Recurrence.Pattern)
					{
						case ContentManager.DataModel.MonthlyRecurrencePattern pattern when
						pattern.IsSpecificDay == false:

							return (int)pattern.Week;
					}
				}

				return null;
			}
			set
			{
				if (value != null)
				{
					var week = value.Value;
					// Only 0 to 4 pass; the number is then cast directly to WeekOfMonth.
					if (week < 0 || week > 4)
					{
						throw new JsonException($"Invalid week of month {week} supplied for monthly recurrence pattern. " +
						$"It must be a value in the range from 0 to 4 (incl).");
					}

					var pattern = (ContentManager.DataModel.MonthlyRecurrencePattern)(
						Recurrence.Pattern =
						Recurrence.Pattern as ContentManager.DataModel.MonthlyRecurrencePattern ??
						new ContentManager.DataModel.MonthlyRecurrencePattern());

					pattern.IsSpecificDay = false;
					pattern.Week = (ContentManager.DataModel.WeekOfMonth)value.Value;
				}
			}
		}

		[JsonIgnore]
		public ContentManager.DataModel.Recurrence Recurrence { get; private set; }
	}
}
