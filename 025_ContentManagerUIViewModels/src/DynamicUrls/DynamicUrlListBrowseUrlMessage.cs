/*
 * Messenger request that pairs a prepared UrlBrowseViewModel with a Result for the recipient to
 * fill; a null Result means nothing was chosen.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public class DynamicUrlListBrowseUrlMessage
	{
		public UrlBrowseViewModel UrlViewModel { get; }

		public DynamicUrl Result { get; set; }

		public DynamicUrlListBrowseUrlMessage( UrlBrowseViewModel urlViewModel )
		{
			UrlViewModel = urlViewModel;
		}
	}
}
