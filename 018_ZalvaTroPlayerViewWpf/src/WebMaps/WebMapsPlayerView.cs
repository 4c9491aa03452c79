/*
 * Shows a web map in a browser component for a WebMapsPlayer. The player supplies the HTML and
 * document info. The browser gets a WebMapsOfsHelper wrapping this view as its scripting object,
 * and page callbacks come back here and on to the player. Queued script calls are released only
 * after both Body_OnLoad and a browser size change have occurred, in either order, tracked by the
 * three flags. The view also rebuilds map markers from an associated live data view, prints a
 * snapshot with directions, and derives language and distance unit for the page.
 */
using System.Drawing.Printing;
using System.Globalization;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.WebMaps;

using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using Browser;
using ContentManager.DataModel;
using ContentManager.Util;
using LiveData;
using Signage;
using Signage.Contents;
using Signage.WebMaps;

public class WebMapsPlayerView : BrowserBasedPlayerView<WebMapsPlayer>,
    IWebMapsOfs
{
    /// <summary>
    /// This is the answer given to the browser's QueryCanInvokeScript. It is false after Reset or
    /// stop until InvokeScripts sets it.
    /// </summary>
    private bool _canInvokeScript;
    /// <summary>
    /// Set by the first browser size change and never cleared, so later Body_OnLoad calls run
    /// scripts immediately.
    /// </summary>
    private bool _sizeChangedEventRaised;
    /// <summary>
    /// Set by Body_OnLoad when no size change has arrived yet, so the next SizeChanged releases the
    /// queued calls; Reset clears it.
    /// </summary>
    private bool _invokeScriptsInSizeChanged;

    public WebMapsPlayerView(WebMapsPlayer player, RegionPlayerView regionView)
        : base(player, regionView)
    {
        BrowserComponent.QueryCanInvokeScript += BrowserComponent_QueryCanInvokeScript;
        BrowserComponent.QueryObjectForScripting += BrowserComponent_QueryObjectForScripting;
        BrowserComponent.SizeChanged += BrowserComponent_SizeChanged;
    }

    private void BrowserComponent_QueryCanInvokeScript(object sender, FieldEventArgs<bool> e)
    {
        e.Value = _canInvokeScript;
    }

    /// <summary>
    /// PendingDocumentInfo is sampled before the browser's start handling runs; when none was
    /// pending, Reset makes the player produce fresh HTML. ResetRequested is subscribed here and
    /// removed in HandlePlayerStopping.
    /// </summary>
    protected override async Task HandlePlayerStarting(StartingEventArgs e)
    {
        await base.HandlePlayerStarting(e);

        var hasDocInfo = BrowserComponent.PendingDocumentInfo != null;
        await BrowserComponent.HandlePlayerStarting(e);

        TypedPlayer.ResetRequested += TypedPlayer_ResetRequested;

        if (!hasDocInfo)
        {
            Reset();
        }
    }

    private void TypedPlayer_ResetRequested(object sender, EventArgs e)
    {
        Reset();
    }

    /// <summary>
    /// Blocks scripting and drops a waiting size-change trigger before requesting HTML, so queued
    /// calls wait until the new page reports Body_OnLoad.
    /// </summary>
    private void Reset()
    {
        _canInvokeScript = false;
        _invokeScriptsInSizeChanged = false;
        TypedPlayer.GetHtml();
    }

    /// <summary>
    /// Unsubscribes and refuses scripting before the browser and then the base stop.
    /// </summary>
    protected override async Task HandlePlayerStopping(StopEventArgs e)
    {
        TypedPlayer.ResetRequested -= TypedPlayer_ResetRequested;
        _canInvokeScript = false;

        await BrowserComponent.HandlePlayerStopping(e);
        await base.HandlePlayerStopping(e);
    }

    private void BrowserComponent_QueryObjectForScripting(object sender, FieldEventArgs<object> e)
    {
        e.Value = new WebMapsOfsHelper(this, BrowserComponent);
    }

    /// <summary>
    /// Reached through WebMapsOfsHelper when the page body has loaded. The associated event list is
    /// looked up when its id is set; otherwise null is passed. Off the UI thread, synchronization
    /// is queued with BeginInvoke, so it may complete after HandleArguments and the script release
    /// below.
    /// </summary>
    public void Body_OnLoad()
    {
        TypedPlayer.Body_OnLoad();

        var content = string.IsNullOrEmpty(TypedPlayer.TypedContent.AssociatedEventListUniqueId)
            ? null
            : Player.Context.DataHelper.FindContent(new Guid(TypedPlayer.TypedContent.AssociatedEventListUniqueId));

        if (!CheckAccess())
        {
            Dispatcher.BeginInvoke(new Action<Content>(SynchronizeWith), content);
        }
        else
        {
            SynchronizeWith(content);
        }

        TypedPlayer.HandleArguments();

        // Scripts run now only if the browser has already been sized; otherwise the next
        // SizeChanged runs them.
        if (_sizeChangedEventRaised)
        {
            InvokeScripts();
        }
        else
        {
            _invokeScriptsInSizeChanged = true;
        }
    }

    private void InvokeScripts()
    {
        _canInvokeScript = true;
        TypedPlayer.InvokeQueuedScriptCalls();
    }

    private void BrowserComponent_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        _sizeChangedEventRaised = true;
        if (_invokeScriptsInSizeChanged)
        {
            InvokeScripts();
        }
    }

    /// <summary>
    /// A changed DocumentInfo is loaded into the browser before base handling.
    /// </summary>
    protected override async Task HandlePlayerPropertyChanged(string propertyName)
    {
        if (propertyName == nameof(TypedPlayer.DocumentInfo))
        {
            await BrowserComponent.LoadDocumentInfo(TypedPlayer.DocumentInfo);
        }

        await base.HandlePlayerPropertyChanged(propertyName);
    }

    private void AssociatedLiveDataPlayerView_VisibleEventsChanged(object sender, EventArgs e)
    {
        UpdateMarkers();
    }

    /// <summary>
    /// Detaches from the outgoing live data view so its event changes no longer update markers.
    /// </summary>
    protected override void HandleSynchronizedViewChanging(ContentPlayerView view)
    {
        if (view is LiveDataPlayerView liveDataView)
        {
            liveDataView.VisibleEventsChanged -= AssociatedLiveDataPlayerView_VisibleEventsChanged;
        }
    }

    /// <summary>
    /// Follows the incoming live data view's event changes and refreshes markers at once.
    /// </summary>
    protected override void HandleSynchronizedViewChanged(ContentPlayerView view)
    {
        if (view is LiveDataPlayerView liveDataView)
        {
            liveDataView.VisibleEventsChanged += AssociatedLiveDataPlayerView_VisibleEventsChanged;
        }

        UpdateMarkers();
    }

    /// <summary>
    /// A failed snapshot is logged and printing is abandoned. With valid printer settings the
    /// document disposes itself in PrintDocument_EndPrint; otherwise it is disposed immediately and
    /// a runtime error reports the settings.
    /// </summary>
    public void PrintMap(string directions)
    {
        Image browserImage;
        PrintDocument document;
        
        try
        {
            browserImage = BrowserComponent.BrowserSnapshot();
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Error creating browser snapshot.", ex);
            return;
        }
        
        document = new WebMapsPrintDocument(browserImage, directions, Player.Context);

        if (document.PrinterSettings.IsValid)
        {
            document.EndPrint += PrintDocument_EndPrint;
            document.Print();
        }
        else
        {
            document.Dispose();
            
            var e = new RuntimeErrorEventArgs(
                new ContentManager.Util.RuntimeError(
                    $"Invalid printer settings: {document.PrinterSettings}")
            );
            Player.InvokeRuntimeError(e);
        }
    }

    /// <summary>
    /// Disposing the document also disposes the snapshot image and directions font it owns.
    /// </summary>
    private static void PrintDocument_EndPrint(object sender, PrintEventArgs e)
    {
        var document = (PrintDocument)sender;
        document.EndPrint -= PrintDocument_EndPrint;
        document.Dispose();
    }

    /// <summary>
    /// Falls back to en-US when the channel language variable is missing or blank; any other value
    /// is returned as is.
    /// </summary>
    public string GetLanguage()
    {
        Player.Context.TryGetVariableValue(
            Channel.SystemVariableNameLanguage,
            out string language);

        if (string.IsNullOrWhiteSpace(language))
        {
            language = new global::System.Globalization.CultureInfo("en-US").Name;
        }

        return language;
    }

    /// <summary>
    /// Example: "en-US" is a specific culture whose region is not metric, giving "mi"; "de-DE"
    /// gives "km". A neutral culture such as "en" has no region and stays metric. A name
    /// CultureInfo rejects logs a warning and falls back to en-US.
    /// </summary>
    public string GetDistanceUnit()
    {
        var languageString = GetLanguage();
        CultureInfo language = null;
        
        try
        {
            if (!string.IsNullOrEmpty(languageString))
            {
                language = new global::System.Globalization.CultureInfo(languageString);
            }
        }
        catch (Exception ex)
        {
            Logging.Logger.Warn(
                $"Invalid language setting \"{languageString}\". Using default culture.", ex);
        }

        if (language == null)
        {
            language = new global::System.Globalization.CultureInfo("en-US");
        }

        var metricMeasurementSystem = true;
        
        if (!language.IsNeutralCulture)
        {
            var region = new RegionInfo(language.LCID);
            metricMeasurementSystem = region.IsMetric;
        }

        return !metricMeasurementSystem
            ? "mi"
            : "km";
    }

    /// <summary>
    /// This and the following accessors return empty, zero or nothing once disposed instead of
    /// calling the player.
    /// </summary>
    public string GetKey()
    {
        if (IsDisposed) return string.Empty;

        return TypedPlayer.GetKey();
    }

    public int GetZoomLevel()
    {
        if (IsDisposed) return 0;

        return TypedPlayer.GetZoomLevel();
    }

    public virtual string GetRouteStartIconPath()
    {
        if (IsDisposed) return string.Empty;

        return TypedPlayer.GetRouteStartIconPath();
    }

    public virtual string GetRouteEndIconPath()
    {
        if (IsDisposed) return string.Empty;

        return TypedPlayer.GetRouteEndIconPath();
    }

    public virtual void Log(string message)
    {
        if (IsDisposed) return;

        TypedPlayer.Log(message);
    }

    /// <summary>
    /// Markers are cleared and rebuilt only when an associated live data view exists and its view
    /// model reports data; otherwise existing markers are left in place.
    /// </summary>
    private void UpdateMarkers()
    {
        if (IsDisposed) return;

        var liveDataView = AssociatedLiveDataPlayerView();
        if (liveDataView is not { ViewModel.HasData: true })
        {
            return;
        }

        TypedPlayer.ClearMarkers();
        TypedPlayer.UpdateMarkers(liveDataView.ViewModel.VisibleEvents, liveDataView.Player.SourceEvent);
    }

    /// <summary>
    /// Browser handlers are detached only on managed disposal; a second call returns early.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (IsDisposed)
        {
            return;
        }

        if (disposing)
        {
            BrowserComponent.QueryCanInvokeScript -= BrowserComponent_QueryCanInvokeScript;
            BrowserComponent.QueryObjectForScripting -= BrowserComponent_QueryObjectForScripting;
            BrowserComponent.SizeChanged -= BrowserComponent_SizeChanged;
        }

        base.Dispose(disposing);
    }
}
