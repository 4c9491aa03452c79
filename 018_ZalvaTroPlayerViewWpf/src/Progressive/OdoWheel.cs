using System;
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Progressive;

/// <summary>
/// A digit that turns like a counter wheel. The driven wheel rolls forward towards its FinalValue;
/// each time it turns from 9 to 0 it carries one step into its ascending neighbour, which turns
/// along with it through that last tenth (RolloverEvent). RotationPosition is the part of the
/// turn towards the next digit, 0 at rest.
/// </summary>
public class OdoWheel : OdoDigit
{
    public OdoWheel(Odometer parent, OdometerFont odofont) : base(parent, odofont)
    {
    }

    /// <summary>
    /// The wheel turns towards the value on the following updates.
    /// </summary>
    public override void RollToValue(byte value)
    {
        FinalValue = value;
    }

    public override void SnapToValue(byte value)
    {
        FinalValue = value;
        _currentValue = value;
        RotationPosition = 0;
        Velocity = 0;
    }

    /// <summary>
    /// Speeds up by Acceleration (digits per second, per millisecond) up to MaxVelocity (digits
    /// per second) and turns on, stepping digit by digit, until it stops on its FinalValue.
    /// </summary>
    public override void Update(TimeSpan timeSpan)
    {
        if (RotationPosition == 0 && ReachedStop())
        {
            Velocity = 0;
            return;
        }

        Velocity = Math.Min(Velocity + Math.Min(Acceleration, MaxAcceleration) * timeSpan.TotalMilliseconds, MaxVelocity);
        double travel = Velocity * timeSpan.TotalSeconds;
        while (travel >= 1.0 - RotationPosition)
        {
            travel -= 1.0 - RotationPosition;
            IncrCarry();
            if (ReachedStop())
            {
                Velocity = 0;
                return;
            }
        }

        RotationPosition += travel;
        if (_currentValue == 9)
            AscendingNeighbor?.RolloverEvent((float)RotationPosition);
    }

    /// <summary>
    /// The lower wheel is turning from 9 to 0 and has got <paramref name="position"/> of the way.
    /// </summary>
    public override void RolloverEvent(float position)
    {
        RotationPosition = position;
        if (_currentValue == 9)
            AscendingNeighbor?.RolloverEvent(position);
    }

    /// <summary>
    /// Steps on to the next digit, carrying into the ascending neighbour when passing 9.
    /// </summary>
    public override void IncrCarry()
    {
        RotationPosition = 0;
        _currentValue = (byte)((_currentValue + 1) % 10);
        if (_currentValue == 0)
            AscendingNeighbor?.IncrCarry();
    }

    /// <summary>
    /// Shows its FinalValue and is not freewheeling, or it and every ascending neighbour show
    /// their FinalValue (then turning on would overshoot the odometer's value).
    /// </summary>
    protected bool ReachedStop()
    {
        if (_currentValue != FinalValue)
            return false;
        if (!FreeWheelFlag)
            return true;
        for (var digit = AscendingNeighbor; digit != null; digit = digit.AscendingNeighbor)
        {
            if (digit.GetCurrentValue() != digit.FinalValue)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Draws the digit in its cell, the next digit coming in as the wheel turns (from the top when
    /// spinning top to bottom).
    /// </summary>
    public override void Draw(DrawingGroup group)
    {
        if (!ShowDigit || _odoFont == null || _odometer == null)
            return;

        // Laid out as the odometer places its symbols: X origins are stored negated.
        var pos = Position + new Vector((-_odometer.Origin.X - Origin.X) * Scale.X, (-_odometer.Origin.Y + Origin.Y) * Scale.Y);
        var cell = new Rect(pos.X, pos.Y, _width * Scale.X, _height * Scale.Y);
        double direction = SpinDirection == Odometer.SpinDirections.TopToBottom ? 1.0 : -1.0;

        var wheel = new DrawingGroup { ClipGeometry = new RectangleGeometry(cell), Opacity = Alpha / 255.0 };
        _odoFont.GetDigit(_currentValue, out _, out var current);
        wheel.Children.Add(new ImageDrawing(current, Rect.Offset(cell, 0, direction * RotationPosition * cell.Height)));
        if (RotationPosition > 0)
        {
            _odoFont.GetDigit((_currentValue + 1) % 10, out _, out var next);
            wheel.Children.Add(new ImageDrawing(next, Rect.Offset(cell, 0, direction * (RotationPosition - 1.0) * cell.Height)));
        }
        group.Children.Add(wheel);
    }
}
