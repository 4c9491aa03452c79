using System;
using System.Xml;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
namespace Signage.Assets
{
	/// <summary>
	/// Loads a syndicated text feed as XML and exposes the text extracted by ValidateFeed
	/// subscribers; errors go out through OnError so alternate content can take over.
	/// </summary>
	public class SyndicatedAssets : BaseAssets
	{
		#region Private Members
		private readonly object _lock = new object();
		private string _feedText = String.Empty;
		#endregion
		#region Constructors
		public SyndicatedAssets(SyndicatedContent content, IPlayerContext context) : base(content, context) { }
		#endregion

		#region Public Properties
		private SyndicatedContent TypedContent { get { return (SyndicatedContent)Content; } }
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
		public void RetrieveAsync()
		{
			// Taken before the request so the failure timeout is judged against the moment
			// retrieval began, not after RetrieveDocument returns.
			DateTime wasStale = DateTime.Now;

			bool isUpdated;
			CachedDocumentRequest cdr = RequestCachedDocument(TypedContent.DynamicUrl, StrategyInfo.Xml, TypedContent.UpdateInterval);
			CachedDocument cachedDoc = RetrieveDocument(cdr, out isUpdated);
			if (isUpdated)
			{
				// A failed update is still shown when there is no alternate content, since nothing
				// else could replace it.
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
				// Not updated means the cache reported no change; an error is raised only once
				// failures have lasted past the timeout.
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

			// An error with cached content still on hand is ignored, unless alternate content
			// exists to replace it.
			if (!doc.HasContent || HaveAlternateContent)
			{
				RaiseError(error);
			}
		}
		/// <summary>
		/// Raises an error that indicates the RSS feed could not be retrieved by this player.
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

			// Another listener has already vetoed this update, so parsing it again would only
			// repeat the work.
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
				string newText;
				// Empty text is allowed here so a feed with no items is not vetoed before it
				// reaches the cache.
				parseSuccessful = TryGetText((XmlDocument)proposedContent, true, out newText, out parseException);

				if (!parseSuccessful)
				{
					parseFailureMessage = "Unable to parse.";
				}
			}

			// Setting Cancel keeps the current cached copy, so the last good feed stays on screen.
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
			string feedText;
			Exception error;
			// Empty text is refused at this point, so a feed that parses to blank raises an error
			// instead of clearing the screen.
			if (TryGetText(((XmlStrategy)cachedXml.Strategy).XmlDocument(), false, out feedText, out error))
			{
				HandleFeedUpdated(feedText);
			}
			else
			{
				AssetsErrorEventArgs e = new AssetsErrorEventArgs(
					new RuntimeError("Unable to parse RSS feed.", error));
				OnError(e);
			}
		}
		#endregion
		#region Custom API
		/// <summary>
		/// Gets the most recently received feed as parsed Text found in the feed text.
		/// </summary>
		public string FeedText
		{
			get {
				lock (_lock) {
					return _feedText;
				}
			}
		}
		/// <summary>
		/// Sets the Text; raises the FeedUpdated event.
		/// </summary>
		/// <param name="feedText">The parsed feed text.</param>
		private void HandleFeedUpdated(string feedText)
		{
			if (IsDisposed) return;

			// The lock covers only the field write; the event is raised outside it so handlers
			// that read FeedText cannot deadlock.
			lock (_lock)
			{
				_feedText = feedText;
			}

			OnFeedUpdated(EventArgs.Empty);
		}
		public event EventHandler FeedUpdated;
		protected virtual void OnFeedUpdated(EventArgs e)
		{
			FeedUpdated?.Invoke(this, e);
		}
		/// <summary>
		/// This event exposes read-only XML content received from the XML cache for
		/// user-defined processing, without revealing details about the cache's data
		/// structure or file system locations. When bound, this event is raised just
		/// before the content is committed to persistent storage.
		/// </summary>
		/// <remarks>
		/// This event is raised before the content is committed to persistent storage.
		/// Delegate implementations can "veto" the caching response by setting the 
		/// event argument's IsValid property to false. In addition, the
		/// content can processed any way the delegate implementation desires. For example, it may be 
		/// assigned a default value if the content is null or it may have its server-given expiration
		/// time decremented (adjusted) to a shorter period, for faster updates.
		/// 
		/// Technical note: This event is intended to be invoked synchronously, on the XML cache thread.
		/// If the delegates perform long-running tasks, the caching thread can block.
		/// </remarks>
		public event EventHandler<ValidationEventArgs<XmlDocument, string>> ValidateFeed;
		protected virtual void OnValidateFeed(ValidationEventArgs<XmlDocument, string> e)
		{
			ValidateFeed?.Invoke(this, e);
		}
		/// <summary>
		/// Text and validity both come from ValidateFeed handlers; with no handler bound, text is
		/// null and IsValid stays true. Any exception thrown by a handler counts as a failure, and
		/// the XML is logged only at debug level.
		/// </summary>
		private bool TryGetText(XmlDocument xml, bool allowEmpty, out string text, out Exception error)
		{
			try
			{
				var e = new ValidationEventArgs<XmlDocument, string>(xml);
				OnValidateFeed(e);
				text = e.Output;
				// When empty text is not allowed, the check is made by throwing, so the catch
				// below logs it and reports it like any other parse failure.
				if (!allowEmpty && String.IsNullOrWhiteSpace(text))
				{
					throw new Exception("Empty feed.");
				}
				error = null;
				return e.IsValid;
			}
			catch (Exception exc)
			{
				Logger.Error("Error deserializing feed.", exc);
				if (Logging.IsDebugEnabled)
				{
					Logger.Debug("Feed XML: " + xml.OuterXml);
				}
				text = null;
				error = exc;
				return false;
			}
		}
		#endregion
	}
}
