using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using Signage.Performers;
using Xunit;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Markup;
using ZalvaTro.PlayerViewWpf;

// The player window's shared helper over a window that only records what it is asked (the player's window is WPF, which
// has no runtime here; 054's MainWindowHelper does the same over a WPF Window).
class RecordingMainFormHelper : PlayerMainFormHelper
{
    public readonly List<WindowState> RequestedStates = new List<WindowState>();
    public readonly List<WindowState> ChromeStates = new List<WindowState>();
    WindowState _state = WindowState.Normal;

    public RecordingMainFormHelper(ContentPlayerCore core) : base(core) { }

    protected override void HandleErrorMessageBox(ContentPlayerCore.ErrorMessageBoxEventArgs e) { }
    protected override ContentPlayerCore.ConfigurationDialogResult ShowConfigurationDialogAsPlayerDialog() => ContentPlayerCore.ConfigurationDialogResult.StandardDialogResult;
    protected override WindowState ActualWindowState => _state;
    protected override IntPtr MainWindowHandle => IntPtr.Zero;
    protected override void RequestWindowState(WindowState value) { RequestedStates.Add(value); _state = value; }
    protected override System.Drawing.Rectangle NormalWindowStateBounds => System.Drawing.Rectangle.Empty;
    protected override void SetWindowLocation(System.Windows.Point value) { }
    protected override void SetWindowSize(System.Windows.Size windowSizeDips) { }
    protected override void SetWindowClientSize(System.Windows.Size clientSizeDips, ScalingBehavior contentScalingBehavior) { }
    protected override bool IsTopMost { get; set; }
    protected override void PointToClient(double screenX, double screenY, out double clientX, out double clientY) { clientX = screenX; clientY = screenY; }
    protected override bool CanResize => true;
    protected override void CheckChrome(WindowState requestedWindowState) => ChromeStates.Add(requestedWindowState);
    protected override IPlayerSynchronizer PlayerSynchronizer => null;
    protected override ICachedImageConverterFactory GetConverterFactory() => null;
    protected override IMarkupParserFactory GetMarkupParserFactory() => null;
    protected override INCalcEvaluatorFactory GetNCalcEvaluatorFactory() => null;
    protected override IKeyboardHandler GetKeyboardHandler() => null;
    protected override bool IsPlaylistPlayerDisposing { get; set; }
    protected override void BeginInvoke(Delegate method, params object[] args) { }
}

public class PlayerWindowTests
{
    // The stored window state starts the player's window: Minimized opens Normal (a minimized player shows nothing);
    // Maximized (full screen) on one screen is asked for as it is, with no pseudo-maximization; Normal stays Normal.
    [Theory]
    [InlineData(WindowState.Minimized, WindowState.Normal)]
    [InlineData(WindowState.Maximized, WindowState.Maximized)]
    [InlineData(WindowState.Normal, WindowState.Normal)]
    public void StoredWindowState_StartsTheWindow(WindowState stored, WindowState started)
    {
        var core = new WindowlessPlayerCore();
        core.ProfileSettings.PlayerWindowState = stored;
        var helper = new RecordingMainFormHelper(core);

        helper.Initialize();

        Assert.Equal(started, Assert.Single(helper.RequestedStates));
        Assert.Equal(started, Assert.Single(helper.ChromeStates));
        Assert.False(GpuIssueWorkaround.WantPseudoMaximization);
    }
}
