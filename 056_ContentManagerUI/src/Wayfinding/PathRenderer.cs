/*
 * Draws a set of wayfinding paths onto a floor plan, each as connected line segments with optional
 * arrow heads and a marker at every point. Draw creates the pens and brushes for one pass and
 * draws the paths that are not selected first, then the selected path last so it lies on top. For
 * each path, DrawPath stores the points and the selected flag in fields, and the segment, arrow
 * and point helpers read them. Those helpers throw unless they run inside Draw, because the
 * drawing objects exist only during that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro;
using static Logging;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Wayfinding
{
	class PathRenderer : FeatureEditorRenderer
	{
		private readonly IEnumerable<Path> _paths;

		#region Optional Properties

		public Color SelectedPathColor { get; set; }
        public Color UnselectedPathColor { get; set; }
		public bool WantArrows { get; set; }
		public int UnselectedPathPointRadius { get; set; }
		public int SelectedPathPointRadius { get; set; }

		/// <remarks>
		///		Set to -1 for none.
		/// </remarks>
		public int SelectedPathIndex { get; set; }

		/// <remarks>
		///		Set to -1 for none.
		/// </remarks>
		public int CapturedPathPointIndex { get; set; }

        public int CapturedPointRadius { get; set; }

		#endregion

		public PathRenderer(IEnumerable<Path> paths, FloorPlanViewer floorPlanViewer,
			Graphics graphics)
			: base(floorPlanViewer, graphics)
		{
			// The -1 defaults mean no path is selected and no point is captured. Plain points get
			// radius 3 and the captured point gets 6.
			SelectedPathIndex = -1;
			CapturedPathPointIndex = -1;
			UnselectedPathPointRadius = 3;
			SelectedPathPointRadius = 3;
			CapturedPointRadius = 6;

			_paths = paths;
		}

		#region Public Methods

		public override void Draw()
		{
			// The drawing objects exist only for this call. Storing them in the field lets the
			// helpers reach them, and clearing it afterwards makes any later helper call throw.
			using (RendererDrawingObjects drawingObjects = _drawingObjects = new RendererDrawingObjects(
				UnselectedPathColor, SelectedPathColor))
			{
				int pathIndex = 0;
				foreach (Path path in _paths)
				{
					// The selected path is skipped here and drawn after the loop so it is painted
					// over the others. For example, with four paths and SelectedPathIndex 2, paths
					// 0, 1 and 3 are drawn, then 2.
					if (pathIndex != SelectedPathIndex)
						DrawPath(path, false);
					++pathIndex;
				}
				// SelectedPathIndex must be below the path count, because ElementAt throws for an
				// index past the end.
				if (SelectedPathIndex >= 0)
					DrawPath(_paths.ElementAt(SelectedPathIndex), true);
			}
			_drawingObjects = null;
		}

		private void DrawPath(Path path, bool isSelected)
		{
			AssertDrawingObjectsCreated();

			// These fields are shared state for the three helpers below. Segments are drawn first,
			// then arrows, then points, so the markers cover the line ends.
			_pathPoints = path.Locations;
			_isPathSelected = isSelected;

			DrawPathSegments();
			DrawArrows();
			DrawPathPoints();
		}

		#endregion

		#region Private Methods

		#region Drawing

		private RendererDrawingObjects _drawingObjects;
		private IEnumerable<MapLocation> _pathPoints;
		private bool _isPathSelected;

		/// <summary>
		/// Picks the selected or unselected pen according to the path currently being drawn;
		/// CurrentBrush does the same for brushes.
		/// </summary>
		private Pen CurrentPen
		{
			get
			{
				return _isPathSelected ? _drawingObjects.SelectedPen : _drawingObjects.UnselectedPen;
			}
		}

		private Brush CurrentBrush
		{
			get
			{
				return _isPathSelected ? _drawingObjects.SelectedBrush : _drawingObjects.UnselectedBrush;
			}
		}

		private void DrawPathSegments()
		{
			AssertDrawingObjectsCreated();
			AssertPathWasSet();

			// DrawLines needs at least two points, so a path with a single point gets only its
			// marker.
			if (_pathPoints.Count() > 1)
			{
				Graphics.DrawLines(CurrentPen,
					_pathPoints.Select(p => ActualToDevice(p)).ToArray());
			}
		}

		private void DrawArrows()
		{
			AssertDrawingObjectsCreated();
			AssertPathWasSet();

			// Draws one arrow head per segment, from each point toward the next. With a single
			// point the loop body never runs.
			if (WantArrows && _pathPoints.Any())
			{
				Brush brush = CurrentBrush;
				const double angle = 0.5;
				const double tipAngle = 0.5235987755982988;
				const double size = 6;
				const double lengthFactorLimit = 0.5;

				Point a = ActualToDevice(_pathPoints.First());
				foreach (MapLocation mapLocation in _pathPoints.Skip(1))
				{
					Point b = ActualToDevice(mapLocation);
					UiUtil.FillArrowHead(Graphics, brush, a, b, angle, tipAngle, size, lengthFactorLimit);
					a = b;
				}
			}
		}

		private void DrawPathPoints()
		{
			AssertDrawingObjectsCreated();
			AssertPathWasSet();

			int iPathPoint = 0;
			foreach (MapLocation pathPoint in _pathPoints)
			{
				// A captured point only exists on the selected path. It is skipped here and drawn
				// afterwards as an outline, so it is not also filled.
				if (!_isPathSelected || iPathPoint != CapturedPathPointIndex)
					DrawUncapturedPathPoint(pathPoint);
				++iPathPoint;
			}

			if (_isPathSelected && CapturedPathPointIndex >= 0)
			{
				// An out-of-range captured index is logged and left undrawn instead of throwing.
				if (CapturedPathPointIndex >= _pathPoints.Count())
				{
					Logger.ErrorFormat(
						"PathRenderer: SelectedPathPointIndex = {0}, path point count = {1}",
						CapturedPathPointIndex, _pathPoints.Count());
					return;
				}
				DrawCapturedPathPoint(_pathPoints.ElementAt(CapturedPathPointIndex));
			}
		}

		private void DrawUncapturedPathPoint(MapLocation pathPoint)
		{
			AssertDrawingObjectsCreated();
			AssertPathWasSet();

			// When WantAnnotatedOnly is set, only points that have variables get a marker.
			if (!WantAnnotatedOnly || pathPoint.HasVariables)
			{
				int pointRadius = _isPathSelected ? SelectedPathPointRadius : UnselectedPathPointRadius;
				DrawMapLocation(pathPoint, CurrentBrush, pointRadius);
			}
		}

		private void DrawCapturedPathPoint(MapLocation pathPoint)
		{
			AssertDrawingObjectsCreated();
			AssertPathWasSet();

			// The captured point is outlined with the pen at CapturedPointRadius, not filled with
			// the brush.
			DrawMapLocation(pathPoint, CurrentPen, CapturedPointRadius);
		}

		#region Validation

		private void AssertDrawingObjectsCreated()
		{
			if (_drawingObjects == null)
				throw new InvalidOperationException("PathRenderer: drawing objects not created.");
		}

		private void AssertPathWasSet()
		{
			if (_pathPoints == null)
				throw new InvalidOperationException("PathRenderer: path was not set.");
		}

		#endregion

		#endregion

		#endregion
	}
}
