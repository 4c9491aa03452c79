/*
 * Event data holding a rectangle tracker and an array of trackable controls, both set only by the
 * constructor.
 */
using System;

namespace ContentManager.UI.Controls
{
	public class TrackedControlEventArgs : EventArgs
	{
		public readonly ITrackable[] TrackedControls;
		public readonly RectTracker RectTracker;

		public TrackedControlEventArgs(RectTracker rectTracker, ITrackable[] trackedControls)
		{
			RectTracker = rectTracker;
			TrackedControls = trackedControls;
		}
	}
}
