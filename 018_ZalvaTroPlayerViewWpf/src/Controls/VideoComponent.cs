using System;
using System.Windows;

namespace ZalvaTro.PlayerViewWpf.Controls;

/// <summary>A <see cref="ZalvaTro.PlayerViewWpf.Controls.PlayerMediaElement"/> that is hostable via a <see cref="VideoContentControl"/>.</summary>
/// <threadsafety static="true" instance="true"/>
internal abstract class VideoComponent : MediaComponent
{
    /// <summary>Sets the balance.</summary>
    /// <param name="value">A <see cref="System.Double"/> value indicating the balance. Leftmost volume is -1, front/center volume is 0, and rightmost volume is 1.0</param>
    public abstract void SetBalance(Double value);

    /// <summary>Sets whether the sound is muted.</summary>
    /// <param name="value">A <see cref="System.Boolean"/> value indicating whether the sound is muted.</param>
    public abstract void SetIsMuted(Boolean value);

    /// <summary>Toggles the mute state.</summary>
    public abstract void ToggleMute();

    /// <summary>Sets the volume.</summary>
    /// <param name="value">A <see cref="System.Double"/> value indicating the volume. Silence is 0.0. Full volume is 1.0.</param>
    public abstract void SetVolume(Double value);

    /// <returns>A <see cref="System.String"/> containing human-readable diagnostic information about this <see cref="ZalvaTro.PlayerViewWpf.Controls.MediaComponent"/>.</returns>
    public abstract String Diagnostics { get; }

    /// <returns>A <see cref="System.Int32"/> value representing the number of times this <see cref="ZalvaTro.PlayerViewWpf.Controls.VideoComponent"/> has completed its playback. 0 (zero) indicates that the <see cref="ZalvaTro.PlayerViewWpf.Controls.VideoComponent"/> has never completed its playback.</returns>
    public Int32 PlayCount
    {
        get;
        private set;
    }

    /// <summary>Creates a new <see cref="ZalvaTro.PlayerViewWpf.Controls.VideoComponent"/>.</summary>
    /// <param name="owner"></param>
    public VideoComponent(FrameworkElement owner)
    {
        Owner = owner;
        PlayCount = 0;
    }

    /// <summary>Increments the play count, and returns a value indicating whether the movie should be played again.</summary>
    /// <returns><see langword="true"/> if the movie should be played again; otherwise, <see langword="false"/> if the movie shouldn't be played again.</returns>
    protected Boolean IncrementPlayCount()
    {
        PlayCount++;
        // 0 means loop forever. With a maximum of 3, replays happen after play counts 1 and 2 and
        // stop at 3. A maximum of 1 or negative never replays.
        return MaxPlayCount == 0 || (MaxPlayCount > 1 && PlayCount < MaxPlayCount);
    }
}
