/*
 * Shows a URL as hyperlink text with a copy button; clicking the link opens it through the
 * operating system's shell. The link only gets a target when the text parses as an absolute URI,
 * and clipboard failures are logged rather than shown.
 */
using System.Windows;
using System.Windows.Navigation;

namespace ContentManager.UI.Wpf.DynamicUrls;

/// <summary>
/// Interaction logic for UrlDisplayDialog.xaml
/// </summary>
public partial class UrlDisplayDialog
{
   private readonly string _url;

   public UrlDisplayDialog(string title, string url)
   {
      InitializeComponent();
      Title = title;
      _url = url;
      _urlHyperlink.Inlines.Clear();
      _urlHyperlink.Inlines.Add(_url);

      // A relative or malformed URL is still displayed as text but gets no NavigateUri.
      if (Uri.TryCreate(_url, UriKind.Absolute, out _))
         _urlHyperlink.NavigateUri = new Uri(_url);
      _urlHyperlink.RequestNavigate += OnRequestNavigate;
   }


   private void Button_Click(object sender, RoutedEventArgs e)
   {
      try
      {
         Clipboard.SetDataObject(_url);
      }
      catch (Exception ex)
      {
         Logging.Logger.Warn("Unexpected exception copying URL to clipboard.", ex);
      }
   }

   private void OnRequestNavigate(object? sender, RequestNavigateEventArgs e)
   {
      var process = e.Uri.ToString();
      // UseShellExecute lets the shell pick the default handler for the URL, such as the browser.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
      {
         FileName = process,
         UseShellExecute = true
      });
   }
}
