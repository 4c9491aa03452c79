/*
 * Lets the user build an ordered list of content items for an app's content feed by picking them
 * from a content browser, with a preview button for the item selected there. The constructor
 * copies the initial feed rows and wires the browser's selection and double-click events.
 * Initialize must run next: it creates the preview model, runs the browser search and rebuilds
 * SelectedContentItems from those rows, dropping ids whose content is not found. Items can then be
 * added, reordered, and removed through RemoveItemCommand. Cleanup detaches the handlers and
 * cleans up the browser and the preview model, which exists only after Initialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Shared;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Apps;

public class AppContentFeedSelectionViewModel : MvvmViewModelBase
{
    private PreviewViewModel _contentPreviewViewModel;
    private readonly IDataLookupHelper _dataHelper;
    /// <summary>
    /// Holds the initial feed rows so Initialize can rebuild the selection from them; the user's
    /// later edits do not update these rows.
    /// </summary>
    private readonly List<AppContentFeedTableData> _contentFeedTableData = new List<AppContentFeedTableData>();
    private readonly ContentBrowseViewModel _contentBrowseViewModel;
    private readonly PreviewButtonViewModel _previewButtonViewModel;
    private IRelayCommand _removeItemCommand;

    public AppContentFeedSelectionViewModel(IPlayerContext context,
        IEnumerable<AppContentFeedTableData> contentFeedTableData,
        IEnumerable<Type>contentTypes,
        IContentCreator contentCreator)
    {
        _dataHelper = context.DataHelper;
        if (contentFeedTableData != null)
        {
            _contentFeedTableData.AddRange(contentFeedTableData);
        }

        // Dragging is enabled on the browser list.
        _contentBrowseViewModel = new ContentBrowseViewModel(_dataHelper, contentTypes, contentCreator)
        {
            IsDragAllowed = true
        };
            
        _contentBrowseViewModel.SelectedItemChanged += ContentBrowseViewModel_SelectedItemChanged;
        _contentBrowseViewModel.SelectedItemDoubleClicked += ContentBrowseViewModel_SelectedItemDoubleClicked;

        _previewButtonViewModel = new PreviewButtonViewModel(_dataHelper);

        SelectedContentItems = new ObservableCollection<ContentFeedItem>();
    }

    private void ContentBrowseViewModel_SelectedItemDoubleClicked(object sender, EventArgs e)
    {
        if (BrowseContentItemsViewModel.SelectedItem is ContentBrowseItem browseItem)
        {
            AddContentFeedItem(browseItem);
        }
    }

    private void ContentBrowseViewModel_SelectedItemChanged(object sender, EventArgs e)
    {
        var selectedItem = BrowseContentItemsViewModel.SelectedItem;
        // Guid.Empty clears the preview target when nothing is selected.
        _previewButtonViewModel.PreviewItemId = (selectedItem != null) ? selectedItem.UniqueId : Guid.Empty;
    }

    public ContentBrowseViewModel BrowseContentItemsViewModel => _contentBrowseViewModel;

    public PreviewViewModel ContentPreviewViewModel => _contentPreviewViewModel;

    public PreviewButtonViewModel ContentPreviewButtonViewModel => _previewButtonViewModel;

    public ObservableCollection<ContentFeedItem> SelectedContentItems { get; }

    public IRelayCommand RemoveItemCommand
    {
        get
        {
            if (_removeItemCommand == null)
            {
                // The command is created on first use and then reused; its parameter is the feed
                // item to remove.
                _removeItemCommand = new RelayCommand<ContentFeedItem>(RemoveItem);
            }
            return _removeItemCommand;
        }
    }
    private void RemoveItem(ContentFeedItem itemToRemove)
    {
        SelectedContentItems.Remove(itemToRemove);
    }

    public void Initialize(PreviewInitializationData previewInitData)
    {
        // A new preview model is created on each call, and the preview button is pointed at that
        // new instance.
        _contentPreviewViewModel = new PreviewViewModel(previewInitData.PlaylistService, previewInitData.ControllerService, previewInitData.DataFactory);
        _previewButtonViewModel.ContentPreviewViewModel = _contentPreviewViewModel;

        BrowseContentItemsViewModel.Find();

        // Clearing first means a repeated Initialize call rebuilds the list rather than appending
        // to it.
        SelectedContentItems.Clear();
        foreach (var item in _contentFeedTableData)
        {
            var content = _dataHelper.FindContent(item.ContentId);
            if (content != null)
            {
                // Items built from these rows keep their table data, while items the user adds
                // later start without any.
                SelectedContentItems.Add(new ContentFeedItem(content, item.TableData));
            }
        }
    }

    public void MoveContentFeedItem(ContentFeedItem movedItem, ContentFeedItem targetItem)
    {
        var contentFeedCollection = SelectedContentItems;

        var removedIdx = contentFeedCollection.IndexOf(movedItem);
        var destIdx = contentFeedCollection.IndexOf(targetItem);
        if ((removedIdx >= 0) && (destIdx >= 0))
        {
            // The moved item always ends up directly after the target. With A,B,C,D, moving A onto
            // C keeps destIdx at 2 and gives B,C,A,D; moving D onto B raises destIdx from 1 to 2
            // and gives A,B,D,C. If either item is missing from the list, nothing moves.
            destIdx = (removedIdx <= destIdx) ? destIdx : destIdx + 1;
            contentFeedCollection.Move(removedIdx, destIdx);
        }
    }

    public void AddContentFeedItem(ContentBrowseItem addedItem, ContentFeedItem targetItem)
    {
        var contentFeedCollection = SelectedContentItems;
        // The new item is inserted at the target's index, so it lands before the target. If the
        // target is not in the list or the content cannot be found, nothing is added.
        var insertIdx = contentFeedCollection.IndexOf(targetItem);
        var content = _dataHelper.FindContent(addedItem.UniqueId);

        if ((insertIdx >= 0) && (content != null))
        {
            var newContent = new ContentFeedItem(content);
            contentFeedCollection.Insert(insertIdx, newContent);
        }
    }

    public void AddContentFeedItem(ContentBrowseItem addedItem)
    {
        var contentFeedCollection = SelectedContentItems;
        var content = _dataHelper.FindContent(addedItem.UniqueId);

        // Unlike the overload that takes a target, this one appends to the end; a browse item
        // whose content cannot be found is ignored.
        if (content != null)
        {
            var newContent = new ContentFeedItem(content);
            contentFeedCollection.Add(newContent);
        }
    }

    public override void Cleanup()
    {
        BrowseContentItemsViewModel.SelectedItemChanged -= ContentBrowseViewModel_SelectedItemChanged;
        BrowseContentItemsViewModel.SelectedItemDoubleClicked -= ContentBrowseViewModel_SelectedItemDoubleClicked;

        BrowseContentItemsViewModel.Cleanup();
        ContentPreviewViewModel.Cleanup();

        base.Cleanup();
    }
}
