using System;

namespace Signage.Contents
{
	/// <summary>
	/// Provides data for the <see cref="ContentPlayer.TransitionOutBegin" /> event.
	/// </summary>
	public class TransitionOutEventArgs : EventArgs
	{
		public readonly TimeSpan Duration;
		public readonly DateTime StartTimeUtc;

		/// <summary>
		/// Initializes a new <see cref="TransitionOutEventArgs"/> instance with the specified <paramref name="duration" />
		/// and <paramref name="startTimeUtc"/> parameters.
		/// </summary>
		/// <param name="duration">
		/// The <see cref="TimeSpan">duration</see> that the transition-out effect is expected to require.
		/// </param>
		/// <param name="startTimeUtc">
		/// The date/time of when the transition-out effect should start in Universal Coordinated Time (UTC).
		/// </param>
		public TransitionOutEventArgs(TimeSpan duration, DateTime startTimeUtc)
		{
			// Zero or negative durations are rejected, so consumers may divide by or schedule
			// against Duration.
			if (duration <= TimeSpan.Zero) {
				throw new ArgumentException("Duration must be positive.", nameof(duration));
			}

			Duration = duration;
			StartTimeUtc = startTimeUtc;
			// Defaults to true; a handler clears it to let the scheduler do the timing instead.
			PlayerShouldTime = true;
		}

		/// <summary>
		/// Gets / Sets whether or not the player should time the content so the scheduler does not need to.
		/// </summary>
		public bool PlayerShouldTime { get; set; }
	}
}
