/*
 * Turns a custom font's URL into a local file path through the shared download service's cache.
 * The caller can either block for the result or await a task. For the awaited form, a one-shot
 * callback completes the task with the path, an exception or null.
 */
using System;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;

namespace ZalvaTro.PlayerViewWpf.Fonts
{
    public class FontDownloader : IFontDownloader
    {
        /// <summary>
        /// Get font file (with full path).
        /// </summary>
        public string Retrieve(CustomFont font, IPlayerContext context)
        {
			// Fetches the font once, synchronously, through the shared download service using the
			// file strategy and a zero update interval.
			CachedDocument cachedDoc = Signage.Settings.DownloadService.RequestCachedDocument(
				url: font.FontUrl,
				context: context,
				strategyInfo: StrategyInfo.File,
				updateInterval: TimeSpan.Zero
			).RetrieveOnceSync();

			string localPath = cachedDoc.LocalPath;

			// The path is read into a local before Release is called, and only that string is
			// returned.
			cachedDoc.Release();

			return localPath;
        }

        public async Task<string> RetrieveAsync(CustomFont font, IPlayerContext context)
        {
            // Each call gets a fresh task object, because each one owns a TaskCompletionSource
            // that can be completed only once.
            FontDownloaderTask task = new();

            return await task.RetrieveAsync(font, context);
        }
    }


    internal class FontDownloaderTask
    {
        readonly TaskCompletionSource<string> _tcs = new();

        public Task<string> RetrieveAsync(CustomFont font, IPlayerContext context)
        {
            Signage.Settings.DownloadService.RequestCachedDocument(
                url: font.FontUrl,
                context: context,
                strategyInfo: StrategyInfo.File,
                updateInterval: TimeSpan.Zero
            ).RetrieveOnceAsync(RetrieveOnceCallback);

            return _tcs.Task;
        }

		void RetrieveOnceCallback(CachedDocument cachedDoc, Exception error)
		{
			// Content is checked before the error, so a document with content resolves to its path
			// even when an error is passed; with neither, the task resolves to null.
			if (cachedDoc.HasContent)
			{
				string localPath = cachedDoc.LocalPath;
				cachedDoc.Release();

				_tcs.SetResult(localPath);
			}
			else if (error != null)
            {
                _tcs.SetException(error);
            }
            else
            {
                _tcs.SetResult(null);
            }
		}
	}
}
