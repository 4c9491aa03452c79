/*
 * Draws the arcs of the area topology on the floor plan, along with the selected arc's captured
 * point and a pending new area point. Draw creates pens and brushes for one pass and clears them
 * afterwards, and the drawing helpers throw if called outside that pass. Other arcs are drawn
 * first and the selected arc last, so it appears on top. An invalid captured point is drawn as an
 * X, with its neighbouring segments dotted and faint.
 */
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace ContentManager.UI.Wayfinding;

class AreaRenderer : FeatureEditorRenderer {
    public AreaRenderer(AreaManager areaManager, FloorPlanViewer floorPlanViewer, Graphics graphics)
        : base(floorPlanViewer, graphics) {
        _areaManager = areaManager;
    }

    public int UnselectedArcPointRadius { get; set; } = 3;

    public int SelectedArcPointRadius { get; set; } = 6;

    public int CapturedPointRadius { get; set; } = 6;

    public Color UnselectedArcColor { get; set; }

    public Color SelectedArcColor { get; set; }

    public void SetNewAreaPoint(PointD newAreaPoint) {
        _newAreaPoint = newAreaPoint;
    }

    /// <summary>
    /// An index of -1 means no captured point; the flag decides whether the captured point and its
    /// neighbouring segments are drawn as valid or invalid.
    /// </summary>
    public void SetSelectedArc(Arc? selectedArc, int capturedPointIndex, bool isCapturedPointValid) {
        _selectedArc = selectedArc;
        _selectedArcCapturedPointIndex = capturedPointIndex;
        _isSelectedArcCapturedPointValid = isCapturedPointValid;
    }

    public override void Draw() {
        // The using declaration disposes the drawing objects when Draw returns, and the field is
        // cleared so later helper calls fail their assertion.
        using var drawingObjects = _drawingObjects = new RendererDrawingObjects(UnselectedArcColor, SelectedArcColor);
        DrawTopology();
        DrawSelectedArc();
        DrawNewAreaPoint();
        _drawingObjects = null;
    }

    void DrawTopology() {
        AssertDrawingObjectsCreated();

        foreach (var arc in _areaManager.Arcs) {
            if (arc != _selectedArc) {
                SetCurrentArc(arc);
                DrawCurrentArcSegments();
                DrawCurrentArcPoints();
            }
        }
    }

    void DrawSelectedArc() {
        if (_selectedArc != null) {
            SetCurrentArc(_selectedArc);
            DrawCurrentArcSegments();
            DrawCurrentArcPoints();
        }
    }

    void SetCurrentArc(Arc arc) {
        _currentArc = arc;
    }

    bool IsCurrentArcSelected => _currentArc == _selectedArc;

    /// <summary>
    /// Pen and brush depend only on whether the arc being drawn is the selected one.
    /// </summary>
    Pen CurrentPen => IsCurrentArcSelected ? _drawingObjects!.SelectedPen : _drawingObjects!.UnselectedPen;

    Brush CurrentBrush => IsCurrentArcSelected ? _drawingObjects!.SelectedBrush : _drawingObjects!.UnselectedBrush;

    void DrawCurrentArcSegments() {
        AssertDrawingObjectsCreated();
        AssertCurrentArcIsSet();

        Pen pen = CurrentPen;

        // Capture original values in case we mess with them.
        Color originalColor = pen.Color;
        DashStyle originalDashStyle = pen.DashStyle;
            
        // A segment next to an invalid captured point is drawn dotted at alpha 48; every other
        // segment is solid at alpha 255.
        var invalidSegmentIndexes = InvalidSegmentIndexes;

        int segmentIndex = 0;
        foreach (var segment in _currentArc!.Segments) {
            SetPenStyleForSegmentAt(pen, invalidSegmentIndexes.Contains(segmentIndex));
            Graphics.DrawLine(pen, ActualToDevice(segment.P1), ActualToDevice(segment.P2));
            segmentIndex++;
        }

        // Restore the original pen color and style.
        pen.Color = originalColor;
        pen.DashStyle = originalDashStyle;
    }

    IEnumerable<int> InvalidSegmentIndexes {
        get {
            AssertCurrentArcIsSet();
            // Empty unless this is the selected arc with a captured point at index 0 or above that
            // is marked invalid.
            if (!IsCurrentArcSelected || _selectedArcCapturedPointIndex < 0 || _isSelectedArcCapturedPointValid) {
                return Enumerable.Empty<int>();
            }

            return _currentArc!.NeighboringSegmentsOfPointAt(_selectedArcCapturedPointIndex);
        }
    }

    void SetPenStyleForSegmentAt(Pen pen, bool isSegmentInvalid) {
        if (isSegmentInvalid) {
            pen.DashStyle = DashStyle.Dot;
            SetPenColorAlpha(pen, 48);
        }
        else {
            pen.DashStyle = DashStyle.Solid;
            SetPenColorAlpha(pen, 255);
        }
    }

    void SetPenColorAlpha(Pen pen, int alpha) {
        var color = pen.Color;
        if (color.A != alpha) {
            // Color.FromArgb keeps the RGB values and replaces only alpha; the pen is left alone
            // when alpha already matches.
            pen.Color = Color.FromArgb(alpha, color);
        }
    }

    void DrawCurrentArcPoints() {
        AssertDrawingObjectsCreated();
        AssertCurrentArcIsSet();

        int pointIndex = 0;
        foreach (var arcPoint in _currentArc!.AllPoints) {
            // At the captured index, the point from PointAt is drawn as a circle or an X in place
            // of the usual filled dot.
            if (IsCurrentArcSelected && pointIndex == _selectedArcCapturedPointIndex) {
                if (_isSelectedArcCapturedPointValid) {
                    DrawValidCapturedArcPoint(_currentArc.PointAt(_selectedArcCapturedPointIndex));
                }
                else {
                    DrawInvalidCapturedArcPoint(_currentArc.PointAt(_selectedArcCapturedPointIndex));
                }
            }
            else {
                DrawUncapturedArcPoint(arcPoint);
            }

            pointIndex++;
        }
    }

    void DrawUncapturedArcPoint(PointD arcPoint) {
        AssertDrawingObjectsCreated();

        // With the defaults, points on the selected arc are filled with radius 6 and points on
        // other arcs with radius 3.
        int radius = IsCurrentArcSelected ? SelectedArcPointRadius : UnselectedArcPointRadius;
        var devicePoint = ActualToDevice(arcPoint);
        Utilities.UiUtil.FillCircle(Graphics, CurrentBrush, devicePoint, radius);
    }

    void DrawValidCapturedArcPoint(PointD arcPoint) {
        AssertDrawingObjectsCreated();

        DrawValidCapturedArcPoint(arcPoint, CurrentPen);
    }

    void DrawValidCapturedArcPoint(PointD arcPoint, Pen pen) {
        var devicePoint = ActualToDevice(arcPoint);
        Utilities.UiUtil.DrawCircle(Graphics, pen, devicePoint, CapturedPointRadius);
    }

    void DrawInvalidCapturedArcPoint(PointD arcPoint) {
        AssertDrawingObjectsCreated();

        var pen = CurrentPen;

        var devicePoint = ActualToDevice(arcPoint);
        float originalPenWidth = pen.Width;
        // The shared pen is widened to 2 only for the X and then restored.
        pen.Width = 2;
        Utilities.UiUtil.DrawX(Graphics, pen, devicePoint, CapturedPointRadius);
        pen.Width = originalPenWidth;
    }

    void DrawNewAreaPoint() {
        AssertDrawingObjectsCreated();

        if (_newAreaPoint.HasValue) {
            // The new area point is always outlined with the selected pen, whichever arc is
            // selected.
            DrawValidCapturedArcPoint(_newAreaPoint.Value, _drawingObjects!.SelectedPen);
        }
    }

    void AssertDrawingObjectsCreated() {
        if (this._drawingObjects == null) {
            throw new System.InvalidOperationException("AreaRenderer: drawing objects not created.");
        }
    }

    void AssertCurrentArcIsSet() {
        if (this._currentArc == null) {
            throw new System.InvalidOperationException("AreaRenderer: arc was not set.");
        }
    }

    readonly AreaManager _areaManager;
    RendererDrawingObjects? _drawingObjects;
    Arc? _currentArc;
    PointD? _newAreaPoint;
    Arc? _selectedArc;
    int _selectedArcCapturedPointIndex = -1;
    bool _isSelectedArcCapturedPointValid;
}
