/*
 * Code-behind for the fields viewer; it only loads its XAML markup.
 */
namespace ContentManager.UI.Wpf.Charts
{
    public partial class FieldsViewer
    {
        public FieldsViewer()
        {
            this.InitializeComponent();
        }
    }
}
