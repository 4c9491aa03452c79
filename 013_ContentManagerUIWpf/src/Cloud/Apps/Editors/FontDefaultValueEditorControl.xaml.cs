/*
 * Code-behind for the font default-value editor; its layout and bindings are declared entirely in
 * XAML.
 */
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class FontDefaultValueEditorControl : UserControl
    {
        public FontDefaultValueEditorControl()
        {
            InitializeComponent();
        }
    }
}
