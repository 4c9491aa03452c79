/*
 * Shows a URL as hyperlink text, with a button that copies the text to the clipboard.
 */
using System;
using System.Windows;

namespace ContentManager.UI.DynamicUrls
{
    /// <summary>
    /// Interaction logic for UrlDisplayDialog.xaml
    /// </summary>
    public partial class UrlDisplayDialog : Window
    {
        private readonly string _url;
        public UrlDisplayDialog(string title, string url)
        {
            InitializeComponent();

            Title = title;
            _url = url;
            _urlHyperlink.Inlines.Clear();
            _urlHyperlink.Inlines.Add(_url);

            // Text that does not parse as an absolute URI is still shown but gets no NavigateUri,
            // so it cannot be followed.
            if (Uri.TryCreate(_url, UriKind.Absolute, out Uri _))
            {
                _urlHyperlink.NavigateUri = new Uri(_url);
            }
            _urlHyperlink.RequestNavigate += (sender, e) =>
            {
                // Following the link hands the address to the shell to open with its default
                // handler.
                System.Diagnostics.Process.Start(e.Uri.ToString());
            };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetDataObject(_url);
        }
    }
}
