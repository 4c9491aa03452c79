/*
 * Event data for QueryItemDelete; a handler sets Cancel to stop the row at ItemIndex from being
 * deleted.
 */
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public class DynamicUrlListEditorQueryItemDeleteEventArgs : CancelEventArgs
	{
		public int ItemIndex { get; }

		public DynamicUrlListEditorQueryItemDeleteEventArgs( int itemIndex )
		{
			ItemIndex              = itemIndex;
		}
	}
}
