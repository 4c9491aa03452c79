/*
 * Code-behind for the number definition editor; it only loads the layout that its XAML part
 * declares.
 */
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class NumberDefinitionEditorControl : UserControl
    {
        public NumberDefinitionEditorControl()
        {
            InitializeComponent();
        }
    }
}
