/*
 * Code-behind for the radio button default-value editor; it only loads its XAML.
 */
namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public partial class RadioButtonDefaultValueEditorControl
{
    public RadioButtonDefaultValueEditorControl()
    {
        InitializeComponent();
    }
}
