/*
 * Provides an abstract base for players whose content runs in an embedded browser. It hands script
 * calls, printing and seek commands to a private BrowserPlayerHelper, and re-raises that helper's
 * four events with the player itself as sender. The handlers are attached in the constructor and
 * detached in Dispose. It also turns "ids:" URIs into navigation: a "template" query key selects a
 * scheduled template, a "region" key selects a region, and the URI path names the content. With no
 * template, the content plays in a region of the current template; otherwise the playlist player
 * switches templates. Queued script calls are dropped when the player stops.
 */
using System;
using ContentManager.DataModel;
using Signage.Contents;

namespace Signage.Browser
{
    /// <summary>
    /// A content player that uses an embedded browser.
    /// </summary>
    public abstract class BrowserBasedPlayer<T> : TypedContentPlayer<T>, IBrowserPlayer
        where T : Content
    {
        public abstract BrowserKind PreferredBrowser { get; }

        /// <summary>
        /// Checks the raw string as written, not a normalized form, using the default
        /// culture-sensitive, case-sensitive comparison, so "ids:Clip" matches and "IDS:Clip" does
        /// not.
        /// </summary>
        public static bool IsIdsCommand(Uri uri)
        {
            return uri.OriginalString.StartsWith(IdsProtocolPrefix);
        }

        #region Private Fields

        /// <summary>
        /// Query keys read from an ids: URI by PerformIdsCommandFromUri.
        /// </summary>
        private const string
            IdsProtocolPrefix = "ids:",
            QueryKeyRegion = "region",
            QueryKeyTemplate = "template";

        /// <summary>
        /// Each player owns one helper, created at field initialization so it already exists when
        /// the constructor subscribes to it.
        /// </summary>
        private readonly BrowserPlayerHelper _browserHelper = new BrowserPlayerHelper();

        #endregion  // Private Fields

        #region Constructor / Destructor

        protected BrowserBasedPlayer(T content, InitialState state)
            : base(content, state)
        {
            // These four subscriptions must match the four removals in Dispose; a handler added
            // here but not removed there keeps the helper pointing at the disposed player.
            _browserHelper.ScriptInvocationRequested += BrowserHelper_ScriptInvocationRequested;
            _browserHelper.PrintFromScriptRequested += BrowserHelper_PrintFromScriptRequested;
            _browserHelper.GoBackRequested += BrowserHelper_GoBackRequested;
            _browserHelper.GoForwardRequested += BrowserHelper_GoForwardRequested;
        }

        #endregion  // Constructor / Destructor

        #region Player Methods

        /// <summary>
        /// Ignores disposed players and null arguments. Otherwise it lets the base handle the
        /// message first, then runs a script only when a "Script" key is present.
        /// </summary>
        public override void SendMessage(QueryContainer arguments)
        {
            if (IsDisposed || arguments == null)
                return;

            base.SendMessage(arguments);

            if (arguments.Pairs.ContainsKey(BrowserPlayerHelper.ArgumentKeyScript))
            {
                InvokeScript(arguments);
            }
        }

        /// <summary>
        /// Performs the protocol-based interactivity command based on the given URI.
        /// </summary>
        public void PerformIdsCommandFromUri(Uri uri)
        {
            // The result may be null, which the checks below treat as having no template and no
            // region.
            var args = QueryContainer.FromUri(uri);

            ScheduledFormatTemplate template;
            // A named template that cannot be found aborts the whole command, whereas a missing
            // region or content later falls back.
            if (args != null && args.Pairs.ContainsKey(QueryKeyTemplate))
            {
                string templateName = args.Pairs[QueryKeyTemplate];
                template = FindScheduledTemplate(templateName);
                if (template == null)
                {
                    Logging.Logger.Error("Interactivity error: Couldn't find template \"" + templateName + "\".");
                    return;
                }
            }
            else
            {
                template = null;
            }

            string region = args != null && args.Pairs.ContainsKey(QueryKeyRegion) ? args.Pairs[QueryKeyRegion] : null;
            // The content name is the unescaped URI path, so an escaped space "%20" in the path
            // becomes a real space before lookup.
            string content = Uri.UnescapeDataString(uri.AbsolutePath);

            if (template == null)
            {
                // The query arguments travel with the content only on the same-template path; the
                // different-template path drops them.
                PlayContentInSameTemplate(region, content, args);
            }
            else
            {
                PlayContentInDifferentTemplate(template, region, content, Playlists.PlayReason.FromInteractivity());
            }
        }

        /// <summary>
        /// Blank content logs an error and does nothing. A blank region means the region this
        /// player is hosted in; otherwise the region is looked up by name in the host's template.
        /// </summary>
        private void PlayContentInSameTemplate(string regionName, string contentName, QueryContainer arguments)
        {
            if (string.IsNullOrWhiteSpace(contentName))
            {
                Logging.Logger.Error("Interactivity error: Content not specified.");
                return;
            }

            Regions.RegionPlayer r;
            if (string.IsNullOrWhiteSpace(regionName))
            {
                r = HostRegionPlayer;
            }
            else
            {
                r = HostRegionPlayer.TemplatePlayer.RegionPlayerByRegionName(regionName);
                if (r == null)
                {
                    Logging.Logger.Error("Interactivity error: Couldn't find region '" + regionName + "'");
                    return;
                }
            }

            // Passes this player's SourceEvent along, so the new content is tied to the same
            // triggering event.
            r.PlayScheduledContent(contentName, arguments, SourceEvent);
        }

        /// <summary>
        /// Deep-links into the new template only when both a region and content are named and both
        /// are found. Every other case plays the template from its start, and only a blank content
        /// name does so without logging.
        /// </summary>
        private void PlayContentInDifferentTemplate(ScheduledFormatTemplate scheduledTemplate, string regionName, string contentName, Signage.Playlists.PlayReason reason)
        {
            bool fallbackToTemplateFromTop;
            if (string.IsNullOrWhiteSpace(contentName))
            {
                fallbackToTemplateFromTop = true;
            }
            else if (string.IsNullOrWhiteSpace(regionName))
            {
                Logging.Logger.Warn("Interactivity warning: New template specified with new content, but no region specified for that content. Playing new template from the top.");
                fallbackToTemplateFromTop = true;
            }
            else
            {
                // The lookup result is cast directly, so a match that is not a
                // ScheduledFormatTemplateRegion would throw instead of reaching the null fallback.
                var region = (ScheduledFormatTemplateRegion)scheduledTemplate.FindScheduledContent(regionName);
                if (region == null)
                {
                    Logging.Logger.Error("Interactivity error: Scheduled region \"" + regionName + "\" not found. Playing new template from the top.");
                    fallbackToTemplateFromTop = true;
                }
                else
                {
                    var content = region.FindScheduledContent(contentName);
                    if (content == null)
                    {
                        Logging.Logger.Error("Interactivity error: Scheduled content \"" + contentName + "\" not found. Playing new template from the top.");
                        fallbackToTemplateFromTop = true;
                    }
                    else
                    {
                        HostRegionPlayer.TemplatePlayer.PlaylistPlayer.Play(scheduledTemplate, region, content, reason);
                        fallbackToTemplateFromTop = false;
                    }
                }
            }

            if (fallbackToTemplateFromTop)
            {
                // Falls back by addressing the template through its UniqueId.
                HostRegionPlayer.TemplatePlayer.PlaylistPlayer.PlaySpecificTemplate(
                    new ContentAddress(scheduledTemplate.UniqueId), reason);
            }
        }

        #endregion  // Player Methods

        #region Browser Events

        /// <summary>
        /// Each relay handler re-raises the helper's event through a protected virtual On method,
        /// so subscribers see the player as sender and subclasses can intercept the event.
        /// </summary>
        void BrowserHelper_PrintFromScriptRequested(object sender, PrintBrowserFromScriptEventArgs e)
        {
            OnPrintFromScriptRequested(e);
        }

        protected virtual void OnPrintFromScriptRequested(PrintBrowserFromScriptEventArgs e)
        {
            PrintFromScriptRequested?.Invoke(this, e);
        }

        void BrowserHelper_ScriptInvocationRequested(object sender, ScriptEventArgs e)
        {
            OnScriptInvocationRequested(e);
        }

        protected virtual void OnScriptInvocationRequested(ScriptEventArgs e)
        {
            ScriptInvocationRequested?.Invoke(this, e);
        }

        void BrowserHelper_GoBackRequested(object sender, EventArgs e)
        {
            OnGoBackRequested(e);
        }

        protected virtual void OnGoBackRequested(EventArgs e)
        {
            GoBackRequested?.Invoke(this, e);
        }

        void BrowserHelper_GoForwardRequested(object sender, EventArgs e)
        {
            OnGoForwardRequested(e);
        }

        protected virtual void OnGoForwardRequested(EventArgs e)
        {
            GoForwardRequested?.Invoke(this, e);
        }

        public event EventHandler<ScriptEventArgs> ScriptInvocationRequested;

        public event EventHandler<PrintBrowserFromScriptEventArgs> PrintFromScriptRequested;

        public event EventHandler GoBackRequested;

        public event EventHandler GoForwardRequested;

        #endregion  // Browser Events

        #region Protected Player Methods

        /// <summary>
        /// Unsubscribes only on explicit disposal, before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _browserHelper.ScriptInvocationRequested -= BrowserHelper_ScriptInvocationRequested;
                _browserHelper.PrintFromScriptRequested -= BrowserHelper_PrintFromScriptRequested;
                _browserHelper.GoBackRequested -= BrowserHelper_GoBackRequested;
                _browserHelper.GoForwardRequested -= BrowserHelper_GoForwardRequested;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns whatever the print handler stored in the event's Result.
        /// </summary>
        public override bool PrintFromScript(string[] args)
        {
            return _browserHelper.PrintFromScript(args);
        }

        /// <summary>
        /// A disposed player reports the seek as not handled.
        /// </summary>
        protected override bool SeekFromScript(string[] args)
        {
            if (IsDisposed)
                return false;

            return _browserHelper.SeekFromScript(args);
        }

        /// <summary>
        /// Drops pending script calls before the base stop logic runs, so calls queued for this
        /// playback are not replayed later.
        /// </summary>
        protected override void OnStopping(StopEventArgs e)
        {
            ClearQueuedScriptCalls();

            base.OnStopping(e);
        }

        /// <summary>
        /// Invokes a script function based on the given query/argument container.
        /// </summary>
        protected void InvokeScript(QueryContainer arguments)
        {
            _browserHelper.InvokeScript(arguments);
        }

        /// <summary>
        /// Invokes the script function with the given name and arguments.
        /// </summary>
        public void InvokeScript(string functionName, params object[] parameters)
        {
            _browserHelper.InvokeScript(functionName, parameters);
        }

        /// <summary>
        /// Invokes any previously queued calls to scripts. To be invoked once the content is ready (e.g. once the DOM is complete).
        /// </summary>
        public void InvokeQueuedScriptCalls()
        {
            // Replays the queued calls in order and stops at the first one the browser still
            // cannot run, leaving that call and the rest queued.
            _browserHelper.InvokeQueuedScriptCalls();
        }

        public void ClearQueuedScriptCalls()
        {
            _browserHelper.ClearQueuedScriptCalls();
        }

        #endregion  // Protected Player Methods
    }
}
