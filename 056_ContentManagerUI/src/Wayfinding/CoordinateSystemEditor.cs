using ContentManager.DataModel.Wayfinding;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Wpf.Wayfinding;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.ManagerContracts;
using ZalvaTro.Wayfinding;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Brush = System.Drawing.Brush;
using Color = System.Drawing.Color;
using Graphics = System.Drawing.Graphics;
using Pen = System.Drawing.Pen;
using SolidBrush = System.Drawing.SolidBrush;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Handles editing of the coordinate system.  It specifically handles mouse events 
    /// for the coordinate system *not* being captured and only displays it.
    /// </summary>
    internal class CoordinateSystemEditor : FeatureEditor
    {
        // Constructor -----------------------------------------------------------
        public CoordinateSystemEditor(PropertyGrid propertyGrid, LocationManager locationManager, PathManager pathManager, AreaManager areaManager, WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer) : base(locationManager, pathManager, areaManager, dialogViewModel, floorPlanViewer)
        {
            // The descriptor is bound to the dialog context, so the grid reads and writes through
            // this editor via the mediator.
            var descriptor = new CoordinateSystemDescriptor(DialogViewModel.Context);
            _coordSystemMediator = new(descriptor, this, propertyGrid);

            // Initial load of the property grid            
            _coordSystemMediator.SelectDescriptorIntoGrid();
            // Loading goes through the mediator so the property setters' saves are suppressed
            // while reading, and the grid starts out not dirty.
            _coordSystemMediator.ReadFromSource(DialogViewModel.SelectedFloorCoordinateSystemDefinition);
        }

        private readonly CoordinateSystemMediator _coordSystemMediator;

        /// <summary>
        /// Copies every field in through the public setters, so each changed value raises a
        /// property change. Outside the mediator's read scope, each changed value would also
        /// trigger a save.
        /// </summary>
        public void Read(CoordinateSystemDefinition value)
        {
            OriginPixels = value.OriginPixels;
            OriginActual = value.OriginActual;
            ScalePointPixels = value.ScalePointPixels;
            ScalePointActual = value.ScalePointActual;
            Rotation = value.Rotation;
        }

        /// <summary>
        /// Copies every field out to a caller-supplied definition. The editor's own definition is
        /// never handed out.
        /// </summary>
        public void Write(CoordinateSystemDefinition value)
        {
            value.OriginPixels = OriginPixels;
            value.OriginActual = OriginActual;
            value.ScalePointPixels = ScalePointPixels;
            value.ScalePointActual = ScalePointActual;
            value.Rotation = Rotation;
        }

        // Options ---------------------------------------------------------------

        /// <summary>
        /// Color of the axes drawn.
        /// </summary>
        public Color AxisColor
        {
            get { return _axisColor; }
            set
            {
                _axisColor = value;
                Invalidate();
            }
        }
        private Color _axisColor = Color.Red;


        /// <summary>
        /// Thickness of the axes drawn.
        /// </summary>
        public float AxisThickness
        {
            get { return _axisThickness; }
            set
            {
                _axisThickness = value;
                Invalidate();
            }
        }
        private float _axisThickness = 2f;


        /// <summary>
        /// The color of the line drawn from the axes to the scale point.
        /// </summary>
        public Color ScalePointLineColor
        {
            get { return _scalePointLineColor; }
            set
            {
                _scalePointLineColor = value;
                Invalidate();
            }
        }
        private Color _scalePointLineColor = Color.LightSalmon;


        /// <summary>
        /// The thickness of the line drawn from the axes to the scale point.
        /// </summary>
        public float ScalePointLineThickness
        {
            get { return _scalePointLineThickness; }
            set
            {
                _scalePointLineThickness = value;
                Invalidate();
            }
        }
        private float _scalePointLineThickness = 1f;


        /// <summary>
        /// The color to use for the origin point.
        /// </summary>
        public Color OriginColor
        {
            get { return _originColor; }
            set
            {
                _originColor = value;
                Invalidate();
            }
        }
        private Color _originColor = Color.Blue;


        /// <summary>
        /// The color to use for the scale point.
        /// </summary>
        public Color ScalePointColor
        {
            get { return _scalePointColor; }
            set
            {
                _scalePointColor = value;
                Invalidate();
            }
        }
        private Color _scalePointColor = Color.CadetBlue;


        /// <summary>
        /// The color significant skew point.
        /// </summary>
        public Color SkewPointColor
        {
            get { return _skewPointColor; }
            set
            {
                _skewPointColor = value;
                Invalidate();
            }
        }
        private Color _skewPointColor = Color.CornflowerBlue;


        /// <summary>
        /// The size of the circle to draw at the end of each axis.
        /// </summary>
        public float PointRadius
        {
            get { return _pointRadius; }
            set
            {
                _pointRadius = value;
                Invalidate();
            }
        }
        private float _pointRadius = 6f;


        // IFeatureEditor implementation -----------------------------------------
        protected override bool HandleContextMenu(Point clientLocation, Control clientControl, FeatureHitTestInfo hitTestInfo)
        {
            return false;
        }


        /// <summary>
        /// Only a press within PointRadius of a handle starts a drag. Any other press is left for
        /// other handlers.
        /// </summary>
        protected override bool HandleMouseDown(MouseEventArgs e)
        {
            Util.Forms.GdiPointToPointI(e.Location);
            _capturedPoint = HitTestDefinitionPoint(e.Location, out double distance2);
            if (IsCapturingPoint)
            {
                Invalidate();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Squared distances are compared so no square root is needed. For example, a radius of 6
        /// gives a limit of 36. When handles overlap, the nearest one wins. A distance exactly
        /// equal to the radius is a miss.
        /// </summary>
        private DefinitionPoint HitTestDefinitionPoint(Point hitTestPoint, out double distance2)
        {
            double maxDistance2 = PointRadius * PointRadius;
            distance2 = double.MaxValue;
            DefinitionPoint hit = DefinitionPoint.None;
            foreach (var dPoint in new[] { DefinitionPoint.Origin, DefinitionPoint.Scale, DefinitionPoint.Skew })
            {
                var testPoint = CoordinatesDevice(dPoint);
                double d2 = Distance2(hitTestPoint, testPoint);
                if (d2 < maxDistance2 && d2 < distance2)
                {
                    hit = dPoint;
                    distance2 = d2;
                }
            }
            return hit;
        }


        private double Distance2(PointF p1, PointF p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return dx * dx + dy * dy;
        }


        /// <summary>
        /// While a handle is dragged, saves are deferred by SaveCoordinateSystemIfNotCapturing, so
        /// the model only changes in memory here.
        /// </summary>
        protected override bool HandleMouseMove(MouseEventArgs e)
        {
            if (IsCapturingPoint)
            {
                SetCoordinatesDevice(_capturedPoint, e.Location);
                Invalidate();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Capture must be cleared before saving. Otherwise this save and the validation prompt
        /// would be skipped, as with the in-drag changes.
        /// </summary>
        protected override bool HandleMouseUp(MouseEventArgs e)
        {
            if (IsCapturingPoint)
            {
                _capturedPoint = DefinitionPoint.None;
                SaveCoordinateSystem();
                Invalidate();
                return true;
            }
            return false;
        }


        /// <summary>
        /// The lines are drawn first so the point circles sit on top. The captured point is drawn
        /// hollow and the others filled.
        /// </summary>
        protected override void HandleDraw(Graphics g)
        {
            base.HandleDraw(g);

            // Draw axis lines
            var axisPen = new Pen(AxisColor, AxisThickness) { DashStyle = DashStyle.Solid, Alignment = PenAlignment.Center };
            using (axisPen)
            {
                g.DrawLines(axisPen, AxisPolylineDevice.ToArray());
            }

            // Draw scale point lines
            var scalePen = new Pen(ScalePointLineColor, ScalePointLineThickness) { DashStyle = DashStyle.Dash, Alignment = PenAlignment.Center };
            using (scalePen)
            {
                g.DrawLines(scalePen, ScalePointPolylineDevice.ToArray());
            }

            // Draw definition points
            foreach (var dp in new[] { DefinitionPoint.Origin, DefinitionPoint.Scale, DefinitionPoint.Skew })
            {
                var c = DefinitionPointColor(dp);
                var p = CoordinatesDevice(dp);
                if (_capturedPoint == dp)
                {
                    using Pen pen = new Pen(c);
                    UiUtil.DrawCircle(g, pen, p, PointRadius);
                }
                else
                {
                    using SolidBrush brush = new SolidBrush(c);
                    UiUtil.FillCircle(g, brush, p, PointRadius);
                }
            }
        }


        private Color DefinitionPointColor(DefinitionPoint whichPoint)
        {
            switch (whichPoint)
            {
                case DefinitionPoint.Origin:
                    return OriginColor;
                case DefinitionPoint.Scale:
                    return ScalePointColor;
                case DefinitionPoint.Skew:
                    return SkewPointColor;
                case DefinitionPoint.None:
                    throw new ArgumentException("PointColor: can't get coords for None.");
                default:
                    throw new ArgumentException("PointColor: Unknown DefinitionPoint value " + whichPoint.ToString());
            }
        }


        private PointF CoordinatesDevice(DefinitionPoint whichPoint)
        {
            switch (whichPoint)
            {
                case DefinitionPoint.Origin:
                    return OriginDevice;
                case DefinitionPoint.Scale:
                    return ScalePointDevice;
                case DefinitionPoint.Skew:
                    return SkewPointDevice;
                case DefinitionPoint.None:
                    throw new ArgumentException("DeviceCoordinates: can't get coords for None.");
                default:
                    throw new ArgumentException("DeviceCoordinates: Unknown DefinitionPoint value " + whichPoint.ToString());
            }
        }


        private void SetCoordinatesDevice(DefinitionPoint whichPoint, PointF value)
        {
            switch (whichPoint)
            {
                case DefinitionPoint.Origin:
                    OriginDevice = value;
                    break;
                case DefinitionPoint.Scale:
                    ScalePointDevice = value;
                    break;
                case DefinitionPoint.Skew:
                    SkewPointDevice = value;
                    break;
                case DefinitionPoint.None:
                    throw new ArgumentException("SetPixelCoordinates: can't set coords for None.");
                default:
                    throw new ArgumentException("SetPixelCoordinates: Unknown DefinitionPoint value " + whichPoint.ToString());
            }
        }


        /// <summary>
        /// An (enumerable) list of the coordinates in device coordinates for the Y (X) and X (Y).  
        /// </summary>
        private IEnumerable<PointF> AxisPolylineDevice
        {
            get
            {
                // The axis corners are built in unrotated pixel space from origin and scale point,
                // then unrotated for display, so the drawn axes follow the Rotation.
                return new PointI[]
                {
                    YAxisEndpointPixels,
                    OriginPixels,
                    XAxisEndpointPixels
                }.Select(p => PixelsToDevice(_definition.Unrotate(p)));
            }
        }


        /// <summary>
        /// An (enumerable) list of the coordinates in device coordinates for the the line
        /// from the scale point to the other axes.
        /// </summary>
        private IEnumerable<System.Drawing.PointF> ScalePointPolylineDevice
        {
            get
            {
                return new PointI[]
                {
                    YAxisEndpointPixels,
                    ScalePointPixels,
                    XAxisEndpointPixels
                }.Select(p => PixelsToDevice(_definition.Unrotate(p)));
            }
        }


        /// <summary>
        /// The corner on the Y axis in pixel coordinates.
        /// </summary>
        private PointI YAxisEndpointPixels
        {
            get
            {
                // This shares the origin's X and the scale point's Y. For example, origin (10,50)
                // and scale point (110,0) give (10,0).
                return new PointI(OriginPixels.X, ScalePointPixels.Y);
            }
        }


        /// <summary>
        /// The corner on the X axis in pixel coordinates.
        /// </summary>
        private PointI XAxisEndpointPixels
        {
            get
            {
                // For example, origin (10,50) and scale point (110,0) give (110,50).
                return new PointI(ScalePointPixels.X, OriginPixels.Y);
            }
        }


        // The definition ---------------------------------------------------------------
        private readonly CoordinateSystemDefinition _definition = new CoordinateSystemDefinition();
        private enum DefinitionPoint
        {
            None,
            Origin,
            Scale,
            Skew
        }
        private bool IsCapturingPoint { get { return _capturedPoint != DefinitionPoint.None; } }
        private DefinitionPoint _capturedPoint;

        /// <summary>
        /// The point the user has selected to be the origin.  
        /// </summary>
        public PointI OriginPixels
        {
            get { return _definition.OriginPixels; }
            set
            {
                if (!_definition.OriginPixels.Equals(value))
                {
                    _definition.OriginPixels = value;
                    SaveCoordinateSystemIfNotCapturing();
                    Invalidate();
                    RaisePropertyChanged(OriginPixelsPropertyName);
                }
            }
        }
        public const string OriginPixelsPropertyName = "OriginPixels";


        private PointF OriginDevice
        {
            // Unlike the other points, the origin is not unrotated, so rotation pivots about it.
            get { return PixelsToDevice(OriginPixels); }
            set { OriginPixels = DeviceToPixels(value); }
        }


        /// <summary>
        /// The real-world coordinates of the point the user has selected to be the origin.
        /// </summary>
        public PointD OriginActual
        {
            get { return _definition.OriginActual; }
            set
            {
                if (!_definition.OriginActual.Equals(value))
                {
                    _definition.OriginActual = value;
                    SaveCoordinateSystemIfNotCapturing();
                    Invalidate();
                    RaisePropertyChanged(OriginActualPropertyName);
                }
            }
        }
        public const string OriginActualPropertyName = "OriginActual";


        /// <summary>
        /// The pixel coordinates of the point on the "X" axis.
        /// </summary>
        public PointI ScalePointPixels
        {
            get { return _definition.ScalePointPixels; }
            set
            {
                if (!_definition.ScalePointPixels.Equals(value))
                {
                    _definition.ScalePointPixels = value;
                    SaveCoordinateSystemIfNotCapturing();
                    Invalidate();
                    RaisePropertyChanged(ScalePointPixelsPropertyName);
                }
            }
        }
        public const string ScalePointPixelsPropertyName = "ScalePointPixels";


        private PointF ScalePointDevice
        {
            get { return PixelsToDevice(_definition.Unrotate(ScalePointPixels)); }
            // The dragged device position is rotated back into definition space and rounded to
            // whole pixels. Small drags can therefore snap or produce no change.
            set { ScalePointPixels = PointI.Round(_definition.Rotate(DeviceToPixels(value))); }
        }


        /// <summary>
        /// The real-world coordinates of the point on the "X" axis.
        /// </summary>
        public PointD ScalePointActual
        {
            get { return _definition.ScalePointActual; }
            set
            {
                if (!_definition.ScalePointActual.Equals(value))
                {
                    _definition.ScalePointActual = value;
                    SaveCoordinateSystemIfNotCapturing();
                    Invalidate();
                    RaisePropertyChanged(ScalePointActualPropertyName);
                }
            }
        }
        public const string ScalePointActualPropertyName = "ScalePointActual";


        private PointF SkewPointDevice
        {
            get
            {
                // The skew handle sits at the X-axis corner (scale X, origin Y), shown rotated.
                // Dragging it sets only Rotation.
                var skewPointPixels = _definition.Unrotate(new PointD(ScalePointPixels.X, OriginPixels.Y));
                return PixelsToDevice(skewPointPixels);
            }
            set
            {
                var skewPixels = DeviceToPixels(value);
                // The angle runs from the origin to the cursor in pixel space, in radians. Atan2
                // gives values in (-π, π], and straight right of the origin is 0.
                Rotation = Math.Atan2(skewPixels.Y - OriginPixels.Y, skewPixels.X - OriginPixels.X);
            }
        }


        public string RotationPropertyName = "Rotation";
        public double Rotation
        {
            get { return _definition.Rotation; }
            set
            {
                // Exact comparison: any tiny difference triggers a save and a redraw.
                if (_definition.Rotation != value)
                {
                    _definition.Rotation = value;
                    SaveCoordinateSystemIfNotCapturing();
                    Invalidate();
                    RaisePropertyChanged(RotationPropertyName);
                }
            }
        }

        private void SaveCoordinateSystemIfNotCapturing()
        {
            if (!IsCapturingPoint)
            {
                SaveCoordinateSystem();
            }
        }


        /// <summary>
        /// The new definition is built from the editor's current values and validated before
        /// anything is applied. On failure, the error is shown and the dialog's definition is left
        /// as it was. The editor's own values keep the rejected input.
        /// </summary>
        private void SaveCoordinateSystem()
        {
            CoordinateSystemDefinition newDefinition = new();
            _coordSystemMediator.WriteToSource(newDefinition);
            try
            {
                // Validate the new definition
                newDefinition.Validate();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Coordinate System", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The preserve step must run before the new definition is assigned, because it reads
            // the old system from FloorPlanViewer.
            if (GetPreserveBehaviorFromUser() == CoordinateSystemPreserveBehavior.PreservePixels)
            {
                PreservePixelCoordinates(newDefinition);
            }
            DialogViewModel.SelectedFloorCoordinateSystemDefinition = newDefinition;
            // Point positions may have changed, so the path graph is marked for rebuilding.
            PathManager.InvalidateGraph();
            Invalidate();
        }


        /// <summary>
        /// This checks whether the actual coordinates or the source coordinates will stay
        /// constant when this definition is changed in a way the would affect the pixel coorinates.
        /// We do this because we want to give the user the option of either preserving the absolute
        /// positions of the pixel data, or the absolute positions of the real-world data.
        /// <PRE>
        /// The two values of the behavior are:
        /// 
        /// PreservePixels - when a definition change would affect the mapping from pixel data points to
        /// real world data points we preserve the pixel coordinates. For example, when the origin is moved
        /// with this setting then all path points will remain in the same absolute pixel-coordinate position
        /// but they will be assigned new real-world coordinates
        /// 
        /// PreserveRealWorld - when a definition change would affect the mapping from pixel data points to
        /// real world data points we preserve the real-world ccoordinates. For example, when the origin is moved
        /// with this setting then the real-world coordinates are kept the same for all paths and the pixel coordinates
        /// are changed.
        /// </PRE>
        /// </summary>
        public event EventHandler<FieldEventArgs<CoordinateSystemPreserveBehavior>> QueryPreserveBehavior;

        // External event method (raising)
        // Allow derived classes to override the event invocation behavior (optional)
        protected virtual void OnQueryPreserveBehavior(FieldEventArgs<CoordinateSystemPreserveBehavior> e)
        {
            QueryPreserveBehavior?.Invoke(this, e);
        }

        /// <summary>
        /// Pop up the question dialog
        /// </summary>
        /// <returns></returns>
        private CoordinateSystemPreserveBehavior GetPreserveBehaviorFromUser()
        {
            // PreservePixels is the default when no handler is attached or a handler leaves the
            // value unchanged.
            var eventArgs = FieldEventArgs.Create(CoordinateSystemPreserveBehavior.PreservePixels);
            OnQueryPreserveBehavior(eventArgs);
            return eventArgs.Value;
        }

        /// <summary>
        /// This method is called before the coordinate definition is to change to a new value in a way
        /// that would change the mapping from pixel to real-world coordinates. This method preserves the
        /// actual pixel coordinates of the points - it is the real-world coordinates that are expected
        /// to change to compensate.
        /// </summary>
        /// <param name="newDefinition">the new definition</param>
        private void PreservePixelCoordinates(CoordinateSystemDefinition newDefinition)
        {
            // The old system comes from the viewer, which still reflects the definition in effect
            // before this save.
            CoordinateSystem oldCoordSystem = FloorPlanViewer.CoordinateSystem;
            CoordinateSystem newCoordSystem = new CoordinateSystem(newDefinition);
            // Preserve location real-world coordinates by assigning real-world coordinates so that the
            // locations stay contstant under the new scale.
            PreserveLocationPixelCoordinates(oldCoordSystem, newCoordSystem);
            // Preserve path point assignments which will keep the graph constant within the pixel representation
            PreservePathPixelCoordinates(oldCoordSystem, newCoordSystem);

            AreaManager.PreservePixelCoordinates(oldCoordSystem, newCoordSystem);
        }


        /// <summary>
        /// Preserve the pixel locations of all locations by projecting them through the inverse of the current coordinate
        /// system and projecting into the new coordinate system (which is the preserve approach).
        /// </summary>
        /// <param name="oldCoordSystem">The current coordinate system.</param>
        /// <param name="newCoordSystem">The new coordinate system to be used if the user comfirms they want to apply this.</param>
        public void PreserveLocationPixelCoordinates(CoordinateSystem oldCoordSystem, CoordinateSystem newCoordSystem)
        {
            for (int i = 0; i < LocationManager.LocationCount; i++)
            {
                PointD location = LocationManager.ActualPointFromLocationGridRow(i);
                // Maps the real-world point to pixels under the old system and back to real-world
                // under the new one, so the point stays put on the image.
                PointD newPosition = oldCoordSystem.PreservePointPixelCoordinates(location, newCoordSystem);
                LocationManager.SetLocationGridRowPoint(i, newPosition);
            }
        }


        private void PreservePathPixelCoordinates(CoordinateSystem oldCoordSystem, CoordinateSystem newCoordSystem)
        {
            // Every new position is computed from the old positions before any is set, so a location
            // shared by several paths is converted only once. Distinct would not do: MapLocation
            // equality is by place, and merging equal but separate locations would skip one of them.
            var newPositions = PathManager.CurrentPaths.SelectMany(path => path.Locations)
                .Select(location => new { Location = location, Position = oldCoordSystem.PreservePointPixelCoordinates(location.Position, newCoordSystem) })
                .ToList();
            foreach (var newPosition in newPositions)
            {
                newPosition.Location.Position = newPosition.Position;
            }
        }
    }
}
