/*
 * Turns a fetched feed into one line of ticker text and keeps a clamped scroll speed in step with
 * the global ticker speed setting. TextFromFeed can first run the region's transform stylesheet
 * over the feed XML, reading a local file directly or fetching it through the download service and
 * blocking until its path is known. It then parses the result with RssReader and joins the feed
 * title, publication date, item titles and descriptions with a dot separator. Speed changes from
 * ControlMetrics are subscribed on starting and unsubscribed on stop or dispose, and each FeedText
 * change from the base is raised again as Text.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Parsers;
using Signage.Contents;
using Signage.Text;
using ContentManager.DataModel;
using static Logging;
using Signage.Assets;

namespace Signage.Rss
{
    /// <summary>
    /// A scrolling RSS feed.
    /// </summary>
    public class ScrollingSyndicatedPlayer : SyndicatedPlayer, ITextTicker, INotifyPropertyChanged
    {
        #region Property entries

        /// <summary>
        /// Property names passed to InvokePropertyChanged so ticker bindings can tell which value
        /// changed.
        /// </summary>
        public const string TextPropertyName = "Text";

        public const string PerformancePropertyName = "Performance";

        public const string SpeedPropertyName = "Speed";

        #endregion

        #region Fields

        private int _performance = 90;
        /// <summary>
        /// Taken from the global setting at construction; this first value skips the 50–1000 clamp
        /// because only the Speed setter applies it.
        /// </summary>
        private int _speed = ControlMetrics.Instance.TickerSpeed;

        #endregion

        /// <summary>
        /// Construct a player.
        /// </summary>
        /// <param name="content">The definition of the current RSS feed.</param>
        /// <param name="state">The initial state of the player.</param>
        public ScrollingSyndicatedPlayer(SyndicatedContent content, InitialState state)
            : base(content, state)
        { }


        #region Overridden methods

        /// <summary>
        /// Handle the Starting event.
        /// </summary>
        /// <remarks>All derived classes which override this method must call it via base.OnStarting(e).</remarks>
        /// <param name="e">Event details.</param>
        protected override void OnStarting(StartingEventArgs e)
        {
            // Removed again in OnStopped and Dispose; removing a handler that is not attached does
            // nothing, so both paths may run.
            ControlMetrics.Instance.TickerSpeedChanged += ControlMetrics_TickerSpeedChanged;
            base.OnStarting(e);
        }

        protected override void OnStopped(StopEventArgs e) {
            UnhookEvents();
            base.OnStopped(e);
        }

        private void UnhookEvents() {
            ControlMetrics.Instance.TickerSpeedChanged -= ControlMetrics_TickerSpeedChanged;
        }

        #endregion

        /// <summary>
        /// Extract the text items from the provided feed XML.
        /// </summary>
        /// <param name="xml">The XML to be transformed to plain text.</param>
        /// <returns>The plain text contents of the feed.</returns>
        protected override string TextFromFeed(XmlDocument xml)
        {
            StringBuilder sb = new StringBuilder();
            // Collects the stylesheet output so it can be reloaded as XML; with no transform URL
            // the writer stays unused and the feed XML passes through unchanged.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                DynamicUrl transformUrl = HostRegionPlayer.ScheduledRegion.Region.RssTransformUrl;
                if (!DynamicUrl.IsNullOrEmpty(transformUrl))
                {
                    string transformFilePath = null;
                    // Decides whether the stylesheet path is taken from the URL directly or from
                    // the download cache.
                    bool isFile = DynamicUrlUtil.IsFile(transformUrl, Context);
                    Exception exception = null;
                    // Both retrieval paths end in the callback, which sets this event in its
                    // finally block so the wait below ends even when reading the path fails.
                    var fileReadyEvent = new System.Threading.AutoResetEvent(false);
                    // A null document, as passed for local files, means the URL's own path is
                    // used; the callback's second argument is not read.
                    Action<CachedDocument, Exception> transformFileRetrievedAction = (cachedDoc, _) =>
                    {
                        try
                        {
                            if (cachedDoc == null)
                            {
                                transformFilePath = transformUrl.Path;
                            }
                            else
                            {
                                transformFilePath = cachedDoc.LocalPath;
                                cachedDoc.Release();
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.Logger.Error("Unexpected error while retrieving transform.", e);
                            exception = e;
                        }
                        finally
                        {
                            fileReadyEvent.Set();
                        }
                    };

                    if (isFile)
                    {
                        // Runs synchronously, so the event is already set when WaitOne is reached.
                        transformFileRetrievedAction(null, null);
                    }
                    else
                    {
                        // The download runs on a pool task while this thread blocks at WaitOne
                        // until the callback fires.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            Settings.DownloadService
                                .RequestCachedDocument(transformUrl, Context, StrategyInfo.File)
                                .RetrieveOnceAsync(transformFileRetrievedAction.Invoke);
                        });
                    }

                    // No timeout: this call returns only once the callback has run.
                    fileReadyEvent.WaitOne();
                    if (exception != null)
                    {
                        // Carries a failure caught inside the callback over to this thread.
                        throw exception;
                    }
                    // An empty path is logged and the untransformed feed XML is parsed instead.
                    if (String.IsNullOrEmpty(transformFilePath))
                    {
                        Logging.Logger.Error("Couldn't find transform file \"" + transformUrl?.ToString() + "\". Ignoring transform.");
                    }
                    else
                    {
                        XslCompiledTransform transform = new XslCompiledTransform();
                        transform.Load(transformFilePath, XmlDataParser.CreateXsltSettings(isFile), XmlDataParser.CreateStylesheetResolver());
                        transform.Transform(new XmlNodeReader(xml), writer);
                        // The output is reparsed so RssReader reads the transformed document;
                        // LoadXml throws if the stylesheet output is not well-formed XML.
                        xml = new XmlDocument();
                        xml.LoadXml(sb.ToString());
                    }
                }
            }


            RssReader reader = new RssReader();
            RssFeed feed = reader.Retrieve(xml);

            // Build the text.
            StringBuilder text = new StringBuilder();
            text.Append(NormalizeWhitespace(feed.Title).Trim());
            if (TypedContent.UsePubDate)
            {
                string pubDate;
                DateTime pubDateTime;
                // Formatting applies only when a format is set and the date parses, so with an
                // empty format a feed date such as "Mon, 01 Jan" is shown as received.
                if (!String.IsNullOrEmpty(TypedContent.PubDateFormat) && DateTextConverterUtil.TryParse(feed.PubDate, false, Context, out pubDateTime))
                {
                    pubDate = pubDateTime.ToString(TypedContent.PubDateFormat);
                }
                else
                {
                    pubDate = feed.PubDate;
                }

                text.Append(" ");
                text.Append(pubDate);
            }
            // With UsePubDate a space is always appended above, so ": " follows even when the
            // title is empty.
            if (text.Length > 0)
            {
                text.Append(": ");
            }

            for (int i = 0; i < feed.Items.Count; i++)
            {
                RssItem item = feed.Items[i];
                // Titles are entity-decoded before whitespace is collapsed.
                if (TypedContent.UseTitle && item.Title != null)
                {
                    string title = WebUtility.HtmlDecode(item.Title);
                    text.Append(NormalizeWhitespace(title).Trim());
                }
                if (TypedContent.UseDescription && item.Description != null)
                {
                    // Tags are removed before entity decoding, so encoded markup such as
                    // "&lt;b&gt;" survives as literal text.
                    string description = StripHtmlRegex.Replace(item.Description, " ");
                    description = WebUtility.HtmlDecode(description);

                    // The " - " joiner depends only on UseTitle, so it is written even when this
                    // item's title was null.
                    if (TypedContent.UseTitle)
                        text.Append(" - ");

                    text.Append(NormalizeWhitespace(description).Trim());
                }
                // Separators go only between items, so three items get two separators.
                if (i < feed.Items.Count - 1)
                {
                    text.Append(Separator);
                }
            }

            // A second decode runs over the joined text, so doubly encoded entities such as
            // "&amp;amp;" end up as "&".
            return WebUtility.HtmlDecode(text.ToString());
        }

        /// <summary>
        /// Two spaces, a filled circle character and two spaces between items.
        /// </summary>
        private static readonly string Separator = "  " + char.ConvertFromUtf32(0x25CF) + "  ";

        /// <summary>
        /// The lazy match removes each tag on its own, so "&lt;b&gt;x&lt;/b&gt;" becomes " x "
        /// rather than losing the text between tags.
        /// </summary>
        private static readonly Regex StripHtmlRegex = new Regex("<.*?>", RegexOptions.Compiled);

        private static string NormalizeWhitespace(string input)
        {
            // Collapses every run of whitespace, including line breaks, to one space so the ticker
            // stays on one line.
            return Regex.Replace(input, @"\s+", " ");
        }

        protected override void HandleDurationElapsed(bool isExact, out bool wantStop)
        {
            // An exact elapse stops at once; otherwise only a stop request is recorded, exposed
            // through StopRequested for the ticker to act on.
            if (isExact)
            {
                wantStop = true;
            }
            else
            {
                _stopRequested = true;
                wantStop = false;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Text reads FeedText, so its change is reported under the Text name as well.
            if (e.PropertyName == "FeedText")
            {
                InvokePropertyChanged(TextPropertyName);
            }
        }

        #region ITicker members

        public string Text => FeedText;

        public bool StopRequested => _stopRequested;

        public int Performance
        {
            get => _performance;

            set { _performance = value; }
        }

        public int Speed
        {
            get => _speed;

            set
            {
                // Out-of-range values are clamped rather than rejected, e.g. 20 becomes 50 and
                // 5000 becomes 1000.
                if (value < 50)
                    value = 50;
                else if (value > 1000)
                    value = 1000;

                _speed = value;
                InvokePropertyChanged(SpeedPropertyName);
            }
        }

        private void ControlMetrics_TickerSpeedChanged(object sender, EventArgs e)
        {
            // Goes through the setter so the clamp and the Speed notification apply to global
            // changes too.
            Speed = ControlMetrics.Instance.TickerSpeed;
        }

        #endregion

        protected void InvokeTextPropertyChanged()
        {
            InvokePropertyChanged(TextPropertyName);
        }

        #region IDisposable members

        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on explicit disposal, not from a finalizer path.
            if (disposing)
                UnhookEvents();

            base.Dispose(disposing);
        }

        #endregion
    }
}
