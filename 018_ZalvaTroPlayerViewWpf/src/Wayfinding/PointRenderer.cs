using System;
using System.Windows;
using System.Windows.Media;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.UtilWpf.ViewModels;

namespace ZalvaTro.PlayerViewWpf.Wayfinding
{
	/// <summary>
	/// Draws a route's path point as its PointAppearance says: a circle or square of Size device
	/// units centred on the point, filled with the appearance's colour (or the path's colour when
	/// ColorIsPathColor), framed with FrameColor at FrameThickness. MarkerShape.None draws nothing.
	/// </summary>
	public class PointRenderer
	{
		private readonly PointAppearance _appearance;
		private readonly Brush _fill;
		private readonly Pen? _frame;

		public PointRenderer(PointAppearance appearance, Color pathColor)
		{
			_appearance = appearance ?? throw new ArgumentNullException(nameof(appearance));

			var fill = new SolidColorBrush(appearance.ColorIsPathColor ? pathColor : ColorUtil.Convert(appearance.Color));
			fill.Freeze();
			_fill = fill;

			if (appearance.FrameThickness > 0)
			{
				var frame = new Pen(new SolidColorBrush(ColorUtil.Convert(appearance.FrameColor)), appearance.FrameThickness);
				frame.Freeze();
				_frame = frame;
			}
		}

		public void Render(Point center, DrawingContext dc)
		{
			var half = _appearance.Size / 2.0;
			switch (_appearance.Shape)
			{
				case MarkerShape.Circle:
					dc.DrawEllipse(_fill, _frame, center, half, half);
					break;
				case MarkerShape.Square:
					dc.DrawRectangle(_fill, _frame, new Rect(center.X - half, center.Y - half, _appearance.Size, _appearance.Size));
					break;
			}
		}

		/// <summary>
		/// True when <paramref name="position"/> falls on a point drawn at <paramref name="center"/>
		/// with <paramref name="appearance"/>, frame included.
		/// </summary>
		public static bool IsPositionWithinPoint(Point position, Point center, PointAppearance appearance)
		{
			var half = appearance.Size / 2.0 + Math.Max(0, appearance.FrameThickness) / 2.0;
			var dx = position.X - center.X;
			var dy = position.Y - center.Y;
			switch (appearance.Shape)
			{
				case MarkerShape.Circle:
					return dx * dx + dy * dy <= half * half;
				case MarkerShape.Square:
					return Math.Abs(dx) <= half && Math.Abs(dy) <= half;
				default:
					return false;
			}
		}
	}
}
