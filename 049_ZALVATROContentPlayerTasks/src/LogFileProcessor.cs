/*
 * Moves player and monitor logs into per-profile and service upload folders and clears those
 * folders afterwards. Rolling first asks every IPC listener to roll its own logs; for each profile
 * whose player service did not reply with success, and for the monitor likewise, the files are
 * moved by hand instead. Which files move depends on the LogFileType passed in: All, Reporting or
 * Application. ClearLogFiles rolls everything and then deletes whatever sits in the upload
 * folders, logging each failure rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Logging;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.IPC;
using ZalvaTro.PlayerManagerLink;
using ContentPaths = ContentManager.Util.Paths;

namespace ZALVATRO.ContentPlayerTasks
{
    public class LogFileProcessor
    {
        public LogFileProcessor(IListenerRequestor listenerRequestor)
        {
            ListenerRequestor = listenerRequestor;
        }
        public void RollMonitorAndPlayerLogFiles(ZalvaTro.Base.LogFileType logsToUpload)
        {
            // Keyed by the listener that answered; the value tells whether it replied with
            // success.
            var responses = SendRollLogRequest(logsToUpload);
            // One profile per folder under the local profile root.
            foreach (var profileName in AllProfileNames)
            {
                var playerPipeName = PipeNames.ContentPlayerServerPipeName(profileName);
                // Pipe names are compared ignoring case; with no matching listener FirstOrDefault
                // yields a default pair whose Key is null, which the check below treats as a
                // failed roll.
                var playerResponse = responses.FirstOrDefault(kv => string.Equals(kv.Key.ClientPipeName, playerPipeName, StringComparison.OrdinalIgnoreCase));

                // If we were not able to tell the player service to roll the log, then roll manually.
                if (!(playerResponse.Key != null && playerResponse.Value))
                {
                    try
                    {
                        var sourceDir = ContentPaths.LocalContentPlayerProfileLogPath(profileName);
                        var destDir = ContentPaths.LocalContentPlayerProfileLogUploadPath(profileName);

                        // Reporting (or All) moves the "Plays" files and copies, rather than
                        // moves, the deployment info log if present; Application moves the
                        // "CloudPlaylog" files.
                        if (logsToUpload == ZalvaTro.Base.LogFileType.All || logsToUpload == ZalvaTro.Base.LogFileType.Reporting)
                        {
                            PlayLogFileUtils.MoveFiles("Plays", ErrorLog.DefaultExtension, sourceDir, destDir);
                            var deployLogPath = Path.Combine(sourceDir, "DeploymentInfoLog.xml");
                            if (File.Exists(deployLogPath))
                                PlayLogFileUtils.CopyFile(deployLogPath, destDir);
                        }
                        else if (logsToUpload == ZalvaTro.Base.LogFileType.Application)
                        {
                            PlayLogFileUtils.MoveFiles("CloudPlaylog", PlayLog.DefaultExtension, sourceDir, destDir);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed move is logged for this profile and does not stop the text log
                        // moves below or the other profiles.
                        Logging.Logger.Error("Error manually moving logs for profile \"" + profileName + "\".", ex);
                    }

                    // Text logs for this profile are moved to its upload folder even when the move
                    // above failed.
                    foreach (var logFileName in DeterminePlayerTextLogFilenamesToUpload(logsToUpload))
                    {
                        var logFilePath = Path.Combine(ContentPaths.LocalContentPlayerProfileLogPath(profileName), logFileName);
                        Logging.MoveLogFiles(logFilePath,
                                             ContentPaths.LocalContentPlayerProfileLogUploadPath(profileName),
                                             true);
                    }
                }
            }

            var monitorResponse = responses.FirstOrDefault(kv => string.Equals(kv.Key.ClientPipeName, PipeNames.ContentPlayerMonitorServerPipeName, StringComparison.OrdinalIgnoreCase));
            // The monitor's log is moved by hand only when it did not roll it itself, and only for
            // All or Application.
            if (!(monitorResponse.Key != null && monitorResponse.Value))
            {
                if (logsToUpload == ZalvaTro.Base.LogFileType.All || logsToUpload == ZalvaTro.Base.LogFileType.Application)
                {
                    var sourcePath = Path.Combine(ContentPaths.LocalContentPlayerServiceLogPath, "MonitorLog.txt");

                    Logging.MoveLogFiles(sourcePath,
                                         ContentPaths.LocalContentPlayerServiceLogUploadPath,
                                         true);
                }
            }
        }

        /// <summary>
        /// All gives the player, interaction and report data logs; Application gives the player log
        /// only; Reporting and any other value give the interaction and report data logs.
        /// </summary>
        private static string[] DeterminePlayerTextLogFilenamesToUpload(ZalvaTro.Base.LogFileType logsToUpload)
        {
            string[] logFileNames;
            if (logsToUpload == ZalvaTro.Base.LogFileType.All)
            {
                logFileNames = new[] {"PlayerLog.txt", "InteractionLog.txt", "ReportDataLog.txt"};
            }
            else if (logsToUpload == ZalvaTro.Base.LogFileType.Application)
            {
                logFileNames = new[] {"PlayerLog.txt"};
            }
            else
            {
                logFileNames = new[] {"InteractionLog.txt", "ReportDataLog.txt"};
            }
            return logFileNames;
        }

        public void RollLogFiles(ZalvaTro.Base.LogFileType logsToUpload)
        {
            RollMonitorAndPlayerLogFiles(logsToUpload);

            // After the player and monitor logs, this service's own log is rolled into the service
            // upload folder.
            Logging.RollLog(ContentPaths.LocalContentPlayerServiceLogUploadPath, logsToUpload);
        }

        public void ClearLogFiles()
        {
            try
            {
                // A failed roll is logged and the upload folders are still emptied below.
                RollLogFiles(ZalvaTro.Base.LogFileType.All);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error rolling logs.", ex);
            }

            foreach (var fileName in AllLogUploadFiles)
            {
                try
                {
                    // Each file is deleted on its own, so one locked file does not keep the rest.
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Failed to delete uploaded log.", ex);
                }
            }
        }

        public IEnumerable<string> AllLogUploadFiles
        {
            get
            {
                // Every profile's upload folder plus the service upload folder; Union drops a path
                // that appears twice.
                var allProfileNames = from path in AllProfileNames select ContentPaths.LocalContentPlayerProfileLogUploadPath(path);

                // Evaluated lazily, so each enumeration reads the folders again; missing folders
                // are skipped and only files directly in each folder are listed.
                return from path in Enumerable.Union(allProfileNames, new[] {ContentPaths.LocalContentPlayerServiceLogUploadPath}.AsEnumerable())
                       where Directory.Exists(path)
                       from file in Directory.GetFiles(path)
                       select file;
            }
        }


        private static IEnumerable<string> AllProfileNames
        {
            get
            {
                // Directory.GetDirectories throws if the profile root does not exist, so callers
                // fail before any log is moved.
                var profilePaths = Directory.GetDirectories(ContentPaths.LocalProfileRoot);
                return from path in profilePaths select Path.GetFileName(path);
            }
        }

        private Dictionary<ContentPlayerMessageSender, bool> SendRollLogRequest(ZalvaTro.Base.LogFileType logsToUpload)
        {
            // Sends one roll request carrying the log type to every listener and collects who
            // reported success.
            return ListenerRequestor.SendRequestToListeners<PlayerResponseSuccess>(new PlayerRequestRollLog(logsToUpload));
        }

        private IListenerRequestor ListenerRequestor
        {
            get;
        }
    }
}
