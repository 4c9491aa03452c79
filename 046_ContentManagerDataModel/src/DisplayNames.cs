/*
 * User-facing labels for entity kinds. Several differ from their constant names: Company reads
 * "Project", Location reads "Folder", ContentPlayer reads "Channel" and Channel reads "Takeover".
 * Pick a label by its constant, not by the displayed text.
 */
namespace ContentManager.DataModel {
	public static class DisplayNames {
		public const string Company = "Project";
		public const string App = "App";
		public const string Template = "Template";
		public const string Region = "Region";
		public const string Content = "Content";
		public const string Group = "Group";
		public const string Location = "Folder";
		public const string CloudAppmaker = "Cloud Appmaker";
		public const string ContentPlayer = "Channel";
		public const string CloudApp = "Cloud App";
		public const string Channel = "Takeover";
		public const string Playlist = "Playlist";
		public const string ScheduledTemplateRegion = "Scheduled Template Region";
		public const string ScheduledContent = "Scheduled Content";
		public const string Subscription = "Subscription";
		public const string User = "User";
	}
}
