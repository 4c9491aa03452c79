/*
 * Code-behind for the date default-value editor; beyond loading its XAML, everything is defined in
 * markup.
 */
using System.Windows.Controls;
using ContentManager.UI.ViewModels.Cloud.Apps.Editors;

namespace ContentManager.UI.Wpf.Cloud.Apps.Editors
{
    public partial class DateDefaultValueEditorControl : UserControl
    {
        public DateDefaultValueEditorControl()
        {
            InitializeComponent();
        }
    }
}
