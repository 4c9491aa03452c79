/*
 * Whether a dynamic URL's source is copied, used in place, or downloaded.
 */
namespace ContentManager.DataModel {

	[System.Serializable]
	public enum DynamicUrlBehavior {
		CopySource,
		UseCurrentLocation,
		UseCurrentLocationNoCache,
		DownloadSource,
		DownloadSourceImmediate,
	}
}
