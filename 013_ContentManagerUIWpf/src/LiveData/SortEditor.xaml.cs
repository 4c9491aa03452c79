using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using System.Windows.Controls;
using ZalvaTro.UtilWpf.Converters;

namespace ContentManager.UI.Wpf.LiveData;

public partial class SortEditor
{
    /// <summary>
    /// Key for this panel's saved open state; it equals the element name the dialog uses.
    /// </summary>
    public const string ExpanderSettingName = nameof(Sort);

    public SortEditor()
    {
        InitializeComponent();
        // Both ascending buttons bind inverted to DescendingUpperText, so checking one clears the
        // descending option.
        InvertedBooleanConverter.ApplyBinding(this.AscendingUpperTextRadioButton, RadioButton.IsCheckedProperty, nameof(SortFieldItemDataContext.DescendingUpperText));
        InvertedBooleanConverter.ApplyBinding(this.AscendingLowerTextRadioButton, RadioButton.IsCheckedProperty, nameof(SortFieldItemDataContext.DescendingUpperText));
    }

    public bool IsExpanded
    {
        get => SortExpander.IsExpanded;
        set => SortExpander.IsExpanded = value;
    }
}
