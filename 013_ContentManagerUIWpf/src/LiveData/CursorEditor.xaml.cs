/*
 * Exposes the cursor section's expanded state. The control's Content must be an Expander, or the
 * cast throws.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.LiveData;

public partial class CursorEditor
{
    internal const string ExpanderSettingName = "Cursor";

    public CursorEditor()
    {
        InitializeComponent();
    }

    public bool IsExpanded
    {
        get => ((Expander)Content).IsExpanded;
        set => ((Expander)Content).IsExpanded = value;
    }
}
