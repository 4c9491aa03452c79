/*
 * Lets the user drag a guide line by its thumb: when a drag starts the thumb takes the GuideLine
 * from its DataContext, moves it along one axis on its Canvas for each drag step, and tells the
 * line when the drag is over.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ContentManager.UI.Wpf.Controls.Ruler
{
	public class GuideLineThumb : Thumb
	{
		private GuideLine _line;

		public GuideLineThumb()
		{
			DragStarted += This_DragStarted;
			DragDelta += This_DragDelta;
			DragCompleted += This_DragCompleted;
		}

		/// <summary>
		/// The line is resolved once per drag, so a DataContext that is not a GuideLine makes the
		/// later handlers do nothing.
		/// </summary>
		private void This_DragStarted(object sender, DragStartedEventArgs e)
		{
			_line = DataContext as GuideLine;
		}

		private void This_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (_line != null)
			{
				// A vertical line only moves left or right, and a horizontal line only moves up or
				// down. Each new offset is rounded to a whole unit, so the position stays
				// integral.
				if (_line.Orientation == Orientation.Vertical)
				{
					Canvas.SetLeft(_line, Math.Round(Canvas.GetLeft(_line) + e.HorizontalChange, 0));
				}
				else
				{
					Canvas.SetTop(_line, Math.Round(Canvas.GetTop(_line) + e.VerticalChange, 0));
				}
				_line.IsDragging();
			}
		}

		private void This_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			if (_line != null)
			{
				_line.DragComplete();
			}
		}
	}
}
