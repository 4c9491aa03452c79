using System.Windows;

namespace ContentManager.UI.Wpf.Cloud.Apps
{
    /// <summary>
    /// Interaction logic for PublishHistoryDialog.xaml
    /// </summary>
    public partial class PublishHistoryDialog : Window
    {
        /// <summary>
        /// Has no view model wiring; its content is set up by its XAML alone.
        /// </summary>
        public PublishHistoryDialog()
        {
            InitializeComponent();
        }
    }
}
