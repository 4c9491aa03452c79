/*
 * Reads an app package held as a zip archive through the base import class, lazily parsing its
 * Manifest.xml and extracting the entries into a directory named after the manifest's name and
 * version. ArchiveEntryForFilename finds the manifest and, as a side effect, records the package
 * root in _parentDir. The content, documentation, icon and additional-file lookups all build their
 * paths on _parentDir. Extraction may rename files to valid names; when it does, the app's
 * Deployment.xml is rewritten so its paths point at the new names. The manifest and the content
 * entry set are cached under the shared lock.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using static Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Path = System.IO.Path;

namespace ZALVATRO.Import.Apps
{
	/// <summary>
	/// Extracts a "GWi" app content file to the target directory.
	/// </summary>
	public class AppImport : BaseImport
	{
		#region Fields

		/// <summary>
		/// Set before the manifest is parsed, so a missing or unparseable manifest is not looked
		/// for again and _appManifest stays null.
		/// </summary>
		private bool _didComputeAppManifest;
		private SignAppManifest _appManifest;

		/// <summary>
		/// Path to the directory containing the manifest file, and the Content and (optionally) the
		/// "Additional Files" directories.
		/// </summary>
		private ResourcePath _parentDir;

		/// <summary>
		/// File and directory (relative to the above) entries for any file contained in the sub-directory "Content".
		/// </summary>
		private HashSet<ResourcePath> _contentEntries;
		#endregion


		#region "static methods"

		/// <summary>
		/// Fetches the app's document synchronously through the download cache, reads the manifest
		/// from the local copy and assigns it to app.Manifest. Any failure is logged with the app's
		/// name, id and URL and then swallowed, so app.Manifest is left unchanged.
		/// </summary>
		public static void ResolveAppManifest(SignApp app, IPlayerContext playerContext, IDownloadService downloadService)
		{
			try
			{
				CachedDocument cachedDoc = downloadService.RequestCachedDocument(app.DynamicUrl, playerContext, StrategyInfo.App, app.UpdateInterval)
						  .RetrieveOnceSync();
				if(cachedDoc.HasContent && !string.IsNullOrEmpty(cachedDoc.LocalPath))
				{
					using(AppImport import = new AppImport(cachedDoc.LocalPath))
					{
						app.Manifest = import.AppManifest;
					}
				}
			}
			catch(Exception ex)
			{
				Logger.Error("Error assigning manifest to app item \"" + app.Name + "\" (" + app.UniqueId +
				             ") at \"" + app.DynamicUrl + "\". ", ex);
			}
		}

		#endregion


		#region ctor

		public AppImport(string filePath) : base(filePath) { }

		public AppImport(Stream stream) : base(stream) { }

		#endregion


		#region properties

		/// <summary>
		/// ComputeAppManifest takes the same lock again, which does not block because C# locks are
		/// reentrant on the same thread.
		/// </summary>
		public SignAppManifest AppManifest
		{
			get
			{
				lock(_lock)
				{
					ComputeAppManifest();
					return _appManifest;
				}
			}
		}

		#endregion


		#region private methods

		private void ComputeAppManifest()
		{
			lock(_lock)
			{
				if(_didComputeAppManifest)
				{
					return;
				}
				_didComputeAppManifest = true;

				// This lookup also sets _parentDir, and later path combinations depend on it.
				ZipArchiveEntry entry = ArchiveEntryForFilename("Manifest.xml");

				if(entry != null)
				{
					using(Stream manifestStream = entry.Open())
					{
						_appManifest = new XmlSerializer<SignAppManifest>().FromStream(manifestStream);
					}
				}
			}
		}

		/// <summary>
		/// Returns only the first line of the archive's HashValue.txt, or null when the archive has
		/// no such entry.
		/// </summary>
		private string GetAppHashValue()
		{
			string appHashValue = null;
			ZipArchiveEntry entry = ArchiveEntryForFilename("HashValue.txt");

			if(entry != null)
			{
				using(StreamReader reader = new StreamReader(entry.Open()))
				{
					appHashValue = reader.ReadLine();
				}
			}
			return appHashValue;
		}


		/// <summary>
		/// Returns the first entry that the file matcher accepts and stores the matched path in
		/// _parentDir. Returns null if no entry matches or if cancellation is requested before a
		/// match.
		/// </summary>
		private ZipArchiveEntry ArchiveEntryForFilename(string filename)
		{
			ZipArchiveEntry result = null;
			Regex fileMatcher = ResourcePath.FileMatcher(filename);

			foreach(ZipArchiveEntry entry in SourceZipFile.Entries)
			{
				if(IsCancellationPending())
				{
					break;
				}

				string match;
				if(ResourcePath.TryMatchFile(entry.Name, fileMatcher, out match))
				{
					result = entry;
					_parentDir = new ResourcePath(match);
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Compares the first line of HashValue.txt in the archive with the first line of the copy
		/// already extracted. A missing file on either side reads as null, so two missing files
		/// count as a match and one missing file counts as a mismatch.
		/// </summary>
		private bool AppHashCodeMatches(string outputDirectory)
		{
			string appHashValue = GetAppHashValue();
			string outputPathHashValue = null;
			string outputPathHashFile = Path.Combine(outputDirectory, "HashValue.txt");
			if(File.Exists(outputPathHashFile))
			{
				using(StreamReader reader = new StreamReader(outputPathHashFile))
				{
					outputPathHashValue = reader.ReadLine();
				}
			}

			return outputPathHashValue == appHashValue;
		}

		#endregion


		#region public methods

		/// <summary>
		/// Reports progress as 0 at the start, 10 once the manifest is read, and 100 at the end.
		/// Returns null when cancelled between steps and throws when the archive has no manifest.
		/// </summary>
		public SignAppManifest Import(string outputParentDirectory)
		{
			Progress = 0;
			CanCancel = true;
			SignAppManifest manifest = AppManifest;
			if(manifest == null)
			{
				Logger.Warn("Attempted to import an app file \"" + _filePath + "\" without a manifest.");
				throw new Exception("Invalid app file.");
			}
			if(IsCancellationPending())
			{
				return null;
			}

			Progress = 10;
			ExpandApp(outputParentDirectory, 90);
			if(IsCancellationPending())
			{
				return null;
			}

			Progress = 100;
			CanCancel = false;
			Logger.InfoFormat("Completed app import from path \"{0}\" to \"{1}\".", _filePath, outputParentDirectory);

			return manifest;
		}


		/// <summary>
		/// Spreads taskProgressSize over the archive entries through the per-entry callback. With
		/// Progress at 10, a size of 90 and 3 entries, the callback raises progress to 40, then 70,
		/// then 100. An empty archive never calls back, so the division never runs with a zero
		/// count.
		/// </summary>
		private void ExpandApp(string parentDirectory, int taskProgressSize)
		{
			int initialProgress = Progress;
			double currentProgress = initialProgress;

			ExpandApp(parentDirectory, (originalEntryName, newFilename, index, count) =>
			{
				currentProgress += (double) taskProgressSize / count;
				Progress = (int) Math.Round(currentProgress);
			});

			// Sets the exact end value so that rounding, or an early return inside the loop,
			// cannot leave progress short.
			Progress = initialProgress + taskProgressSize;
		}


		/// <summary>
		/// Extracts only when the app's version directory is missing or empty, or when its stored
		/// hash differs from the archive's. In the hash case the whole directory is deleted first.
		/// An existing directory with a matching hash is left as it is, and the output directory is
		/// returned in every case.
		/// </summary>
		public string CheckOutputDirectoryAndExpandApp(string parentDirectory)
		{
			string outputDirectory = OutputDirectory(parentDirectory);
			bool shouldExtract = !Directory.Exists(outputDirectory) || IO.IsDirectoryEmpty(outputDirectory);
			if(!shouldExtract && !AppHashCodeMatches(outputDirectory))
			{
				//Replace existing app with same name and version when app different
				Logger.InfoFormat(
					"Replacing existing app in directory '{0}' with matching name and version with imported app with a different hash code.",
					outputDirectory);
				Directory.Delete(outputDirectory, true);
				shouldExtract = true;
			}

			if(shouldExtract)
			{
				ExpandApp(parentDirectory, null);
			}

			return outputDirectory;
		}


		/// <summary>
		/// Writes every archive entry under the name/version output directory and passes each
		/// entry's original and new names, its index and the total count to the optional callback.
		/// It also refills _contentEntries, so a later GetContentEntries returns this set without
		/// rescanning.
		/// </summary>
		public void ExpandApp(string parentDirectory, Action<string, string, int, int> callback)
		{
			IDictionary<string, string> filenameChanges = new Dictionary<string, string>();
			string outputDirectory = OutputDirectory(parentDirectory);
			// The trailing separator makes the containment check below compare whole directory
			// names, so a sibling such as "1.20" does not pass as inside "1.2".
			string fullOutputDirectory = Path.GetFullPath(outputDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			int entryIndex = 0;

			_contentEntries = new HashSet<ResourcePath>();
			foreach(ZipArchiveEntry entry in SourceZipFile.Entries)
			{
				if(IsCancellationPending())
				{
					return;
				}

				string entryParentDirectory = Path.GetDirectoryName(entry.FullName);
				string filename = Path.GetFileName(entry.FullName);
				try
				{
					using(Stream entryStream = entry.Open())
					{
						string entryOutputDirectory = Path.Combine(outputDirectory, entryParentDirectory);
						// May return a name different from the entry's own; such changes are
						// collected below for the deployment file.
						filename = IO.DetermineValidFileName(entryOutputDirectory, filename);
						string outputFile = Path.Combine(entryOutputDirectory, filename);
						// An entry whose resolved path lies outside the output directory stops the
						// whole extraction with an IOException.
						if(!(Path.GetFullPath(outputFile) + Path.DirectorySeparatorChar).StartsWith(fullOutputDirectory, StringComparison.OrdinalIgnoreCase))
						{
							throw new IOException("Entry \"" + entry.FullName + "\" resolves outside the app output directory.");
						}
						string outputFileDirectory = Path.GetDirectoryName(outputFile);
						if(!string.IsNullOrEmpty(outputFileDirectory) && !Directory.Exists(outputFileDirectory))
						{
							Directory.CreateDirectory(outputFileDirectory);
						}
						// Directory entries have an empty file name, so for them only the
						// directory is created.
						if(!string.IsNullOrEmpty(filename))
						{
							using(FileStream fileStream = File.Create(outputFile))
							{
								entryStream.CopyTo(fileStream);
							}
						}
					}

					string originalEntryName = entry.FullName;
					string entryDirectory = string.IsNullOrEmpty(entryParentDirectory) ? filename : entryParentDirectory + "/" + filename;
					string newEntryName = entryDirectory;

					// Renamed entries are stored relative to the "Content" folder and with
					// platform separators, because these keys are later matched against resource
					// paths in the deployment file.
					if(originalEntryName != newEntryName)
					{
						if(originalEntryName.StartsWith("Content/"))
						{
							originalEntryName = originalEntryName.Substring("Content".Length + 1);
						}
						if(newEntryName.StartsWith("Content/"))
						{
							newEntryName = newEntryName.Substring("Content".Length + 1);
						}

						//Change directory separator characters from '/' to platform-specific char.
						originalEntryName = originalEntryName.Replace('/', Path.DirectorySeparatorChar);
						newEntryName = newEntryName.Replace('/', Path.DirectorySeparatorChar);

						filenameChanges[originalEntryName] = newEntryName;
					}

					ResourcePath parentContentDirectory = ResourcePath.Combine(_parentDir, new ResourcePath("Content"));
					ResourcePath contentEntry = new ResourcePath(entryDirectory);
					if(contentEntry.IsSubdirectoryOf(parentContentDirectory))
					{
						_contentEntries.Add(contentEntry.CreateRelativeTo(parentContentDirectory));
					}

					if(callback != null)
					{
						// The count is the full number of archive entries, so callers can turn the
						// index into a fraction.
						callback(originalEntryName, newEntryName, entryIndex, SourceZipFile.Entries.Count);
					}
					entryIndex++;
				}
				catch(Exception ex)
				{
					// An error on any entry is logged and rethrown, which abandons the remaining
					// entries and leaves files already written on disk.
					Logger.Error(string.Format("Unexpected error processing entry \"{0}\" in app file. App is possibly corrupted.", filename), ex);
					throw;
				}
			}

			// Deployment.xml is required only when some name changed, and its absence then raises
			// ArgumentException. The file is loaded, its references and serialization flags are
			// set, every resource path matching an original name is replaced by the new name, and
			// the file is written back in place.
			if(filenameChanges.Any())
			{
				string confFile = Path.Combine(outputDirectory, "Deployment.xml");
				if(!File.Exists(confFile))
				{
					throw new ArgumentException("App " + AppManifest + " does not have a deployment file in the working directory.");
				}
				DeploymentData deploymentData = new XmlSerializer<DeploymentData>().FromFile(confFile, null);
				deploymentData.UpdateReferences();
				Machine machine = deploymentData.FindMachine();
				// The flags depend on whether the machine found in the deployment data is
				// app-aware, and they decide how the file is serialized when it is saved.
				deploymentData.Company.SerializationFlags = machine.IsAppAware(deploymentData) ? SerializationFlags.Html5 : SerializationFlags.Flash;

				PathIterator pathIterator = new PathIterator();
				pathIterator.IteratePathsDeploymentData(deploymentData, delegate(DynamicUrl resourceLocation,
						IPlayerContext context,
						ref string specifiedPath,
						string actualPath,
						object container,
						ILevel source,
						bool processDirectories)
						{
							string newFilename;
							if(filenameChanges.TryGetValue(resourceLocation.Path, out newFilename))
							{
								specifiedPath = newFilename;
							}
						});

				new XmlSerializer<DeploymentData>().ToFile(deploymentData, confFile, null);
			}

		}


		/// <summary>
		/// Rewrites each file resource path in the given deployment data so it points into the
		/// extracted Content folder, but only when some content entry IsSubdirectoryOf that path.
		/// The content entry set is computed once, with contentDirectory used for name validation,
		/// and then reused.
		/// </summary>
		public void AdjustPaths(DeploymentData deploymentData, string parentDirectory)
		{
			string outputDirectory = OutputDirectory(parentDirectory);
			string contentDirectory = Path.Combine(outputDirectory, "Content");
			PathIterator pathIterator = new PathIterator();
			pathIterator.IteratePathsDeploymentData(deploymentData, delegate(DynamicUrl resourceLocation,
					                                                                 IPlayerContext context,
					                                                                 ref string specifiedPath,
					                                                                 string actualPath,
					                                                                 object container,
					                                                                 ILevel source,
					                                                                 bool processDirectories)
			{
				DynamicUrl resolved = resourceLocation.GetResolved(context);
				if(resolved.IsFile(context))
				{

					ResourcePath sourcePath = new ResourcePath(resolved.GetResolved(context).Path);
					if(
						GetContentEntries(contentDirectory).Any(entryPath => entryPath.IsSubdirectoryOf(sourcePath)))
					{
						specifiedPath = Path.Combine(contentDirectory, sourcePath.NormalizedPath);
					}
				}
			});
		}


		public string OutputDirectory(string parentDirectory)
		{
			return OutputDirectory(AppManifest, parentDirectory);
		}

		/// <summary>
		/// Builds parent/name/version after cleaning both parts for use as file names; for example
		/// parent "Apps", name "Clock" and version "2.1" give "Apps/Clock/2.1". Throws when either
		/// part is blank after cleaning.
		/// </summary>
		public static string OutputDirectory(SignAppManifest appManifest, string parentDirectory)
		{
			string appName = IO.CleanFileName(appManifest.Name).Trim();
			if(string.IsNullOrWhiteSpace(appName))
			{
				Logger.Warn("AppImport: Invalid application name: \"" + appManifest.Name + "\".");
				throw new Exception("Invalid application name.");
			}

			string appVersion = IO.CleanFileName(appManifest.Version).Trim();
			if(string.IsNullOrWhiteSpace(appVersion))
			{
				Logger.Warn("AppImport: Invalid application version: \"" + appManifest.Version + "\".");
				throw new Exception("Invalid application version.");
			}
			return Path.Combine(parentDirectory, appName, appVersion);
		}

		/// <summary>
		/// Removes the version directory, then removes the name directory only if it is now empty,
		/// so other versions of the same app stay.
		/// </summary>
		public static void DeleteOutputDirectory(SignAppManifest appManifest, string parentDirectory)
		{
			string outputDirectory = OutputDirectory(appManifest, parentDirectory);
			if(Directory.Exists(outputDirectory))
			{
				Directory.Delete(outputDirectory, true);
			}
			DirectoryInfo parent = Directory.GetParent(outputDirectory);
			if(parent.Exists && IO.IsDirectoryEmpty(parent))
			{
				parent.Delete();
			}
		}

		/// <summary>
		/// Returns the cached set, computing it on the first call; parentFolder matters only for
		/// that first computation.
		/// </summary>
		public HashSet<ResourcePath> GetContentEntries(string parentFolder)
		{
			lock(_lock)
			{
				ComputeContentEntries(parentFolder);
				return _contentEntries;
			}
		}


		/// <summary>
		/// Lists each archive entry under the package's Content folder, relative to that folder.
		/// File names go through the same validation ExpandApp uses, checked against parentFolder,
		/// so they match the names written to disk. Returns early if the set already exists or when
		/// cancellation is requested.
		/// </summary>
		private void ComputeContentEntries(string parentFolder)
		{
			lock(_lock)
			{
				if(_contentEntries != null)
				{
					return;
				}

				_contentEntries = new HashSet<ResourcePath>();
				ResourcePath parentContentDirectory = ResourcePath.Combine(_parentDir, new ResourcePath("Content"));
				foreach(ZipArchiveEntry entry in SourceZipFile.Entries)
				{
					if(IsCancellationPending())
					{
						return;
					}

					ResourcePath contentEntry = new ResourcePath(entry.FullName);
					if(contentEntry.IsSubdirectoryOf(parentContentDirectory))
					{
						ResourcePath relativeContentPath = contentEntry.CreateRelativeTo(parentContentDirectory);

						string relativeContentPathString = relativeContentPath.NormalizedPath;
						string entryParentDirectory =
						string.IsNullOrWhiteSpace(relativeContentPathString) ? string.Empty : Path.GetDirectoryName(relativeContentPathString);

						string entryFilename = Path.GetFileName(relativeContentPathString);
						string cleanFilename = IO.DetermineValidFileName(Path.Combine(parentFolder, entryParentDirectory), entryFilename);
						if(cleanFilename != entryFilename)
						{
							relativeContentPath = new ResourcePath(Path.Combine(entryParentDirectory, cleanFilename));
						}
						_contentEntries.Add(relativeContentPath);
					}
				}
			}
		}


		/// <summary>
		/// Opens the manifest's documentation file under the package root, matched
		/// case-insensitively. Returns null when there is no manifest, no documentation file or no
		/// matching entry.
		/// </summary>
		public Stream OpenDocumentation()
		{
			ComputeAppManifest();
			if(_appManifest == null || string.IsNullOrEmpty(_appManifest.DocumentationFile))
			{
				return null;
			}

			ResourcePath docPath = ResourcePath.Combine(_parentDir, new ResourcePath(_appManifest.DocumentationFile));
			return
			SourceZipFile.Entries.FirstOrDefault(
				e => e.FullName.Equals(docPath.ZipEntryPath, StringComparison.InvariantCultureIgnoreCase))?.Open();
		}

		/// <summary>
		/// Opens the icon entry under the package root, matched case-insensitively, or returns
		/// null. It uses _parentDir, which an earlier manifest lookup sets.
		/// </summary>
		public Stream OpenIconFile(IconFile iconFile)
		{
			ResourcePath iconPath = ResourcePath.Combine(_parentDir, new ResourcePath(iconFile.FileName));
			return
			SourceZipFile.Entries.FirstOrDefault(
				e => e.FullName.Equals(iconPath.ZipEntryPath, StringComparison.InvariantCultureIgnoreCase))?.Open();
		}

		/// <summary>
		/// Opens a file under the package's "Additional Files" folder, matched case-insensitively,
		/// or returns null.
		/// </summary>
		public Stream OpenAdditionalFile(string fileName)
		{
			ResourcePath parentAdditionalFilesDirectory = ResourcePath.Combine(_parentDir, new ResourcePath("Additional Files"));
			ResourcePath additionalFilePath = ResourcePath.Combine(parentAdditionalFilesDirectory, new ResourcePath(fileName));
			return
				SourceZipFile.Entries.FirstOrDefault(
					e => e.FullName.Equals(additionalFilePath.ZipEntryPath, StringComparison.InvariantCultureIgnoreCase))?.Open();
		}
		#endregion
	}
}
