/*
 * Polls a syndicated feed through SyndicatedAssets and turns each fetched XML document into text
 * for display. A play request creates the assets, starts asynchronous retrieval and answers Wait;
 * the asset event handlers move from the old assets to the new ones around each assets change.
 * Validation turns the XML into text with the virtual TextFromFeed and marks every feed valid. On
 * update, the first feed starts the player and later feeds raise FeedText changes, marshalled onto
 * the owning thread. The default stylesheet is compiled once from an embedded resource and shared
 * by every instance.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Parsers;
using ContentManager.DataModel;
using Signage.Assets;
using Signage.Browser;
using Signage.Contents;
using static Logging;

namespace Signage.Rss
{
    /// <summary>
    /// A player which polls a syndicated feed.
    /// </summary>
    public class SyndicatedPlayer : BrowserBasedPlayer<SyndicatedContent>
    {
        #region Static fields

        /// <summary>
        /// Shared by all players and filled on first use by DefaultTransform.
        /// </summary>
        private static XslCompiledTransform _defaultTransform;

        #endregion

        #region Fields

        /// <summary>
        /// Makes only the first feed update start playback; later updates just report new text.
        /// </summary>
        private bool _firstFeed = true;

        #endregion

        /// <summary>
        /// Initializes a new <see cref="SyndicatedPlayer"/>.
        /// </summary>
        /// <param name="content">The content instance to use to format the feed.</param>
        /// <param name="state">The initial state of the player.</param>
        public SyndicatedPlayer(SyndicatedContent content, InitialState state)
            : base(content, state)
        {
        }


        public override BrowserKind PreferredBrowser => BrowserKind.Html;

        private SyndicatedAssets TypedAssets => (SyndicatedAssets)Assets;

        #region Private methods

        protected override PlayRequestResult HandlePlayRequested()
        {
            SetAssets(new SyndicatedAssets(TypedContent, Context));
            TypedAssets.RetrieveAsync();
            // Playback waits until the first feed arrives and HandleFeedUpdated calls Start.
            return PlayRequestResult.Wait;
        }

        protected override void HandleAssetsChanging()
        {
            if (TypedAssets != null)
            {
                // Detaching before the switch keeps the outgoing assets from calling into this
                // player.
                TypedAssets.ValidateFeed -= TypedAssets_ValidateFeed;
                TypedAssets.FeedUpdated -= TypedAssets_FeedUpdated;
            }

            base.HandleAssetsChanging();
        }

        protected override void HandleAssetsChanged()
        {
            if (TypedAssets != null)
            {
                TypedAssets.ValidateFeed += TypedAssets_ValidateFeed;
                TypedAssets.FeedUpdated += TypedAssets_FeedUpdated;
            }

            base.HandleAssetsChanged();
        }

        private void TypedAssets_ValidateFeed(object sender, ValidationEventArgs<XmlDocument, string> e)
        {
            // Every feed is accepted; an exception from TextFromFeed propagates to the code
            // raising the event.
            e.Output = TextFromFeed(e.Input);
            e.IsValid = true;
        }

        private void TypedAssets_FeedUpdated(object sender, EventArgs e)
        {
            // Feed updates may arrive off the owning thread, so handling is queued onto it.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(HandleFeedUpdated));
                return;
            }

            HandleFeedUpdated();
        }

        private void HandleFeedUpdated() {
            // A queued call can run after the player was disposed, so it does nothing then.
            if (IsDisposed)
                return;

            if (_firstFeed) {
                _firstFeed = false;
                Start();
            } else {
                InvokePropertyChanged("FeedText");
            }
        }

        public string FeedText => TypedAssets?.FeedText;

        /// <summary>
        /// Extract the text items from the provided feed XML.
        /// </summary>
        /// <param name="xmlDoc">The XML to be transformed to plain text.</param>
        /// <returns>The plain text contents of the feed.</returns>
        protected virtual string TextFromFeed(XmlDocument xmlDoc)
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                // Transform the XML to plain text.
                XslCompiledTransform transform;
                var transformUrl = HostRegionPlayer.ScheduledRegion.Region.RssTransformUrl;
                if (DynamicUrl.IsNullOrEmpty(transformUrl))
                {
                    transform = DefaultTransform;
                }
                else
                {
                    // first, see if the expected file exists
                    var transformPath = DynamicUrlUtil.FindFile(transformUrl, Context);
                    // Unlike the scrolling player, no download is attempted; a missing file falls
                    // back to the default stylesheet.
                    if (String.IsNullOrEmpty(transformPath))
                    {
                        Logging.Logger.Error("Couldn't find transform file \"" + transformUrl?.ToString() + "\". Using default transform.");
                        transform = DefaultTransform;
                    }
                    else
                    {
                        transform = new XslCompiledTransform();
                        transform.Load(transformPath, XmlDataParser.CreateXsltSettings(), XmlDataParser.CreateStylesheetResolver());
                    }
                }
                // The output goes through a TextWriter, so the stylesheet's own output settings
                // decide how its text is written.
                transform.Transform(xmlDoc, null, writer);
            }

            return sb.ToString();
        }

        private static XslCompiledTransform DefaultTransform
        {
            get
            {
                // Compiled once from the embedded stylesheet text and reused on every later call.
                if (_defaultTransform == null)
                {
                    // Use the default transform.
                    using (StringReader stringReader = new StringReader(Resources.DefaultRssTransform))
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        using (XmlReader xmlReader = XmlReader.Create(stringReader))
                        {
                            transform.Load(xmlReader, XmlDataParser.CreateXsltSettings(), XmlDataParser.CreateStylesheetResolver());
                        }

                        _defaultTransform = transform;
                    }
                }

                return _defaultTransform;
            }
        }

        #endregion
    }
}
