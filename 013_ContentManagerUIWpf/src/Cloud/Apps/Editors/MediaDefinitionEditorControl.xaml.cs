/*
 * Code-behind for the media definition editor; it only loads the layout that its XAML part
 * declares.
 */
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class MediaDefinitionEditorControl : UserControl
    {
        public MediaDefinitionEditorControl()
        {
            InitializeComponent();
        }
    }
}
