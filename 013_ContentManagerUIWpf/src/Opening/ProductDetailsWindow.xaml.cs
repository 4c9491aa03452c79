/*
 * Shows the entry assembly's embedded RTF license text in this window's document viewer. The
 * constructor builds the XAML content first, then replaces the viewer's document with the resource
 * text. A missing entry assembly, a missing resource or a read error all give null, which is
 * passed on as an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using static Logging;

namespace ContentManager.UI.Wpf.Opening
{
	/// <summary>
	/// Interaction logic for ProductDetailsWindow.xaml
	/// </summary>
	public partial class ProductDetailsWindow : Window
	{
		public ProductDetailsWindow()
		{
			InitializeComponent();

			// delayed assignment of rtf, overriding xaml default
			UpdateProductDetails();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// close window on cancel
			Close();
		}

		private void UpdateProductDetails()
		{
			using (var localStream = new MemoryStream(Encoding.UTF8.GetBytes(LicenseText ?? String.Empty)))
			{
				var document = _productDetailsViewer.Document;
				// The range spans the whole document from start to end, so loading replaces any
				// XAML content rather than appending to it.
				new System.Windows.Documents.TextRange(document.ContentStart, document.ContentEnd).Load(localStream, DataFormats.Rtf);
			}
		}

		private static string LicenseText
		{
			get
			{
				var assembly = Assembly.GetEntryAssembly();
				if (assembly == null) return null;

				// Matching only the name's ending ignores any namespace prefix on the resource
				// name, and the first match wins.
				string licenseResourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith("License.rtf"));

				if (licenseResourceName == null)
					return null;

				try
				{
					using (var stream = assembly.GetManifestResourceStream(licenseResourceName))
					{
						using (var reader = new StreamReader(stream))
						{
							return reader.ReadToEnd();
						}
					}
				}
				catch (Exception exception)
				{
					Logger.Error("Error loading license text resource.", exception);
					return null;
				}
			}
		}
	}
}
