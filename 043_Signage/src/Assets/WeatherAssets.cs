using System;
using System.Xml;

using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Weather;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
namespace Signage.Assets
{
	/// <summary>
	/// Loads a weather XML feed and exposes the WeatherFeed built from it by ValidateFeed
	/// subscribers.
	/// </summary>
	public class WeatherAssets : BaseAssets
	{
		#region Private Members
		private WeatherFeed _feed;
		private readonly object _lock = new object();
		#endregion
		#region Constructors
		public WeatherAssets(YahooWeatherContent content, IPlayerContext context) : base(content, context) { }
		#endregion
		#region Public Properties
		public WeatherFeed Feed { get { lock (_lock) return _feed; } }
		private YahooWeatherContent TypedContent { get { return (YahooWeatherContent)Content; } }
		#endregion
		#region Public Methods
		/// <summary>
		/// Starts the process of retrieving the content.
		/// Retrieval starts with the retrieval of the XML
		/// content over the network.
		/// </summary>
		/// <remarks>
		/// Any further asset retrieval will occur in the FeedUpdated
		/// event handler.
		/// </remarks>
		public void RetrieveAsync(DynamicUrl feedUrl)
		{
			// Taken before the request so the failure timeout is measured from the moment
			// retrieval began.
			DateTime wasStale = DateTime.Now;

			bool isUpdated;
			var cdr = RequestCachedDocument(feedUrl, StrategyInfo.Xml, Content.UpdateInterval);
			var cachedDoc = RetrieveDocument(cdr, out isUpdated);
			if (isUpdated)
			{
				// A failed update is still shown when there is no alternate content to fall back
				// on.
				if (cachedDoc.LastUpdateSuccessful || !HaveAlternateContent)
				{
					HandleCachedDocumentUpdate(cachedDoc);
				}
				else
				{
					// The last update was unsuccessful; raise an error to trigger alternate content, if any.
					RaiseError();
				}
			}
			else
			{
				if (cachedDoc.IsInFailureTimeout(wasStale))
				{
					RaiseError();
				}
			}
		}
		#endregion
		#region IIsStatic Overrides
		public override void CachedDocumentError(CachedDocument doc, Exception error)
		{
			if (IsDisposed) return;

			// An error is ignored while cached data exists, unless alternate content is there to
			// take over.
			if (!doc.HasContent || HaveAlternateContent)
			{
				RaiseError(error);
			}
		}
		/// <summary>
		/// Raises an error that indicates the weather feed could not be retrieved by this player.
		/// </summary>
		/// <param name="error">An optional root cause <see cref="Exception" />.</param>
		/// <remarks>
		/// An error can be triggered for two reasons:
		/// <list type="bullet">
		/// <item><description>There is cached content, but it is extremely stale.</description></item>
		/// <item><description>The last update was not created from new content, and a copy of the last 
		/// failure result was not cached.</description></item>
		/// </list>
		/// </remarks>
		private void RaiseError(Exception error = null)
		{
			// Create a sharable error message.
			string message = "Last update was unsuccessful";
			if (HaveAlternateContent)
			{
				message += "; invoking alternate content";
			}
			OnError(new AssetsErrorEventArgs(new RuntimeError(message + ".", error)));
		}
		public override void CachedDocumentChanging(CachedDocument doc, object currentContent, object proposedContent, ref CachedDocumentChangingResult result)
		{
			if (IsDisposed) return;

			// Another listener has already vetoed this update.
			if (result == CachedDocumentChangingResult.Failure)
			{
				return;
			}

			bool parseSuccessful;
			string parseFailureMessage = String.Empty;
			Exception parseException = null;

			if (proposedContent == null)
			{
				parseFailureMessage = "Proposed content was null.";
				parseSuccessful = false;
			}
			else if (!(proposedContent is XmlDocument))
			{
				parseFailureMessage = "Expected proposed content of type XmlDocument. Received " + proposedContent.GetType() + " instead.";
				parseSuccessful = false;
			}
			else
			{
				// Proactively deserialize/validate everything obtained from the cache 
				// before it's committed to our own internal cache.
				WeatherFeed newFeed;
				parseSuccessful = TryGetFeed((XmlDocument)proposedContent, out newFeed, out parseException);

				if (!parseSuccessful)
				{
					parseFailureMessage = "Unable to parse.";
				}
			}

			// Setting Cancel keeps the previously cached feed in place.
			if (!parseSuccessful)
			{
				// Construct and log the error message.
				string message = TypedContent.Name +
					// The asset is clear about its location.
					": Error in RSS feed at \"" + Content.DynamicUrl + "\"";
				message += String.IsNullOrEmpty(parseFailureMessage) ? "." : ": " + parseFailureMessage;
				message += " Canceling cache update.";

				Logger.Error(message, parseException);

				// Cancel cache update.
				result = CachedDocumentChangingResult.Failure;
			}
		}
		public override void CachedDocumentChanged(CachedDocument doc, object content)
		{
			if (IsDisposed) return;

			HandleCachedDocumentUpdate(doc);
		}
		private void HandleCachedDocumentUpdate(CachedDocument cachedXml)
		{
			WeatherFeed feed;
			Exception error;
			if (TryGetFeed(((XmlStrategy)cachedXml.Strategy).XmlDocument(), out feed, out error))
			{
				HandleFeedUpdated(feed);
			}
			else
			{
				AssetsErrorEventArgs e = new AssetsErrorEventArgs(
					new RuntimeError("Unable to parse weather feed.", error));
				OnError(e);
			}
		}
		#endregion
		#region Custom API
		public event EventHandler<ValidationEventArgs<XmlDocument, WeatherFeed>> ValidateFeed;
		protected virtual void OnValidateFeed(ValidationEventArgs<XmlDocument, WeatherFeed> e)
		{
			ValidateFeed?.Invoke(this, e);
		}
		/// <summary>
		/// Unlike the syndicated version, a null feed is not rejected here; with no handler bound,
		/// the result is valid but holds no feed.
		/// </summary>
		private bool TryGetFeed(XmlDocument xml, out WeatherFeed feed, out Exception error)
		{
			try
			{
				var e = new ValidationEventArgs<XmlDocument, WeatherFeed>(xml);
				OnValidateFeed(e);
				feed = e.Output;
				error = null;
				return e.IsValid;
			}
			catch (Exception exc)
			{
				feed = null;
				error = exc;
				return false;
			}
		}

		/// <summary>
		/// Starts the process of parsing a fully received weather feed into its respective objects.
		/// </summary>
		/// <param name="feed">The received weather feed.</param>
		/// <remarks>
		/// Child classes can extend this to perform additional network 
		/// content retrieval in the background. However, the FeedUpdated
		/// event should continue to be raised in order for content subscribers
		/// to be notified when rendering processes can start.
		/// </remarks>
		protected virtual void HandleFeedUpdated(WeatherFeed feed)
		{
			if (IsDisposed) return;

			// Fewer forecasts than requested only produces a warning; the feed is still used. A
			// null feed skips this check.
			if (feed != null && feed.ForecastCount < TypedContent.Items)
			{
				Logger.Warn("The server did not provide as many weather items as were requested.");
			}

			lock (_lock) {
				_feed = feed;
			}
			OnFeedUpdated(EventArgs.Empty);
		}
		public event EventHandler FeedUpdated;
		protected virtual void OnFeedUpdated(EventArgs e)
		{
			FeedUpdated?.Invoke(this, e);
		}
		#endregion
	}
}
