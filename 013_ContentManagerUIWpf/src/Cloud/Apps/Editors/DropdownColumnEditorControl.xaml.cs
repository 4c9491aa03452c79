/*
 * Code-behind for the dropdown column editor; its base class and content come from XAML.
 */
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class DropdownColumnEditorControl
    {
        public DropdownColumnEditorControl()
        {
            InitializeComponent();
        }
    }
}
