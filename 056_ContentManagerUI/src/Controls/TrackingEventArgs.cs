/*
 * Event data with a settable bounds rectangle and ResizeBorder value.
 */
using ContentManager.UI.Shared;
using System;
using System.Drawing;

namespace ContentManager.UI.Controls
{
	public class TrackingEventArgs : EventArgs
	{
		public Rectangle Bounds { get; set; }

		public ResizeBorder ResizeBorder { get; set; }
	}
}
