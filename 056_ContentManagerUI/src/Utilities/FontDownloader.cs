/*
 * Resolves a custom font's URL to a local file path. It requests a file-strategy cached document
 * from the shared download service, retrieves it once synchronously, reads its local path and then
 * releases it.
 */
using System;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ContentManager.UI.Utilities
{
	public class FontDownloader : IFontDownloader
	{
		public string Retrieve(DataModel.CustomFont font, IPlayerContext context)
		{
			var cachedDocument = ((ICachedDocumentRequester)Signage.Settings.DownloadService).RequestCachedDocument(
				font.FontUrl,
				context,
				StrategyInfo.File,
				TimeSpan.Zero
			).RetrieveOnceSync();

			string localPath = cachedDocument.LocalPath;
			cachedDocument.Release();

			return localPath;
		}
	}
}
