/*
 * Closes the generic DraggableEditor over the table view model and its column items, giving a
 * concrete non-generic type, and loads the definition control.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors;

public class TableDraggableEditor : DraggableEditor<TableParameterEditorViewModel, ColumnItemViewModel>
{
}

public partial class TableDefinitionEditorControl
{
    public TableDefinitionEditorControl()
    {
        InitializeComponent();
    }
}
