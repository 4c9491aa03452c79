/*
 * Non-folder entry in the library tree; it adds only a constructor check that throws
 * InvalidOperationException when the response is a folder.
 */
using System;
using ZALVATRO.CloudClient.ContentLibrary;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
    public class ItemViewModel : ItemViewModelBase
    {
        public ItemViewModel(ItemResponse item, TableFormat? tableFormat, string downloadPathPrefix, ItemViewModelBase parent)
            :base(item, tableFormat, downloadPathPrefix, parent)
        {
            if(item.ItemType == ZALVATRO.CloudClient.ContentLibrary.ItemType.Folder)
            {
                throw new InvalidOperationException("Item cannot be a folder.");
            }
        }
    }
}
