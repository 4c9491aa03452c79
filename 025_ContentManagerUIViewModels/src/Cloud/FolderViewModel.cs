/*
 * Wraps one folder response as a tree node, reading id and name from it and holding child nodes,
 * the parent link and bindable expand, load, children and selection flags. Equality and hashing go
 * by ItemId, so two nodes for the same folder compare equal.
 */
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ContentManager.UI.ViewModels.Cloud.Devices;
using ZALVATRO.CloudClient;

namespace ContentManager.UI.ViewModels.Cloud;

public class FolderViewModel : MvvmViewModelBase
{
    private bool _isExpanded;
    private bool _isLoaded;
    private bool _hasCildren;
    private const string PathDelimiter = "/";
    private bool _isSelected;
    private readonly FolderDataResponse _originalItem;

    public FolderViewModel(FolderDataResponse item, FolderViewModel parent)
    {
        Items = [];
        _originalItem = item ?? throw new ArgumentNullException(nameof(item));
        Parent = parent;
    }

    /// <summary>
    /// Folder's children.
    /// </summary>
    public ObservableCollection<FolderViewModel> Items { get; }

    public bool IsExpanded
    {
        get { return _isExpanded; }
        set { SetProperty(ref _isExpanded, value); }
    }

    public bool IsLoaded
    {
        get { return _isLoaded; }
        set { SetProperty(ref _isLoaded, value); }
    }

    public bool HasChildren
    {
        get { return _hasCildren; }
        set { SetProperty(ref _hasCildren, value); }
    }

    public FolderViewModel Parent { get; private set; }
    public string ItemId
    {
        get { return _originalItem.FolderId; }
    }

    public string Name
    {
        get { return _originalItem.Name;}
    }

    /// <summary>
    /// Builds a slash path that leaves out the root's name: the root gives "/", a root child A
    /// gives "/A", and C under B under A under the root gives "/A/B/C", since the loop stops at the
    /// ancestor whose Parent is null.
    /// </summary>
    public string FullName
    {
        get
        {
            var sb = new StringBuilder(PathDelimiter);
            if (Parent != null)
            {
                sb.Append(Name);
            }

            var parent = Parent;
            while (parent != null && parent.Parent != null)
            {
                sb.Insert(0, $"{PathDelimiter}{parent.Name}");
                parent = parent.Parent;
            }

            return sb.ToString();
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// A node without a usable folder id is treated as invalid.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(ItemId);

    public override string ToString()
    {
        return Name + " (" + ItemId + ")";
    }

    public override int GetHashCode()
    {
        // A blank ItemId falls back to the base hash, while a set ItemId hashes the same as any
        // node with that id.
        if (string.IsNullOrWhiteSpace(ItemId))
        {
            return base.GetHashCode();
        }
        return ItemId.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj is FolderViewModel other)
        {
            return string.Equals(ItemId, other.ItemId);
        }

        return false;
    }
}
