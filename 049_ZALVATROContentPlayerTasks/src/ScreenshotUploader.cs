/*
 * Uploads a screenshot PNG stored in the service log folder to the player web API. ExecuteAsync
 * makes at most two attempts. Each attempt opens the file with FileOpener, ensures the player is
 * registered and posts the stream. A 404 from the upload clears the stored registration info and
 * leads to the second attempt. Errors are logged rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;

namespace ZALVATRO.ContentPlayerTasks;

internal class ScreenshotUploader : ZalvatroServicesUploaderBase
{
	public static string ScreenshotPath => Path.Combine(Paths.LocalContentPlayerServiceLogPath, "screenshot.png");

	public ScreenshotUploader(ZalvatroServicesUploadManager zalvatroSvcsManager)
		: base(zalvatroSvcsManager)
	{
	}

	public async Task ExecuteAsync()
	{
		try
		{
			await ConnectToZalvaTroServicesAndUploadFileAsync();
		}
		catch (Exception ex)
		{
			Logging.Logger.Error("Error uploading screenshot.", ex);
		}
	}

	/// <summary>
	/// Opens the file read-only while sharing read. It retries every second for up to five seconds
	/// and treats a zero-length file as a failure.
	/// </summary>
	public static FileOpener CreateFileOpenerForLocalScreenshot()
	{
		return new FileOpener(ScreenshotPath)
		{
			Access = FileAccess.Read,
			RequireNonZeroFileSize = true,
			RetryInterval = TimeSpan.FromSeconds(1.0),
			Share = FileShare.Read,
			Timeout = TimeSpan.FromSeconds(5.0)
		};
	}

	private async Task ConnectToZalvaTroServicesAndUploadFileAsync()
	{
		// An attempt continues to the next only after a 404 or an exception; any other outcome
		// breaks out. With two iterations, a second 404 clears the registration again and then the
		// loop ends.
		for (int i = 0; i < 2; i++)
		{
			FileOpener opener = CreateFileOpenerForLocalScreenshot();
			try
			{
				if (await HandleOpenerCompletedAsync(await opener.ExecuteAsync()))
				{
					ZalvatroServicesManager.ClearPlayerRegistrationInfo();
					continue;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error uploading screenshot.", ex);
				continue;
			}
			break;
		}
	}

	private async Task<bool> HandleOpenerCompletedAsync(FileOpenerResult result)
	{
		bool clearRegistrationAndTryAgain = false;
		// A null stream means FileOpener could not open the file within its timeout.
		if (result.Stream != null)
		{
			try
			{
				PlayerWebApiClient playerClient = CreateZalvaTroServicesPlayerClient(ConnectionProperties);
				PlayerProfile player = await EnsurePlayerRegisteredAsync(playerClient, ConnectionProperties);
				if (player == null)
				{
					throw new InvalidOperationException("ScreenshotUploader: EnsurePlayerRegistered returned a null player profile.");
				}
				Guid playerPublicId = player.PublicId;
				try
				{
					await playerClient.PostScreenshotAsync(result.Stream, result.Path, playerPublicId);
				}
				catch (BasicHttpResponseException ex)
				{
					// HTTP errors other than 404 are swallowed here without logging and lead to a
					// false result.
					if (ex.StatusCode == HttpStatusCode.NotFound)
					{
						Logging.Logger.Info("Screenshot upload: Player not registered on server. Attempting to re-register.");
						clearRegistrationAndTryAgain = true;
					}
				}
			}
			catch (Exception ex2)
			{
				Logging.Logger.Error("Error uploading screenshot.", ex2);
			}
			finally
			{
				// Once the file is open, the stream is disposed on every path, and errors from
				// Dispose are ignored.
				try
				{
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
		return clearRegistrationAndTryAgain;
	}
}
