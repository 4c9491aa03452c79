using System;

namespace ContentManager.UI.Timelines
{
	/// <summary>
	///
	/// a scale displaying a 1 second window
	///
	/// columns are frames at 29.97 frames per second,
	/// column width is the width of a frame.
	///
	/// </summary>
	public class FrameScale : TimelineScale
	{
		#region Fields (3)

		/// <summary>
		/// 10,000,000 / 29.97 truncates to 333,667 ticks per frame.
		/// </summary>
		private static readonly long TicksPerFrame =
			(long)Math.Truncate(10 * 1000 * 1000 / FramesPerSecond); // Ticks in one frame period.
		private const double FramesPerSecond = 29.97;
		private const double SecondsPerFrame = 1 / FramesPerSecond;
		private const double MillisecondsPerFrame = 1000 / FramesPerSecond;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="FrameScale"/> class.
		/// </summary>
		public FrameScale()
		{
			// One second covers 30 columns, F00 to F29.
			EndDate = StartDate.AddSeconds(1);
		}

		#endregion Constructors

		#region Methods (5)

		/// <summary>
		/// Milliseconds give whole 10,000-tick steps, and the modulus adds the sub-millisecond
		/// remainder.
		/// </summary>
		private static long TicksThisSecond(DateTime dt)
		{
			// the ticks elapsed within the current second
			return dt.Millisecond * 10L * 1000L + dt.Ticks % (10L * 1000L); // one millisecond = 10k ticks
		}

		///<inheritdoc />
		public override long TicksPerUnit(DateTime dt)
		{
			// all frames are the same width,
			// except the last one, which takes the rest of the second
			return Frame(dt) < 29 ? TicksPerFrame : (10*1000*1000) - TicksThisSecond(dt);
		}

		///<inheritdoc />
		protected override string LongCaption(DateTime dt)
		{
			return dt.ToString("HH:mm:ss") + " " + ShortCaption(dt);
		}

		private static int Frame(DateTime dt)
		{ // the ticks elapsed in this second, divided by the length of one frame
			return (int)(TicksThisSecond(dt)/TicksPerFrame);
		}

		///<inheritdoc />
		protected override string ShortCaption(DateTime dt)
		{
			return "F" + Frame(dt).ToString("00");
		}

		///<inheritdoc />
		protected override DateTime Truncate(DateTime dt)
		{
			// Rounds up to a whole millisecond, so frame 1 (33.37 ms) starts at 34 ms.
			int ms = (int)Math.Ceiling(Frame(dt)*MillisecondsPerFrame);
			return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, ms);
		}

		#endregion Methods
	}
}
