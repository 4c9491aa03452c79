/*
 * Shows a product-information dialog. When it loads, it titles itself "About <name>" and passes
 * the same name to the embedded about control's view model. Its button closes it with a true
 * result.
 */
using static Logging;
using System.Reflection;
using System.Windows;

namespace ZalvaTro.WpfBridge
{
    public partial class AboutWindow : Window
    {
        private string _applicationName;
        public string ApplicationName
        {
            get
            {
                // A name assigned through the setter is returned first. Otherwise the attribute
                // lookup runs on every read, because its result is never stored back into the
                // field.
                if (_applicationName != null) return _applicationName;

                // The attribute is read from the assembly that defines the running main window's
                // type, not from this library's assembly.
                object[] attributes = System.Windows.Application.Current.MainWindow.GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    if (attributes[0] is AssemblyProductAttribute)
                    {
                        return ((AssemblyProductAttribute)attributes[0]).Product;
                    }
                }
                return string.Empty;
            }

            set
            {
                this._applicationName = value;
            }
        }

        // Gets the About page.
        public Controls.AboutControlWpf AboutControl { get { return _aboutControl; } }


        public AboutWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and that call then
            // returns true.
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "About " + ApplicationName;
            _aboutControl.ViewModel.ProductName = ApplicationName;
        }
    }
}
