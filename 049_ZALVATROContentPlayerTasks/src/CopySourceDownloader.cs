using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZALVATRO.ContentPlayerTasks
{
	/// <summary>
	/// Downloads the deployment's Copy-behavior cloud URLs into the default channel's staging
	/// content folder and keeps a manifest of what was fetched, so unchanged files are reused
	/// through conditional requests.
	/// </summary>
	class CopySourceDownloader
	{
		private readonly IDownloadService _downloadService;
		private const int MaxConcurrentDownloads = 10;

		/// <summary>
		/// Shared by all concurrent downloads; entries are found and added from several tasks at
		/// once, under a lock on the list.
		/// </summary>
		private readonly List<CloudContentItem> _manifestItems = new List<CloudContentItem>();

		public CopySourceDownloader(IDownloadService downloadService)
		{
			_downloadService = downloadService ?? throw new ArgumentNullException("downloadService");
		}

		public async Task<IEnumerable<CloudContentItem>> ExecuteAsync(DeploymentData newData)
		{
			// A set, so a URL referenced from several places is downloaded once, as far as
			// DynamicUrl equality allows.
			var urls = new HashSet<DynamicUrl>();

			// Only populated if we need to delete unreferenced files.
			var filenamesToKeep = newData.WantUnusedContentDeleted
				? new HashSet<string>()
				: null;

			PathIterator iterator = new PathIterator();
			iterator.IteratePathsDeploymentData(newData,
				(DynamicUrl location, IPlayerContext context, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) =>
				{
					// Only Copy URLs are fetched; other behaviors are left to resolve as they are.
					if (location.DeploymentBehavior != DeploymentBehavior.Copy)
						return;

					// if it's a local file, we skip it -- downloading is meaningless in this scenario
					if (location.IsCustomUrl || DynamicUrlUtil.IsFile(location, context))
						return;

					// The same DynamicUrl instance is handed to the downloader, and
					// HandleDownloadResult rewrites its Path and clears credentials, so the
					// deployment data ends up pointing at the local file.
					urls.Add(location);
				});

			// With nothing to download the manifest is neither loaded nor saved, and the returned
			// list holds whatever was left from a previous call.
			if (urls.Count > 0)
			{
				var serializer = new XmlSerializer<List<CloudContentItem>>();
				InitializeManifestItems(serializer);

				using (var semaphore = new SemaphoreSlim(MaxConcurrentDownloads))
				{
					IPlayerContext context = new BasicContext(newData.FindMachine(), newData);
					var tasks = new List<Task>();
					foreach (DynamicUrl url in urls)
					{
						// All tasks start at once; the semaphore caps how many actually download,
						// e.g. 25 URLs run 10 at a time.
						tasks.Add(DownloadUrlAsync(url, context, semaphore, filenamesToKeep));
					}

					if (tasks.Any())
					{
						try
						{
							await Task.WhenAll(tasks);
						}
						catch (AggregateException aggregateException)
						{
							foreach (var exception in aggregateException.Flatten().InnerExceptions)
							{
								Logging.Logger.Error("Error downloading from ZALVATRO Cloud.", exception);
							}
						}

						// Saved even after errors so entries for URLs that did download keep their
						// new ETag and date.
						SaveManifestItems(filenamesToKeep, serializer);
					}
				}
			}

			// Return a copy of the list just in case something later on wants to modify it.
			return new List<CloudContentItem>(_manifestItems);
		}

		/// <summary>
		/// Starts from the committed manifest of the default channel, so a run adds to the known
		/// files instead of starting empty.
		/// </summary>
		private void InitializeManifestItems(XmlSerializer<List<CloudContentItem>> serializer)
		{
			_manifestItems.Clear();

			// Make sure we are ADDING to the cache rather than removing from it.
			string manifestPath = Paths.CloudManifestPath(DefaultChannelId);
			if (File.Exists(manifestPath))
			{
				_manifestItems.AddRange(serializer.FromFile(manifestPath));
			}
		}

		/// <summary>
		/// When unused content is wanted deleted, entries whose file was not confirmed this run are
		/// dropped; entries with no file name always stay.
		/// </summary>
		private void SaveManifestItems(HashSet<string> filenamesToKeep, XmlSerializer<List<CloudContentItem>> serializer)
		{
			// Remove the files we didn't see on this run.
			if (filenamesToKeep != null)
			{
				var indexesToRemove = new List<int>();
				// Indexes are gathered from high to low, so removing them in that order leaves the
				// earlier indexes still valid.
				for (int i = _manifestItems.Count - 1; i >= 0; i--)
				{
					// We can't remove items in a "foreach" loop... so let's go backwards.
					string filename = _manifestItems[i].FileName;
					if (filename != null && !filenamesToKeep.Contains(filename))
					{
						indexesToRemove.Add(i);
					}
				}

				foreach (int index in indexesToRemove)
				{
					_manifestItems.RemoveAt(index);
				}
			}

			// Always save back so we get the "new" info.
			// We don't want to go changing what we got from the Cloud server so save it to a temp file.
			string tempManifestPath = Path.Combine(Paths.LocalDeploymentManagerPath(DefaultChannelId), "CloudManifest.xml");
			serializer.ToFile(_manifestItems, tempManifestPath);
		}

		private async Task DownloadUrlAsync(DynamicUrl url, IPlayerContext context, SemaphoreSlim semaphore, ISet<string> filenamesToKeep)
		{
			await semaphore.WaitAsync();
			try
			{
				await DownloadUrlInternalAsync(url, context, filenamesToKeep);
			}
			finally
			{
				semaphore.Release();
			}
		}

		private async Task DownloadUrlInternalAsync(DynamicUrl url, IPlayerContext context, ISet<string> filenamesToKeep)
		{
			// Matched on the original URL, since the URL passed in has its path rewritten after a
			// download.
			CloudContentItem entry;
			lock (_manifestItems)
			{
				entry = _manifestItems.FirstOrDefault(x => EqualsHelpers.ObjectEquals(x.OriginalLocation, url));
			}
			// May as well get rid of it now. We'll clone it later anyway.
			// Also need to check if file still exists if DWCs did clean up and deleted the file.
			if (entry?.FileName != null && !File.Exists(Path.Combine(Paths.LocalContentPath(DefaultChannelId), entry.FileName)))
			{
				entry = null;
			}

			// If we don't find it in the manifest, add it.
			if (entry == null)
			{
				// A clone is stored because the URL passed in is rewritten to a local path after
				// the download.
				entry = new CloudContentItem((DynamicUrl)url.Clone());
				lock (_manifestItems)
				{
					_manifestItems.Add(entry);
				}
			}

			try
			{
				// The stored ETag and date make the request conditional; a new entry has none, so
				// it always downloads in full.
				using (var downloader = new DynamicUrlDownloader(url, context, _downloadService)
				       {
					       IfModifiedSince = entry.LastModifiedDate,
					       IfNoneMatch = entry.ETag
				       })
				{
					DynamicUrlDownloadResult result = await downloader.ExecuteAsync();
					HandleDownloadResult(downloader.DynamicUrl, entry, result, filenamesToKeep);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error($"Unexpected error downloading content '{url}' for Cloud deployment.", ex);
			}
		}

		private static void HandleDownloadResult(DynamicUrl url, CloudContentItem entry, DynamicUrlDownloadResult result, ISet<string> filenamesToKeep)
		{
			if (result.NotModified)
			{
				// Change content url to point to previously downloaded content
				url.Path = entry.FileName;
			}
			else
			{
				// The file goes to the staging content folder and is moved into the channel's
				// content folder on commit.
				string tempPath = Path.Combine(Paths.LocalDeploymentManagerContentPath(DefaultChannelId), result.LocalFileName());
				using (var fileWriteStream = new FileStream(tempPath, FileMode.Create))
				{
					result.Stream.CopyTo(fileWriteStream);
				}

				string filename = Path.GetFileName(tempPath);

				entry.ETag = result.ETag;
				entry.LastModifiedDate = result.LastModifiedDate;
				entry.FileName = filename;

				url.Path = filename;
			}

			// Regardless of whether or not we re-downloaded, clear any dynamic properties.
			url.Query = new Dictionary<string, DynamicUrlValue>();
			url.Username = string.Empty;
			url.Domain = string.Empty;
			url.Password = string.Empty;

			// Only files confirmed this run are kept; a failed download adds nothing, so its entry
			// is dropped from the manifest when deleting is enabled.
			if (filenamesToKeep != null && !string.IsNullOrWhiteSpace(entry.FileName))
			{
				// Downloads finish on several threads at once, and the set is not thread-safe.
				lock (filenamesToKeep)
				{
					filenamesToKeep.Add(entry.FileName);
				}
			}
		}

		private static string DefaultChannelId => "(default)";
	}
}
