/*
 * Exposes the distinct section's expanded state. The control's Content must be an Expander, or the
 * cast throws.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.LiveData;

public partial class DistinctEditor
{
    internal const string ExpanderSettingName = "Distinct";

    public DistinctEditor()
    {
        InitializeComponent();
    }

    public bool IsExpanded
    {
        get => ((Expander)Content).IsExpanded;
        set => ((Expander)Content).IsExpanded = value;
    }
}
