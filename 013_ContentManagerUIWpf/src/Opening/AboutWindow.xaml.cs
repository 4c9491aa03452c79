using ZalvaTro.UtilWpf;
using static Logging;
using System;
using System.Windows;
using xWF = System.Windows.Forms;

namespace ContentManager.UI.Wpf.Opening
{
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			InitializeComponent();
			// AboutInfo.Version caches its value, so opening this window again does not recompute
			// the build suffix.
			_versionLabel.Content = "Version " + AboutInfo.Version;
			_schemaVersionLabel.Content = "Database Version " + ContentManager.Services.DataAccess.NHibernateDataAccess.SchemaVersion;
			_companyLabel.Content = AboutInfo.Company;
			_copyrightLabel.Content = "Copyright © 2024";
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
