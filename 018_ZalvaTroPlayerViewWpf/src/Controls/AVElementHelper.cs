using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.Controls;

/// <summary>
/// Plays one media source with a WPF MediaPlayer for AVElementVideoComponent, which draws the
/// video itself: keeps the requested state, forwards the player's open, end and failure events,
/// and draws the current frame into a rectangle.
/// </summary>
internal class AVElementHelper : IDisposable
{
    private readonly FrameworkElement _owner;
    private readonly MediaPlayer _player = new();
    private MediaState _state = MediaState.Manual;
    private bool _isOpened;

    public AVElementHelper(FrameworkElement owner)
    {
        _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        _player.MediaOpened += Player_MediaOpened;
        _player.MediaEnded += Player_MediaEnded;
        _player.MediaFailed += Player_MediaFailed;
    }

    public event EventHandler MediaOpened;
    public event EventHandler MediaEnded;
    public event EventHandler<ExceptionEventArgs> MediaFailed;

    public MediaState CurrentState => _state;

    public Uri Source { get; private set; }

    public bool IsDisposed { get; private set; }

    public int NaturalVideoWidth => _isOpened ? _player.NaturalVideoWidth : 0;

    public int NaturalVideoHeight => _isOpened ? _player.NaturalVideoHeight : 0;

    public TimeSpan Position => _player.Position;

    public void SetSource(Uri source)
    {
        _isOpened = false;
        Source = source;
        _player.Open(source);
        SetState(_state);
    }

    public void SetState(MediaState state)
    {
        _state = state;
        switch (state)
        {
            case MediaState.Play:
                _player.Play();
                break;
            case MediaState.Pause:
                _player.Pause();
                break;
            case MediaState.Stop:
                _player.Stop();
                break;
            case MediaState.Close:
                _player.Close();
                break;
        }
    }

    public void TogglePlay()
    {
        SetState(_state == MediaState.Play ? MediaState.Pause : MediaState.Play);
    }

    public void SetPosition(TimeSpan position)
    {
        _player.Position = position;
    }

    public void SetVolume(double value) => _player.Volume = value;

    public void SetBalance(double value) => _player.Balance = value;

    public void SetIsMuted(bool value) => _player.IsMuted = value;

    public void ToggleMute() => _player.IsMuted = !_player.IsMuted;

    public void Render(DrawingContext dc, Rect rect)
    {
        if (_isOpened)
        {
            dc.DrawVideo(_player, rect);
        }
    }

    private void Player_MediaOpened(object sender, EventArgs e)
    {
        _isOpened = true;
        MediaOpened?.Invoke(this, e);
    }

    private void Player_MediaEnded(object sender, EventArgs e)
    {
        MediaEnded?.Invoke(this, e);
    }

    private void Player_MediaFailed(object sender, ExceptionEventArgs e)
    {
        MediaFailed?.Invoke(this, e);
    }

    public void Dispose()
    {
        IsDisposed = true;
        _player.MediaOpened -= Player_MediaOpened;
        _player.MediaEnded -= Player_MediaEnded;
        _player.MediaFailed -= Player_MediaFailed;
        _player.Close();
    }
}
