/*
 * Plays chart content in a browser, preferring WebView2. A play request creates chart assets,
 * starts their asynchronous retrieval and returns Wait. When the assets report new document info,
 * the handler moves to the owning thread, starts the player on the first document and publishes
 * DocumentInfo. The DocumentInfoChanged subscription follows asset swaps, removed in
 * HandleAssetsChanging and added in HandleAssetsChanged.
 */
using System;
using Signage.Assets;
using Signage.Browser;
using Signage.ContentSets;
using Signage.Contents;
using ContentManager.DataModel;
using ContentManager.Util;

namespace Signage.Charts
{
    public class ChartPlayer : BrowserBasedPlayer<ChartContent>
    {
        private BrowserDocumentInfo _documentInfo;

        public ChartPlayer(ChartContent content, InitialState state) : base(content, state)
        {
        }
        private ChartPlayerAssets TypedAssets
        {
            // The cast throws if assets of another type were set; null passes through as null.
            get { return (ChartPlayerAssets)base.Assets; }
        }

        public override BrowserKind PreferredBrowser
        {
            get { return BrowserKind.WebView2; }
        }

        protected override PlayRequestResult HandlePlayRequested()
        {
            // The scheduled content's id is preferred, falling back to the content's own id.
            SetAssets(new ChartPlayerAssets(TypedContent, ScheduledContent?.UniqueId ?? Content.UniqueId, Context));
            TypedAssets.RetrieveAsync(SourceEvent, Arguments);

            // Starting waits until the assets deliver document info.
            return PlayRequestResult.Wait;
        }

        protected override void HandleAssetsChanging()
        {
            // Assets may still be null before the first SetAssets.
            if (TypedAssets != null)
            {
                TypedAssets.DocumentInfoChanged -= TypedAssets_DocumentInfoChanged;
            }
            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                TypedAssets.DocumentInfoChanged += TypedAssets_DocumentInfoChanged;
            }
            base.HandleAssetsChanged();
        }

        private void TypedAssets_DocumentInfoChanged(object sender, FieldEventArgs<BrowserDocumentInfo> e)
        {
            HandleDocumentInfoChanged(e.Value);
        }

        private void HandleDocumentInfoChanged(BrowserDocumentInfo docInfo)
        {
            if (IsDisposed) return;

            if (InvokeRequired)
            {
                // The call is re-queued onto the owning thread, and this invocation returns.
                BeginInvoke(new Action<BrowserDocumentInfo>(HandleDocumentInfoChanged), docInfo);
                return;
            }
            // The first document starts playback; once playing or stopped, Reload is set so the
            // setter publishes the info even when it equals the current one.
            if (!IsPlaying && !HasStopped)
            {
                Start();
            }
            else
            {
                docInfo.Reload = true;
            }
            DocumentInfo = docInfo;
        }

        /// <summary>
        /// Gets the <see cref="BrowserDocumentInfo"/> for the chart document.
        /// </summary>
        public BrowserDocumentInfo DocumentInfo
        {
            get
            {
                return _documentInfo;
            }
            private set
            {
                // The change is raised when the value differs or when Reload asks for it.
                if (!Equals(value, _documentInfo) || value.Reload)
                {
                    _documentInfo = value;
                    InvokePropertyChanged("DocumentInfo");
                }
            }
        }

        /// <summary>
        /// Correct misconfigurations of specific filter parameters such as the use of zero (-1) as a 
        /// start or end transaction id.
        /// </summary>
        public void HandleFilterEnablement()
        {
            // The work is delegated to the chart assets.
            TypedAssets.HandleFilterEnablement();

        }
    }
}
