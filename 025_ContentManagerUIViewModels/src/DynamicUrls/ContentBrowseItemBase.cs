/*
 * Base view model for one node in the content browse tree. It copies a content object's type name,
 * name and id, and tracks whether the node is selected and expanded. Selecting a node reports it
 * through the shared IContentBrowseSelection, which subclasses can intercept. Expanding a node
 * expands each of its ancestors. A node whose id matches InitialSelectedItemId starts out selected
 * and expanded.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.DynamicUrls;

public class ContentBrowseItemBase : MvvmViewModelBase
{
    private readonly ContentBrowseItemBase _parent;
    private bool _isSelected;
    private bool _isExpanded;

    public ContentBrowseItemBase(Content c, IContentBrowseSelection contentBrowseSelectionInfo,
        IDataLookupHelper dataHelper, ContentBrowseItemBase parent)
    {
        ContentTypeName = c.GetType().Name;
        DisplayName = c.Name;
        UniqueId = c.UniqueId;
        ContentBrowseSelectionInfo = contentBrowseSelectionInfo;
        DataHelper = dataHelper;
        _parent = parent;
        // Setting IsExpanded here walks up the parent chain, so the initially selected node is
        // visible once the tree is built.
        if (c.UniqueId == contentBrowseSelectionInfo.InitialSelectedItemId)
        {
            IsSelected = true;
            IsExpanded = true;
        }

    }

    public string ContentTypeName { get; }
    public string DisplayName { get; }
    public Guid UniqueId { get; }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (value != _isExpanded)
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }

            // Runs even when the value is unchanged, so setting true again still re-expands the
            // ancestors; setting false never collapses them.
            if (_isExpanded && _parent is not null)
            {
                _parent.IsExpanded = true;
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value != _isSelected)
            {
                _isSelected = value;
                // Only selection is reported; deselecting does not clear the shared SelectedItem.
                if (value)
                {
                    NotifySelectedItem(this);
                }
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }

    protected IDataLookupHelper DataHelper { get; }
    protected IContentBrowseSelection ContentBrowseSelectionInfo { get; }

    protected virtual void NotifySelectedItem(ContentBrowseItemBase item)
    {
        ContentBrowseSelectionInfo.SelectedItem = item;
    }
}

public class ContentBrowseItem : ContentBrowseItemBase
{
    public ContentBrowseItem(Content c, IContentBrowseSelection contentBrowseSelectionInfo,
        IDataLookupHelper dataHelper, ContentBrowseItemBase parent)
        : base(c, contentBrowseSelectionInfo, dataHelper, parent)
    {
    }
}
