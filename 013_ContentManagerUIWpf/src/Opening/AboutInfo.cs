/*
 * Builds the version and company strings shown in the About window. Version is computed on first
 * read and cached, and the website and company values are read once from the shared company
 * information.
 */
using ContentManager.Services.DataAccess;
using System;

namespace ContentManager.UI.Wpf.Opening
{
	public static class AboutInfo
	{
		private static string _computedVersion = string.Empty;
		private const string _versionInfo = "1.5.0.";

		public static string Version
		{
			get
			{
				if (_computedVersion == string.Empty)
				{
					var productVersion = ContentManager.Util.Forms.ApplicationVersion;
					var buildIndex = productVersion.LastIndexOf('.') + 1;
					var build = productVersion.Substring(buildIndex, productVersion.Length - buildIndex);
					_computedVersion = _versionInfo + build;
				}
				return _computedVersion;
			}
		}

		public static string WebsiteUrl { get; } = ZalvaTro.PlayerManagerLink.CompanyInfo.WebsiteUrl;
		
		public static string Company { get; } = ZalvaTro.PlayerManagerLink.CompanyInfo.Company;
	}
}
