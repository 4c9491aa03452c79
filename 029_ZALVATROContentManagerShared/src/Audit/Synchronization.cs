/*
 * Copies play logs for the selected machines into playLogDir, in a subfolder named after each
 * machine's UniqueId, then raises AllPlayLogsSynchronized with the machines that failed. Local and
 * Custom machines are copied on the caller's thread. Every other machine is grouped by its SFTP
 * connection properties, and one RemotePlayLogFetcher per group downloads and unzips archives
 * asynchronously. _activeFetchersCount counts the running fetchers under _lock; each Completed or
 * FatalError counts it down, and the event fires when it reaches zero, or straight away when there
 * are no remote machines. Each Synchronize call replaces _failedMachines, so one call must finish
 * before the next starts.
 */
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZALVATRO.ContentManagerShared.Audit
{
	public class Synchronization
	{
		private readonly object _lock = new object();
		private HashSet<Machine> _failedMachines;
		private int _activeFetchersCount;

		/// <summary>
		/// Raised once per Synchronize call. When remote fetchers run, it is raised on the thread
		/// that finishes the last one.
		/// </summary>
		public event EventHandler<SynchronizationEventArgs> AllPlayLogsSynchronized;

		public void Synchronize(string playLogDir, ICollection<Machine> selectedMachines, DateTime startDate, DateTime endDate)
		{
			// A new set for each call; the event arguments are built from this set.
			_failedMachines = new HashSet<Machine>();

			IDictionary<SftpConnectionProperties, ICollection<Machine>> remoteMachinesByConnectionProperties = new Dictionary<SftpConnectionProperties, ICollection<Machine>>();

			foreach (var machine in selectedMachines)
			{
				// These machines have a log path on the file system, which is copied directly
				// instead of being downloaded.
				if (machine.DeploymentType == MachineDeploymentType.Local || machine.DeploymentType == MachineDeploymentType.Custom)
				{
					string contentPlayerPath = Deployment.ContentPlayerProfileLogPath(machine);

					try
					{
						// Matches file names beginning with "Plays" in any letter case. The query
						// is lazy, so both Any and the foreach list the directory.
						IEnumerable<string> sourcePlayLogFiles = Directory.EnumerateFiles(contentPlayerPath).Where(x => Path.GetFileName(x).StartsWith("Plays", StringComparison.OrdinalIgnoreCase));
						string machinePlayLogDir = Path.Combine(playLogDir, machine.UniqueId.ToString());

						// Creates the machine folder only when there is something to copy, so a
						// machine with no logs leaves no empty folder.
						if (sourcePlayLogFiles.Any())
						{
							IO.EnsureDirectoryExists(machinePlayLogDir);
						}

						foreach (string sourcePlayLogFileName in sourcePlayLogFiles)
						{
							string destFile = Path.Combine(machinePlayLogDir, Path.GetFileName(sourcePlayLogFileName));

							// One failed file marks the machine as failed, but the loop still
							// copies the rest; adding the same machine again to the HashSet has no
							// effect.
							if (!SynchronizeLogFile(sourcePlayLogFileName, destFile))
							{
								_failedMachines.Add(machine);
							}
						}
					}
					catch (Exception ex)
					{
						Logging.Logger.Error("Advertising report generator was unable to connect to the machine: " + machine, ex);
						_failedMachines.Add(machine);
					}
				}
				else
				{
					// Machines with no connection properties fail at once; the rest are grouped by
					// their connection properties.
					var connProp = SftpConnectionProperties.FindRemoteConnectionProperties(machine);

					if (connProp is null)
					{
						Logging.Logger.Error("Advertising report generator was unable to connect to the machine: " + machine + ". It has no valid connection properties.");
						_failedMachines.Add(machine);
					}
					else
					{
						ICollection<Machine> list = null;
						// Dictionary keys compare with the type's Equals and GetHashCode, so
						// machines whose connection properties are equal by those share one list
						// and one fetcher.
						if (!remoteMachinesByConnectionProperties.TryGetValue(connProp, out list))
						{
							list = new List<Machine>();
							remoteMachinesByConnectionProperties[connProp] = list;
						}

						list.Add(machine);
					}
				}
			}

			if (remoteMachinesByConnectionProperties.Count > 0)
			{
				// Every fetcher is counted and started while _lock is held, so a fetcher finishing
				// on another thread waits in RemoveFetcher until this loop ends.
				lock (_lock)
				{
					foreach (var kvp in remoteMachinesByConnectionProperties)
					{
						SftpConnectionProperties connProps = kvp.Key;
						ICollection<Machine> machineCollection = kvp.Value;
						var playlogFetcher = new RemotePlayLogFetcher(connProps, machineCollection, startDate, endDate);
						playlogFetcher.Completed += playlogFetcher_Completed;
						playlogFetcher.FatalError += playlogFetcher_FatalError;
						// The count goes up before Start, so it already includes this fetcher by
						// the time the fetcher raises an event.
						_activeFetchersCount++;					
						playlogFetcher.Start();
					}
				}
			}
			else
			{
				// With no remote groups, all copying has already happened, so the event fires
				// before Synchronize returns.
				OnAllPlayLogsSynchronized();
			}
		}

		private void OnAllPlayLogsSynchronized()
		{
			AllPlayLogsSynchronized?.Invoke(this, new SynchronizationEventArgs(_failedMachines));
		}

		/// <summary>
		/// Returns true when the source is missing or the copy is skipped; it returns false only
		/// when an exception is thrown.
		/// </summary>
		private bool SynchronizeLogFile(string sourceFile, string targetFile)
		{
			FileInfo sourceFileInfo = new FileInfo(sourceFile);
			FileInfo targetFileInfo = new FileInfo(targetFile);

			try
			{
				// Only copy files if source file exists
				if (sourceFileInfo.Exists)
				{
					bool sourceFileIsNewer = true; // Default is to go ahead and copy source file to target dir

					// See if destination file exists and is not newer than source file
					if (targetFileInfo.Exists)
					{
						// Equal UTC write time and equal length count as the same file. A
						// 2048-byte target with the source's timestamp is skipped; if the source
						// has grown to 4096 bytes, it is copied again.
						if (targetFileInfo.LastWriteTimeUtc == sourceFileInfo.LastWriteTimeUtc && targetFileInfo.Length == sourceFileInfo.Length)
						{
							sourceFileIsNewer = false;	// Don't copy source file to target directory
						}
					}

					if (sourceFileIsNewer)
					{
						// Copy the file
						sourceFileInfo.CopyTo(targetFileInfo.FullName, true);
						// Matching the target's time to the source's makes the check above pass on
						// the next run, so an unchanged file is not copied twice.
						targetFileInfo.LastWriteTimeUtc = sourceFileInfo.LastWriteTimeUtc;	// make the destination file get copied the same time we got it to avoid duplicated plays
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error while synchronizing playlog files. Source: \"" + sourceFile + "\". Target: \"" + targetFile + "\".", ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Wraps one RemoteDeployServer connection for a group of machines that share connection
		/// properties, and turns its download or error events into Completed or FatalError.
		/// </summary>
		private class RemotePlayLogFetcher
		{
			private readonly ICollection<Machine> _machines;
			private readonly RemoteDeployServer _server;

			public event EventHandler Completed;

			public event EventHandler FatalError;

			public RemotePlayLogFetcher(SftpConnectionProperties connProps, ICollection<Machine> machines, DateTime fromDate, DateTime toDate)
			{
				// Widens the requested range by one day at each end. A request from day 5 to day
				// 10 asks the server for day 4 to day 11.
				_server = new RemoteDeployServer(machines, fromDate.AddDays(-1), toDate.AddDays(1), new LayerFactory())
				{
					ConnectionProperties = connProps
				};
				_server.PlayLogsDownloaded += _server_PlayLogsDownloaded;
				_server.FatalError += _server_FatalError;
				_machines = machines;
			}

			public ICollection<Machine> Machines
			{
				get
				{
					// Returns a new list, so callers such as the log line and UnionWith do not
					// hold the fetcher's own collection.
					return new List<Machine>(_machines);
				}
			}

			public virtual void Start()
			{
				_server.Connect();
			}

			private void _server_FatalError(object sender, FatalErrorEventArgs e)
			{
				OnFatalError(e);
			}

			private void OnFatalError(EventArgs e)
			{
				FatalError?.Invoke(this, e);
			}

			private void _server_PlayLogsDownloaded(object sender, RemoteDeployServer.PlayLogEventArgs e)
			{
				var files = e.PlayLogArchives;
				// Sorts the archives in place by NewestTime, then OldestTime, then FileName, so
				// older archives are extracted first and a later archive overwrites a same-named
				// file from an earlier one.
				files.Sort((file1, file2) =>
				{
					int compareResult;

					compareResult = file1.NewestTime.CompareTo(file2.NewestTime);
					if (compareResult != 0)
					{
						return compareResult;
					}

					compareResult = file1.OldestTime.CompareTo(file2.OldestTime);
					if (compareResult != 0)
					{
						return compareResult;
					}

					return file1.FileName.CompareTo(file2.FileName);
				});

				// A failing archive raises FatalError inside ExtractPlayLogArchive, and the loop
				// still goes on to the remaining archives.
				foreach (var playLogInfo in files)
				{
					ExtractPlayLogArchive(playLogInfo.FileName);
				}

				// If FatalError has already been handled, RemoveFetcher has detached the Completed
				// handler, so this raises nothing and the fetcher is counted down only once.
				Completed?.Invoke(this, EventArgs.Empty);
			}

			private void ExtractPlayLogArchive(string filePath)
			{
				try
				{
					using (ZipArchive archive = ZipFile.OpenRead(filePath))
					{
						foreach (var entry in archive.Entries)
						{
							// Each entry is written flat into the archive's own folder under its
							// file name alone, and FileMode.Create overwrites any existing file of
							// that name.
							using (var srcStream = entry.Open())
							using (var desStream = new FileStream(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(entry.FullName)), FileMode.Create, FileAccess.Write, FileShare.None))
							{
								srcStream.CopyTo(desStream);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("Unexpected error while extracting play log archive \"" + filePath + "\".", ex);
					OnFatalError(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// A fatal error marks every machine in the fetcher's group as failed, whichever machine
		/// caused it.
		/// </summary>
		private void playlogFetcher_FatalError(object sender, EventArgs e)
		{
			var playLogFetcher = (RemotePlayLogFetcher)sender;

			lock (_lock)
			{
				Logging.Logger.Error("Advertising report generator was unable to connect to the remote server for the machines: " + String.Join(",", playLogFetcher.Machines));
				_failedMachines.UnionWith(playLogFetcher.Machines);
			}

			RemoveFetcher(playLogFetcher);
		}

		private void playlogFetcher_Completed(object sender, EventArgs e)
		{
			RemoveFetcher((RemotePlayLogFetcher)sender);
		}

		private void RemoveFetcher(RemotePlayLogFetcher playLogFetcher)
		{
			// Detaching the handlers under _lock stops any later event from this fetcher from
			// reaching the handlers. The completion event is raised outside the lock by the call
			// whose decrement brings the count to zero.
			int activeFetchersRemainingCount = -1;
			lock (_lock)
			{
				playLogFetcher.Completed -= playlogFetcher_Completed;
				playLogFetcher.FatalError -= playlogFetcher_FatalError;
				activeFetchersRemainingCount = --_activeFetchersCount;
			}

			if (activeFetchersRemainingCount == 0)
			{
				OnAllPlayLogsSynchronized();
			}
		}
	}
}
