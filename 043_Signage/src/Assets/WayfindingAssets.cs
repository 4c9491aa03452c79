using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using static Logging;
using ContentManager.DataModel;
using ContentManager.Util;
namespace Signage.Assets
{
	/// <summary>
	/// Manages a map's floor images and two optional backgrounds. Each slot in _floorImages is null
	/// when not yet requested, a CachedDocumentRequest while downloading, or a CachedDocument once
	/// done.
	/// </summary>
	public class WayfindingAssets : BaseAssets
	{
		#region Private Members
		private CachedDocument _floorPlanBackground;
		private CachedDocument _busyBackground;

		private readonly object _lock = new object();
		private readonly List<object> _floorImages = new List<object>();
		private bool _isDisposed;
		#endregion

		#region Constructors
		public WayfindingAssets(MapContent content, IPlayerContext context) : base(content, context)
		{
			int count = content.FloorUrls.Count();

			if (count == 0)
			{
				throw new ArgumentException("Invalid map content. No floor images present.", nameof(content));
			}

			// One null slot per floor URL; the count is fixed here, and every index check relies
			// on it.
			_floorImages.AddRange(Enumerable.Repeat<CachedDocument>(null, count));
		}
		#endregion

		#region Public Properties
		private MapContent TypedContent { get { return (MapContent)Content; } }
		public CachedDocument FloorPlanBackground
		{
			get { lock (_lock) { return _floorPlanBackground; } }	
			private set
			{
				CachedDocument old;
				
				lock (_lock) {
					// Assigning the same document again returns early, so it is not released while
					// still in use.
					if (ReferenceEquals(_floorPlanBackground, value)) return;
					old = _floorPlanBackground;
					_floorPlanBackground = value;
				}
				
				// The old document is released outside the lock, so Release never runs while _lock
				// is held.
				if (old != null)
				{
					old.Release();
				}
			}
		}
		/// <summary>
		/// Gets all the downloaded floor images.
		/// </summary>
		public IEnumerable<CachedDocument> FloorImages
		{
			get
			{
				lock (_lock) {
					// Slots still holding a pending request come out as null.
					return _floorImages.Select(x => x as CachedDocument).ToArray();
				}
			}
		}
		/// <summary>
		/// Gets the floor image at the given index.
		/// </summary>
		/// <param name="index">The index of the floor image to retrieve.</param>
		/// <returns>The floor image, or null if it is not available.</returns>
		public CachedDocument FloorImageAt(int index)
		{
			lock (_lock) {
				if (index < 0 || index >= _floorImages.Count)
				{
					Logger.Error("WayfindingAssets.ImageAt: Floor index " + index + " out of range. Ignoring retrieval request.");
					return null;
				}
				else
				{
					return _floorImages[index] as CachedDocument;
				}
			}
		}
		public CachedDocument BusyBackground
		{
			get { lock (_lock) { return _busyBackground; } }
			private set
			{
				CachedDocument old;
				
				lock (_lock) {
					if (ReferenceEquals(_busyBackground, value)) return;
					old = _busyBackground;
					_busyBackground = value;
				}
				
				if (old != null)
				{
					old.Release();
				}
			}
		}
		/// <summary>
		/// Gets whether floor images have been retrieved for this asset.
		/// </summary>
		public bool HaveAllFloorImages
		{
			get {
				lock (_lock) {
					// Pending requests and empty slots both count as missing.
					return _floorImages.TrueForAll(x => x is CachedDocument);
				}
			}
		}
		/// <summary>
		/// Gets whether the background images are ready. This value does not reflect
		/// whether the floor images are ready.
		/// </summary>
		public bool IsBackgroundReady
		{
			get {
				lock (_lock) {
					return DynamicUrl.IsNullOrEmpty(TypedContent.FloorPlanBackgroundUrl) || _floorPlanBackground != null;
				}
			}
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Begins background retrieval of the busy background.
		/// </summary>
		public void RetrieveBackgroundsAsync()
		{
			if (!DynamicUrl.IsNullOrEmpty(TypedContent.BusyBackgroundUrl))
			{
				CachedDocumentRequest busyBackground = RequestCachedDocument(TypedContent.BusyBackgroundUrl, StrategyInfo.Any);
				busyBackground.RetrieveOnceAsync(RetrieveBusyBackgroundCallback);
			}
			if (!DynamicUrl.IsNullOrEmpty(TypedContent.FloorPlanBackgroundUrl))
			{
				CachedDocumentRequest floorPlanBackground = RequestCachedDocument(TypedContent.FloorPlanBackgroundUrl, StrategyInfo.Any);
				floorPlanBackground.RetrieveOnceAsync(RetrieveFloorPlanBackgroundCallback);
			}
		}
		/// <summary>
		/// Begins background retrieval of floor images found at the given set of indices.
		/// </summary>
		/// <param name="indeces">The indeces for the floor image URLs to retrieve, where an index of 0
		/// corresponds to the URL at <see cref="MapContent.FloorUrls" />[0], etc. The image need not be retrieved
		/// in order.</param>
		public void RetrieveFloorImagesAsync(IEnumerable<int> indeces)
		{
			foreach (int i in indeces)
			{
				RetrieveFloorImageAsync(i);
			}
		}
		/// <summary>
		/// Begins background retrieval of the floor image at the given index.
		/// </summary>
		/// <param name="index">The index of the floor image to retrieve.</param>
		/// <remarks>
		/// Retrieval of floor plans may invoke several network calls.
		/// </remarks>
		public void RetrieveFloorImageAsync(int index)
		{
			lock (_lock) {
				if (index < 0 || index >= _floorImages.Count)
				{
					Logger.Error("WayfindingAssets: Floor index " + index + " out of range. Ignoring retrieval request.");
					return;
				}
				
				// Only empty slots start a download, so repeated calls never issue a second
				// request for a floor already loading or loaded.
				if (_floorImages[index] == null)
				{
					RetrieveFloorImageAsync(TypedContent.FloorUrls.ElementAt(index), index);
				}
			}
		}
		
		private void RetrieveFloorImageAsync(DynamicUrl dynamicUrl, int index)
		{
			CachedDocumentRequest cdr = RequestCachedDocument(dynamicUrl, StrategyInfo.Any);
			// Stores the pending request under the caller's lock, marking the slot as busy before
			// the callback can run.
			_floorImages[index] = cdr;
			cdr.RetrieveOnceAsync((CachedDocument cachedDoc, Exception error) => HandleFloorImageRetrieved(cachedDoc, error, index));
		}
		/// <summary>
		/// Called when a floor image has been retrieved.
		/// </summary>
		/// <param name="cachedDoc">The retrieved document.</param>
		/// <param name="error">The retrieval error, if any.</param>
		/// <param name="index">The index of the image that was retrieved.</param>
		private void HandleFloorImageRetrieved(CachedDocument cachedDoc, Exception error, int index)
		{
			if (cachedDoc.HasContent)
			{
				// Check whether sub-URLs exist to be retrieved.
				if (cachedDoc.Strategy is ContentStrategy)
				{
					
					Content subContent = ((ContentStrategy)cachedDoc.Strategy).RefedContent;
					lock (_lock) {
						RetrieveFloorImageAsync(subContent.DynamicUrl, index);
					}
					return;
				}
				else
				{
					lock (_lock) {
						// The bounds check is repeated here because the callback runs on another
						// thread.
						if (0 <= index && index < _floorImages.Count) {
							_floorImages[index] = cachedDoc;
						} else {
							Logger.Error("Wayfinding floor image URL \"" + cachedDoc.DynamicUrl + "\" is out of range of the floor index collection.");
						}
					}
					OnFloorImageRetrieved(new FieldEventArgs<int>(index));
				}
			}
			else
			{
				// On failure the slot keeps its pending request, so a later
				// RetrieveFloorImageAsync call will not retry it.
				OnError(error, null);
		  }
		}
		#endregion

		#region Custom API
		public event EventHandler<FieldEventArgs<int>> FloorImageRetrieved;
		protected virtual void OnFloorImageRetrieved(FieldEventArgs<int> e)
		{
			FloorImageRetrieved?.Invoke(this, e);
		}
		#endregion

		#region Attachment Callbacks
		private void RetrieveFloorPlanBackgroundCallback(CachedDocument image, Exception error)
		{
			if (IsDisposed) return;

            if (image.HasContent)
			{
				FloorPlanBackground = image;
            }
			else
			{
				Logger.Error("WayfindingAssets: Error retrieving floor plan background media at \"" + image.DynamicUrl + "\".", error);
            }
        }
		private void RetrieveBusyBackgroundCallback(CachedDocument image, Exception error)
		{
			if (IsDisposed) return;

			if (image.HasContent)
			{
				BusyBackground = image;
				OnBusyBackgroundRetrieved(EventArgs.Empty);
			}
			else
			{
				Logger.Error("WayfindingAssets: Error retrieving busy background media at \"" + image.DynamicUrl + "\".", error);
			}
		}
		#endregion
		#region Events

		public event EventHandler BusyBackgroundRetrieved;
		protected virtual void OnBusyBackgroundRetrieved(EventArgs e)
		{
			BusyBackgroundRetrieved?.Invoke(this, e);
		}
		#endregion

		#region IDisposable Members
		public override bool IsDisposed
		{
			get { lock (_lock) { return _isDisposed; } }
		}
		/// <summary>
		/// _lock is taken again when the property setters run under it; Monitor is reentrant, so
		/// this does not deadlock.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			lock (_lock) {
				if (_isDisposed) {
					return;
				}
				
				BusyBackground = null;
				FloorPlanBackground = null;
				for (int i = 0; i < _floorImages.Count; i++)
				{
					CachedDocument image = _floorImages[i] as CachedDocument;
					_floorImages[i] = null;
					if (image != null)
					{
						image.Release();
					}
				}

				// Set last, so IsDisposed reads false while the release is still under way.
				_isDisposed = true;
			}
			
			base.Dispose(disposing);
		}
		#endregion
	}
}
