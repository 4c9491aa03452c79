using System;

namespace ZalvaTro.PlayerViewWpf.Progressive;

/// <summary>
/// A digit that spins on its own to its FinalValue, like a reel: no carry between digits. The
/// odometer drives its lowest digit, which passes each update on up the row.
/// </summary>
public class OdoSpinner : OdoWheel
{
    public OdoSpinner(Odometer parent, OdometerFont odofont) : base(parent, odofont)
    {
    }

    public override void Update(TimeSpan timeSpan)
    {
        base.Update(timeSpan);
        AscendingNeighbor?.Update(timeSpan);
    }

    /// <summary>
    /// Spinners do not turn along with their lower neighbour.
    /// </summary>
    public override void RolloverEvent(float position)
    {
    }

    /// <summary>
    /// Steps on to the next digit, without carrying.
    /// </summary>
    public override void IncrCarry()
    {
        RotationPosition = 0;
        _currentValue = (byte)((_currentValue + 1) % 10);
    }
}
