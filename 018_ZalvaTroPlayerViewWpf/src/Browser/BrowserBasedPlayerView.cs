using System;
using ContentManager.DataModel;
using ZalvaTro.PlayerViewChrome;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewEdge;
using Signage.Browser;
using Signage.Contents;
using Signage.Regions;

namespace ZalvaTro.PlayerViewWpf.Browser;

// Note: Similar to TvPlayerView, we use a generic here to avoid duplicating all this in every non-TV Content player view.
public abstract class BrowserBasedPlayerView<T> : TypedContentPlayerView<T>
where T : ContentPlayer, IBrowserPlayer
{
    protected BrowserBasedPlayerView(T player, RegionPlayerView regionView)
        : base(player, regionView)
    {
        // Chrome variants are used only when asked for by name; any other preferred value falls
        // back to Edge.
        this.BrowserComponent = player.PreferredBrowser switch
        {
            BrowserKind.Chrome => new ChromeComponent(this, player),
            BrowserKind.ChromeCustom => new ChromeComponentWinForms(this, player),
            _ => new EdgeComponent(this, player)
        };
    }
    
    protected BrowserComponent BrowserComponent { get; }

    /// <summary>Releases resources owned by this <see cref="BrowserBasedPlayerView{T}"/>.</summary>
    /// <param name="disposing"><see langword="true"/> if this player is being disposed; otherwise, <see langword="false"/>.</param>
    protected override void Dispose(Boolean disposing)
    {
        if (this.IsDisposed) return;
        if (disposing)
        {
            // The browser is disposed before the base class, and only on explicit dispose, never
            // from a finalizer.
            BrowserComponent.Dispose();
        }
        
        base.Dispose(disposing);
    }
}
