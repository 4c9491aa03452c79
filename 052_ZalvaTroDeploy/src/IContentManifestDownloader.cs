using System.Collections.Generic;
using System.Threading.Tasks;

using ContentManager.DataModel;

namespace ZalvaTro.Deploy
{
	/// <summary>
	/// Defines the interface for downloading the content manifest of a remote location.
	/// </summary>
	public interface IContentManifestDownloader
	{
		/// <summary>
		/// Downloads the content manifest.
		/// </summary>
		Task<ContentManifest> ExecuteAsync(SftpConnectionProperties connectionProperties);

		/// <summary>
		/// The manifest fetched by ExecuteAsync.
		/// </summary>
		ContentManifest ContentManifest { get; }

		/// <summary>
		/// File names listed in the downloaded manifest, meant for lookup of which content already
		/// exists remotely.
		/// </summary>
		ISet<string> ContentFilenames { get; }
	}
}
