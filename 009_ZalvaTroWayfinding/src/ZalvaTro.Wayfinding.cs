using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaTro.Wayfinding
{
    /// <summary>
    /// Coordinate system state.
    /// </summary>
    public class CoordinateSystem : System.ICloneable
    {
        #region Fields
        private PointI _originPixels;
        private PointD _originActual;
        private double _rotation;
        private PointD _scale;

        #endregion Fields

        #region Constructors
        /// <summary>
        /// Default constructor. Just calls the parameterized constructor with
        /// a default CoordinateSystemDefinition.
        /// </summary>
        public CoordinateSystem() : this(new CoordinateSystemDefinition())
        {
        }

        /// <summary>
        /// Initialize the coordinate system from a CoordinateSystemDefinition.
        /// </summary>
        /// <param name="definition">Contains defining coordinate system parameters.</param>
        /// <exception cref="ArgumentNullException">Thrown if argument <paramref name="definition"/> is null.</exception>
        public CoordinateSystem(CoordinateSystemDefinition definition)
        {
            Configure(definition);
            // These non-zero 1 by 1 bounds keep the conversions that divide by window and viewport
            // sizes away from zero until real bounds are assigned.
            WindowBounds = new RectangleI(0, 0, 1, 1);
            ViewportBounds = new RectangleI(0, 0, 1, 1);
        }

        #endregion Constructors

        #region Properties
        public RectangleI WindowBounds
        {
            get; set;
        }

        public RectangleI ViewportBounds
        {
            get; set;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Configures the coordinate system from a CoordinateSystemDefinition.
        /// </summary>
        /// <param name="definition">Contains defining coordinate system parameters.</param>
        /// <exception cref="ArgumentNullException">Thrown if argument <paramref name="definition"/> is null.</exception>
        public void Configure(CoordinateSystemDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }

            // Validation runs before any field is written, so a rejected definition leaves the
            // current state untouched. It also guarantees that the pixel differences divided by
            // below are non-zero.
            definition.Validate();

            _originPixels = definition.OriginPixels;
            _originActual = definition.OriginActual;
            _rotation = definition.Rotation;

            // Scale is real-world units per pixel on each axis, measured before rotation is
            // applied. With pixels (0,0) to (100,100) and real-world (0,0) to (50,200), the X
            // scale is 0.5 and the Y scale is 2. A negative scale flips that axis.
            _scale.X = (definition.ScalePointActual.X - _originActual.X) /
                (definition.ScalePointPixels.X - _originPixels.X);

            _scale.Y = (definition.ScalePointActual.Y - _originActual.Y) /
                (definition.ScalePointPixels.Y - _originPixels.Y);
        }

        /// <summary>
        /// Cosine of current rotation angle.
        /// </summary>
        private double CosRotation { get { return System.Math.Cos(_rotation); } }

        /// <summary>
        /// Sin of current rotation angle.
        /// </summary>
        private double SinRotation { get { return System.Math.Sin(_rotation); } }

        /// <summary>
        /// Converts a point in device coordinates into pixel coordinates relative to a device window.
        /// </summary>
        /// <param name="device">Point in device coordinates.</param>
        /// <returns>An instance of PointI representing the coordinates of point <b>device</b>relative to the WindowBounds</returns>
        public PointI DeviceToPixels(PointI device)
        {
            return new PointI()
            {
                X = WindowBounds.X + MathUtil.MulDiv(device.X - ViewportBounds.X, WindowBounds.Width, ViewportBounds.Width),
                Y = WindowBounds.Y + MathUtil.MulDiv(device.Y - ViewportBounds.Y, WindowBounds.Height, ViewportBounds.Height)
            };
        }

        /// <summary>
        /// Converts a rectangle in device coordinates into pixel coordinates relative to a device window.
        /// </summary>
        /// <param name="device">Rectangle in device coordinates.</param>
        /// <returns>An instance of RectangleI representing the coordinates the device rectangle computed relative to 
        /// the ViewportBounds and WindowBounds</returns>
        public RectangleI DeviceToPixels(RectangleI device)
        {
            PointI pLeftTop = DeviceToPixels(device.Location);
            PointI pRightBottom = DeviceToPixels(new PointI(device.Right, device.Bottom));

            return RectangleI.FromLTRB(pLeftTop.X, pLeftTop.Y, pRightBottom.X, pRightBottom.Y);
        }

        /// <summary>
        /// Converts pixels to device coordinates.
        /// </summary>
        public void PixelsToDevice(double pixelX, double pixelY,
                                   RectangleI windowBounds,
                                   out double deviceX, out double deviceY)
        {
            // The half-pixel offset places the result at the centre of the device span that one
            // window pixel covers. With viewport X 0 and width 1000, and window X 0 and width 100,
            // each pixel covers 10 device units, so pixel 3 maps to 5 + 30 = 35. This is double
            // arithmetic, so a zero window width yields an infinite or NaN result rather than an
            // exception.
            deviceX = ViewportBounds.X + HalfPixelWidth + (pixelX - windowBounds.X) * ViewportBounds.Width / windowBounds.Width;
            deviceY = ViewportBounds.Y + HalfPixelHeight + (pixelY - windowBounds.Y) * ViewportBounds.Height / windowBounds.Height;
        }

        public void PixelsToDevice(double pixelX, double pixelY,
                                   out double deviceX, out double deviceY)
        {
            PixelsToDevice(pixelX, pixelY, this.WindowBounds, out deviceX, out deviceY);
        }

        public RectangleI PixelsToDevice(RectangleI pixelP)
        {
            double deviceX, deviceY, deviceRight, deviceBottom;

            PixelsToDevice(pixelP.Location.X, pixelP.Location.Y, out deviceX, out deviceY);
            PixelsToDevice(pixelP.Right, pixelP.Bottom, out deviceRight, out deviceBottom);

            // The corners are truncated toward zero, as in ActualToDevice.
            return RectangleI.FromLTRB((int)deviceX, (int)deviceY, (int)deviceRight, (int)deviceBottom);
        }

        /// <summary>
        /// Convert device coordinates to actual coordinates.
        /// </summary>
        /// <param name="device">Point in device coordinates.</param>
        /// <returns>Point in actual coordinates as represented by this CoordinateSystem.</returns>
        public PointD DeviceToActual(PointI device)
        {
            // Convert device to pixel coords.
            PointI p = DeviceToPixels(device);
            // Convert pixel coords to actual coords.
            return PixelsToActual((PointD)p);
        }

        /// <summary>
        /// Convert actual coordinates to device coordinates.
        /// </summary>
        /// <param name="actual">Point in actual coordinates.</param>
        /// <returns>Point in device coordinates.</returns>
        public PointI ActualToDevice(PointD actual)
        {
            double deviceX, deviceY;
            ActualToDevice(actual.X, actual.Y, out deviceX, out deviceY);
            // The casts truncate toward zero rather than round, so 2.9 becomes 2 and -2.9 becomes
            // -2.
            return new PointI((int)deviceX, (int)deviceY);
        }

        /// <summary>
        /// Convert actual coordinates to device coordinates.
        /// </summary>
        public void ActualToDevice(double actualX, double actualY, out double deviceX, out double deviceY)
        {
            double x, y;
            // Convert actual coords to pixel coordinates.
            ActualToPixels(actualX, actualY, out x, out y);
            PixelsToDevice(x, y, out deviceX, out deviceY);
        }

        /// <summary>
        /// Convert actual coordinates to pixel coordinates.
        /// </summary>
        public void ActualToPixels(double actualX, double actualY, out double pixelsX, out double pixelsY)
        {
            PointD p = ActualToPixels(new PointD(actualX, actualY));
            pixelsX = p.X;
            pixelsY = p.Y;
        }

        /// <summary>
        /// Converts real world coordinates into pixel coordinates.
        /// </summary>
        public PointD ActualToPixels(PointD actualP)
        {
            // The order of steps matters. The offset is first divided into pixel units, then
            // rotated by _rotation radians about the pixel origin, then shifted. PixelsToActual
            // undoes these steps in reverse.
            double pX = (actualP.X - _originActual.X) / this._scale.X;
            double pY = (actualP.Y - _originActual.Y) / this._scale.Y;

            double rX = pX * this.CosRotation - pY * this.SinRotation;
            double rY = pY * this.CosRotation + pX * this.SinRotation;

            return new PointD(this._originPixels.X + rX, this._originPixels.Y + rY);
        }

        /// <summary>
        /// Converts pixel coordinates to actual world coordinates.
        /// </summary>
        public PointD PixelsToActual(PointD p)
        {
            // This is the inverse of ActualToPixels: shift, rotate by minus _rotation, then scale.
            // At scale 1 and rotation pi/2, ActualToPixels turns the real-world offset (1, 0) into
            // the pixel offset (0, 1), and this method turns (0, 1) back into (1, 0).
            double pX = p.X - this._originPixels.X;
            double pY = p.Y - this._originPixels.Y;

            double rX = pX * this.CosRotation + pY * this.SinRotation;
            double rY = pY * this.CosRotation - pX * this.SinRotation;

            return new PointD() { X = this._originActual.X + this._scale.X * rX, Y = this._originActual.Y + this._scale.Y * rY };
        }

        /// <summary>
        /// Return the zooming on viewport.
        /// </summary>
        public PointD ZoomFactor
        {
            get
            {
                // This is device units per window pixel on each axis; a viewport width of 1000
                // over a window width of 500 gives 2. A zero window size gives infinity or NaN,
                // not an exception.
                return new PointD((double)this.ViewportBounds.Width / (double)this.WindowBounds.Width,
                                  (double)this.ViewportBounds.Height / (double)this.WindowBounds.Height);
            }
        }

        /// <summary>
        /// Use this method when the coordinate system is about to be changed.
        /// It returns the actual coordinates in the new coordinate system of the
        /// point that has the same pixel coordinates as <paramref name="oldActualP"/>
        /// has in this coordinate system.
        /// </summary>
        /// <param name="oldActualP">Point in actual coordinates of this coordinate system.</param>
        /// <param name="newCoordSystem">New coordinate system.</param>
        public PointD PreservePointPixelCoordinates(PointD oldActualP,
                                                    CoordinateSystem newCoordSystem)
        {
            PointD pointD = ActualToPixels(oldActualP);
            return newCoordSystem.PixelsToActual(pointD);
        }

        public int HalfPixelHeight
        {
            get
            {
                // Width of a device pixel by calculating a ideal/exact number (which may involves floating point number that will have error from the ideal/exact number)
                // And divide the difference from the round along one floating point number comparison (which to some degree avoids the floating point number error).
                double h = this.WindowBounds.Height > 0 ? this.ViewportBounds.Height / (this.WindowBounds.Height * 2)
                                                       : 0;
                double integral = System.Math.Truncate(h);
                double fractional = (h - integral);
                int height = System.Convert.ToInt32(integral);
                if (fractional > 0.49)
                {
                    ++height;
                }
                return height;
            }
        }

        public int HalfPixelWidth
        {
            get
            {
                // Width of a device pixel by calculating a ideal/exact number (which may involves floating point number that will have error from the ideal/exact number)
                // And divide the difference from the round along one floating point number comparison (which to some degree avoids the floating point number error).
                double f = this.WindowBounds.Width > 0 ? this.ViewportBounds.Width / (this.WindowBounds.Width * 2)
                                                      : 0;
                double integral = System.Math.Truncate(f);
                double fractional = (f - integral);
                int width = System.Convert.ToInt32(integral);
                if (fractional > 0.49)
                {
                    ++width;
                }
                return width;
            }
        }

        public override bool Equals(object obj)
        {
            CoordinateSystem that = obj as CoordinateSystem;
            if (that == null)
            {
                return false;
            }
            else
            {
                // Same root reference? Skip the priceltely & performancewise.
                if (object.ReferenceEquals(this, obj))
                {
                    return true;
                }

                // Compare each reference type and structure with decreasing odds
                // one might produce a value that is not equal.
                return this._originPixels.Equals(that._originPixels) &&
                       this._originActual.Equals(that._originActual) &&
                       this._rotation.Equals(that._rotation) &&
                       this._scale.Equals(that._scale) &&
                       this.WindowBounds.Equals(that.WindowBounds) &&
                       this.ViewportBounds.Equals(that.ViewportBounds);
            }
        }

        public override int GetHashCode()
        {
            // This hashes the same six members that Equals compares, so equal systems hash alike.
            // A new state member belongs in Equals, here and in Clone. WindowBounds and
            // ViewportBounds are settable, so changing them alters the hash of a system already
            // stored as a dictionary key or set member.
            return HashHelper.GetHashCode(this._originPixels, this._originActual, this._rotation, this._scale, this.WindowBounds, this.ViewportBounds);
        }

        /// <summary><see cref="System.ICloneable.Clone" />.</summary>
        public object Clone()
        {
            // The parameterless constructor first configures the default definition, and the
            // initializer then overwrites every member. Configure and Validate therefore never run
            // on the copied values.
            return new CoordinateSystem() 
            {
                _originPixels = this._originPixels,
                _originActual = this._originActual,
                _rotation = this._rotation,
                _scale = this._scale,
                WindowBounds = this.WindowBounds,
                ViewportBounds = this.ViewportBounds
            };
        }

        #endregion Methods
    }

    #region CoordinateSystemDefinition
    /// <summary>
    /// Contains information needed to configure a coordinate system.
    /// </summary>
    public class CoordinateSystemDefinition : System.ICloneable
    {
        #region Properties
        /// <summary>
        /// The defaults give a scale of 1 on both axes and no rotation, which passes Validate.
        /// </summary>
        public PointI OriginPixels
        {
            get;
            set;
        } = new PointI(0, 0);

        public PointI ScalePointPixels
        {
            get;
            set;
        } = new PointI(100, 100);

        public PointD OriginActual
        {
            get;
            set;
        } = new PointD(0.0, 0.0);

        public PointD ScalePointActual
        {
            get;
            set;
        } = new PointD(100.0, 100.0);

        public double Rotation
        {
            get;
            set;
        } = 0.0;

        public PointD Rotate(PointD p)
        {
            return this.Rotate(p, this.Rotation);
        }

        public PointD Unrotate(PointD p)
        {
            return this.Rotate(p, -this.Rotation);
        }

        /// <summary>
        /// This rotates about OriginPixels with the same sign convention as
        /// CoordinateSystem.PixelsToActual. Rotate therefore follows the pixel-to-real-world
        /// direction, and Unrotate follows ActualToPixels.
        /// </summary>
        private PointD Rotate(PointD p, double angle)
        {
            double CosRotation = System.Math.Cos(angle);
            double SinRotation = System.Math.Sin(angle);

            double pX = p.X - this.OriginPixels.X;
            double pY = p.Y - this.OriginPixels.Y;
            return new PointD()
            {
                X = this.OriginPixels.X + pX * CosRotation + pY * SinRotation,
                Y = this.OriginPixels.Y + pY * CosRotation - pX * SinRotation
            };
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Ensures that the origin and the scale point differ in both coordinates,
        /// for pixel as well as for real-world points.
        /// </summary>
        public void Validate()
        {
            if (this.OriginPixels.X == this.ScalePointPixels.X ||
                this.OriginPixels.Y == this.ScalePointPixels.Y)
            {
                throw new System.InvalidOperationException("Both coordinates of pixel points must be different values.");
            }

            // Pixel points are integers and are compared exactly. Real-world values need a
            // tolerance, because a difference below 1e-12 would give a near-zero scale, and
            // ActualToPixels divides by the scale.
            if (System.Math.Abs(this.OriginActual.X - this.ScalePointActual.X) < 1e-12 ||
                System.Math.Abs(this.OriginActual.Y - this.ScalePointActual.Y) < 1e-12)
            {
                throw new System.InvalidOperationException("Both coordinates of real-world points must be different values.");
            }
        }

        public override bool Equals(object obj)
        {
            CoordinateSystemDefinition that = obj as CoordinateSystemDefinition;
            if (that == null)
            {
                return false;
            }
            else
            {
                // Same root reference? Skip the priceltely & performancewise. One would
                // think that == operator performs the same internally but it doesn't appear to.
                if (object.ReferenceEquals(this, obj))
                {
                    return true;
                }

                return this.OriginPixels == that.OriginPixels &&
                       this.Rotation == that.Rotation &&
                       this.ScalePointPixels == that.ScalePointPixels &&
                       this.OriginActual == that.OriginActual &&
                       this.ScalePointActual == that.ScalePointActual;
            }
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(this.OriginPixels,
                                          this.Rotation,
                                          this.ScalePointPixels,
                                          this.OriginActual,
                                          this.ScalePointActual);
        }

        /// <summary><see cref="System.ICloneable.Clone" />.</summary>
        public object Clone()
        {
            return new CoordinateSystemDefinition()
            {
                OriginPixels = this.OriginPixels,
                Rotation = this.Rotation,
                ScalePointPixels = this.ScalePointPixels,
                OriginActual = this.OriginActual,
                ScalePointActual = this.ScalePointActual
            };
        }
        #endregion Methods
    }

    #endregion CoordinateSystemDefinition

    public class Cost
    {
        public static readonly Cost Zero = new Cost(0.0, 0, 0);

        /// <summary>
        /// This is the marker for an unreachable cost. Adding to it does not saturate. In the
        /// default unchecked context, int.MaxValue plus any positive magnitude wraps to a negative
        /// number, and any sum is a new object, so a cost built from it no longer sorts last.
        /// </summary>
        public static readonly Cost MaxValue =
            new Cost(
                double.MaxValue,
                int.MaxValue,
                int.MaxValue);

        private readonly double _weight;
        private readonly int _floorMagnitude;
        private readonly int _zoneMagnitude;

        public Cost(double weight, int floorMagnitude, int zoneMagnitude)
        {
            _weight = weight;
            _floorMagnitude = floorMagnitude;
            _zoneMagnitude = zoneMagnitude;
        }

        public double Weight
        {
            get { return _weight; }
        }

        public int FloorMagnitude
        {
            get { return _floorMagnitude; }
        }

        public int ZoneMagnitude
        {
            get { return _zoneMagnitude; }
        }

        public static Cost operator +(Cost x, Cost y)
        {
            return new Cost(
                x.Weight + y.Weight,
                x.FloorMagnitude + y.FloorMagnitude,
                x.ZoneMagnitude + y.ZoneMagnitude);
        }
    }

    //-----------------------------------------------------------------------

    public enum RouteOptimizationMethod
    {
        MinimizeFloorsThenZonesThenDistance = 0,
        Shortest,
    }

    //-----------------------------------------------------------------------

    public interface ICostCalculator
    {
        /// <summary>
        /// Calculates the cost of moving along the sequence of points.
        /// </summary>
        /// <param name="points">One or more points.</param>
        /// <returns>The associated cost.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="points"/> is null.</exception>
        Cost CostOf(IEnumerable<MapLocation> points);

        /// <summary>
        /// Calculates the cost of moving from <paramref name="location1"/> to <paramref name="location2"/>.
        /// </summary>
        /// <param name="location1">The <paramref name="location1"/> instance.</param>
        /// <param name="location2">The <paramref name="location2"/> instance.</param>
        /// <returns>The associated cost.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="location1"/> is null.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="location2"/> is null.</exception>
        Cost CostOf(MapLocation location1, MapLocation location2);
    }

    //-----------------------------------------------------------------------

    /// <summary>
    /// https://en.wikipedia.org/wiki/Singleton_pattern#C#_implementation
    /// </summary>
    public class DefaultCostCalculator : ICostCalculator
    {
        #region Fields

        private static DefaultCostCalculator _instance;

        #endregion Fields

        #region Constructors

        private DefaultCostCalculator()
        {
        }

        #endregion Constructors

        #region Methods

        public Cost CostOf(IEnumerable<MapLocation> locations)
        {
            Cost result = Cost.Zero;

            // Fewer than two locations give Cost.Zero, and a null sequence throws
            // ArgumentNullException from Count. The sequence is enumerated by Count, First and
            // Skip, so a lazy sequence is evaluated up to three times and must yield the same
            // items each time. For A, B, C the result is cost(A,B) + cost(B,C).
            if (locations.Count() > 1)
            {
                MapLocation fromPoint = locations.First();

                foreach (MapLocation toPoint in locations.Skip(1))
                {
                    result += this.CostOf(fromPoint, toPoint);
                    fromPoint = toPoint;
                }
            }

            return result;
        }

        public Cost CostOf(MapLocation location1, MapLocation location2)
        {
            // Weight is the planar distance only between points on the same floor. A floor change
            // adds the number of floors crossed and no distance. Going from floor 2 to floor 5
            // into another zone costs (0, 3, 1).
            int floorOffset = Math.Abs(location1.FloorIndex - location2.FloorIndex);
            int zoneOffset = location1.IsSameZone(location2) ? 0 : 1;

            return new Cost(
                floorOffset == 0 ? MathUtil.Distance(location1.Position, location2.Position) : 0.0,
                floorOffset,
                zoneOffset);
        }

        #endregion Methods

        #region Properties

        public static ICostCalculator Instance
        {
            get
            {
                // There is no locking, so concurrent first calls may each create an instance. The
                // class holds no state, so every instance behaves the same.
                if (_instance == null)
                {
                    _instance = new DefaultCostCalculator();
                }

                return _instance;
            }
        }

        #endregion Properties
    }

    //-----------------------------------------------------------------------

    public class DefaultCostComparer : IComparer<Cost>
    {
        #region Fields

        private readonly RouteOptimizationMethod _method;

        #endregion Fields

        #region Constructors

        public DefaultCostComparer(RouteOptimizationMethod method)
        {
            _method = method;
        }

        #endregion Constructors

        #region Methods

        public int Compare(Cost x, Cost y)
        {
            // Cost defines no == operator, so these tests compare references. Only the
            // Cost.MaxValue instance itself sorts last. A sum that reaches the same field values
            // is a different object and falls through to the field comparison.
            if (x == Cost.MaxValue && y == Cost.MaxValue)
            {
                return 0;
            }
            else if (x == Cost.MaxValue)
            {
                return 1;
            }
            else if (y == Cost.MaxValue)
            {
                return -1;
            }
            else
            {
                int result;

                // Floors dominate, then zones, and distance only breaks ties. Under this method
                // Cost(500, 0, 1) ranks before Cost(10, 1, 0), while Shortest prefers the latter.
                if (_method == RouteOptimizationMethod.MinimizeFloorsThenZonesThenDistance)
                {
                    result = x.FloorMagnitude.CompareTo(y.FloorMagnitude);

                    if (result == 0)
                    {
                        result = x.ZoneMagnitude.CompareTo(y.ZoneMagnitude);

                        if (result == 0)
                        {
                            // double.CompareTo orders NaN before every number, so a NaN weight
                            // ranks as the cheapest.
                            result = x.Weight.CompareTo(y.Weight);
                        }
                    }
                }
                else if (_method == RouteOptimizationMethod.Shortest)
                {
                    result = x.Weight.CompareTo(y.Weight);
                }
                else
                {
                    // The constructor accepts any method value. An unknown one only throws here,
                    // once two costs other than Cost.MaxValue are compared.
                    throw new ArgumentException("Unknown RouteOptimzationMethod value: " + _method.ToString());
                }

                return result;
            }
        }

        #endregion Methods
    }

    //-----------------------------------------------------------------------

    /// <summary>
    /// An Edge in a DirectedGraph. An edge may or may not be transverse.
    /// </summary>
    public class Edge
    {
        #region Fields

        private readonly List<MapLocation> _points;

        /// <summary>
        /// If this is a legal path, then this string is the name of it.
        /// Otherwise it is null.
        /// </summary>
        public readonly string PathName;

        #endregion Fields

        #region Constructors
        public Edge(MapLocation fromVertex, MapLocation toVertex, string pathName)
            : this(new[] { fromVertex, toVertex }, pathName)
        {
        }

        public Edge(IEnumerable<MapLocation> points, string pathName)
        {
            // A null sequence throws ArgumentNullException from Count. The points are copied into
            // a list, so later changes to the caller's sequence do not reach the edge.
            if (points.Count() < 2)
            {
                throw new ArgumentException("points must have at least two elements.", nameof(points));
            }

            _points = points.ToList<MapLocation>();
            this.PathName = pathName;
        }

        #endregion Constructors

        #region Properties

        public MapLocation FromVertex
        {
            get { return _points.First(); }
        }

        public override string ToString()
        {
            return $"Edge from {this.FromVertex} to {this.ToVertex}, Points: {this.Points.Count()}, Path: {this.PathName}, Is transverse: {this.IsTransverse}";
        }

        public MapLocation ToVertex
        {
            get { return _points.Last(); }
        }

        public IEnumerable<MapLocation> Points
        {
            get { return _points; }
        }

        public Int32 PointCount
        {
            get { return _points.Count; }
        }

        /// <summary>
        /// Gets point at <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        public MapLocation PointAt(int index)
        {
            return _points[index];
        }

        #endregion Properties

        #region Methods

        public Cost Cost(ICostCalculator costCalculator)
        {
            return costCalculator.CostOf(this._points);
        }

        /// <summary>
        /// Is this an edge that links two graphs?
        /// </summary>
        public bool IsTransverse
        {
            get { return !GraphKey.Matches(this.FromVertex, this.ToVertex); }
        }

        public bool HasVertices(MapLocation v1, MapLocation v2)
        {
            // Direction is ignored, so the pair matches in either order. HasVerticesInSamePlace
            // applies the same rule using IsSamePlace instead of ==.
            return (this.FromVertex == v1 && this.ToVertex == v2) ||
                (this.ToVertex == v1 && this.FromVertex == v2);
        }

        public bool HasVerticesInSamePlace(MapLocation v1, MapLocation v2)
        {
            return (this.FromVertex.IsSamePlace(v1) && this.ToVertex.IsSamePlace(v2)) ||
                (this.ToVertex.IsSamePlace(v1) && this.FromVertex.IsSamePlace(v2));
        }

        /// <summary>
        /// Splits this edge into two edges at a specified index.
        /// </summary>
        /// <param name="pointIndex">The zero-based index of a point.</param>
        public Edge[] Split(Int32 pointIndex)
        {
            // The point at pointIndex ends one half and starts the other. With five points and
            // index 2, the halves are points 0..2 and 2..4. Index 0 or the last index leaves a
            // half with a single point, which the constructor rejects, so valid indices run from 1
            // to PointCount - 2.
            Edge firstHalf = new Edge(
                this.PointsFromVertexTo(pointIndex),
                this.PathName);

            Edge secondHalf = new Edge(
                this.PointsToVertexFrom(pointIndex),
                this.PathName);

            return new[] { firstHalf, secondHalf };
        }

        /// <summary>
        /// The new point closes the first half and opens the second. Points after pointIndex1 and
        /// before pointIndex2 are dropped. With four points, indices 1 and 2 give [p0, p1, point]
        /// and [point, p2, p3], inserting the point between p1 and p2.
        /// </summary>
        public Edge[] Split(int pointIndex1, int pointIndex2, MapLocation point)
        {
            Edge firstHalf = new Edge(
                this.PointsFromVertexTo(pointIndex1).Concat(Enumerable.Repeat(point, 1)),
                this.PathName);

            Edge secondHalf = new Edge(
                Enumerable.Repeat(point, 1).Concat(this.PointsToVertexFrom(pointIndex2)),
                this.PathName);

            return new Edge[] { firstHalf, secondHalf };
        }

        private IEnumerable<MapLocation> PointsFromVertexTo(int pointIndex)
        {
            return this._points.Take(pointIndex + 1);
        }

        private IEnumerable<MapLocation> PointsToVertexFrom(int pointIndex)
        {
            return this._points.Skip(pointIndex);
        }
        #endregion Methods
    }
}
