/*
 * Code-behind for the dropdown definition editor; its base class and layout are declared in XAML.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class DropdownDefinitionEditorControl
    {
        public DropdownDefinitionEditorControl()
        {
            InitializeComponent();
        }
    }
}
