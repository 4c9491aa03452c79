/*
 * Describes one status table column. Column, Width and SortDirection are serialized, while the
 * flags are XmlIgnore'd. Equality and hashing use Column only.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.PlayerStatus;

public class StatusColumnViewModel : MvvmViewModelBase, ICloneable
{
    private bool _selected;
    private bool _default;
    private ListSortDirection? _sortDirection;

    public const int MachineDefaultWidth = 254;
    public const int StatusDefaultWidth = 110;
    public const int VersionDefaultWidth = 110;
    public const int DisplayPowerDefaultWidth = 45;

    public StatusColumnViewModel()
    {
        HasCaption = true;
        CanSort = true;
    }

    public StatusColumn Column { get; set; }
    public int? Width { get; set; }

    public ListSortDirection? SortDirection
    {
        get => _sortDirection;
        // While CanSort is false, any assignment stores null, so the order in which these two are
        // set matters.
        set => _sortDirection = CanSort ? value : null;
    }

    [XmlIgnore]
    public bool Default
    {
        get => _default;
        set
        {
            // Making a column default also selects it, without raising a Selected change
            // notification.
            if (value)
                _selected = true;
            _default = value;
        }
    }

    [XmlIgnore]
    public bool Selected
    {
        get => _selected;
        set
        {
            // A default column can only be re-selected. For example, with Default true and
            // _selected false, true passes, while false is ignored.
            if (!Default || value && value != _selected)
            {
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }
    }

    [XmlIgnore]
    public bool CanSort { get; set; }

    [XmlIgnore]
    public bool Localized { get; set; }

    [XmlIgnore]
    public string LocalizedColumnName =>
        (string)System.Windows.Application.Current.TryFindResource("status-" + Column) ?? Column.ToString();

    [XmlIgnore]
    public bool HasCaption { get; set; }

    #region IEquatable

    public override bool Equals(object obj)
    {
        var equals = false;
        if (obj is StatusColumnViewModel statusVM)
            equals = statusVM.Column == Column;

        return equals;
    }

    public override int GetHashCode() => Column.GetHashCode();

    #endregion

    #region ICloneable

    /// <summary>
    /// SortDirection is set while the constructor's CanSort true still holds, so the copied value
    /// is kept.
    /// </summary>
    public object Clone() =>
        new StatusColumnViewModel
        {
            Column = Column,
            Default = Default,
            Selected = Selected,
            SortDirection = SortDirection,
            Width = Width,
            Localized = Localized,
            HasCaption = HasCaption,
            CanSort = CanSort
        };

    #endregion
}
