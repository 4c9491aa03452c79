/*
 * Uploads the service's local screenshot file to the web service. ExecuteAsync starts a task that
 * begins the upload loop. Each pass of the loop opens the file with retries and hands the result
 * to HandleOpenerCompleted, which ensures the player is registered and posts the stream with its
 * public id. A second pass happens only after a 404 clears the stored registration, or after an
 * exception.
 */
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.WebServicesClient;
using System;
using System.IO;
using System.Threading.Tasks;
using ContentManager.Util;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace ContentPlayerService
{
	internal class ScreenshotUploader : ZalvatroServicesUploaderBase
	{
		public ScreenshotUploader(ZalvatroServicesUploadManager zalvatroSvcsManager)
			: base(zalvatroSvcsManager)
		{
		}

		public Task ExecuteAsync()
		{
			// Starts ExecuteAsyncTask as a separate task and returns that task to the caller.
			return Task.Factory.StartNew(ExecuteAsyncTask);
		}

		private void ExecuteAsyncTask()
		{
			try
			{
				ConnectToZalvaTroServicesAndUploadFileAsync();
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error uploading screenshot.", ex);
			}
		}

		/// <summary>
		/// A fixed file name in the service log folder. It is public so other code can locate the
		/// same file.
		/// </summary>
		public static string ScreenshotPath => Path.Combine(Paths.LocalContentPlayerServiceLogPath, "screenshot.png");

		public static FileOpener CreateFileOpenerForLocalScreenshot()
		{
			// The file is opened read-only while still letting others read it, and must be
			// non-empty. Opening is retried every second for up to five seconds.
			return new FileOpener(ScreenshotPath)
			{
				Access = FileAccess.Read,
				RequireNonZeroFileSize = true,
				RetryInterval = TimeSpan.FromSeconds(1),
				Share = FileShare.Read,
				Timeout = TimeSpan.FromSeconds(5),
			};
		}

		private async void ConnectToZalvaTroServicesAndUploadFileAsync()
		{
			// At most two passes. For example, if the first post gets a 404, the registration is
			// cleared and the second pass reopens the file and registers again. An exception also
			// uses up a pass.
			for (int attempts = 0; attempts < 2; attempts++)
			{
				FileOpener fileOpener = CreateFileOpenerForLocalScreenshot();
				try
				{
					FileOpenerResult result = await fileOpener.ExecuteAsync();

					HandleOpenerCompleted(result, out bool clearRegistrationAndTryAgain);

					if (clearRegistrationAndTryAgain)
					{
						ZalvatroServicesManager.ClearPlayerRegistrationInfo();
						continue;
					}
					else
					{
						// Any other outcome ends the loop, including errors that
						// HandleOpenerCompleted logged itself.
						break;
					}
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Error uploading screenshot.", ex);
					continue;
				}
			}
		}

		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
		private void HandleOpenerCompleted(FileOpenerResult result, out bool clearRegistrationAndTryAgain)
		{
			clearRegistrationAndTryAgain = false;

			if (result.Stream != null)
			{
				try
				{
					PlayerWebApiClient client = CreateZalvaTroServicesPlayerClient(ConnectionProperties);
					ZalvaTro.WebServicesShared.PlayerProfile registration = EnsurePlayerRegistered(client, ConnectionProperties);
					if (registration == null)
					{
						throw new InvalidOperationException("ScreenshotUploader: EnsurePlayerRegistered returned a null player profile.");
					}
					Guid playerPublicId = registration.PublicId;

					try
					{
						client.PostScreenshot(result.Stream, result.Path, playerPublicId);
					}
					catch (BasicHttpResponseException ex)
					{
						// Only NotFound asks for a retry. Other HTTP error statuses are caught
						// here and the attempt ends.
						if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
						{
							Logging.Logger.Info("Screenshot upload: Player not registered on server. Attempting to re-register.");
							clearRegistrationAndTryAgain = true;
						}
					}
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Error uploading screenshot.", ex);
				}
				finally
				{
					try
					{
						// The stream is closed whether or not the post succeeded, since each pass
						// opens a new one. Errors while closing are ignored.
						result.Stream.Dispose();
					}
					catch
					{
					}
				}
			}
			else
			{
				Logging.Logger.Error("Error uploading screenshot: Couldn't open file for streaming.");
			}
		}
	}
}
