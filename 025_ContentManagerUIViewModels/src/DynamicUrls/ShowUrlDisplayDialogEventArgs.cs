/*
 * Event data carrying a dialog title and a URL string to show in that dialog.
 */
using ZalvaTro.Download;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public class ShowUrlDisplayDialogEventArgs : System.EventArgs
	{
		public ShowUrlDisplayDialogEventArgs( string title, string url )
		{
			Title                = title;
			Url                  = url;
		}
		public string Title { get; }

		public string Url { get; }
	}
}
