/*
 * Groups the sidebar panels of the layout editor: fields, sort, filter, distinct and cursor. All
 * of them are built on one LayoutSettings, so they share its undo manager. Init and Cleanup are
 * forwarded to each child before the base call.
 */
using ZalvaTro.Download;
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.LiveData;

public class SidebarViewModel : ViewModelUndoBase
{
    private bool _showData = true;

    public SidebarViewModel(LayoutSettings settings, ILayoutEditorViewModel editorViewModel)
        : base(settings?.UndoManager)
    {
        // The editor view-model is passed only to the fields viewer.
        FieldsViewModel = new FieldsViewerViewModel(settings, editorViewModel);
        SortViewModel = new SortEditorViewModel(settings);
        FilterViewModel = new FilterEditorViewModel(settings);
        DistinctViewModel = new DistinctEditorViewModel(settings);
        CursorViewModel = new CursorEditorViewModel(settings);
    }


    public FieldsViewerViewModel FieldsViewModel
    {
        get;
    }

    public SortEditorViewModel SortViewModel
    {
        get;
    }

    public FilterEditorViewModel FilterViewModel
    {
        get;
    }

    public DistinctEditorViewModel DistinctViewModel
    {
        get;
    }

    public CursorEditorViewModel CursorViewModel
    {
        get;
    }

    /// <summary>
    /// The fields viewer is left out of this check; only sort, filter, distinct and cursor edits
    /// mark the sidebar dirty.
    /// </summary>
    public bool IsDirty => (SortViewModel.IsDirty || FilterViewModel.IsDirty || DistinctViewModel.IsDirty || CursorViewModel.IsDirty);

    public bool ShowData
    {
        get { return _showData; }
        // Only code in this assembly can hide or show the data.
        internal set { Set(ref _showData, value); }
    }

    public override void Init()
    {
        FieldsViewModel.Init();
        SortViewModel.Init();
        FilterViewModel.Init();
        DistinctViewModel.Init();
        CursorViewModel.Init();

        base.Init();
    }

    public override void Cleanup()
    {
        FieldsViewModel.Cleanup();
        SortViewModel.Cleanup();
        FilterViewModel.Cleanup();
        DistinctViewModel.Cleanup();
        CursorViewModel.Cleanup();
        base.Cleanup();
    }
}
