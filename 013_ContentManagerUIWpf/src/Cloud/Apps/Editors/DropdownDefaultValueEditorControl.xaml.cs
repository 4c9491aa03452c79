/*
 * Code-behind for the dropdown default-value editor; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class DropdownDefaultValueEditorControl : UserControl
    {
        public DropdownDefaultValueEditorControl()
        {
            InitializeComponent();
        }
    }
}
