/*
 * Shows syndicated feed text in a browser component. On start it runs the base start, then the
 * browser start, then loads the feed text. A change to FeedText reloads the document. On stop the
 * browser stops before the base, which is the reverse of the start order.
 */
using System;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.PlayerViewWpf.Browser;
using Signage.Contents;
using Signage.Rss;

namespace ZalvaTro.PlayerViewWpf.Rss;

public class SyndicatedPlayerView : BrowserBasedPlayerView<SyndicatedPlayer>
{
    public SyndicatedPlayerView(SyndicatedPlayer player, RegionPlayerView regionView) : base(player, regionView)
    {
        // The scroll bar setting is read once here, so later changes to the content do not reach
        // the browser.
        BrowserComponent.ShowScrollBars = TypedPlayer.TypedContent.ShowScrollBars;
    }

    protected override async Task HandlePlayerStarting(StartingEventArgs e)
    {
        await base.HandlePlayerStarting(e);
        await BrowserComponent.HandlePlayerStarting(e);
        await HandleFeedUpdated();
    }

    protected override async Task HandlePlayerStopping(StopEventArgs e)
    {
        await BrowserComponent.HandlePlayerStopping(e);
        await base.HandlePlayerStopping(e);
    }

    protected override async Task HandlePlayerPropertyChanged(string propertyName)
    {
        if (IsDisposed)
            return;

        // Only FeedText triggers a reload; the base handler still runs for every property.
        if (propertyName == nameof(TypedPlayer.FeedText))
            await HandleFeedUpdated();

        await base.HandlePlayerPropertyChanged(propertyName);
    }

    private async Task HandleFeedUpdated()
    {
        if (IsDisposed)
            return;
        try
        {
            // A load failure is logged and reported through InvokeUnableToPlay rather than thrown
            // to the caller.
            await BrowserComponent.LoadDocumentText(TypedPlayer.FeedText);
        }
        catch (Exception x)
        {
            Logging.Logger.Error("Error setting feed text.", x);
            Player.InvokeUnableToPlay("Error setting feed text: " + x.Message, null);
        }
    }
}
