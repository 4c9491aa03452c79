using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.PlayerManagerLink;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContentPlayerService
{
	/// <summary>
	/// Service class to manage roll, copy, move
	/// and delete operations for all appropriate log files. 
	/// </summary>
	public class LogFileProcessor
	{
		public LogFileProcessor(IListenerRequestor listenerRequestor)
		{
			ListenerRequestor = listenerRequestor;
		}

		/// <summary>
		/// Rolls the Monitor and each Player's logs.
		/// </summary>
		/// <param name="logsToUpload">The kind of logs to upload: player, monitor, or both.</param>
		public void RollMonitorAndPlayerLogFiles(LogFileType logsToUpload)
		{
			// Each listener is first asked to roll its own logs. The service moves files itself
			// only for a player or the monitor that did not report success.
			var responses = SendRollLogRequest(logsToUpload);

			foreach (string profileName in AllProfileNames)
			{
				string playerPipeName = PipeNames.ContentPlayerServerPipeName(profileName);
				var response = responses.FirstOrDefault(kv => string.Equals(kv.Key.ClientPipeName, playerPipeName, StringComparison.OrdinalIgnoreCase));
				// A listener with no entry returns a default pair whose Key is null. That case and
				// a false reply both fall through to the service-side move.
				if (response.Key != null && response.Value)
				{
					// Player successfully rolled log, so nothing to do.
					continue;
				}
				// Try to roll the logs from the service.
				try
				{
					// This try covers only the Plays and deployment-info files. A failure is
					// logged, and the profile's remaining log files below are still moved.
					if (logsToUpload == LogFileType.Both || logsToUpload == LogFileType.Player)
					{
						string playerLogDirectory = Paths.LocalContentPlayerProfileLogPath(profileName);
						string playerLogUploadsDirectory = Paths.LocalContentPlayerProfileLogUploadPath(profileName);

						ErrorLog.MoveFiles("Plays", ErrorLog.DefaultExtension, playerLogDirectory, playerLogUploadsDirectory);

						string deploymentInfoLogPath = Path.Combine(playerLogDirectory, "DeploymentInfoLog.xml");
						if (File.Exists(deploymentInfoLogPath))
						{
							ErrorLog.CopyFile(deploymentInfoLogPath, playerLogUploadsDirectory);
						}
					}
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Error manually moving logs for profile \"" + profileName + "\".", ex);
				}

				// Roll and move the profile specific logs and move.
				foreach (var filename in DetermineLogFilenamesToUpload(logsToUpload))
				{
					Logging.MoveLogFiles(
							Path.Combine(Paths.LocalContentPlayerProfileLogPath(profileName), filename),
							Paths.LocalContentPlayerProfileLogUploadPath(profileName),
							true);
				}
			}

			// Roll and move the common log
			var monitorResponse = responses.FirstOrDefault(kv => string.Equals(kv.Key.ClientPipeName, PipeNames.ContentPlayerMonitorServerPipeName, StringComparison.OrdinalIgnoreCase));
			// The monitor log is handled last, so this early return skips only its service-side
			// move.
			if (monitorResponse.Key != null && monitorResponse.Value)
			{
				// Monitor successfully rolled log, so nothing to do.
				return;
			}
			if (logsToUpload == LogFileType.Both || logsToUpload == LogFileType.Monitor)
			{
				Logging.MoveLogFiles(
						Path.Combine(Paths.LocalContentPlayerServiceLogPath, "MonitorLog.txt"),
						Paths.LocalContentPlayerServiceLogUploadPath,
						true);
			}
		}

		/// <summary>
		/// Determines log the filenames to upload based on the type of logs selected.
		/// </summary>
		/// <param name="logsToUpload">The log type to upload.</param>
		/// <returns>A list of file names to potentially upload.</returns>
		private static string[] DetermineLogFilenamesToUpload(LogFileType logsToUpload)
		{
			string[] result;
			if (logsToUpload == LogFileType.Both)
			{
				result = new[] { "PlayerLog.txt", "InteractionLog.txt", "ReportDataLog.txt" };
			}
			else if (logsToUpload == LogFileType.Monitor)
			{
				result = new[] { "PlayerLog.txt" };
			}
			else
			{
				result = new[] { "InteractionLog.txt", "ReportDataLog.txt" };
			}
			return result;
		}

		/// <summary>
		/// Rolls the player, monitor and service logs for upload.
		/// </summary>
		public void RollLogFiles(LogFileType logsToUpload)
		{
			RollMonitorAndPlayerLogFiles(logsToUpload);

			// Move the service logs.
			Logging.RollLog(Paths.LocalContentPlayerServiceLogUploadPath, logsToUpload);
		}

		/// <summary>
		/// Deletes all the log files.
		/// </summary>
		public void ClearLogFiles()
		{
			try
			{
				// Rolling first brings the current logs into the upload folders so they get
				// deleted too. A roll failure is logged and deletion still proceeds.
				RollLogFiles(LogFileType.Both);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error rolling logs.", ex);
			}

			foreach (string filePath in AllLogUploadFiles)
			{
				// Each delete is tried on its own, so one file that cannot be deleted does not
				// stop the rest.
				try
				{
					File.Delete(filePath);
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Failed to delete uploaded log.", ex);
				}
			}
		}

		/// <summary>
		/// Gets the file paths to all the logs to be uploaded.
		/// </summary>
		public IEnumerable<string> AllLogUploadFiles
		{
			get
			{
				// The service upload folder is added to the profile folders. Union drops duplicate
				// paths, and folders that do not exist are filtered out before GetFiles.
				var logUploadDirectories = AllProfileNames.Select(p => Paths.LocalContentPlayerProfileLogUploadPath(p))
					.Union(Enumerable.Repeat(Paths.LocalContentPlayerServiceLogUploadPath, 1))
					.Where(d => Directory.Exists(d));
				// Evaluated lazily: profiles and files are read when the result is enumerated, not
				// when the property is read.
				return logUploadDirectories.SelectMany(d => Directory.GetFiles(d));
			}
		}

		private IEnumerable<string> AllProfileNames
		{
			// Every subdirectory of the profile root counts as a profile. GetDirectories throws if
			// the root itself does not exist.
			get { return Directory.GetDirectories(Paths.LocalProfileRoot).Select(d => Path.GetFileName(d)); }
		}

		private Dictionary<ContentPlayerMessageSender, bool> SendRollLogRequest(LogFileType logsToUpload)
		{
			return ListenerRequestor.SendRequestToListeners<PlayerResponseSuccess>(new PlayerRequestRollLog(logsToUpload));
		}

		private IListenerRequestor ListenerRequestor { get; }
	}
}
