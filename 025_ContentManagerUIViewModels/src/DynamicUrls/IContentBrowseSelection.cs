/*
 * Holds the selected browse item and the id of the item to select initially.
 */
using System;

namespace ContentManager.UI.ViewModels.DynamicUrls;

public interface IContentBrowseSelection
{
   ContentBrowseItemBase SelectedItem { get; set; }

   Guid InitialSelectedItemId { get; set; }
}
