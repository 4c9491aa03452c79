/*
 * A canvas that draws a 1-unit outline in Ruler.BorderColor and resizes that outline to its own
 * actual size whenever it changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace ContentManager.UI.Wpf.Controls.Ruler
{
	public class RulerBorder : Canvas
	{
		private Rectangle _border;

		public RulerBorder()
		{
			Initialize();
			SizeChanged += This_SizeChanged;
		}

		private void Initialize()
		{
			// At construction ActualWidth and ActualHeight are still 0, so the outline has no size
			// until the first SizeChanged.
			_border = new Rectangle
			{
				Stroke = Controls.Ruler.Ruler.BorderColor,
				StrokeThickness = 1,
				Width = ActualWidth,
				Height = ActualHeight
			};
			SetLeft(_border, 0);
			SetTop(_border, 0);
			Children.Add(_border);
		}

		private void This_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			_border.Width = ActualWidth;
			_border.Height = ActualHeight;
		}
	}
}
