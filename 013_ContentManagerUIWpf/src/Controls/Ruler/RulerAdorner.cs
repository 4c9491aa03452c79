/*
 * Overlays a container with a top ruler, a left ruler and a corner box, placed on a clipped canvas
 * that sits above a zoom-scaled canvas of guide lines. Marker requests from either ruler create
 * guide lines. A temporary red line follows the pointer, and permanent lines can be dragged or
 * deleted. While a permanent line is dragged, the matching ruler shows its position. Dropping it
 * outside the canvas bounds removes it. ZoomScale reaches the rulers, the guide-line scale
 * transform and the length bindings through bindings. The show and lock flags and the line
 * positions go to and from LayoutUserSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ContentManager.UI.Shared.Settings;
using ZalvaTro.Base;
using Orientation = System.Windows.Controls.Orientation;

namespace ContentManager.UI.Wpf.Controls.Ruler
{
	public class RulerAdorner : AdornerBase
	{
		public static readonly DependencyProperty ZoomScaleProperty =
			DependencyProperty.Register("ZoomScale", typeof(double), typeof(RulerAdorner), new FrameworkPropertyMetadata(1D));

		/// <summary>
		/// One converter instance serves every length binding that CreateLengthBinding builds.
		/// </summary>
		private static readonly IMultiValueConverter LengthConverter = new ScaledLengthConverter();

		public const double RulerSize = 25;

		/// <summary>
		/// These small offsets are multiplied by ZoomScale in OnPropertyChanged. At zoom 2 the
		/// horizontal ruler starts at 25 + 0.15 × 2 = 25.3.
		/// </summary>
		private const double RulerHorizontalOffset = 0.15;
		private const double RulerVerticalOffset = 0.5;

		private readonly Grid _grid;
		private readonly Canvas _guideLineCanvas;
		private readonly UIElement _corner;
		private readonly UIElement _horizontalCorner;
		private readonly UIElement _verticalCorner;
		private readonly Controls.Ruler.Ruler _horizontalRuler;
		private readonly Controls.Ruler.Ruler _verticalRuler;

		/// <summary>
		/// There is at most one temporary line at a time. A new temporary request replaces it, and
		/// leaving a ruler removes it.
		/// </summary>
		private GuideLine _tempGuideLine;
		private bool _lockGuideLines = false;
		private bool _showGuideLines = true;
		private Brush _guideLineBrush = Brushes.Cyan;

		public double ZoomScale
		{
			get { return (double)GetValue(ZoomScaleProperty); }
			set { SetValue(ZoomScaleProperty, value); }
		}

		/// <summary>
		/// Returns a snapshot list, so loops that remove lines, such as ClearGuideLines, do not
		/// change the collection they are iterating over.
		/// </summary>
		public IEnumerable<GuideLine> GuideLines
		{
			get { return _guideLineCanvas.Children.OfType<GuideLine>().ToList(); }
		}

		public RulerAdorner(UIElement container) : base(container)
		{
			Canvas rulerCanvas = new Canvas
			{
				ClipToBounds = true,
			};

			// The ruler canvas follows the container's actual size, combined with ZoomScale
			// through LengthConverter.
			rulerCanvas.SetBinding(WidthProperty, CreateLengthBinding(container, ActualWidthProperty));
			rulerCanvas.SetBinding(HeightProperty, CreateLengthBinding(container, ActualHeightProperty));
			
			_horizontalRuler = new Controls.Ruler.Ruler
			{
				Orientation = Orientation.Horizontal,
				Height = RulerSize
			};
			// The horizontal ruler starts just past the corner square, and its width follows the
			// ruler canvas.
			Canvas.SetLeft(_horizontalRuler, RulerSize + RulerHorizontalOffset);
			_horizontalRuler.SetBinding(WidthProperty, new Binding(ActualWidthProperty.Name) { Source = rulerCanvas });
			ConfigureRuler(_horizontalRuler);
			rulerCanvas.Children.Add(_horizontalRuler);

			_verticalRuler = new Controls.Ruler.Ruler
			{
				Orientation = Orientation.Vertical,
				Width = RulerSize
			};
			Canvas.SetTop(_verticalRuler, RulerSize + RulerVerticalOffset);
			_verticalRuler.SetBinding(HeightProperty, new Binding(ActualHeightProperty.Name) {Source = rulerCanvas});
			ConfigureRuler(_verticalRuler);
			rulerCanvas.Children.Add(_verticalRuler);

			_corner = new Border
			{
				Background = Brushes.White,
				BorderBrush = Brushes.LightGray,
				BorderThickness = new Thickness(1),
				Height = RulerSize,
				Width = RulerSize
			};
			rulerCanvas.Children.Add(_corner);
			// ZIndex 2 keeps the corner above the rulers (1) and the corner strips (0), so the
			// rulers slide under it when Scroll moves them.
			System.Windows.Controls.Panel.SetZIndex(_corner, 2);

			// A 2-unit grey strip at the inner edge of the top band, where the horizontal ruler
			// meets the corner.
			_horizontalCorner = new Border
			{
				Background = Brushes.LightGray,
				BorderThickness = new Thickness(0),
				Height = RulerSize,
				Width = 2
			};
			Canvas.SetLeft(_horizontalCorner, RulerSize);
			rulerCanvas.Children.Add(_horizontalCorner);
			System.Windows.Controls.Panel.SetZIndex(_horizontalCorner, 0);

			_verticalCorner = new Border
			{
				Background = Brushes.LightGray,
				BorderThickness = new Thickness(0),
				Height = 2,
				Width = RulerSize
			};
			Canvas.SetTop(_verticalCorner, RulerSize);
			rulerCanvas.Children.Add(_verticalCorner);
			System.Windows.Controls.Panel.SetZIndex(_verticalCorner, 0);

			// The first row and the first column reserve the ruler bands. The guide lines live in
			// cell (1,1), below and to the right of the rulers.
			Grid innerGrid = new Grid();
			innerGrid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = new GridLength(RulerSize)
				});
			innerGrid.ColumnDefinitions.Add(
				new ColumnDefinition
				{
					Width = new GridLength(1, GridUnitType.Star)
				});
			innerGrid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = new GridLength(RulerSize)
				});
			innerGrid.RowDefinitions.Add(
				new RowDefinition
				{
					Height = new GridLength(1, GridUnitType.Star)
				});

			_guideLineCanvas = new Canvas
			{
				ClipToBounds = true,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top
			};
			Grid.SetColumn(_guideLineCanvas, 1);
			Grid.SetRow(_guideLineCanvas, 1);
			_guideLineCanvas.SetBinding(WidthProperty, CreateLengthBinding(container, ActualWidthProperty));
			_guideLineCanvas.SetBinding(HeightProperty, CreateLengthBinding(container, ActualHeightProperty));
			// The guide-line canvas is scaled through its LayoutTransform, so line positions stay
			// in unscaled canvas units. At zoom 2, a line at Left 100 shows 200 units into the
			// cell.
			ScaleTransform transform = new ScaleTransform();
			BindingOperations.SetBinding(transform, ScaleTransform.ScaleXProperty, new Binding(ZoomScaleProperty.Name) {Source = this});
			BindingOperations.SetBinding(transform, ScaleTransform.ScaleYProperty, new Binding(ZoomScaleProperty.Name) {Source = this});
			_guideLineCanvas.LayoutTransform = transform;
			innerGrid.Children.Add(_guideLineCanvas);
			
			_grid = new Grid();
			_grid.Children.Add(innerGrid);
			// The ruler canvas is added after the inner grid, so it is drawn on top of the guide
			// lines.
			_grid.Children.Add(rulerCanvas);

			Visuals.Add(_grid);
		}

		private void ConfigureRuler(Controls.Ruler.Ruler ruler)
		{
			// Each ruler's ZoomScale is bound to the adorner's own ZoomScale, so one zoom setting
			// drives both rulers.
			ruler.SetBinding(Controls.Ruler.Ruler.ZoomScaleProperty, new Binding(ZoomScaleProperty.Name) {Source = this});
			ruler.MarkerRequested += Ruler_MarkerRequested;
			ruler.MouseLeave += Ruler_MouseLeave;
			System.Windows.Controls.Panel.SetZIndex(ruler, 1);
		}

		/// <summary>
		/// Temporary lines are red, have no thumb, get no drag or delete handlers, and replace the
		/// previous temporary line. Permanent lines use the current brush, and their thumb is
		/// hidden while lines are locked. Every new line takes the current show/hide state.
		/// </summary>
		private void CreateMarker(RulerMarkerEventArgs e)
		{
			GuideLine guideLine = new GuideLine
			{
				BorderBrush = e.IsTemporary ? Controls.Ruler.Ruler.TempGuideColor : _guideLineBrush,
				Orientation = e.Orientation,
				ThumbVisibility = _lockGuideLines || e.IsTemporary ? Visibility.Collapsed : Visibility.Visible,
				Visibility = _showGuideLines ? Visibility.Visible : Visibility.Collapsed
			};
			if (!e.IsTemporary)
			{
				guideLine.Dragging += GuideLine_Dragging;
				guideLine.Dragged += GuideLine_Dragged;
				guideLine.DeleteRequested += GuideLine_DeleteRequested;
			}
			else
			{
				// Remove ignores null, so the first temporary request needs no check.
				Remove(_tempGuideLine);
				_tempGuideLine = guideLine;
			}

			// A vertical line is 1 unit wide and tracks the canvas height, with Left set to the
			// position. A horizontal line is 1 unit high and tracks the canvas width, with Top set
			// to the position.
			_guideLineCanvas.Children.Add(guideLine);
			if (e.Orientation == Orientation.Vertical)
			{
				guideLine.Width = 1;
				guideLine.SetBinding(HeightProperty, new Binding(ActualHeightProperty.Name) {Source = _guideLineCanvas});
				Canvas.SetLeft(guideLine, e.Position);
			}
			else
			{
				guideLine.Height = 1;
				guideLine.SetBinding(WidthProperty, new Binding(ActualWidthProperty.Name) {Source = _guideLineCanvas});
				Canvas.SetTop(guideLine, e.Position);
			}
		}

		private void Ruler_MarkerRequested(object sender, RulerMarkerEventArgs e)
		{
			// Requests are ignored while guide lines are hidden, so no new line can appear
			// invisibly from a ruler click.
			if (!_showGuideLines)
			{
				return;
			}
			// A permanent request is dropped when another permanent line of the same orientation
			// already has a rounded position close to it. For example, an existing vertical line
			// at Left 120.4 rounds to 120, so a request at 120 is ignored. The temporary line is
			// excluded from this check.
			if (!e.IsTemporary && GuideLines
				.Where(l => l.Orientation == e.Orientation && l != _tempGuideLine)
				.Any(l => DoubleUtil.AreClose(GetPosition(l), e.Position)))
			{
				return;
			}

			CreateMarker(e);
		}

		/// <summary>
		/// Leaving either ruler drops the temporary line.
		/// </summary>
		private void Ruler_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Remove(_tempGuideLine);
		}

		/// <summary>
		/// While a line is dragged, its rounded position is shown on the ruler that measures its
		/// axis.
		/// </summary>
		private void GuideLine_Dragging(object sender, EventArgs e)
		{
			GuideLine guideLine = sender as GuideLine;
			GetRuler(guideLine).ShowMarker(GetPosition(guideLine));
		}

		private void GuideLine_Dragged(object sender, EventArgs e)
		{
			// On drop, the marker is hidden and the line is kept only if it still lies within the
			// canvas.
			GuideLine guideLine = sender as GuideLine;
			GetRuler(guideLine).HideMarker();
			Remove(guideLine, GetPosition(guideLine), GetOuterBound(guideLine));
		}

		private void GuideLine_DeleteRequested(object sender, EventArgs e)
		{
			Remove(sender as GuideLine);
		}

		/// <summary>
		/// A line stays when 0 ≤ position ≤ outerBound. Otherwise it is removed, for example when
		/// it is dragged back onto a ruler or past the far edge.
		/// </summary>
		private void Remove(GuideLine guideLine, double position, double outerBound)
		{
			if (position < 0 || position > outerBound)
			{
				Remove(guideLine);
			}
		}

		/// <summary>
		/// Handlers are detached before the line leaves the canvas, so a removed line no longer
		/// calls back into the adorner. Null is a no-op because there may be no temporary line.
		/// </summary>
		private void Remove(GuideLine guideLine)
		{
			if (guideLine == null)
			{
				return;
			}
			guideLine.Dragging -= GuideLine_Dragging;
			guideLine.Dragged -= GuideLine_Dragged;
			guideLine.DeleteRequested -= GuideLine_DeleteRequested;
			_guideLineCanvas.Children.Remove(guideLine);
		}

		/// <summary>
		/// A vertical line has an X position, so it is reported on the horizontal ruler. A
		/// horizontal line is reported on the vertical ruler.
		/// </summary>
		private Controls.Ruler.Ruler GetRuler(GuideLine guideLine)
		{
			return guideLine.Orientation == Orientation.Vertical ? _horizontalRuler : _verticalRuler;
		}

		/// <summary>
		/// Math.Round uses banker's rounding by default: 2.5 becomes 2 and 3.5 becomes 4. Positions
		/// are compared and persisted in this rounded form.
		/// </summary>
		private static double GetPosition(GuideLine guideLine)
		{
			return Math.Round(guideLine.Orientation == Orientation.Vertical
				? Canvas.GetLeft(guideLine)
				: Canvas.GetTop(guideLine));
		}

		/// <summary>
		/// The outer bound is the canvas extent along the line's axis, minus the ruler band in
		/// unscaled units, passed through ScaledLengthConverter.Adjust. With a width of 800 and
		/// zoom 2, the value before Adjust is 800 − 25 / 2 = 787.5.
		/// </summary>
		private double GetOuterBound(GuideLine guideLine)
		{
			return ScaledLengthConverter.Adjust((guideLine.Orientation == Orientation.Vertical
				? _guideLineCanvas.ActualWidth
				: _guideLineCanvas.ActualHeight) - (RulerSize / ZoomScale), ZoomScale);
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// The grid fills the whole adorner area, and that area is returned unchanged.
			_grid.Arrange(new Rect(arrangeBounds));
			return arrangeBounds;
		}

		/// <summary>
		/// Keeps the rulers pinned to the visible edges while the content scrolls. The top ruler
		/// and its strip only follow the vertical offset, and the left ruler and its strip only
		/// follow the horizontal offset. With a vertical offset of 50 at zoom 1.5, the top items
		/// move to 75.
		/// </summary>
		public void Scroll(double horizontalOffset, double verticalOffset)
		{
			double x = horizontalOffset * ZoomScale;
			double y = verticalOffset * ZoomScale;
			Canvas.SetTop(_corner, y);
			Canvas.SetLeft(_corner, x);
			Canvas.SetTop(_horizontalRuler, y);
			Canvas.SetTop(_horizontalCorner, y);
			Canvas.SetLeft(_verticalRuler, x);
			Canvas.SetLeft(_verticalCorner, x);
		}

		public void ShowGuideLines(bool show)
		{
			// The flag is stored so that lines created later by CreateMarker take the same
			// visibility.
			_showGuideLines = show;
			foreach (GuideLine guideLine in GuideLines)
			{
				guideLine.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public void LockGuideLines(bool locked)
		{
			// The flag is stored so that lines created later get their thumb hidden or shown to
			// match.
			_lockGuideLines = locked;
			foreach (GuideLine guideLine in GuideLines)
			{
				guideLine.ThumbVisibility = locked ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public void ClearGuideLines()
		{
			// Each line is removed through Remove, so its handlers are detached. The GuideLines
			// snapshot allows removal inside the loop.
			foreach (GuideLine guideLine in GuideLines)
			{
				Remove(guideLine);
			}
		}

		public void SetGuideLineColor(Brush brush)
		{
			_guideLineBrush = brush;
			foreach (GuideLine guideLine in GuideLines)
			{
				guideLine.BorderBrush = brush;
			}
		}

		/// <summary>
		/// A null settings object leaves the current lines as they are. Otherwise, lines are
		/// cleared and the flags applied first, so that each recreated line picks up the flags in
		/// CreateMarker. Stored lines are rebuilt as permanent lines without the duplicate check in
		/// Ruler_MarkerRequested.
		/// </summary>
		public void ReadSettings(LayoutUserSettings settings)
		{
			if (settings == null)
			{
				return;
			}
			ClearGuideLines();
			ShowGuideLines(settings.ShowGuideLines);
			LockGuideLines(settings.LockGuideLines);
			if (settings.GuideLines != null)
			{
				foreach (GuideLineSetting guideLine in settings.GuideLines)
				{
					CreateMarker(new RulerMarkerEventArgs(Convert(guideLine.Orientation), guideLine.Position, false));
				}
			}
		}

		public void WriteSettings(LayoutUserSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			// Writes the current flags and the rounded position of every line on the canvas. The
			// GuideLines array is replaced as a whole.
			settings.ShowGuideLines = _showGuideLines;
			settings.LockGuideLines = _lockGuideLines;
			List<GuideLineSetting> list = new List<GuideLineSetting>();
			foreach (GuideLine guideLine in GuideLines)
			{
				list.Add(new GuideLineSetting
				{
					Orientation = Convert(guideLine.Orientation),
					Position = GetPosition(guideLine)
				});
			}
			settings.GuideLines = list.ToArray();
		}

		/// <summary>
		/// Any value other than Vertical maps to Horizontal, in both directions.
		/// </summary>
		private static ZalvaTro.Base.Orientation Convert(Orientation orientation)
		{
			return orientation == Orientation.Vertical ? ZalvaTro.Base.Orientation.Vertical : ZalvaTro.Base.Orientation.Horizontal;
		}

		private static Orientation Convert(ZalvaTro.Base.Orientation orientation)
		{
			return orientation == ZalvaTro.Base.Orientation.Vertical ? Orientation.Vertical : Orientation.Horizontal;
		}

		/// <summary>
		/// Combines the container's length and ZoomScale into one value through LengthConverter.
		/// When either source changes, the binding is updated.
		/// </summary>
		private BindingBase CreateLengthBinding(UIElement container, DependencyProperty lengthProperty)
		{
			return new MultiBinding
			{
				Converter = LengthConverter,
				Bindings =
				{
					new Binding(lengthProperty.Name) {Source = container},
					new Binding(ZoomScaleProperty.Name) {Source = this}
				}
			};
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// On a zoom change, only the small offsets are rescaled. At zoom 2 the vertical
			// ruler's Top becomes 25 + 0.5 × 2 = 26. The base call still runs for every property.
			if (e.Property == ZoomScaleProperty)
			{
				double zoomScale = (double)e.NewValue;
				Canvas.SetLeft(_horizontalRuler, RulerSize + RulerHorizontalOffset * zoomScale);
				Canvas.SetTop(_verticalRuler, RulerSize + RulerVerticalOffset * zoomScale);
			}
			base.OnPropertyChanged(e);
		}
	}
}
