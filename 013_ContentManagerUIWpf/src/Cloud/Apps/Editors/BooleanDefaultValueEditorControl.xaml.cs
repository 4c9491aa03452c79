/*
 * Code-behind for the boolean default-value editor; its layout and bindings are declared entirely
 * in XAML.
 */
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class BooleanDefaultValueEditorControl : UserControl
    {
        public BooleanDefaultValueEditorControl()
        {
            InitializeComponent();
        }
    }
}
