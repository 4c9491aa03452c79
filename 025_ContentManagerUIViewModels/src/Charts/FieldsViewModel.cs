/*
 * Keeps the ordered field list for one chart axis, category or value, and exposes it as a
 * ChartFields data object. Init subscribes to the collection and to the PropertyChanged event of
 * each item already in it. The CollectionChanged handler then hooks items that are added and
 * unhooks items that are removed, and Cleanup undoes both. Any member change that is not ignored,
 * and every reorder, is raised as a PropertyChanged for Title. A single listener on this object's
 * PropertyChanged therefore sees every field edit.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ZalvaTro.Base;
using Infragistics.Undo;
using ContentManager.UI.ViewModels.Messages;
using System.Collections.Specialized;

// ReSharper disable ExplicitCallerInfoArgument

namespace ContentManager.UI.ViewModels.Charts;

public partial class FieldsViewModel : LayoutViewModelBase, IReorderFieldViewModel<FieldViewModel>
{
    #region Fields

    private string? _title;
    private ChartType _chartType;
    
    #endregion

    #region Constructors

    public FieldsViewModel(LayoutSettings settings, bool isCategory) : base(settings)
    {
        IsCategory = isCategory;
        // The list is built with the settings' undo manager, so it is tied to the same undo
        // history as the rest of the layout.
        FieldViewModels = new ObservableCollectionExtendedWithUndo<FieldViewModel>(settings.UndoManager);
    }

    #endregion

    #region Properties

    public bool IsCategory { get; }
        
    public string? Title
    {
        get => _title;
        set => Set(ref _title, value.AsNullIfWhiteSpace());
    }

    [UndoIgnoreProperty]
    public ChartType ChartType
    {
        get => _chartType;
        set => Set(ref _chartType, value);
    }

    public ObservableCollection<FieldViewModel> FieldViewModels { get; }
        
    #endregion

    #region Methods

    #region Virtual Methods

    public override void Init()
    {
        // Items that were added before Init, for example through the Fields setter, are hooked
        // first. After that, later additions are picked up by the CollectionChanged handler.
        HookPropertyChanged(FieldViewModels);
        FieldViewModels.CollectionChanged += FieldViewModels_CollectionChanged;

        base.Init();
    }

    public override void Cleanup()
    {
        FieldViewModels.CollectionChanged -= FieldViewModels_CollectionChanged;
        UnhookPropertyChanged(FieldViewModels);
        
        base.Cleanup();
    }

    #endregion

    /// <summary>
    /// The list is emptied one item at a time over a snapshot instead of calling Clear. Each
    /// removal raises a Remove event with OldItems, so its handler gets detached. A Reset event
    /// carries no OldItems and would leave the handlers attached. The ToArray snapshot also avoids
    /// changing the collection while looping over it.
    /// </summary>
    public void Clear()
    {
        foreach (FieldViewModel field in FieldViewModels.ToArray())
            FieldViewModels.Remove(field);
    }

    #region Virtual Methods

    private void FieldViewModels_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        UnhookPropertyChanged(e.OldItems);
        HookPropertyChanged(e.NewItems);
    }
    
    private void HookPropertyChanged(System.Collections.IEnumerable? items)
    {
        if (items is null)
            return;

        // Each item is cast to FieldViewModel, so this handler expects the collection to hold only
        // that type.
        foreach (FieldViewModel item in items)
            item.PropertyChanged += FieldViewModel_PropertyChanged;
    }

    private void UnhookPropertyChanged(System.Collections.IEnumerable? items)
    {
        if (items is null)
            return;

        foreach (FieldViewModel item in items)
            item.PropertyChanged -= FieldViewModel_PropertyChanged;
    }

    private void FieldViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Properties that the sending field lists in IgnoreProperties are dropped here and do not
        // trigger an update.
        if (((FieldViewModel) sender!).IgnoreProperties.Contains(e.PropertyName))
            return;

        RaiseUpdate();
    }

    /// <summary>
    /// Title is raised without changing its value, so the event works only as a signal that the
    /// fields changed.
    /// </summary>
    private void RaiseUpdate() => OnPropertyChanged(nameof(Title));

    #endregion

    #endregion
}

public partial class FieldsViewModel
{
    #region Properties

    /// <summary>
    /// The getter returns a new snapshot on each read. The setter replaces the title and all
    /// fields. A null value clears both, and each incoming ChartField becomes a new FieldViewModel,
    /// which gets hooked through CollectionChanged once Init has run.
    /// </summary>
    public ChartFields? Fields
    {
        get => new()
        {
            Title = Title,
            Fields = FieldViewModels.Select(f => f.Field).ToList()
        };
        set
        {
            Title = value?.Title;
                
            Clear();
            if (value?.Fields is not null)
            {
                foreach (var @field in value.Fields)
                    FieldViewModels.Add(new FieldViewModel(Settings) { Field = @field });
            }
        }
    }
        
    #endregion
}

public partial class FieldsViewModel
{
    #region Methods

    /// <summary>
    /// Moves sourceField to just before targetField, or to the end when targetField is null.
    /// Example with the list [A,B,C,D] and a move of A before C: sourceIndex is 0, and removing A
    /// leaves [B,C,D]. IndexOf(C) is then 1, so the result is [B,A,C,D]. A source that is not in
    /// the list is ignored.
    /// </summary>
    public void ReorderField(FieldViewModel sourceField, FieldViewModel? targetField)
    {
        if (sourceField is null)
            throw new ArgumentNullException(nameof(sourceField));

        if (!FieldViewModels.Contains(sourceField))
            return;

        int sourceIndex = FieldViewModels.IndexOf(sourceField);
        // Moving the last item to the end would change nothing, so it returns early.
        if (targetField is null && sourceIndex == FieldViewModels.Count - 1)
            return;
        if (ReferenceEquals(sourceField, targetField))
            return;
        
        // The remove and the insert are grouped in one transaction named "Reorder Field", so a
        // single undo restores the old order.
        ExecuteUndoTransaction(() =>
        {
            FieldViewModels.RemoveAt(sourceIndex);

            // The target index is looked up after the removal, because every item after the source
            // has moved down by one. If the target is not found, IndexOf returns -1, which
            // Math.Max turns into 0, so the field is placed first.
            int targetIndex = targetField is null ? FieldViewModels.Count : Math.Max(FieldViewModels.IndexOf(targetField), 0);
            FieldViewModels.Insert(targetIndex, sourceField);
        }, "Reorder Field");
        
        Messenger.Send(new UndoMessage(), Settings.MessengerId);

        RaiseUpdate();
    }

    #endregion
}
