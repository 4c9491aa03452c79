using System;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.Util;

namespace Signage.Assets
{
	/// <summary>
	/// Text comes either from the content itself or from a downloadable URL; TextUpdated fires
	/// whenever Text changes.
	/// </summary>
	public class TextAssets : BaseAssets
	{
		private string _text;
		private readonly object _lock = new object();

		#region Constructors
		/// <summary>
		/// Instantiates the asset with the given content.
		/// </summary>
		/// <param name="content">Static content defined by this asset.</param>
		/// <param name="context">Provides access to local services.</param>
		public TextAssets(TextContent content, IPlayerContext context, SizeI desiredBackgroundSize) : base(content, context, desiredBackgroundSize) { }
		#endregion

		#region Public Properties
		private TextContent TypedContent { get { return (TextContent)Content; } }
		#endregion

		#region Public Methods
		/// <summary>
		/// Starts the process of retrieving the content.
		/// </summary>
		/// <remarks>
		/// Retrieval continues in the background image retreived handler, and
		/// other event handlers as needed to pull down data and media from the network.
		/// </remarks>
		public void RetrieveAsync()
		{
			RetrieveBackgroundImageAsync(TypedContent.BackgroundUrl);

			if (DynamicUrlUtil.CanDownload(TypedContent.TextUrl, Context))
			{
				RetrieveTextAsync();
			}
			else
			{
				// The URL cannot be downloaded in this context, so the static text stored on the
				// content is used instead.
				HandleTextUpdate(TypedContent.Text);
			}
			
			HookContextEvents();
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// Retrieves text asynchronously from the web, caching it along the
		/// way, and raising the TextUpdated event handler when data is available or changed.
		/// </summary>
		private void RetrieveTextAsync()
		{
			DateTime wasStale = DateTime.Now;

			bool isUpdated;
			CachedDocumentRequest cdr = RequestCachedDocument(TypedContent.TextUrl, StrategyInfo.Text, TypedContent.UpdateInterval);
			CachedDocument cachedDoc = RetrieveDocument(cdr, out isUpdated);
			if (isUpdated)
			{
				HandleCachedDocumentUpdate(cachedDoc);
			}
			else
			{
				if (cachedDoc.IsInFailureTimeout(wasStale))
				{
					// Raised only after failures have lasted past the timeout, measured from the
					// moment the request started.
					HandleAssetNotAvailable(TypedContent + ": Unable to retrieve text.");
				}
			}
		}
		private void HandleCachedDocumentUpdate(CachedDocument cachedDoc)
		{
			if (IsDisposed) return;

			string text = ((TextStrategy)cachedDoc.Strategy).Text();			
			
			// A null result means the strategy produced no text; this is reported as a retrieval
			// error, not as a bad format.
			if (text == null)
			{
				AssetsErrorEventArgs e = new AssetsErrorEventArgs(new RuntimeError(TypedContent + ": Unable to retrieve text content at " + cachedDoc.DynamicUrl));
				OnError(e);
				return;
			}

			if (!IsValid(cachedDoc))
			{
				AssetsErrorEventArgs e = new AssetsErrorEventArgs(new RuntimeError(TypedContent + ": Invalid text content at " + cachedDoc.DynamicUrl));
				OnError(e);
				return;
			}

			HandleTextUpdate(text);
		}
		/// <summary>
		/// Returns whether the given cached document holds text, judged by its MIME type.
		/// </summary>
		private static bool IsValid(CachedDocument cachedDoc)
		{
			// A reported MIME type decides the matter: any type beginning with "text", such as
			// "text/plain", passes.
			if (!String.IsNullOrWhiteSpace(cachedDoc.MimeType))
			{
				return cachedDoc.MimeType.StartsWith("text", StringComparison.InvariantCultureIgnoreCase);
			}
			// With no MIME type, a custom URL has no file to inspect, so it is rejected.
			if (cachedDoc.DynamicUrl.IsCustomUrl)
			{
				// Can't test custom URLs.
				return false;
			}
			else
			{
				// Action:
				//  http://localhost/Media/sample.base64txt
				// In this case, the MIME type information is missing; however, based on the file extension, we can
				// guess at the MIME type, and we see here that the file is text, and our guess works since the HTTP
				// response didn't say what the original MIME type was.
				return !String.IsNullOrWhiteSpace(DynamicUrlUtil.FindFile(cachedDoc.DynamicUrl, cachedDoc.Context));
			}
		}
		private void HandleTextUpdate(string text)
		{
			if (IsDisposed) return;

			lock (_lock) {
				_text = text;
			}

			OnTextUpdated(EventArgs.Empty);
		}
		#endregion

		#region Custom API
		public event EventHandler TextUpdated;
		protected virtual void OnTextUpdated(EventArgs e) {
			TextUpdated?.Invoke(this, e);
		}
		public string Text { get { lock (_lock) { return _text; } } }
		#endregion
		#region BaseAssets Overrides
		public override void CachedDocumentError(CachedDocument doc, Exception error)
		{
			if (IsDisposed) return;

			// Errors are reported only when there is no cached copy to keep showing.
			if (!doc.HasContent) {
				OnError(error, null);
			}
		}
		public override void CachedDocumentChanged(CachedDocument doc, object content)
		{
			if (IsDisposed) return;

			HandleCachedDocumentUpdate(doc);
		}
		#endregion
	}
}
