/*
 * Exposes the filter section's expanded state through its named expander. ExpanderSettingName is
 * "Filter", the same key the content feed dialog stores it under.
 */
using ContentManager.UI.ViewModels.LiveData.Layouts;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.LiveData;

public partial class FilterEditor
{
    public const string ExpanderSettingName = nameof(Filter);

    public FilterEditor()
    {
        InitializeComponent();
    }

    public bool IsExpanded
    {
        get => FilterExpander.IsExpanded;
        set => FilterExpander.IsExpanded = value;
    }
}
