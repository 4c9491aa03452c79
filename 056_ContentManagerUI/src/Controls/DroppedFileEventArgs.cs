/*
 * Event data carrying the single dropped file for a DragDrop notification.
 */
using System;

namespace ContentManager.UI.Controls;

public class DroppedFileEventArgs : EventArgs
{
	public DroppedFile DroppedFile { get; }

	public DroppedFileEventArgs( DroppedFile f ) : base()
	{
		this.DroppedFile = f;
	}
}
