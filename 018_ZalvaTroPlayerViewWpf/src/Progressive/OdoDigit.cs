/*
 * Abstract base for one digit of an odometer display. It holds where the digit is drawn (position,
 * origin, scale, depth, alpha), the value it shows and the value it is heading to, links to the
 * digits on either side, and the motion values (rotation position, velocity, acceleration) that
 * subclasses use. Subclasses supply rolling, snapping, per-frame update, drawing and carry
 * handling. The constructor sizes the digit from the font's glyph for 0.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Progressive;

public abstract class OdoDigit
{
    public const float DEFAULT_ACCELERATION = 0.002f;
    public const float DEFAULT_MAX_ACCELERATION = 0.02f;
    public const float DEFAULT_MAX_VELOCITY = 100.0f;

    /// <summary>
    /// Placement fields stay public so that the owning odometer can lay digits out directly.
    /// </summary>
    public Vector Position;
    public Vector Origin;
    public Vector Scale;
    public float Depth;
    protected double _width;
    protected double _height;


    public byte FinalValue;
    protected byte _currentValue;
    protected OdometerFont _odoFont;
    public OdoDigit AscendingNeighbor;
    public OdoDigit DescendingNeighbor;
    public bool FreeWheelFlag;

    public double RotationPosition;
    public double Acceleration;
    public double MaxAcceleration;
    public double Velocity;
    public double MaxVelocity;

    protected Odometer _odometer;

    public abstract void RollToValue(byte value);
    public abstract void SnapToValue(byte value);

    public abstract void Update(TimeSpan timeSpan);
    public abstract void Draw(DrawingGroup group);
    public abstract void RolloverEvent(float position);
    public abstract void IncrCarry();

    #region properties

    /// <summary>
    /// The cast truncates, so a glyph width of 31.7 gives 31.
    /// </summary>
    public int Width => (int)_width;

    public int Height => (int)_height;

    public byte GetCurrentValue() => _currentValue;

    public bool ShowDigit { get; set; }

    public byte Alpha = 255;

    public Odometer.SpinDirections SpinDirection { get; set; }
    #endregion

    public OdoDigit(Odometer parent, OdometerFont odofont)
    {
        _odoFont = odofont;
        _odometer = parent;

        Scale = new Vector(1, 1);

        MaxAcceleration = DEFAULT_MAX_ACCELERATION;
        Acceleration = DEFAULT_ACCELERATION;
        MaxVelocity = DEFAULT_MAX_VELOCITY;

        // With a null font, _width and _height stay 0 and Width and Height report 0.
        if (odofont is not null)
        {
            odofont.GetDigit(0, out var rect, out var bmp);
            _width = rect.Width;
            _height = rect.Height;
        }
    }

    public virtual void SetNeighborDigits(OdoDigit ascendingneighbor, OdoDigit descendingneighbor)
    {
        AscendingNeighbor = ascendingneighbor;
        DescendingNeighbor = descendingneighbor;
    }

    /// <summary>
    /// Clears the font and parent references and always returns 0.
    /// </summary>
    public virtual int Dispose()
    {
        _odoFont = null;
        _odometer = null;
        return 0;
    }
}
