/*
 * Deletes or duplicates remote drive files in batches. It also fetches the storage quota and
 * collects drive URLs referenced by content items. Each helper owns one client built from SFTP
 * connection properties and keeps the host name for recognising drive URLs. A batch operation
 * first calls TestConnection to get auth data, then shares that auth data across every request and
 * disposes it at the end. Requests run ten at a time, with progress reported after each batch.
 */
using ContentManager.DataModel;
using ZalvaTro.DriveClient;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVATRO.ContentManagerShared.Upload
{
	public class ZalvatroDriveHelperBatchResult
	{
		public ZalvatroDriveHelperBatchResult(bool connectSucceeded, bool allSucceeded)
		{
			ConnectSucceeded = connectSucceeded;
			AllSucceeded = allSucceeded;
		}

		public bool ConnectSucceeded { get; private set; }

		public bool AllSucceeded { get; private set; }
	}

	public class ZalvatroDriveHelper
	{
		/// <summary>
		/// The number of paths grouped into one batch, all of whose requests run concurrently.
		/// </summary>
		const int batchSize = 10;

		const string driveKey = "drive";

		/// <summary>
		/// The connection host name. IsZalvatroDriveUrl requires a URL path to begin with it.
		/// </summary>
		readonly string _zalvatroDriveServerUrl;
		readonly string _instanceType;
		readonly IZalvatroDriveClient _driveClient;

		public ZalvatroDriveHelper(SftpConnectionProperties connectionProperties, string instanceType)
		{
			_driveClient = this.CreateZalvatroDriveClientInstance(connectionProperties);
			_zalvatroDriveServerUrl = connectionProperties.Hostname;
			_instanceType = instanceType;
		}

		public async Task<ZalvatroDriveHelperBatchResult> DeleteAsync(IEnumerable<string> filePaths, IProgress<int> progressAction, CancellationToken cancelToken)
		{
			return await this.DeleteOrDuplicateAsync(filePaths, DeleteOrDuplicateOperation.Delete, progressAction, cancelToken);
		}

		public async Task<ZalvatroDriveHelperBatchResult> DuplicateAsync(IEnumerable<string> filePaths, IProgress<int> progressAction, CancellationToken cancelToken)
		{
			return await this.DeleteOrDuplicateAsync(filePaths, DeleteOrDuplicateOperation.Duplicate, progressAction, cancelToken);
		}

		public async Task<ZalvatroDriveHelperBatchResult> DeleteOrDuplicateAsync(IEnumerable<string> filePaths, DeleteOrDuplicateOperation operation, IProgress<int> progressAction, CancellationToken cancelToken)
		{
			bool connectSucceeded = true;
			bool allSucceeded = true;
			OperationAuthData authData = null;

			// For empty input no connection test runs, no progress is reported, and the result is
			// (true, true).
			if (filePaths.Any())
			{
				try
				{
					authData = await _driveClient.TestConnection(_instanceType, cancelToken);
				}
				catch (Exception e)
				{
					// A failed connection test leaves allSucceeded true, so the result is (false,
					// true). Callers must check ConnectSucceeded first.
					connectSucceeded = false;
					Logging.Logger.Error("Error while connecting to ZALVATRO Drive.", e);
				}

				if (connectSucceeded)
				{
					// Each path is grouped by index divided by batchSize. For example, 25 paths
					// form groups 0, 1 and 2 holding 10, 10 and 5 paths. The grouping is lazy, so
					// Count() and the foreach each enumerate filePaths again.
					var groupped = filePaths.Select((s, i) => new { Value = s, Index = i })
						.GroupBy(item => item.Index / batchSize, item => item.Value);
					int batchesCompleted = 0;
					int totalBatches = groupped.Count();

					foreach (var group in groupped)
					{
						// Cancellation is checked only between batches. A batch already started
						// runs to completion or fails through its own token.
						if (cancelToken.IsCancellationRequested)
						{
							break;
						}

						bool batchResult = await this.ExecuteBatchAsync(authData, group, operation, cancelToken);
						allSucceeded &= batchResult;

						batchesCompleted++;
						// Integer division: with 3 batches the reports are 33, 66 and 100.
						int percentComplete = 100 * batchesCompleted / totalBatches;
						progressAction.Report(percentComplete);
					}

					// Reported even after a cancellation break, so the final progress is always
					// 100 once the connection succeeded.
					progressAction.Report(100);
				}
			}

			// Null when the input was empty or TestConnection threw.
			if (authData != null)
			{
				authData.Dispose();
			}

			return new ZalvatroDriveHelperBatchResult(connectSucceeded, allSucceeded);
		}

		/// <summary>
		/// Starts one request per path at the same time, then waits for all of them. It returns
		/// false if any request faulted or was canceled.
		/// </summary>
		async Task<bool> ExecuteBatchAsync(OperationAuthData authData, IEnumerable<string> filePaths,
			DeleteOrDuplicateOperation operation, CancellationToken cancelToken)
		{
			bool allSucceeded = true;
			List<Task> taskCollection = new List<Task>();

			foreach (string filePath in filePaths)
			{
				DeleteOrDuplicateRequest request = new DeleteOrDuplicateRequest
				{
					AuthData = authData,
					InstanceType = _instanceType,
					DownloadUrl = filePath
				};

				Task task = (operation == DeleteOrDuplicateOperation.Delete)
					? _driveClient.DeleteFileAsync(request, cancelToken)
					: _driveClient.DuplicateFileAsync(request, cancelToken);

				taskCollection.Add(task);
			}

			// Awaiting WhenAll rethrows only the first exception, so every failure is read later
			// from allTask.Exception.
			Task allTask = Task.WhenAll(taskCollection);

			try
			{
				await allTask;
			}
			catch
			{
				// If tasks were only canceled and none faulted, allTask.Exception is null. In that
				// case nothing is logged and the batch still counts as failed.
				allSucceeded = false;
				// We want to log the error but not show the user anything. Error handling at InnerException level is unavailable, so 
				// we can't use the information there. In this case we will log all of them by walking the list.
				foreach (Exception e in allTask.Exception != null ? allTask.Exception.InnerExceptions : Enumerable.Empty<Exception>())
				{
					string logMessage = (operation == DeleteOrDuplicateOperation.Delete)
						? "Error while deleting file from ZALVATRO Drive."
						: "Error while duplicating file on ZALVATRO Drive.";
					Logging.Logger.Warn(logMessage, e);
				}
			}

			return allSucceeded;
		}

		/// <summary>
		/// The token source is never canceled, so this call cannot be aborted. Any exception from
		/// the client propagates to the caller.
		/// </summary>
		public async Task<QuotaReport> FetchQuotaReportAsync()
		{
			QuotaReport quotaReport = null;

			using (CancellationTokenSource cancelTokenSource = new CancellationTokenSource())
			{
				quotaReport = await _driveClient.FetchQuotaReportAsync(_instanceType, cancelTokenSource.Token);
			}

			return quotaReport;
		}

		/// <summary>
		/// Collects, for each item, every location that IsZalvatroDriveUrl accepts. The list keeps
		/// the order found and does no de-duplication.
		/// </summary>
		public IEnumerable<string> ZalvatroDriveFilePathsForItems(IEnumerable<ILevel> items, IDataLookupHelper dataHelper)
		{
			var filePaths = new List<string>();


			foreach (var item in items)
			{
				IPlayerContext playerContext = PlayerContext.FromEntity(item, dataHelper);

				// Use the least restrictive PathIterator, since we want all the file paths on the item.
				var pathIt = new PathIteratorNoCacheNoReferences();
				pathIt.IteratePathsLevel(playerContext, item,
					delegate(DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath,
						string actualPath, object container, ILevel level, bool processDirectories)
					{
						if (this.IsZalvatroDriveUrl(location))
						{
							filePaths.Add(location.ToString());
						}
					});
			}

			return filePaths;
		}

		#region Private methods

		private IZalvatroDriveClient CreateZalvatroDriveClientInstance(SftpConnectionProperties connectionProperties)
		{
			return new ZalvatroDriveClient(connectionProperties.Hostname, connectionProperties.Username, connectionProperties.Password);
		}

		/// <summary>
		/// Accepts a URL only when it is non-empty, its path begins with the connection host name,
		/// and its query contains the "drive" key.
		/// </summary>
		private bool IsZalvatroDriveUrl(DynamicUrl dynamicUrl)
		{
			return !DynamicUrl.IsNullOrEmpty(dynamicUrl)
				&& dynamicUrl.Path.StartsWith(_zalvatroDriveServerUrl)
				&& dynamicUrl.Query.ContainsKey(driveKey);
		}

		#endregion
	}
}
