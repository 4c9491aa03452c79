/*
 * Copies a recurrence's start time, duration, all-day flag, range and pattern into serializable
 * fields with Read, and applies them to another recurrence with Write.
 */
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.Schedules
{
	[Serializable]
	public class ClipboardRecurrence : ClipboardBase
	{
		public ClipboardRecurrence() { }
		public ClipboardRecurrence(Recurrence value)
		{
			Read(value);
		}

		public long StartTimeTicks { get; set; }
		public long DurationTicks { get; set; }
		public bool IsAllDay { get; set; }

		public void Read(Recurrence value)
		{
			StartTimeTicks = value.StartTime.Ticks;
			DurationTicks = value.Duration.Ticks;
			IsAllDay = value.IsAllDay;
			SelectedRange = value.Range;
			SelectedPattern = value.Pattern;
		}

		public void Write(Recurrence value)
		{
			value.Range = SelectedRange;
			// TimeSpans are kept as ticks and restored exactly, so 36,000,000,000 ticks comes back
			// as one hour.
			value.SetStartTimeAndDuration(TimeSpan.FromTicks(StartTimeTicks), TimeSpan.FromTicks(DurationTicks));
			value.IsAllDay = IsAllDay;
			value.Pattern = SelectedPattern;
		}
	}
}
