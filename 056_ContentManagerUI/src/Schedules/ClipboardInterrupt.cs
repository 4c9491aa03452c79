/*
 * Copies an interruption's time of day, priority, range and pattern into the inherited
 * serializable fields with Read, and puts them onto another interruption with Write.
 */
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.Schedules
{
	[Serializable]
	public class ClipboardInterrupt : ClipboardBase
	{
		public ClipboardInterrupt() { }
		public ClipboardInterrupt(Interruption value)
		{
			Read(value);
		}

		public long TimeOfDayTicks { get; set; }
		public int Priority { get; set; }

		public void Read(Interruption value)
		{
			TimeOfDayTicks = value.TimeOfDayTicks;
			Priority = value.Priority;
			SelectedRange = value.Range;
			SelectedPattern = value.Pattern;
		}

		public void Write(Interruption value)
		{
			value.TimeOfDayTicks = TimeOfDayTicks;
			value.Priority = Priority;
			// The target gets newly built range and pattern objects, not the originals.
			value.Range = SelectedRange;
			value.Pattern = SelectedPattern;
		}
	}
}
