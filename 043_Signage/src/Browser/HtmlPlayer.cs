/*
 * Plays HTML content in a browser-based player. The constructor copies display options from the
 * content, and a play request installs new HtmlPlayerAssets. Both startup and later messages
 * carrying HTML or a URL go through HandleArguments. That method runs any script, rebuilds the
 * list of element IDs to remove, and then either shows inline HTML or asks the assets to download
 * the page. Document information from the assets is marshalled onto the owning thread before it is
 * stored, and the player also builds request headers and credentials for the browser.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using static Logging;
using Signage.Assets;
using Signage.Contents;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Timers;

namespace Signage.Browser
{
    public class HtmlPlayer : BrowserBasedPlayer<HtmlContent>
    {
        public HtmlPlayer(HtmlContent content, InitialState state) : base(content, state)
        {
            // The content stores the delay in milliseconds.
            DocumentShowDelay = TimeSpan.FromMilliseconds(content.DocumentShowDelay);
            if (content.UseClipRectangle)
            {
                // Clip rectangle and browser size stay null unless the content enables them; the
                // init setters raise PropertyChanged while the constructor runs.
                this.ClipRectangle = ContentManager.Util.Forms.GdiRectangleToRectangleI(content.ClipRectangle);
            }

            if (content.UseBrowserBodySize)
            {
                this.BrowserSize = ContentManager.Util.Forms.GdiSizeToSizeI(content.BrowserBodySize);
            }

            ShowScrollBars = content.ShowScrollBars;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the list that HandleArguments rebuilds.
        /// </summary>
        public string[] ElementIdsToRemove
        {
            get
            {
                return this._elementIdsToRemove.ToArray();
            }
        }

        public RectangleI? ClipRectangle
        {
            get
            {
                return this._clipRectangle;
            }
            init
            {
                if (this._clipRectangle != value)
                {
                    this._clipRectangle = value;
                    this.InvokePropertyChanged("ClipRectangle");
                }
            }
        }

        public SizeI? BrowserSize
        {
            get
            {
                return this._browserSize;
            }
            init
            {
                if (this._browserSize != value)
                {
                    this._browserSize = value;
                    this.InvokePropertyChanged("BrowserSize");
                }
            }
        }

        public bool ShowScrollBars
        {
            get
            {
                return this._showScrollBars;
            }
            init
            {
                if (this._showScrollBars != value)
                {
                    this._showScrollBars = value;
                    this.InvokePropertyChanged("ShowScrollBars");
                }
            }
        }

        public TimeSpan DocumentShowDelay
        {
            get
            {
                return this._documentShowDelay;
            }
            init
            {
                if (this._documentShowDelay != value)
                {
                    this._documentShowDelay = value;
                    this.InvokePropertyChanged("DocumentShowDelay");
                }
            }
        }

        private HtmlPlayerAssets TypedAssets
        {
            get
            {
                return (HtmlPlayerAssets)this.Assets;
            }
        }

        /// <summary>
        /// Each play request creates new assets for the content; retrieval itself starts later,
        /// from HandleArguments.
        /// </summary>
        protected override PlayRequestResult HandlePlayRequested()
        {
            this.SetAssets(new HtmlPlayerAssets(TypedContent, this.Context));
            return PlayRequestResult.Start;
        }

        protected override void OnStarting(StartingEventArgs e)
        {
            // Arguments are applied, starting the HTML retrieval or using inline HTML, before
            // base.OnStarting runs.
            this.HandleArguments(this.Arguments);
            base.OnStarting(e);
        }

        protected override void HandleAssetsChanging()
        {
            if (this.TypedAssets != null)
            {
                // The handler comes off the outgoing assets before the swap and goes onto the new
                // ones after it, so only the current assets feed DocumentInfo.
                this.TypedAssets.DocumentInfoChanged -= this.TypedAssets_DocumentInfoChanged;
            }

            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if (this.TypedAssets != null)
            {
                this.TypedAssets.DocumentInfoChanged += this.TypedAssets_DocumentInfoChanged;
            }

            base.HandleAssetsChanged();
        }

        private void TypedAssets_DocumentInfoChanged(object sender, FieldEventArgs<BrowserDocumentInfo> e)
        {
            this.HandleDocumentInfoChanged(e.Value);
        }

        private void HandleDocumentInfoChanged(BrowserDocumentInfo docInfo)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // The assets' event may arrive off the owning thread. BeginInvoke queues this same
            // method there and returns, so DocumentInfo is set only on that thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<BrowserDocumentInfo>(this.HandleDocumentInfoChanged), docInfo);
                return;
            }

            this.DocumentInfo = docInfo;
        }

        public BrowserDocumentInfo DocumentInfo
        {
            get
            {
                return this._documentInfo;
            }
            private set
            {
                // PropertyChanged fires only when the value differs by object.Equals.
                if (object.Equals(value, this._documentInfo) == false)
                {
                    this._documentInfo = value;
                    this.InvokePropertyChanged("DocumentInfo");
                }
            }
        }

        /// <summary>
        /// A header block from GetHeaders takes precedence. Otherwise an Authorization header is
        /// built from the URL's username and password; with neither, the result is null.
        /// </summary>
        public string RequestHeaders
        {
            get
            {
                string headers = this.GetHeaders();
                if (headers == null)
                {
                    this.GetAuthCredentials(out string username, out string password);
                    if (string.IsNullOrEmpty(username) == false)
                    {
                        headers = "Authorization: " + HttpAuthenticator.CreateAuthHeader(username, password);
                    }
                }

                return headers;
            }
        }

        private string? GetHeaders()
        {
            string? headers = null;
            string? dynamicUrlPath = this.TypedContent.DynamicUrl?.Path;
            IDownloadContext? downloadContext = Settings.DownloadService.DownloadContext;
            string? accessToken = downloadContext?.AccessToken;

            // The bearer token is sent only when a token exists, the content URL parses as
            // absolute, and the cloud server check accepts it. Extra headers are appended one per
            // line as name:value. With token t and the pair (X-A, 1), the result is
            // "Authorization: Bearer t", a newline, then "X-A:1".
            if (string.IsNullOrEmpty(accessToken) == false &&
                Uri.TryCreate(dynamicUrlPath, UriKind.Absolute, out Uri? uri) == true &&
                CloudServerWhitelist.IsZalvatroCloudUri(uri) == true)
            {
                headers = "Authorization: Bearer " + accessToken;
                IEnumerable<(string name, string value)> downloadContextHeaders = downloadContext?.Headers ?? new List<(string, string)>();
                foreach ((string key, string value) in downloadContextHeaders)
                {
                    headers += Environment.NewLine;
                    headers += key;
                    headers += ":";
                    headers += value;
                }
            }
            return headers;
        }

        public void GetAuthCredentials(out string? username, out string? password)
        {
            username = this.TypedContent.DynamicUrl?.Username;
            // The password is decoded only when there is a username; with no URL, both outputs are
            // null.
            password = string.IsNullOrEmpty(username) ? null : this.TypedContent.DynamicUrl!.GetPasswordAsClearText();
        }

        public override void SendMessage(QueryContainer? arguments)
        {
            // The base class handles the message first. Only messages carrying inline HTML or a
            // URL re-run HandleArguments, which replaces the current document.
            base.SendMessage(arguments);
            if (this.IsDisposed)
            {
                return;
            }

            if (arguments == null)
            {
                return;
            }

            if (arguments.Pairs.ContainsKey(BrowserPlayerHelper.ArgumentKeyHtml) ||
                arguments.Pairs.ContainsKey(BaseAssets.ArgumentKeyUrl))
            {
                this.HandleArguments(arguments);
            }
        }

        /// <summary>
        /// Any script runs first, and the removal list is reset to the content's own IDs plus any
        /// from the arguments. Inline HTML, if present, is used and the method returns before any
        /// download. Without HTML, RetrieveHtmlAsync gets the arguments, even when they are null.
        /// </summary>
        private void HandleArguments(QueryContainer? arguments)
        {
            if (arguments != null)
            {
                if (arguments.Pairs.ContainsKey(BrowserPlayerHelper.ArgumentKeyScript))
                {
                    this.InvokeScript(arguments);
                }
            }

            this._elementIdsToRemove.Clear();
            this.AddElementsToRemove(this.TypedContent.ElementsToRemove);
            if (arguments != null)
            {
                if (arguments.Pairs.ContainsKey(BrowserPlayerHelper.ArgumentKeyRemove))
                {
                    string elementsToRemoveText = arguments.Pairs[BrowserPlayerHelper.ArgumentKeyRemove];
                    this.AddElementsToRemove(elementsToRemoveText);
                }
            }

            if (arguments != null)
            {
                if (arguments.Pairs.ContainsKey(BrowserPlayerHelper.ArgumentKeyHtml))
                {
                    this.TypedAssets.UseDocumentText(Uri.UnescapeDataString(arguments.Pairs[BrowserPlayerHelper.ArgumentKeyHtml]));
                    return;
                }
            }

            this.TypedAssets.RetrieveHtmlAsync(arguments);
        }

        private void AddElementsToRemove(string elementsToRemoveText)
        {
            if (string.IsNullOrEmpty(elementsToRemoveText) == false)
            {
                try
                {
                    // Splits on every comma without trimming or dropping empties: "a,b" gives a
                    // and b, "a, b" gives a and " b", and "a,,b" adds an empty ID.
                    string[] idList = Regex.Split(elementsToRemoveText, ",");
                    this._elementIdsToRemove.AddRange(idList);
                }
                catch (Exception ex)
                {
                    Logger.Error("Couldn't parse elements-to-remove text.", ex);
                }
            }
        }

        public override ContentManager.DataModel.BrowserKind PreferredBrowser
        {
            get
            {
                return this.TypedContent.PreferredBrowser;
            }
        }

        /// <summary>
        /// Example: "Unable to navigate to URL x; invoking alternate content." when alternate
        /// content exists, or the same without the middle clause otherwise. Either way it is raised
        /// as a fatal assets error.
        /// </summary>
        public void HandleNavigationError(string urlString)
        {
            string message = "Unable to navigate to URL " + urlString;
            if (ContentPlayer.HasAlternateContent(this.TypedContent))
            {
                message += "; invoking alternate content";
            }

            this.HandleAssetsFatalError(new AssetsErrorEventArgs(new RuntimeError(message + ".")));
        }

        private readonly List<string> _elementIdsToRemove = new List<string>();
        private readonly RectangleI? _clipRectangle;
        private readonly SizeI? _browserSize;
        private readonly bool _showScrollBars;
        private readonly TimeSpan _documentShowDelay;
        private BrowserDocumentInfo? _documentInfo;
        private bool _isDisposed;

        #region IDisposable Overrides

        ~HtmlPlayer()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The flag is set before base.Dispose, so repeat calls return at once and base.Dispose
        /// runs only once from here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._isDisposed)
            {
                return;
            }

            this._isDisposed = true;
            base.Dispose(disposing);
        }

        #endregion
    }

    public class PrintBrowserFromScriptEventArgs : PrintFromScriptEventArgs
    {
        public readonly bool ShowDialog;

        public PrintBrowserFromScriptEventArgs(bool showDialog, string[] arguments)
            : base(arguments)
        {
            this.ShowDialog = showDialog;
        }
    }

    public class ScriptEventArgs : EventArgs
    {
        public ScriptEventArgs(string functionName, object[] parameters)
        {
            this.FunctionName = functionName;
            this.Parameters = parameters;
        }

        public readonly string FunctionName;
        public readonly object[] Parameters;
        /// <summary>
        /// Not readonly, so a handler can set it to report that the function was invoked.
        /// </summary>
        public bool DidInvoke;
    }
}
