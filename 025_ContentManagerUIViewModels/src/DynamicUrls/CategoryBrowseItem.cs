/*
 * Builds a browse tree for a category hierarchy, together with the context-menu entries that
 * create new content or subcategories inside each category. CategoryBrowseItem wraps one
 * ContentTreeItem and recurses through AddChildContentTreeItem: category children become nested
 * CategoryBrowseItem nodes, and everything else becomes a ContentBrowseItem leaf. Each category
 * owns ContentBrowseContextMenuItem instances whose commands ask IContentCreator for a new object.
 * When an object comes back, the command pushes it into the owning category through AddChild,
 * which re-sorts the children. Each menu item works out its create permissions once, in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared;

namespace ContentManager.UI.ViewModels.DynamicUrls;

public class CategoryBrowseItem : ContentBrowseItemBase
{
    private readonly ObservableCollection<ContentBrowseItemBase> _items;
    private readonly ContentBrowseContextMenuItem _addCategoryMenuItem;
    private readonly IContentCreator _contentCreator;
    /// <summary>
    /// Kept so that nested categories built by AddChildContentTreeItem get the same type filter,
    /// and so NotifySelectedItem can check whether categories themselves may be selected.
    /// </summary>
    private readonly List<Type> _contentTypes = new();
    private readonly ObservableCollection<ContentBrowseContextMenuItem> _contentMenuItems = new();

    public CategoryBrowseItem(ContentTreeItem c, IEnumerable<Type> contentTypes,
        IContentBrowseSelection contentBrowseSelectionInfo, IDataLookupHelper dataHelper, ContentBrowseItemBase parent,
        IContentCreator contentCreator)
        : base(c.ContainedContent, contentBrowseSelectionInfo, dataHelper, parent)
    {
        _contentTypes.AddRange(contentTypes);
        _contentCreator = contentCreator ?? throw new ArgumentNullException(nameof(contentCreator));

        // For the sake of category children other than the category, the
        // assumption is that we want all of them; only filter categories.
        var allChildTypes = contentTypes.Any(x => x != typeof(ContentCategory))
            ? contentTypes.Where(x => x != typeof(ContentCategory))
            : ContentDescriptor.AllTypes;

        foreach (var suitableType in allChildTypes)
        {
            // parent == null marks the tree root; the menu item then passes a null category to the
            // permission checks and to the creator.
            _contentMenuItems.Add(new ContentBrowseContextMenuItem(suitableType, this, c, dataHelper,
                parent == null, _contentCreator));
        }

        // A separate entry for adding subcategories, built for ContentCategory whatever the type
        // filter says.
        _addCategoryMenuItem = new ContentBrowseContextMenuItem(typeof(ContentCategory), this, c, dataHelper, parent == null, _contentCreator);

        // Children are collected in a temporary list so they can be sorted once. The first key is
        // the runtime type name, which puts CategoryBrowseItem ahead of ContentBrowseItem ('a'
        // sorts before 'o'); the second key is DisplayName.
        var childList = new List<ContentBrowseItemBase>();
        foreach (var childNode in c.Children)
        {
            AddChildContentTreeItem(childNode, childList);
        }

        // Sort like:
        //   Cat1
        //   Cat2
        //   ANOther.Sjotxelsson
        //   ANOther.Aaloch
        //   Some.Ol'numbskullery
        _items = new ObservableCollection<ContentBrowseItemBase>(childList
            .OrderBy(static x => x.GetType().Name)
            .ThenBy(static x => x.DisplayName));
    }

    public ObservableCollection<ContentBrowseItemBase> Items => _items;

    public ObservableCollection<ContentBrowseContextMenuItem> ContentMenuItems => _contentMenuItems;

    public ContentBrowseContextMenuItem AddCategoryMenuItem => _addCategoryMenuItem;
        
    /// <summary>
    /// Rebuilds the whole child list rather than inserting in place. The new node is appended to a
    /// copy of the current items, the observable collection is cleared, and the sorted result is
    /// re-added one item at a time, so bound views see a reset followed by one add per child.
    /// </summary>
    public void AddChild(Content c)
    {
        // Wraps the new content in a fresh ContentTreeItem so that the shared
        // AddChildContentTreeItem path decides between a category node and a leaf.
        var tempNode = new ContentTreeItem(c);
        var tempChildren = new List<ContentBrowseItemBase>(_items);
        AddChildContentTreeItem(tempNode, tempChildren);
        _items.Clear();

        // We could do a String.Compare or something here, but this is loosely
        // equivalent (for our case at least) and less resource intensive.
        var ordered = tempChildren
            .OrderBy(static x => x.GetType().Name)
            .ThenBy(static x => x.DisplayName);

        foreach (var c2 in ordered) _items.Add(c2);
    }

    protected override void NotifySelectedItem(ContentBrowseItemBase item)
    {
        // Selection is forwarded as null unless ContentCategory is among the allowed types.
        // Selecting a category in a browser that only accepts other content therefore clears the
        // shared selection instead of setting it.
        ContentBrowseItemBase item2 = _contentTypes.Contains(typeof(ContentCategory)) ? item : null;
        base.NotifySelectedItem(item2);
    }

    private void AddChildContentTreeItem(ContentTreeItem childNode, List<ContentBrowseItemBase> childList)
    {
        var childContent = childNode.ContainedContent;
        if (childContent is ContentCategory)
        {
            // Recursive call to create category tree item ...
            childList.Add(new CategoryBrowseItem(childNode, _contentTypes, ContentBrowseSelectionInfo, DataHelper, this, _contentCreator));
        }
        else
        {
            // Content tree item.
            // A list item needs to have a pointer to our data helper for edits.
            childList.Add(new ContentBrowseItem(childContent, ContentBrowseSelectionInfo, DataHelper, this));
        }
    }
}

/// <summary>
/// One "create" entry in a category's context menu, for a single content type. MenuText is
/// ContentDescriptor.MediaType followed by an ellipsis. Two lazily built commands create either
/// content of that type or a subcategory. Both permission flags stay false unless the tree item
/// holds a ContentCategory.
/// </summary>
public class ContentBrowseContextMenuItem
{
    private readonly bool _isRoot;
    private readonly bool _canCreateContent;
    private readonly bool _canCreateCategory;
    private readonly Type _contentType;
    private readonly ContentTreeItem _treeItem;
    private readonly CategoryBrowseItem _categoryBrowseItem;
    private readonly IContentCreator _contentCreator;

    private IRelayCommand _createContentCommand;
    private IRelayCommand _createCategoryCommand;

    public ContentBrowseContextMenuItem(Type contentType, CategoryBrowseItem categoryBrowseItem,
        ContentTreeItem categoryTreeItem,
        IDataLookupHelper dataHelper, bool isRoot, IContentCreator contentCreator)
    {
        _contentType = contentType;

        var category = ContentDescriptor.MediaType(contentType);
        MenuText = category + "...";
        _treeItem = categoryTreeItem;
        _categoryBrowseItem = categoryBrowseItem;
        _isRoot = isRoot;
        _contentCreator = contentCreator;

        if (categoryTreeItem is not null && categoryTreeItem.ContainedContent is not null &&
            categoryTreeItem.ContainedContent is ContentCategory cat)
        {
            // At the root the permission checks receive a null parent category, matching the null
            // category that CreateContent and CreateCategory pass to the creator.
            ContentCategory parentCategory = isRoot ? null : cat;

            _canCreateContent = PermissionsManager.CanCreateContent(dataHelper.User, parentCategory, dataHelper);
            _canCreateCategory =
                PermissionsManager.CanCreateContentCategory(dataHelper.User, parentCategory, dataHelper);
        }
    }

    public string MenuText { get; }

    public IRelayCommand CreateContentCommand
    {
        get
        {
            // Built on first access and reused. CanExecute returns a readonly flag fixed at
            // construction, so its answer never changes for this menu item.
            _createContentCommand ??= new RelayCommand(CreateContent, CanCreateContent);
            return _createContentCommand;
        }
    }

    public IRelayCommand CreateCategoryCommand
    {
        get
        {
            _createCategoryCommand ??= new RelayCommand(CreateCategory, CanCreateCategory);
            return _createCategoryCommand;
        }
    }

    private void CreateContent()
    {
        // For root nodes, set to null:
        var cat = _isRoot ? null : _treeItem.ContainedContent as ContentCategory;
        // A null result leaves the tree unchanged; otherwise the new item is inserted into the
        // owning category's sorted children.
        var c = _contentCreator.CreateNewContent(_contentType, cat);

        if (c is not null)
        {
            _categoryBrowseItem.AddChild(c);
        }
    }

    private bool CanCreateContent()
    {
        return _canCreateContent;
    }

    private void CreateCategory()
    {
        // For root nodes, set to null:
        var cat = _isRoot ? null : _treeItem.ContainedContent as ContentCategory;
        // Same flow as CreateContent, but the creator both makes and adds the category; only a
        // non-null result reaches the tree.
        var newCategory = _contentCreator.CreateAndAddCategory(cat);
        if (newCategory is not null)
        {
            _categoryBrowseItem.AddChild(newCategory);
        }
    }

    private bool CanCreateCategory()
    {
        return _canCreateCategory;
    }
}
