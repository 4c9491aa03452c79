/*
 * Works out how many list rows fit on one page of a live-data layout and exposes the figures for
 * display. Row height and fixed header/footer height are copied from the parent editor and kept
 * current through its change events. Any change to RegionHeight, RowHeight or StaticHeight, or to
 * the parent's GroupByHeight, reruns Calculate. Cleanup must be called to detach from the parent's
 * event.
 */
using System.ComponentModel;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.LiveData;

public class PageRowsViewModel : MvvmViewModelBase
{
    private bool _isRowActive;
    private int _regionHeight;
    private int _staticHeight;
    private int _rowSpaceHeight;
    private int _rowHeight;
    private int _spaceLeft;
    private int _pageRows;
    private bool _isNone;
    private bool _isExactFit;
    private bool _showInfo = true;

    public PageRowsViewModel(LiveDataLayoutEditorViewModel parent)
    {
        Parent = parent ?? throw new ArgumentNullException(nameof(parent));

        Parent.PropertyChanged += Parent_PropertyChanged;
        this.PropertyChanged += This_PropertyChanged;

        // Runs once at construction. RowHeight and StaticHeight are taken from the parent here and
        // then update whenever the parent raises a change.
        RowHeight = Parent.ItemHeight + Parent.ItemGapHeight;
        StaticHeight = Parent.HeaderHeight + Parent.HeaderGapHeight + Parent.FooterHeight;
        Calculate();
    }

    private LiveDataLayoutEditorViewModel Parent
    {
        get;
    }

    public bool IsRowActive
    {
        get { return _isRowActive; }
        set { SetProperty(ref _isRowActive, value); }
    }

    public int RegionHeight
    {
        get { return _regionHeight; }
        set { SetProperty(ref _regionHeight, value); }
    }

    public int StaticHeight
    {
        get { return _staticHeight; }
        set { SetProperty(ref _staticHeight, value); }
    }

    public int RowSpaceHeight
    {
        get { return _rowSpaceHeight; }
        set { SetProperty(ref _rowSpaceHeight, value); }
    }

    public int RowHeight
    {
        get { return _rowHeight; }
        set { SetProperty(ref _rowHeight, value); }
    }

    public int SpaceLeft
    {
        get { return _spaceLeft; }
        set { SetProperty(ref _spaceLeft, value); }
    }

    public int PageRows
    {
        get { return _pageRows; }
        set { SetProperty(ref _pageRows, value); }
    }

    public bool IsNone
    {
        get { return _isNone; }
        set { SetProperty(ref _isNone, value); }
    }

    public bool IsExactFit
    {
        get { return _isExactFit; }
        set { SetProperty(ref _isExactFit, value); }
    }

    public bool ShowInfo
    {
        get { return _showInfo; }
        set { SetProperty(ref _showInfo, value); }
    }

    /// <summary>
    /// Only the three input heights rerun Calculate; the outputs it sets are not listed, so
    /// Calculate never triggers itself again.
    /// </summary>
    private void This_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(RegionHeight):
            case nameof(RowHeight):
            case nameof(StaticHeight):
                Calculate();
                break;
        }
    }

    /// <summary>
    /// Item and header changes update the local inputs, whose own change events then run Calculate;
    /// GroupByHeight has no local copy, so it calls Calculate directly.
    /// </summary>
    private void Parent_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(LiveDataLayoutEditorViewModel.ItemHeight):
            case nameof(LiveDataLayoutEditorViewModel.ItemGapHeight):
                RowHeight = Parent.ItemHeight + Parent.ItemGapHeight;
                break;

            case nameof(LiveDataLayoutEditorViewModel.HeaderHeight):
            case nameof(LiveDataLayoutEditorViewModel.HeaderGapHeight):
            case nameof(LiveDataLayoutEditorViewModel.FooterHeight):
                StaticHeight = Parent.HeaderHeight + Parent.HeaderGapHeight + Parent.FooterHeight;
                break;

            case nameof(LiveDataLayoutEditorViewModel.GroupByHeight):
                Calculate();
                break;
        }
    }

    /// <summary>
    /// When RegionHeight or RowHeight is zero or negative, IsRowActive becomes false and every
    /// other output keeps the value from the last active run.
    /// </summary>
    private void Calculate()
    {
        IsRowActive = RegionHeight > 0 && RowHeight > 0;

        if (IsRowActive)
        {
            // Example: region 500, static 80, group-by 0 and row 30 give RowSpaceHeight 420,
            // SpaceLeft 0 (exact fit) and PageRows 14. A space of -20 gives SpaceLeft -20 and
            // PageRows 0, so IsNone is true.
            RowSpaceHeight = RegionHeight - StaticHeight - Parent.GroupByHeight;
            SpaceLeft = RowSpaceHeight % RowHeight;
            IsExactFit = SpaceLeft == 0;
            PageRows = RowSpaceHeight / RowHeight;
            IsNone = PageRows <= 0;

            // With a group-by band the info is hidden, and the row indicator stays active only
            // when no rows fit.
            ShowInfo = !(Parent.GroupByHeight > 0);

            if (Parent.GroupByHeight > 0)
            {
                IsRowActive = IsNone;
            }
        }
    }

    /// <summary>
    /// Removing the handler stops the parent's event from holding this instance and calling
    /// Calculate after cleanup.
    /// </summary>
    public override void Cleanup()
    {
        PropertyChanged -= This_PropertyChanged;
        Parent.PropertyChanged -= Parent_PropertyChanged;
        base.Cleanup();
    }
}
