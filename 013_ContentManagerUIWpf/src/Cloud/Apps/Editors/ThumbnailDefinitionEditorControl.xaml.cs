/*
 * Loads the XAML for the thumbnail parameter definition editor.
 */
namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public partial class ThumbnailDefinitionEditorControl
{
    public ThumbnailDefinitionEditorControl()
    {
        InitializeComponent();
    }
}
