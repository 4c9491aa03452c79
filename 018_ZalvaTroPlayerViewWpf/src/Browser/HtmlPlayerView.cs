/*
 * Shows HTML content for an HtmlPlayer through a browser component. At construction it copies
 * request headers and the popup, show-delay and scrollbar settings onto the component. A
 * Chrome-based component also gets handlers for PDF print requests and auth credential queries.
 * Navigations to IDS command URIs are cancelled and run by the player instead, and navigation
 * errors are passed to the player, both marshalled to the player's thread when needed. Start runs
 * the base before the component, and stop runs the component before the base.
 */
using System;
using Signage.Browser;
using ZalvaTro.PlayerViewChrome;
using ZalvaTro.PlayerViewCommon;
using ContentManager.Util;
using Signage.Contents;
using System.Threading.Tasks;
using ZalvaTro.PlayerViewWpf.Pdf;

namespace ZalvaTro.PlayerViewWpf.Browser
{
    public class HtmlPlayerView : BrowserBasedPlayerView<HtmlPlayer>
    {
        public HtmlPlayerView(HtmlPlayer player, RegionPlayerView regionView)
          : base( player, regionView )
        {
            // Only Chrome-based components raise print and credential events; other components
            // skip this wiring.
            if (BrowserComponent is ChromeComponentBase chromeComponent)
            {
                chromeComponent.PrintToPdf += ChromeComponent_PrintToPdf;
                chromeComponent.QueryAuthCredentials += ChromeComponent_QueryAuthCredentials;
            }
            BrowserComponent.RequestHeaders = TypedPlayer.RequestHeaders;
            BrowserComponent.AllowPopups = TypedPlayer.TypedContent.AllowPopups;
            BrowserComponent.DocumentShowDelay = TypedPlayer.DocumentShowDelay;
            BrowserComponent.ShowScrollBars = TypedPlayer.ShowScrollBars;

            BrowserComponent.Navigating += BrowserComponent_Navigating;
            BrowserComponent.NavigationError += BrowserComponent_NavigationError;
        }

        private void ChromeComponent_PrintToPdf(object sender, PrintToPdfEventArgs e)
        {
            // The PDF is printed with no extra arguments, in the player's context.
            PdfPlayerView.Print(e.Path, Array.Empty<string>(), Player.Context);

            // once it's printed we don't need it anymore so delete to avoid use of windows printing temporary cruft
            System.IO.File.Delete(e.Path);

            // Marks the print request as handled by this view.
            e.Handled = true;
        }

        private void ChromeComponent_QueryAuthCredentials(object sender, AuthCredentialsEventArgs e)
        {
            // Credentials come from the player and are copied into the event for the browser to
            // use.
            TypedPlayer.GetAuthCredentials(out var username, out var password);
            e.Username = username;
            e.Password = password;
        }

        protected override async Task HandlePlayerStarting(StartingEventArgs e)
        {
            await base.HandlePlayerStarting(e);
            // Element ids are set before the component starts, so it has them when it starts.
            BrowserComponent.ElementIdsToRemove = TypedPlayer.ElementIdsToRemove;
            await BrowserComponent.HandlePlayerStarting(e);
        }

        protected override async Task HandlePlayerStopping(StopEventArgs e)
        {
            // The component stops before the base, the reverse of the start order.
            await BrowserComponent.HandlePlayerStopping(e);
            await base.HandlePlayerStopping(e);
        }

        protected override async Task HandlePlayerPropertyChanged(string propertyName)
        {
            if (IsDisposed)
                return;

            // DocumentInfo changes go straight to the component; every other property name goes to
            // the base handler.
            if (propertyName == nameof(TypedPlayer.DocumentInfo))
                await BrowserComponent.LoadDocumentInfo( TypedPlayer.DocumentInfo );
            else
                await base.HandlePlayerPropertyChanged( propertyName );
        }

        private void BrowserComponent_Navigating(object sender, BrowserNavigatingEventArgs e)
        {
            if (!HtmlPlayer.IsIdsCommand(e.Uri))
                return;

            // Cancelling stops the browser from navigating to the command URI.
            e.Cancel = true;

            // BeginInvoke queues the command for the player's thread without waiting for it to
            // run.
            if (Player.InvokeRequired)
                Player.BeginInvoke(new Action<Uri>(TypedPlayer.PerformIdsCommandFromUri), e.Uri);

            else
                TypedPlayer.PerformIdsCommandFromUri(e.Uri);
        }

        private void BrowserComponent_NavigationError(object sender, FieldEventArgs<string> e)
        {
            if (Player.InvokeRequired)
                Player.BeginInvoke(new Action<string>(TypedPlayer.HandleNavigationError), e.Value);
            else
                TypedPlayer.HandleNavigationError(e.Value);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeat calls return at once, so the handlers are removed only once.
            if (IsDisposed)
                return;

            if (disposing)
            {
                // Removes the same handlers that the constructor attached.
                if (BrowserComponent is ChromeComponentBase chromeComponent)
                {
                    chromeComponent.PrintToPdf -= ChromeComponent_PrintToPdf;
                    chromeComponent.QueryAuthCredentials -= ChromeComponent_QueryAuthCredentials;
                }

                BrowserComponent.Navigating -= BrowserComponent_Navigating;
                BrowserComponent.NavigationError -= BrowserComponent_NavigationError;
            }

            base.Dispose(disposing);
        }
    }
}
