/*
 * Code-behind for the sort section. It exposes the expander state and binds the two ascending
 * radio buttons after InitializeComponent, because the named buttons exist only once that call has
 * run. ExpanderSettingName is "Sort", matching the key the content feed dialog uses.
 */
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using System.Windows.Controls;
using ZalvaTro.UtilWpf.Converters;

namespace ContentManager.UI.Wpf.LiveData;

public partial class SortEditor
{
    public const string ExpanderSettingName = nameof(Sort);

    public SortEditor()
    {
        InitializeComponent();
        // Each ascending button binds inverted to its own descending option, so checking one clears
        // that option.
        InvertedBooleanConverter.ApplyBinding(this.AscendingUpperTextRadioButton, RadioButton.IsCheckedProperty, nameof(SortFieldItemDataContext.DescendingUpperText));
        // Same inverted binding for lower text.
        InvertedBooleanConverter.ApplyBinding(this.AscendingLowerTextRadioButton, RadioButton.IsCheckedProperty, nameof(SortFieldItemDataContext.DescendingLowerText));
    }

    /// <summary>
    /// Reads and writes the named SortExpander directly, unlike the cursor and distinct editors,
    /// which cast their Content.
    /// </summary>
    public bool IsExpanded
    {
        get => SortExpander.IsExpanded;
        set => SortExpander.IsExpanded = value;
    }
}
