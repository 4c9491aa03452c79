/*
 * Fixed key strings; AssociatedContentKey holds the text "Event List".
 */
namespace ContentManager.DataModel {
	public static class Constants {
		public const string AlternateContentKey = "Alternate";
		public const string FallbackContentKey = "Fallback";
		public const string AssociatedContentKey = "Event List";
		public const string DetailKey = "Detail";
	}
}
