/*
 * Thumb that resizes the LimitedResizeContent in its DataContext. The thumb's own alignment
 * decides which edge it drags, and the target is told when a drag starts and when it stops.
 */
using System;
using System.Windows.Controls.Primitives;

namespace ContentManager.UI.Wpf.Controls
{
	public class LimitedResizeThumb : Thumb
	{
		private LimitedResizeContent _control;

		public LimitedResizeThumb()
		{
			DragStarted += This_DragStarted;
			DragDelta += This_DragDelta;
			DragCompleted += This_DragCompleted;
		}

		private void This_DragStarted(object sender, DragStartedEventArgs e)
		{
			// The target is read once per drag; a thumb without a target still marks deltas
			// handled but changes nothing.
			_control = DataContext as LimitedResizeContent;
			if (_control != null)
			{
				_control.ResizeStarting();
			}
		}

		private void This_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (_control != null)
			{
				switch (VerticalAlignment)
				{
					case System.Windows.VerticalAlignment.Top:
						{
							// Dragging the top edge down shrinks the control, capped so its height
							// never drops below MinHeight: ActualHeight 100, MinHeight 40 and a
							// change of 80 give min(80, 60) = 60, so Height becomes 40.
							double verticalChange = Math.Min(e.VerticalChange, _control.ActualHeight - _control.MinHeight);
							_control.Height -= verticalChange;
							break;
						}
					case System.Windows.VerticalAlignment.Bottom:
						{
							// The sign is flipped for the bottom edge, so dragging down by 30
							// gives -30 and Height grows by 30; growth has no cap here.
							double verticalChange = Math.Min(-e.VerticalChange, _control.ActualHeight - _control.MinHeight);
							_control.Height -= verticalChange;
							break;
						}
				}

				switch (HorizontalAlignment)
				{
					case System.Windows.HorizontalAlignment.Left:
						{
							double horizontalChange = Math.Min(e.HorizontalChange, _control.ActualWidth - _control.MinWidth);
							_control.Width -= horizontalChange;
							break;
						}
					case System.Windows.HorizontalAlignment.Right:
						{
							double horizontalChange = Math.Min(-e.HorizontalChange, _control.ActualWidth - _control.MinWidth);
							_control.Width -= horizontalChange;
							break;
						}
				}
			}
			e.Handled = true;
		}

		private void This_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			if (_control != null)
			{
				_control.ResizeStopped();
			}
		}
	}
}
