using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZalvaTro.PlayerViewWpf.Transitions;
using Signage.Contents;
using Signage.ScreenFlush;

namespace ZalvaTro.PlayerViewWpf.ScreenFlush;

/// <summary>
/// Shows a full-screen flash in its own topmost window during playback; in preview it shows only a
/// placeholder label.
/// </summary>
public class ScreenFlushPlayerView : TypedContentPlayerView<ScreenFlushPlayer>
{
    #region Event Members

    #region FlushCompleted Event

    /// <summary>
    /// Occurs when a screen flush has been Shown or Executed successfully.
    /// </summary>
    public event EventHandler FlushCompleted;

    /// <summary>
    /// Raises the <see cref="FlushCompleted"/> event.
    /// </summary>
    /// <param name="e">Event data for the <see cref="FlushCompleted"/> event.</param>
    /// <remarks>
    /// Override to handle events before interested parties (note that this is "interested parties", and not "event subscribers").
    /// Remember to call the base class's function at some point in this procedure so that the Event is raised to
    /// other objects and threads.
    /// </remarks>
    protected virtual void OnFlushCompleted(EventArgs e)
    {
        FlushCompleted?.Invoke(this, e);
    }

    #endregion

    #endregion


    private ScreenFlushWindow _window;

    public ScreenFlushPlayerView(ScreenFlushPlayer sfp, RegionPlayerView regionView) : base(sfp, regionView)
    {
        //We don't want screen flash effects to animate.
        Transitionability.SetTransitionability(this, new Transitionability(allowByDefault: false));
    }

    protected override Task HandlePlayerStarting(StartingEventArgs e)
    {
        // In preview inside a host region, a label is shown instead of a window. In preview with
        // no host region, nothing is shown.
        if (Player.IsPreviewing && Player.HostRegionPlayer is not null)
        {
            TextBlock tb = new()
            {
                FontSize = 24,
                Foreground = Brushes.White,
                Name = "screenFlushTextBlock",
                Text = "[Screen flush]",
                TextAlignment = TextAlignment.Center,
                TextTrimming = TextTrimming.None,
                TextWrapping = TextWrapping.NoWrap,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Children.Add(tb);
        }
        else if (Player.IsPreviewing == false)
        {
            _window = new ScreenFlushWindow(view: this);
            _window.Completed += Window_Completed;
            _window.Show();
        }

        return Task.CompletedTask;
    }

    protected override async Task HandlePlayerStopping(StopEventArgs e)
    {
        // The window is closed before the base stop runs; FlushCompleted is raised last, on every
        // stop path.
        DisposeWindow(true);

        await base.HandlePlayerStopping(e);

        OnFlushCompleted(EventArgs.Empty);
    }

    private void Window_Completed(object sender, EventArgs e)
    {
        // Unsubscribes before closing so the window cannot complete twice into an already stopping
        // player.
        DisposeWindow(true);
        Player.Stop(reason: ContentPlayerStopReason.Elapsed);
    }

    protected override void Dispose(bool disposing)
    {
        if (IsDisposed)
            return;

        DisposeWindow(disposing);

        base.Dispose(disposing);
    }

    private void DisposeWindow(bool disposing)
    {
        if (_window is not null)
        {
            // The handler is detached only on explicit dispose; the window is closed in both
            // cases.
            if (disposing)
                _window.Completed -= Window_Completed;

            _window.Close();
            _window = null;
        }
    }

}

internal class ScreenFlushWindow : Window
{
    private DockPanel _panel;
    private Image _logo;

    public ScreenFlushWindow(ScreenFlushPlayerView view)
    {
        // Covers the whole virtual desktop, which spans all monitors.
        SizeToContent = SizeToContent.Manual;
        Left = SystemParameters.VirtualScreenLeft;
        Top = SystemParameters.VirtualScreenTop;
        Width = SystemParameters.VirtualScreenWidth;
        Height = SystemParameters.VirtualScreenHeight;

        Topmost = true; // Always shows on top of the application.
        ResizeMode = ResizeMode.NoResize; // Doesn't allow the user to resize the window.
        WindowState = WindowState.Normal; // Always opens in a normal forced state. (The player can sometimes open as minimized, which is a problem on the event handling side.)
        WindowStyle = WindowStyle.None; // Hide the window outer rim.

        Duration = view.Player.Content.Duration;

        _panel = new DockPanel
        {
            Background = new SolidColorBrush()
        };

        _logo = new Image
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Name = "_logo",
            Opacity = 0, //work around for fade in/out effect.
            RenderTransform = new TranslateTransform(),
            Source = view.ImageSourceFromFileOrResource(view.TypedPlayer.DocumentPath, "Altadex-150x150.png"),
            Stretch = Stretch.None,
            VerticalAlignment = VerticalAlignment.Center
        };

        RenderOptions.SetBitmapScalingMode(_logo, BitmapScalingMode.HighQuality);

        _panel.Children.Add(_logo);
        Content = _panel;

        ContentRendered += ScreenFlushWindow_ContentRendered;
        KeyDown += ScreenFlushWindow_KeyDown;
    }

    private void ScreenFlushWindow_KeyDown(object sender, EventArgs ev)
    {
        //If they hit Q, close the window manually.
        if (((KeyEventArgs)(object)ev).Key == Key.Q)
            Close();
    }

    #region Event Members
    #region COMPLETED Event
    /// <summary>
    /// Occurs when Object Instance has Completed its function, gracefully, successfully.
    /// </summary>
    /// <remarks>Handler receives no additional information about the event.</remarks>
    public event EventHandler Completed;

    /// <summary>
    /// Raises the <see cref="Completed"/> event.
    /// </summary>
    /// <param name="e">Event data for the <see cref="Completed"/> event.</param>
    protected virtual void OnCompleted(EventArgs e)
    {
        Completed?.Invoke(this, e);
    }
    #endregion
    #endregion

    private void ScreenFlushWindow_ContentRendered(object sender, EventArgs e)
    {
        //Prop: We only want for this to call and animate this one time.
        ContentRendered -= ScreenFlushWindow_ContentRendered;

        Storyboard s = new();

        //Timings.
        var flashEffect05 = TimeSpan.FromMilliseconds(500);
        var flashEffect1 = TimeSpan.FromMilliseconds(1000);
        var flashEffect3 = TimeSpan.FromMilliseconds(3000);
        var flashEffect35 = TimeSpan.FromMilliseconds(3500);

        //Animate Background From Black -> White -> Black
        //Renders a solid blank screen before and after the flash.
        ColorAnimationUsingKeyFrames animateBackground = new();
        Storyboard.SetTarget(animateBackground, _panel);
        Storyboard.SetTargetProperty(animateBackground, new PropertyPath("Background.Color"));
        animateBackground.KeyFrames.Add(new DiscreteColorKeyFrame(Colors.Black, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        animateBackground.KeyFrames.Add(new DiscreteColorKeyFrame(Colors.Black, KeyTime.FromTimeSpan(flashEffect05)));
        animateBackground.KeyFrames.Add(new LinearColorKeyFrame(Colors.White, KeyTime.FromTimeSpan(flashEffect1)));
        animateBackground.KeyFrames.Add(new DiscreteColorKeyFrame(Colors.White, KeyTime.FromTimeSpan(flashEffect3)));
        animateBackground.KeyFrames.Add(new LinearColorKeyFrame(Colors.Black, KeyTime.FromTimeSpan(flashEffect35)));
        animateBackground.KeyFrames.Add(new DiscreteColorKeyFrame(Colors.Black, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(5500))));
        s.Children.Add(animateBackground);

        //Animate The Logo's Appearance And Disappearance.
        DoubleAnimationUsingKeyFrames opacityAnimation = new();
        Storyboard.SetTarget(opacityAnimation, _logo);
        Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("Opacity"));
        opacityAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        opacityAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(flashEffect05)));
        opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(flashEffect1)));
        opacityAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(5000))));
        opacityAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(5500))));
        s.Children.Add(opacityAnimation);

        //Animate The Logo's Scrolling In And Out Of Place.
        double logoXOffset = _logo.ActualWidth / 2;
        double logoYOffset = _logo.ActualHeight / 2;
        // Next(1, 5) returns 1 to 4; option 4 falls to the default case.
        int option = ContentManager.Util.ThreadSafeRandom.Next(1, 5);
        switch (option)
        {
            case 1:
                CreateLogoOriginAnimation(s, from: -logoYOffset, to: logoYOffset, isY: true);
                break;
            case 2:
                CreateLogoOriginAnimation(s, from: -logoXOffset, to: logoXOffset, isY: false);
                break;
            case 3:
                CreateLogoOriginAnimation(s, from: -logoYOffset, to: logoYOffset, isY: true);
                CreateLogoOriginAnimation(s, from: -logoXOffset, to: logoXOffset, isY: false);
                break;
            default:
                CreateLogoOriginAnimation(s, from: logoYOffset, to: -logoYOffset, isY: true);
                CreateLogoOriginAnimation(s, from: -logoXOffset, to: logoXOffset, isY: false);
                break;
        }

        //Animate The Logo's Appearance.
        ObjectAnimationUsingKeyFrames switchEffect = new();
        switchEffect.KeyFrames.Add(new DiscreteObjectKeyFrame(null, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // After 3.5 s the background returns to black, and the logo switches to inverted colours
        // for its remaining second and a half.
        switchEffect.KeyFrames.Add(new DiscreteObjectKeyFrame(new ShaderEffectLibrary.InvertColorEffect(), KeyTime.FromTimeSpan(flashEffect35)));
        Storyboard.SetTarget(switchEffect, _logo);
        Storyboard.SetTargetProperty(switchEffect, new PropertyPath("Effect"));
        s.Children.Add(switchEffect);

        //Start The Animation.
        s.Completed += Storyboard_Completed;

        // Storyboard timeline is 5.5 s; a positive content duration makes it repeat for that total
        // time, and Completed is raised once that time is over.
        if (Duration > TimeSpan.Zero)
            s.RepeatBehavior = new RepeatBehavior(Duration);

        s.Begin();
    }

    private void CreateLogoOriginAnimation(Storyboard s, double from, double to, bool isY)
    {
        // 2750 ms out and 2750 ms back with AutoReverse gives 5.5 s, matching the end of the
        // colour and opacity tracks.
        DoubleAnimation xAnim = new(fromValue: from, toValue: to, duration: TimeSpan.FromMilliseconds(2750))
        {
            AutoReverse = true,
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut },
        };
        Storyboard.SetTarget(xAnim, _logo);
        string coord = isY ? "Y" : "X";
        Storyboard.SetTargetProperty(xAnim, new PropertyPath($"RenderTransform.{coord}"));
        s.Children.Add(xAnim);
    }

    private void Storyboard_Completed(object sender, EventArgs e)
    {
        OnCompleted(e);
    }

    TimeSpan Duration { get; }
}
