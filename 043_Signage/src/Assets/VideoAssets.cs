using System;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;
namespace Signage.Assets
{
	/// <summary>
	/// Video assets also pre-cache one subtitle file per language key; each path becomes available
	/// once its background download completes.
	/// </summary>
	public class VideoAssets : FileBasedAssets
	{
		/// <summary>
		/// Collection with the format
		/// key: The languageCode
		/// value: The local filepath of the subtitle file in the given language
		/// </summary>
		private SerializableDictionary<string, SubtitleFileRequest> _subtitleFileLocalPaths = new SerializableDictionary<string, SubtitleFileRequest>();

		public VideoAssets(VideoContent content, IPlayerContext context) : base(content, context)
		{
			RetrieveSubtitleFilesSync();
		}
		protected override bool IsBehaviorCurrentLocation(DynamicUrl location)
		{
			// AlwaysRefuse locations are also treated as current, on top of whatever the base
			// class accepts.
			return location.DeploymentBehavior == DeploymentBehavior.AlwaysRefuse || base.IsBehaviorCurrentLocation(location);
		}
		private void RetrieveSubtitleFilesSync()
		{
			var content = (VideoContent)Content;
			if (content != null && content.SubtitleFiles != null)
			{
				foreach (var subtitle in content.SubtitleFiles)
				{
					var dynamicUrl = subtitle.Value;

					if (dynamicUrl != null)
					{
						string source = DynamicUrlUtil.ToUrlString(dynamicUrl, Context);

						try
						{
							var document = RequestCachedDocument(dynamicUrl, StrategyInfo.File, CachedDocument.NeverStale);
							// Add throws on a duplicate key; the catch below logs it and keeps the
							// first file for that language.
							_subtitleFileLocalPaths.Add(subtitle.Key, new SubtitleFileRequest(document, source));
						}
						catch (Exception e)
						{
							Logger.Error("Unable to retrieve a cached copy of document " + source, e);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the local path of the subtitle file in the given language
		/// </summary>
		/// <param name="languageCode">The language of the subtitle file</param>
		/// <returns>The local file path of the subtitle file, or null if no subtitle file is existing for the given language</returns>
		public string GetSubtitleLocalPath(string languageCode)
		{
			string result = null;

			if (String.IsNullOrEmpty(languageCode))
				return result;

			// languagecodes will be always lowercase
			languageCode = languageCode.ToLower();

			if (_subtitleFileLocalPaths.ContainsKey(languageCode))
			{
				result = _subtitleFileLocalPaths[languageCode].LocalFilePath;
			}
			
			return result;
		}

		/// <summary>
		/// Raises the CachedSubtitleChanged event.
		/// </summary>
		/// <param name="cachedDoc">Just retrieved cached document</param>
		private void HandleCachedSubtitlesUpdate(CachedDocument cachedDoc)
		{
			if (IsDisposed)
				return;

			OnCachedSubtitleChanged(EventArgs.Empty);
		}

		#region Custom API

		public event EventHandler CachedSubtitleChanged;
		protected virtual void OnCachedSubtitleChanged(EventArgs e)
		{
			CachedSubtitleChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Tracks one background subtitle download; the local path is readable only after the
		/// callback has run.
		/// </summary>
		private class SubtitleFileRequest
		{

			const int _callbackDelayCheckTime = 1000;

            private readonly string _originalUrl;

            private string _localFilePath;
			public string LocalFilePath {
				
				get
				{
					string result;

					// Each read blocks the caller for up to 1000 ms; on timeout it returns empty,
					// while null means the download failed or gave no document.
					if (this._callbackCompleteEvent.WaitOne(_callbackDelayCheckTime))
					{
						lock (_callbackLockObject) // do not read or write _localFilePath, while the callback thread is writing it.
						{
							result = this._localFilePath;
						}
					}
					else
					{	
						// After 1s, no event recieved. Returning empty string.
						return string.Empty;
					}

					return result;
				}
			}

			private readonly object _callbackLockObject = new object();
			private System.Threading.ManualResetEvent _callbackCompleteEvent = new System.Threading.ManualResetEvent(false);
			
			public SubtitleFileRequest(CachedDocumentRequest cdr, string originalUrl)
			{
				this._originalUrl = originalUrl;
				try
				{
                    // Starting cache procedure in background
                    cdr.RetrieveOnceAsync(Callback);
				}
				catch (Exception e)
				{
					Logger.Error("Unable to retrieve a cached copy of document " + this._originalUrl, e);
				}
			}
			
			private void Callback(CachedDocument cacheddoc, Exception error)
			{
				// Signalled first, so readers stop waiting even when the download failed, and then
				// see a null path.
				this._callbackCompleteEvent.Set();
				if (error == null)
				{
					if (cacheddoc != null)
					{
						lock (_callbackLockObject) // do not read or write _localFilePath, while reading thread is accessing it.
						{
							this._localFilePath = cacheddoc.LocalPath;
						}
					}
				}
				else
				{
					Logger.Error("Unable to retrieve a cached copy of document " + this._originalUrl, error);
				}
			}
		}

		#endregion
	}
}
