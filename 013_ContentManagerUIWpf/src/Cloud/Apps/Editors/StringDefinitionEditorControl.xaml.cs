/*
 * Loads the XAML for the string parameter definition editor.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public partial class StringDefinitionEditorControl : UserControl
{
    public StringDefinitionEditorControl()
    {
        InitializeComponent();
    }
}
