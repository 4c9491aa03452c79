/*
 * Event data for ItemMoved: the item's index before and after the move.
 */
using System;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public class DynamicUrlListEditorItemMovedEventArgs : EventArgs
	{
		public int OldIndex { get; }

		public int NewIndex { get; }


		public DynamicUrlListEditorItemMovedEventArgs( int oldIndex, int newIndex )
		{
			OldIndex = oldIndex;
			NewIndex = newIndex;
		}
	}
}
