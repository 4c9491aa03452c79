/*
 * Renders a chart preview by generating HTML into a temporary file and pointing a browser-based
 * player at it. PreviewHostPlayer adapts the layout settings to the player host interface. It
 * forwards thread marshalling to the settings' synchronizer and exposes the scheduled content and
 * context. PreviewPlayer regenerates the page on each SetData or SetLayout call. After a
 * successful write it starts playback the first time and otherwise asks the browser to reload.
 * Generation errors are reported through the unable-to-play path rather than thrown, and disposing
 * deletes the temporary file.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ZalvaTro.Contracts.Contents;
using ZalvaTro.Contracts.Players;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Context;
using Signage;
using Signage.Browser;
using Signage.Charts;
using Signage.Contents;
using Signage.Playlists;

namespace ContentManager.UI.ViewModels.Charts;

internal class PreviewHostPlayer : IPlayer {
    private readonly LayoutSettings _settings;

    public PreviewHostPlayer(LayoutSettings settings) {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    #region Implementation of IPlayer

    public IScheduledAny? ScheduledItem => _settings.ScheduledContent;

    #endregion

    #region Implementation of IPlayerSynchronizer

    public bool InvokeRequired => _settings.Synchronizer.InvokeRequired;

    public bool CanInvoke => _settings.Synchronizer.CanInvoke;

    public void BeginInvoke(Delegate method) {
        _settings.Synchronizer.BeginInvoke(method, null);
    }

    public void BeginInvoke(Delegate method, params object?[]? args) {
        _settings.Synchronizer.BeginInvoke(method, args);
    }

    #endregion

    public IPlayerContext? Context => _settings.Context;

    public bool IsDisposed => false;

    #region Implementation of IAnyPlayer

    /// <summary>
    /// The preview has no playlist, so this is always null.
    /// </summary>
    public PlaylistPlayer? PlaylistPlayer => null;

    #endregion
}

public class PreviewPlayer : BrowserBasedPlayer<ChartContent> {
    private readonly string _tempPath;
    private IEnumerable<Event>? _data;
    private BrowserDocumentInfo? _documentInfo;

    /// <summary>
    /// Null settings throw ArgumentNullException from the PreviewHostPlayer constructor while the
    /// base arguments are built.
    /// </summary>
    public PreviewPlayer(LayoutSettings settings) : base(settings?.PreviewContent as ChartContent, new InitialState(new PreviewHostPlayer(settings), settings?.ScheduledContent, true, settings?.Context)) {
        Content.Duration = TimeSpan.Zero;

        // The file name comes from the scheduled item's id, or from the content's id when there is
        // no scheduled item. It becomes that id plus .html in the temp folder.
        Guid uniqueId = ScheduledContent?.UniqueId ?? Content.UniqueId;
        _tempPath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(uniqueId.ToString(), ".html"));
    }

    public override BrowserKind PreferredBrowser => BrowserKind.InternetExplorer;

    protected override PlayRequestResult HandlePlayRequested() {
        return PlayRequestResult.Start;
    }

    public BrowserDocumentInfo? DocumentInfo {
        get => _documentInfo;
        private set {
            _documentInfo = value;
            InvokePropertyChanged(nameof(DocumentInfo));
        }
    }

    internal void SetData(IEnumerable<Event> data) {
        // Null data throws, and each call regenerates the page with the current layout.
        _data = data ?? throw new ArgumentNullException(nameof(data));
        Generate();
    }

    internal void SetLayout(ChartLayout layout) {
        TypedContent.Layout = layout ?? throw new ArgumentNullException(nameof(layout));
        Generate();
    }

    private void Generate() {
        // Calls arriving after disposal do nothing.
        if (IsDisposed) {
            return;
        }

        bool success = false;

        try {
            // _data is still null if only SetLayout has run, and it is passed to the generator as
            // it is.
            string html = new ChartGenerator(TypedContent, _data).Generate();
            File.WriteAllText(_tempPath, html);
            success = true;
        } catch (Exception ex) {
            InvokeUnableToPlay(ex);
        }

        // Document info changes only after the file was written, so a failed generation leaves the
        // previous page in place.
        if (success) {
            SetDocumentInfo();
        }
    }

    private void SetDocumentInfo() {
        // The method re-posts itself through the synchronizer, so the start and the property
        // change run on that thread.
        if (InvokeRequired) {
            BeginInvoke(SetDocumentInfo);
            return;
        }

        // Playback starts only if the player has neither started nor stopped. Every later
        // regeneration sets Reload so the browser refreshes the same file.
        bool startOnce = !IsPlaying && !HasStopped;
        if (startOnce) {
            Start();
        }

        DocumentInfo = new BrowserDocumentInfo(new Uri(_tempPath)) {
            Reload = !startOnce,
        };
    }

    #region Overrides of Disposable

    protected override void Dispose(bool disposing) {
        if (IsDisposed) {
            return;
        }

        // Errors from deleting the file are swallowed, so disposing does not fail because of it.
        if (disposing) {
            try {
                File.Delete(_tempPath);
            } catch { }
        }

        base.Dispose(disposing);
    }

    #endregion
}
