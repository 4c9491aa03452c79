using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZALVATRO.ContentManagerShared.Export
{
	/// <summary>
	/// Provides a class that will dump/restore a content object (with all supporting files) to/from zip archive.
	/// </summary>
	public class ContentLibrary : IDisposable
	{
		private readonly string _path;
		private ZipArchive _zipFile;
		private List<Content> _contents;
		private const string ManifestName = "Manifest.xml";
		public const string DefaultExtension = ".cl";
		private readonly Stream _stream;

		private bool _isDisposed;
		private readonly object _lock = new object();
		private readonly HashSet<Guid> _extracting = new HashSet<Guid>();

		/// <summary>
		/// Create a content library from a zip stream
		/// </summary>
		/// <param name="stream"></param>
		public ContentLibrary(Stream stream)
		{
			// ZipArchive in read mode needs a seekable stream, so a non-seekable stream is
			// buffered fully into memory. The MemoryStream is left at its end position and is
			// never rewound here.
			if (stream.CanSeek)
			{
				_stream = stream;
			}
			else
			{
				var stream2 = new MemoryStream();
				stream.CopyTo(stream2);
				_stream = stream2;
			}
		}

		/// <summary>
		/// Open a content library (zip file) with a path
		/// </summary>
		/// <param name="path"></param>
		public ContentLibrary(string path) => _path = path;

		/// <summary>
		/// The finalizer calls Dispose, which also disposes the managed ZipArchive, even when run
		/// on the finalizer thread.
		/// </summary>
		~ContentLibrary()
		{
			Dispose();
		}

		/// <summary>
		/// The path of the content library if it is from a file.
		/// </summary>
		public virtual string Path => _path;

		/// <summary>
		/// Containers the contents of the library.
		/// </summary>
		private ZipArchive Zip
		{
			get
			{
				if (_zipFile == null)
				{
					// The archive opens lazily on first access and is checked before being cached,
					// so a rejected archive is never stored and each access retries the check. A
					// Path, when set, takes precedence over the stream.
					var zip = string.IsNullOrEmpty(Path) ? new ZipArchive(_stream) : ZipFile.OpenRead(Path);
					if (!ZipUtil.IsZipArchiveValid(zip))
						throw new SecurityException("Zip archive for content library is determined to pose a security threat.");
					_zipFile = zip;
				}

				return _zipFile;
			}
		}

		private ZipArchiveEntry ManifestEntry
		{
			get
			{
				var manifestEntry = Zip.GetEntry(ManifestName);
				if (manifestEntry == null)
					throw new ApplicationException("Invalid content library: " + Path);
				return manifestEntry;
			}
		}

		/// <summary>
		/// Contains the contents of the library.
		/// </summary>
		public virtual ICollection<Content> Contents
		{
			get
			{
				if (_contents == null)
				{
					_contents = new List<Content>();
					// Zip either returns an archive or throws, so this check is always true.
					if (Zip != null)
					{
						using (var stream = ManifestEntry.Open())
						{
							var serializer = new XmlSerializer<List<Content>>();
							_contents = serializer.FromStream(stream);
						}
					}
				}
				// The returned list is read-only, but the Content objects in it are live;
				// ExtractContent changes their paths and Contents.
				return _contents.AsReadOnly();
			}
		}

		/// <summary>
		/// Unzips a supporting file and writes it to path specified.
		/// </summary>
		/// <param name="entry">The ZipArchiveEntry describing the supporting file.</param>
		/// <param name="path">The full path to unzip the supporting file to.</param>
		private static void ExtractSupportingFile(ZipArchiveEntry entry, string path)
		{
			using (var inStream = entry.Open())
			{
				// Creates any missing parent folders. FileMode.Create overwrites an existing file
				// of the same name.
				Directory.CreateDirectory(Directory.GetParent(path).FullName);
				using (var outStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					inStream.CopyTo(outStream);
				}
			}
		}

		/// <summary>
		/// Determines whether a path resolves to a location below the given directory.
		/// </summary>
		private static bool IsWithinDirectory(string path, string directory)
		{
			var basePath = System.IO.Path.GetFullPath(directory);
			// The trailing separator stops a sibling such as "out2" from passing as within "out".
			// The ordinal comparison means case differences count as outside.
			if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				basePath += System.IO.Path.DirectorySeparatorChar;
			return System.IO.Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
		}

		/// <summary>
		/// Extracts all supporting files of the given content and writes them to a given
		/// path. Returns a list of all extracted files.
		/// </summary>
		/// <param name="zip">The zip file containing the supporting files.</param>
		/// <param name="c">The context describing where the supporting files can be found.</param>
		/// <param name="outputDirectory">The directory to extract the supporting files to.</param>
		/// <param name="dataHelper">Provides look-up for related data.</param>
		/// <returns>A list of filenames of extracted supporting files.</returns>
		public static List<string> ExtractSupportingFiles(ZipArchive zip, Content c, string outputDirectory, IDataLookupHelper dataHelper)
		{
			if (!ZipUtil.IsZipArchiveValid(zip))
				throw new SecurityException("Zip archive is determined to pose a security threat.");
			var result = new List<string>();
			var playerContext = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);
			// Entries are looked up by bare file name because Save stores every file at the
			// archive root under its own name, so two supporting files with the same name in
			// different folders collapse into one entry on export.
			new PathIterator().IteratePathsContent(playerContext, c, (DynamicUrl pu, IPlayerContext pc, ref string specifiedPath,
			                                                          string relativeFromThisPath, object singleObject, ILevel parentLevel, bool isSingleObject) => {

				if (string.IsNullOrEmpty(specifiedPath)) return;

				string fileName = System.IO.Path.GetFileName(specifiedPath);
				if (string.IsNullOrEmpty(fileName)) return;

				// Check to see if the supporting file is a folder
				var zipEntry = zip.GetEntry(fileName);
				if (zipEntry == null)
				{
					// A directory written by WriteSubDirectories has no entry of its own; only its
					// files exist, named with this prefix. The backslash matches Path.Combine on
					// Windows, so on other platforms the prefix never matches.
					var folder = fileName + "\\";
					foreach (var entry in zip.Entries)
					{
						// if we find it's a directory, create it.
						if (entry.FullName.StartsWith(folder))
						{
							string path = System.IO.Path.Combine(outputDirectory, entry.FullName); 
							// Entries whose combined path would land outside the output directory
							// are skipped rather than written.
							if (!IsWithinDirectory(path, outputDirectory))
								continue;
							ExtractSupportingFile(entry, path);
							result.Add(path);
						}
					}
					return;
				}
				// not a folder, it's a regular file
				{
					// The regular-file branch has no containment check; it relies on fileName
					// being a bare name from Path.GetFileName.
					string path = System.IO.Path.Combine(outputDirectory, fileName);
					ExtractSupportingFile(zipEntry, path);
					result.Add(path);
				}
			});
			return result;
		}

		/// <summary>
		/// Extracts the content and supporting files from the library to the directory specified.
		/// </summary>
		/// <param name="content">Content to extract.</param>
		/// <param name="outputDirectory">Optional path to extract supporting files to.</param>
		/// <param name="dataHelper"></param>
		/// <returns>A content object dependent only on the library.</returns>
		public virtual Tuple<Content, IList<string>> ExtractContent(Content content, string outputDirectory, IDataProviderHelper dataHelper)
		{
			// List.Contains compares with Content equality; content passed in must come from this
			// library's Contents.
			if (!Contents.Contains(content))
				throw new ArgumentException("Content '" + content + "' is not in library.");
			// A null outputDirectory skips extraction and path repointing; only content
			// registration happens, and the returned file list is null.
			if (outputDirectory != null && !Directory.Exists(outputDirectory))
				throw new ArgumentException("Invalid output directory: " + outputDirectory);

			IList<string> outputFiles = null;

			if (outputDirectory != null)
			{
				// extract supporting files
				outputFiles = ExtractSupportingFiles(Zip, content, outputDirectory, dataHelper);

				var playerContext = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);

				// Repoint urls
				new PathIterator().IteratePathsContent(playerContext, content, (DynamicUrl pu, IPlayerContext pc, ref string specifiedPath,
				                                                                string relativeFromThisPath, object singleObject, ILevel parentLevel, bool isSingleObject) =>
				{
					// Runs after extraction and must stay after it, because ExtractSupportingFiles
					// reads the original names from these same paths. Each path becomes
					// outputDirectory plus its file name, matching where the file was written.
					specifiedPath = string.IsNullOrEmpty(specifiedPath)
						                ? string.Empty
						                : System.IO.Path.Combine(outputDirectory, System.IO.Path.GetFileName(specifiedPath));
				});
			}

			// extract sub content
			var subContent = new Dictionary<string, Content>(content.Contents.Count);
			foreach (var c in content.Contents)
			{
				foreach (var content2 in Contents)
				{
					if (content2.UniqueId != c.Value)
						continue;

					subContent[c.Key] = content2;
					break;
				}
			}
			if (subContent.Count > 0)
			{
				var added = _extracting.Add(content.UniqueId);
				try
				{
					foreach (var c in subContent)
					{
						// Content already being extracted further up the chain is skipped, so
						// self references and cycles terminate. The key is set to the id of the
						// copy actually added.
						if (_extracting.Contains(c.Value.UniqueId))
							continue;
						var extracted = ExtractContent(c.Value, outputDirectory, dataHelper);
						content.Contents[c.Key] = extracted.Item1.UniqueId;
					}
				}
				finally
				{
					if (added)
						_extracting.Remove(content.UniqueId);
				}
			}

			// Copy the content if it already exists so the existing object is not replaced
			if (dataHelper.FindContent(content.UniqueId) != null)
			{
				content = BaseLevel.CopyLevel(content);
			}
			dataHelper.AddContent(content);

			return new Tuple<Content, IList<string>>(content, outputFiles);
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the <see cref="ContentLibrary"/> is reclaimed by garbage collection.
		/// </summary>
		public void Dispose()
		{
			ZipArchive zip;
			// The flag and field are swapped under the lock so concurrent callers cannot dispose
			// the archive twice; the dispose itself runs outside the lock.
			lock (_lock)
			{
				if (_isDisposed)
					return;
				_isDisposed = true;
				zip = _zipFile;
				_zipFile = null;
			}

			zip?.Dispose();
			GC.SuppressFinalize(this);
		}

		private static void WriteFile(ZipArchive archive, string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return;

			// Resolves the path to an existing file or directory; if nothing resolves, nothing is
			// written.
			fileName = DynamicUrlUtil.FindFileOrDirectory(fileName, null, true, true);
			if (string.IsNullOrEmpty(fileName))
				return;

			if (File.Exists(fileName)) 	// Check if the supporting file is a file
			{
				// The entry is stored at the archive root by file name only, which is the layout
				// ExtractSupportingFiles expects.
				archive.CreateEntryFromFile(fileName, System.IO.Path.GetFileName(fileName));
				return;
			}

			if (Directory.Exists(fileName))
			{
				string directoryName = System.IO.Path.GetFileName(fileName);
				// Folder contents are stored under the folder's own name, e.g. a folder "Media"
				// holding "a.png" gives the entry "Media\a.png" on Windows.
				WriteSubDirectories(archive, fileName, directoryName);
			}
		}

		/// <summary>
		/// Writes out directories and files to a zip archive. Called recursively.
		/// </summary>
		/// <param name="archive">The archive to write to.</param>
		/// <param name="directoryPath">The directory to write files and folders from.</param>
		/// <param name="pathPrefix">The name to associate with this directory.</param>
		private static void WriteSubDirectories(ZipArchive archive, string directoryPath, string pathPrefix)
		{
			// create a file entry for each file in the base directory
			foreach (var file in Directory.EnumerateFiles(directoryPath))
			{
				var filename = System.IO.Path.GetFileName(file);
				var entryName = System.IO.Path.Combine(pathPrefix, filename);
				archive.CreateEntryFromFile(file, entryName);
			}
			// Then for each subdirectory found:  call the function recursively with the next
			// directory path and build the entry name to correspond. 
			// EX: MyDirectory, Part1: Tables, Part2: Red -> 
			//			When scanning across the files in part 2 we'll do MyDirectory/Tables/Red/file.exe
			foreach (var directory in Directory.EnumerateDirectories(directoryPath))
			{
				var directoryName = System.IO.Path.GetFileName(directory);
				var subPrefix = System.IO.Path.Combine(pathPrefix, directoryName);
				WriteSubDirectories(archive, directory, subPrefix);
			}
		}

		/// <summary>
		/// Determines which supporting files cannot be found that a collection of content
		/// depends on.
		/// </summary>
		/// <param name="contents">The collection of content to check for supporting files.</param>
		/// <param name="dataHelper">Provides look-up for related data.</param>
		/// <returns>A dictionary of content and its list of supporting files, that don't physically exist</returns>
		public static IDictionary<Content, IEnumerable<string>> CheckSupportingFiles(ICollection<Content> contents, IDataLookupHelper dataHelper)
		{
			var result = new Dictionary<Content, IEnumerable<string>>();
			var context = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);
			var pathIterator = new PathIterator();
			// Shared across all contents, so a resolved path already checked for one content is
			// not reported again for a later one. Unresolved paths are always reported.
			var checkedFiles = new List<string>();
			foreach (var content in contents)
			{
				var missingFiles = new List<string>();
				pathIterator.IteratePathsContent(context, content, (PathIteratorCallback)((DynamicUrl pu, IPlayerContext pc, ref string specifiedPath, string actualPath, object singleObject, ILevel parentLevel, bool isSingleObject) =>
				{
					if(string.IsNullOrEmpty(specifiedPath))
						return;
					var filename = actualPath;
					if (string.IsNullOrEmpty(filename))
					{
						// Missing file not resolved yet. Record as missing
						filename = specifiedPath;
						missingFiles.Add(filename);
					}
					else if(!checkedFiles.Contains(filename) && IO.IsPathValid(filename) && !File.Exists(filename) && !Directory.Exists(filename))
					{
						// Resolved path that does not exist. Record as missing.
						missingFiles.Add(filename);
					}
					checkedFiles.Add(filename);
				}));
				if(missingFiles.Any())
					result[content] = missingFiles;
			}
			return result;
		}

		/// <summary>
		/// Writes all supporting files for a content object to a zip archive.
		/// </summary>
		/// <param name="archive">The archive to write supporting files to.</param>
		/// <param name="contents"></param>
		/// <param name="dataHelper">Provides look-up for related data.</param>
		private static void WriteSupportingFiles(ZipArchive archive, IEnumerable<Content> contents, IDataLookupHelper dataHelper)
		{
			// Dedupes by resolved path, so a file used by many contents is written once. Two
			// different paths sharing one file name would still produce duplicate entries.
			var filesWritten = new HashSet<string>();
			var playerContext = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);
			var pathIterator = new PathIterator();
			foreach (var content in contents)
			{
				pathIterator.IteratePathsContent(playerContext, content, (PathIteratorCallback) ((DynamicUrl pu, IPlayerContext pc, ref string specifiedPath, string actualPath, object singleObject, ILevel parentLevel, bool isSingleObject) =>
				{
					if (string.IsNullOrEmpty(specifiedPath))
						return;
					var filename = actualPath;
					if (string.IsNullOrEmpty(filename))
						return;
					if(!filesWritten.Contains(filename))
					{
						WriteFile(archive, filename);
						filesWritten.Add(filename);
					}
					// Rewrites the live content's path to a bare file name so the manifest written
					// next refers to archive entries. This changes the caller's objects.
					specifiedPath = System.IO.Path.GetFileName(specifiedPath);
				}));
			}
		}

		/// <summary>
		/// Writes a manifest describing all content files to a zip archive.
		/// </summary>
		/// <param name="archive">The archive to write the manifest to.</param>
		/// <param name="contents">The collection of content to describe in the manifest.</param>
		private static void WriteManifest(ZipArchive archive, IEnumerable<Content> contents)
		{
			var list = new List<Content>(contents);
			var manifestEntry = archive.CreateEntry(ManifestName);
			var serializer = new XmlSerializer<List<Content>>();
			using (var stream = manifestEntry.Open())
				serializer.ToStream(list, stream);
		}

		/// <summary>
		/// Generates a content library of with a collection of content and all supporting files.
		/// </summary>
		/// <param name="fileName">The name of the output library.</param>
		/// <param name="contents">The content to write to the library.</param>
		/// <param name="dataHelper">Provides look-up for related data.</param>
		public static void Save(string fileName, ICollection<Content> contents, IDataLookupHelper dataHelper)
		{
			using (var zip = new ZipArchive(File.Create(fileName), ZipArchiveMode.Create))
			{
				// Must come before WriteManifest, because writing supporting files rewrites the
				// paths that the manifest then serializes.
				WriteSupportingFiles(zip, contents, dataHelper);
				WriteManifest(zip, contents);
			}
		}
		
		/// <summary>
		/// Adds sub content. For example: Event Lists and Details. Event Lists
		/// contain a link to a shared details app or separate details app. Both
		/// should be downloaded for a Library of Event Lists
		/// </summary>
		public static void AddSubContent(IDataLookupHelper dataHelper, IList<Content> contents, Content content)
		{
			var eventListApp = content as EventListContent;
			// Follows detail links recursively with no cycle check; a detail that links back loops
			// forever. Duplicates are not filtered.
			if (eventListApp != null && Guid.Empty != eventListApp.DetailContentUniqueId)
			{
				var detailContent = dataHelper.FindContent(eventListApp.DetailContentUniqueId);
				if (detailContent != null)
				{
					contents.Add(detailContent);
					AddSubContent(dataHelper, contents, detailContent);
				}
			}
		}

		/// <summary>
		/// Clears sub content contained by the given content; used by the CL importer for sub contents
		/// </summary>
		/// <param name="content"></param>
		public static void ClearContentReferences(Content content)
		{
			// Get the list of contents to curtail future exceptions, since future
			// playlists and eventlists might have more that one contents
			var contentList = new List<KeyValuePair<string, Guid>>();
			var eventListApp = content as EventListContent;
			if (eventListApp != null && Guid.Empty != eventListApp.DetailContentUniqueId)
            {					
					contentList.Add(new KeyValuePair<string, Guid>("Detail", eventListApp.DetailContentUniqueId));
			}
			// Every key other than "Detail" is dropped; the event list's detail id is the only
			// reference kept.
			content.Contents.Clear();
			foreach (var c in contentList)
				content.Contents.Add(c);
		}

		/// <summary>
		/// Resolves the URL and resources given the context
		/// <param name="content">The loaded content.</param>
		/// <param name="dataHelper">The data lookup helper.</param>
		/// </summary>
		public static void ResolveContentUrls(Content content, IDataLookupHelper dataHelper) 
		{
			// need a fake no-context no-cache context to read the DB path universally in
			// and consult the DB information

			var newContext = new BasicContext(new Machine(), dataHelper);
			var pathIterator = new PathIteratorNoCache();

			pathIterator.IteratePathsContent(newContext, content, (DynamicUrl location, IPlayerContext ctx, ref string specifiedPath,
			                                                               string actualPath, object singleObject, ILevel parentLevel, bool isSingleObject) =>
				DynamicUrlUtil.ReplaceContentUrlWithResolvedUrl(location, newContext));
		}

		/// <summary>
		/// Determines whether the provided content or its subcontents are FILE ("real world location") based
		/// </summary>
		/// <param name="items">Any and all dynamic urls and the associated resources will be checked</param>
		/// <param name="dataHelper">The data lookup helper.</param>
		/// <returns>True if content should be located into a file</returns>
		public static bool NeedFileStorage(IEnumerable<Content> items, IDataLookupHelper dataHelper)
		{
			var needFileStorage = false;
			var context = new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);

			foreach (var content in items)
			{
				// For a SignApp, the flag is overwritten by that single URL check before the
				// iterator runs, so an earlier content's true result can be reset to false here.
				if (content is SignApp)
				{
					needFileStorage = DynamicUrlUtil.IsFile(content.DynamicUrl, context);
				}

				var pathIterator = new PathIterator();

				pathIterator.IteratePathsContent(context, content, (DynamicUrl location, IPlayerContext iterContext, ref string c,
				                                                            string specifiedPath, object p, ILevel s, bool t) => {
					if (DynamicUrlUtil.IsFile(location, iterContext)) 
						needFileStorage = true;
				});

				if (needFileStorage)
					break;
			}

			return needFileStorage;
		}

		public static ICollection<T> DetermineItemsToExtract<T>(IEnumerable<T> selectedItems,
		                                                        Func<string, T> findItemByNameFunction,
		                                                        Func<ICollection<Conflict>, bool> onConflictsDetected, out bool aborted) where T : Content
		{
			// Name conflicts offer only auto-naming or aborting, with aborting as the default.
			var autonames = new ResolutionType[] { ResolutionType.Copy, ResolutionType.Ignore };

			aborted = false;

			var initialList = new List<T>();
			var conflicts = new List<Conflict>();
			foreach (var item in selectedItems)
			{
				if (findItemByNameFunction(item.Name) != null)
				{
					Conflict conflict = new Conflict(
						item,
						item.Name,
						ConflictType.ItemExists,
						ResolutionType.Ignore,
						autonames);

					conflicts.Add(conflict);
				}
				else
				{
					initialList.Add(item);
				}
			}

			if(conflicts.Count > 0)
			{
				// With no callback, conflicts stay unresolved; each keeps its Abort default, so
				// conflicting items are left out without aborting.
				if(onConflictsDetected != null)
					aborted = onConflictsDetected(conflicts);

				if(!aborted)
				{
					foreach(var conflict in conflicts)
					{
						// Only items resolved to AutoName are added; any other resolution drops
						// the item.
						if(conflict.Resolution == ResolutionType.Copy)
							initialList.Add((T)conflict.AffectedObject);
					}
				}
			}

			return initialList;
		}

		/// <summary>
		/// Returns the media content library file filter.
		/// </summary>
		public static string FileDialogFilter => string.Format("Content Libraries (*{0})|*{0}|All Files (*.*)|*.*", DefaultExtension);
	}
}
