/*
 * Plays chart content through the browser component picked by the base class, sending player start
 * and stop to it and handing it new document info when that property changes. On start the base
 * view runs first and the browser second. On stop that order is reversed, so the browser is
 * handled inside the base view's lifetime. A runtime variable named after the chart's label (or
 * its name when there is no label) plus ".FilterEnabled" makes the player re-apply its filter.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewWpf.Browser;
using Signage.Charts;
using Signage.Contents;
using System;
using System.Threading.Tasks;

namespace ZalvaTro.PlayerViewWpf.Charts;

public class ChartPlayerView : BrowserBasedPlayerView<ChartPlayer>
{
    public ChartPlayerView(ChartPlayer player, RegionPlayerView regionView)
        : base(player, regionView)
    {
    }

    protected override async Task HandlePlayerStarting(StartingEventArgs e)
    {
        await base.HandlePlayerStarting(e);
        await this.BrowserComponent.HandlePlayerStarting(e);
    }

    protected override async Task HandlePlayerStopping(StopEventArgs e)
    {
        await this.BrowserComponent.HandlePlayerStopping(e);
        await base.HandlePlayerStopping(e);
    }

    protected override async Task HandlePlayerPropertyChanged(String propertyName)
    {
        if (this.IsDisposed) return;
        // DocumentInfo changes go only to the browser component; every other property name falls
        // through to the base handler.
        if (propertyName == nameof(TypedPlayer.DocumentInfo))
        {
            await this.BrowserComponent.LoadDocumentInfo(TypedPlayer.DocumentInfo);
        }
        else
        {
            await base.HandlePlayerPropertyChanged(propertyName);
        }
    }

    protected override void HandleRuntimeVariableSet(VariableSetEventArgs e)
    {
        base.HandleRuntimeVariableSet(e);
        String chartResolvedName = TypedPlayer.TypedContent.Label ?? TypedPlayer.TypedContent.Name;
        // If the variable name is not <ChartName>.FilterEnabled, ignore the event
        if (!e.Name.Equals(chartResolvedName + ".FilterEnabled", StringComparison.InvariantCultureIgnoreCase)) return;
        
        TypedPlayer.HandleFilterEnablement();
    }
}
