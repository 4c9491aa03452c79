using System.Windows;
using ContentManager.Services;

namespace ContentManager.UI.Wpf.Opening
{
	/// <summary>
	/// Interaction logic for SplashWindow.xaml
	/// </summary>
	public partial class SplashWindow : Window
	{
		public SplashWindow()
		{
			InitializeComponent();

			// Overrides the design-time label text so the shown details come from AboutInfo.
			_versionLabel.Content = AboutInfo.Version;
			_companyLabel.Content = AboutInfo.Company;
			_websiteLabel.Content = AboutInfo.WebsiteUrl;
			_copyrightLabel.Content = "Copyright © 2024";
		}
	}
}
