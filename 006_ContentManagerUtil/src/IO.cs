using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using static Logging;
using ZalvaTro.Base;

namespace ContentManager.Util
{
	/// <summary>
	/// Input/Output related helper functions
	/// </summary>
	public static class IO
	{
		public static List<char> InvalidChars;
		public static readonly XmlSerializerNamespaces EmptyNamespace = new XmlSerializerNamespaces();

		static IO()
		{
			InvalidChars = new List<char>(Path.GetInvalidFileNameChars());
			InvalidChars.Add('\n');
			InvalidChars.Add('\r');
			EmptyNamespace.Add(string.Empty, string.Empty); // required to omit the "xmlns:xsd" and "xmlns:xsi" attributes
		}

		public static bool HasDriveLetter(string fileName)
		{
			// Needs at least "X:" plus a separator, so "C:" alone or a relative "C:file" is
			// rejected.
			if (fileName == null || fileName.Length < 3)
				return false;
			char c = char.ToUpper(fileName[0]);
			return ('A' <= c && c <= 'Z' && fileName[1] == Path.VolumeSeparatorChar && fileName[2] == Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Checks whether the root of the given path is on a local drive, as opposed to a CD/DVD or network drive
		/// </summary>
		/// <param name="path">any path, relative or absolute, UNC or network</param>
		/// <returns>True, if the path is on local storage</returns>
		public static bool IsOnLocalDrive(string path)
		{
			var result = false;
			if (HasDriveLetter(path))
			{
				var root = Path.GetPathRoot(path);
				var drives = DriveInfo.GetDrives();
				foreach (var drive in drives)
				{
					// DriveInfo.ToString() yields the root such as "C:\", so a case-insensitive
					// compare against GetPathRoot finds the drive.
					if (string.Compare(drive.ToString(), root, true) == 0)
					{
						// Only fixed disks count as local here; removable, CD and RAM drives all
						// return false, unlike IsOnLocalOrMappedDrive.
						result = drive.DriveType == DriveType.Fixed;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Creates a directory with a random name, under the specified or default temp directory,
		/// if the parentDirPath is null/empty.
		/// </summary>
		/// <param name="parentDirPath"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public static string CreateTempDirectory(string parentDirPath)
		{
			string tempDir;
			bool isCreated;

			var attemptCount = 0;
			// Only null falls back to the temp directory; an empty string is combined as a
			// relative path under the current directory.
			if (parentDirPath == null)
				parentDirPath = Path.GetTempPath();
			do
			{
				attemptCount++;

				tempDir = Path.Combine(parentDirPath, Path.GetRandomFileName());
				isCreated = !Directory.Exists(tempDir);
				if (isCreated)
					try
					{
						Directory.CreateDirectory(tempDir);
					}
					catch (Exception ex)
					{
						isCreated = false;
						Logger.Debug($"Error while creating temporary directory at \"{tempDir}\".", ex);
					}
			} while (!isCreated && attemptCount <= 3); // try at most this many times
			// On failure the last random path is still returned even though it was never created,
			// so callers must check it exists.
			if (!isCreated)
				Logger.Error($"Unable to create temporary directory under \"{parentDirPath}\".");
			return tempDir;
		}

		/// <summary>
		/// Checks whether the root of the given path is on a local drive, as opposed to a CD/DVD or network drive
		/// </summary>
		/// <param name="path">any path, relative or absolute, UNC or network</param>
		/// <returns>True, if the path is on local hardware, false if it's a network drive or UNC path or something else</returns>
		public static bool IsOnLocalHardware(string path)
		{
			return IsOnLocalOrMappedDrive(path, false);
		}

		/// <summary>
		/// Checks whether the root of the given path is on a local drive or a mapped network drive
		/// </summary>
		/// <param name="path">any path, relative or absolute, UNC or network</param>
		/// <returns>True, if the path is on local storage</returns>
		public static bool IsOnLocalHardwareOrMappedDrive(string path)
		{
			return IsOnLocalOrMappedDrive(path, true);
		}

		private static bool IsOnLocalOrMappedDrive(string path, bool checkMappedDrive)
		{
			var result = false;
			if (HasDriveLetter(path))
			{
				var root = Path.GetPathRoot(path);
				var drives = DriveInfo.GetDrives();
				foreach (var drive in drives)
				{
					if (string.Compare(drive.ToString(), root, true) == 0)
					{
						// A CD or removable drive counts as local hardware here, which differs
						// from IsOnLocalDrive.
						result = drive.DriveType == DriveType.Fixed
							|| drive.DriveType == DriveType.CDRom
							|| drive.DriveType == DriveType.Ram
							|| drive.DriveType == DriveType.Removable;
						if (result || !checkMappedDrive)
							break;
						// This line is reached only when checkMappedDrive is true and the drive is
						// not local hardware.
						result = drive.DriveType == DriveType.Network;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Determines if the given URL points to a local path. 
		/// </summary>
		/// <param name="url">URL to test</param>
		/// <returns>True, if URL is a file path. False if it is an HTTP or some other scheme.</returns>
		public static bool IsUrlAFile(string url)
		{
			if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
				return uri.IsFile; // it's an absolute path
			// A string that fails to parse as an absolute URI is treated as a file path, and that
			// includes null and empty input.
			return true; // relative Uri is assumed to be a file
		}

		public static bool IsPathValid(string path)
		{
			if (String.IsNullOrEmpty(path))
				return false;
			// check whether the path can be resolved
			try
			{
				Path.GetFullPath(path);
				return true;
			}
			catch (Exception ex)
			{
				Logger.Info($"Invalid path: \"{path}\".", ex);
				return false;
			}
		}

		public static string ChangeDirectory(string originalPath, string newDirectory)
		{
			if (string.IsNullOrEmpty(originalPath))
				return string.Empty;

			var fileName = Path.GetFileName(originalPath);
			return Path.Combine(newDirectory, fileName);
		}

		public static bool IsValidFileLength(string containingDir, string fileName, string extension)
		{
			var len = (Path.Combine(containingDir ?? "", fileName) + extension).Length;
			// The limit is 259 characters plus a terminator, the classic MAX_PATH of 260.
			return len > 0 && len < 260;
		}

		public static string DetermineValidFileName(string containingDir, string text)
		{
			var allowedFileNameLength = 100;
			if (containingDir != null)
			{
				// 248 is the classic limit for directory paths. For example, a 200-character
				// directory leaves 48 characters for the name.
				allowedFileNameLength = Math.Min(allowedFileNameLength, 248 - containingDir.Length);
				if (allowedFileNameLength < 5)
				{
					throw new ArgumentException($"The fully qualified path length of the containing directory \"{containingDir}\" is too long.");
				}
			}

			var name = ScrubFileName(text);
			var fileName = Path.GetFileNameWithoutExtension(name);
			var extension = Path.GetExtension(name);
			// 22 characters are kept free for "file_" plus hash text. If the extension would eat
			// that room, it is kept as part of the name and not treated as a separate extension.
			if (extension.Length >= allowedFileNameLength - 22)
			{
				extension = string.Empty;
				fileName = name;
			}
			else
			{
				allowedFileNameLength -= extension.Length;
			}

			if (fileName.Length > allowedFileNameLength)
			{
				// Enough is cut from each end to fit the name plus 22 characters of overhead. For
				// example, a 150-character name with 90 allowed gives chunks of ceil(82/2) = 41,
				// leaving a middle of 68.
				var firstChunkLen = (int) Math.Ceiling((fileName.Length + 22 - allowedFileNameLength)/2.0);
				var firstChunk = fileName.Substring(0, firstChunkLen);
				// When the chunks overlap (a negative length), the middle part is dropped.
				var middleChunkLen = fileName.Length - (2*firstChunkLen);
				var middleChunk = middleChunkLen > 0
					? fileName.Substring(firstChunkLen, middleChunkLen)
					: string.Empty;
				var lastChunk = fileName.Substring(fileName.Length - firstChunkLen);
#pragma warning disable SA1118 // ParameterMustNotSpanMultipleLines
				// The two ends are replaced by deterministic hashes, so the same input always
				// gives the same shortened name.
				fileName = $"file_{HashHelper.GetDeterministicHashCode(firstChunk)}{middleChunk}{HashHelper.GetDeterministicHashCode(lastChunk)}";
#pragma warning restore SA1118 // ParameterMustNotSpanMultipleLines
				name = fileName + extension;
			}

			return name;
		}

		public static bool IsValidExtension(string extension)
		{
			return !String.IsNullOrWhiteSpace(extension) && !extension.Equals(".");
		}

		/// <summary>
		/// Ensure that we don't collide with windows reserved names. These are the invalid chars and we map them to an A-Z range to preserve alpha uniqueness
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		/// <seealso cref="Path.GetInvalidFileNameChars"/>
		private static string ScrubFileName(string text)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char ch in text)
			{
				if (InvalidChars.Contains(ch))
				{
					// Invalid characters are mapped to letters, not dropped, so names that differ
					// only in those characters tend to stay distinct. Different characters can
					// still map to the same letter.
					sb.Append((char) (ch%26 + 'A')); // map to upper case alpha
				}
				else
					sb.Append(ch);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Creates the directory that the file is to be placed in if it doesn't already exist.
		/// </summary>
		/// <param name="path">Path in to directory to ensure exists.</param>
		/// <returns><c>True</c> if directory already existed, false if the directory had to be newly created.</returns>
		public static bool EnsureDirectoryExists(string path)
		{
			// Create the directory if it doesn't exist.
			var result = Directory.Exists(path);
			if (!result)
				Directory.CreateDirectory(path);
			return result;
		}

		/// <summary>
		/// Compare the last modified date of two files
		/// </summary>
		/// <param name="fi1"></param>
		/// <param name="fi2"></param>
		/// <returns>
		/// Less than zero if fi1 is older.
		/// Zero if fi1 & fi2 last modifed at the same date and time (allows for a 4-second rounding error between platforms).
		/// Greater than zero if fi1 is newer.
		/// </returns>
		public static int CompareLastWriteTime(FileInfo fi1, FileInfo fi2)
		{
			var fi1d = fi1.LastWriteTimeUtc;
			var fi2d = fi2.LastWriteTimeUtc;
			// do not copy files with last write times within 4 seconds
			// this is a workaround for system differences between Linux/Mac and Windows.
			if ((fi1d - fi2d).Duration() < TimeSpan.FromSeconds(4))
				return 0;
			return DateTime.Compare(fi1d, fi2d);
		}

		public static bool IsFlashFile(string path)
		{
			if (String.IsNullOrEmpty(path))
				return false;
			try
			{
				var extension = Path.GetExtension(path);
				extension = extension.ToLower();
				return extension == ".swf" || extension == ".flv";
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Verify the file exists, otherwise throw FileNotFoundException
		/// </summary>
		/// <param name="path"></param>
		public static void RequireFileExists(string path)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("File not found.", path);
		}

		/// <summary>
		/// Moves the source file to the new file name, optionally overwriting an existing destination file.
		/// Afterwards the destination file inherits its permissions if a permissions handler is given.
		/// </summary>
		/// <param name="srcFileName">File to move, must exist.</param>
		/// <param name="destFileName">New file name.</param>
		/// <param name="clobber">True to overwrite the destination file if it already exists.</param>
		/// <param name="permissionsHandler">Strategy for adjusting permissions on the destination file. May be null if not available.</param>
		/// <param name="maxAttempts">Total number of times to attempt to move the files, with a short pause inbetween each attempt.</param>
		public static void MoveFile(string srcFileName, string destFileName, bool clobber = false, IFilePermissionsHandler permissionsHandler = null, int maxAttempts = 0)
		{
			if (!File.Exists(srcFileName))
				throw new FileNotFoundException("Source file not found.", srcFileName);

			var attempt = 0;
			// maxAttempts of 0 or 1 both mean a single try; any failure at that point is logged
			// and rethrown.
			while (true)
			{
				attempt++;
				try
				{
					// The destination folder is created first, because File.Move fails when the
					// target directory does not exist.
					Directory.CreateDirectory(Path.GetDirectoryName(destFileName)); // in case it's a new dir
					File.Move(srcFileName, destFileName, clobber);
				}
				catch (Exception ex)
				{
					if (attempt >= maxAttempts)
					{
						Logger.Warn($"Attempted to move file {attempt} time(s) from \"{srcFileName}\" to \"{destFileName}\" but was unsuccessful. Giving up.", ex);
						throw;
					}
					Thread.Sleep(1000); // wait a little while before trying again
					continue;
				}
				break;
			}

			// Permissions are adjusted only after a move succeeds; when every attempt fails, the
			// exception is thrown before this point.
			if (permissionsHandler != null)
				permissionsHandler.InheritPermissions(destFileName);
		}

		/// <summary>
		/// Creates a temporary path in the system temp directory that will not collide with any other file name.
		/// </summary>
		/// <returns></returns>
		public static string RandomTempPath()
		{
			return RandomTempPath(null);
		}

		/// <summary>
		/// Creates a temporary path in the system temp directory that will not collide with any other file
		/// name, having the extension given, without or without the leading period.
		/// </summary>
		/// <param name="extension">File name extension (without leading period).</param>
		/// <returns></returns>
		/// <remarks>Example: RandomTempPath("pdf")</remarks>
		public static string RandomTempPath(string extension)
		{
			var filename = Path.GetRandomFileName();
			if (!String.IsNullOrEmpty(extension))
				filename = Path.ChangeExtension(filename, extension);
			return Path.Combine(Path.GetTempPath(), filename);
		}

		/// <summary>
		/// Returns a sequence of all files in the entire directory tree, and returns
		/// the relative path to those files.
		/// </summary>
		/// <param name="dirPath"></param>
		/// <returns></returns>
		public static IEnumerable<Tuple<FileInfo, string>> AllFiles(string dirPath)
		{
			return AllFilesInternal(new DirectoryInfo(dirPath), String.Empty);
		}

		private static IEnumerable<Tuple<FileInfo, string>> AllFilesInternal(DirectoryInfo dir, string relativeDir)
		{
			// Subdirectories are yielded before the files of the current directory, so the order
			// is depth-first with children first.
			foreach (var childDir in dir.GetDirectories())
			{
				var innerRelativeDir = InnerRelativeDir(relativeDir, childDir);
				foreach (var tuple in AllFilesInternal(childDir, innerRelativeDir))
					yield return tuple;
			}

			foreach (var childFile in dir.GetFiles())
				yield return Tuple.Create(childFile, relativeDir);
		}

		public static IEnumerable<Tuple<DirectoryInfo, string>> AllDirectories(string dirPath)
		{
			return AllDirectoriesInternal(new DirectoryInfo(dirPath), String.Empty);
		}

		private static IEnumerable<Tuple<DirectoryInfo, string>> AllDirectoriesInternal(DirectoryInfo dir, string relativeDir)
		{
			foreach (var childDir in dir.GetDirectories())
			{
				var innerRelativeDir = InnerRelativeDir(relativeDir, childDir);
				foreach (var tuple in AllDirectoriesInternal(childDir, innerRelativeDir))
					yield return tuple;
			}

			// The root itself is yielded last, with an empty relative path.
			yield return Tuple.Create(dir, relativeDir);
		}

		private static string InnerRelativeDir(string relativeDir, DirectoryInfo innerDir)
		{
			// strip off top path to produce relative dir
			var innerRelativeDir = innerDir.Name;
			if (!String.IsNullOrEmpty(relativeDir))
				innerRelativeDir = Path.Combine(relativeDir, innerRelativeDir);
			return innerRelativeDir;
		}

		public static bool IsDirectoryEmpty(string path)
		{
			return !Directory.EnumerateFileSystemEntries(path).Any();
		}

		public static bool IsDirectoryEmpty(DirectoryInfo directory)
		{
			return !directory.EnumerateFileSystemInfos().Any();
		}

		/// <summary>
		/// Removes any characters from the given file name that are not allowed in paths.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static string CleanFileName(string fileName)
		{
			if (fileName == null)
				return null;
			return new string(fileName.Where(x => !InvalidChars.Contains(x)).ToArray());
		}

		/// <summary>
		/// Replaces any characters from the given file name that are not allowed in paths.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="replacement"></param>
		/// <returns></returns>
		public static string CleanFileName(string fileName, string replacement)
		{
			if (fileName == null)
				return null;
			var sb = new StringBuilder(fileName.Length);
			foreach (char ch in fileName)
			{
				if (InvalidChars.Contains(ch))
				{
					sb.Append(replacement);
				}
				else
					sb.Append(ch);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Copies all files from the source to the destination directory.
		/// Creates the destination subdirectory if it doesn't exist.
		/// </summary>
		/// <remarks>
		/// Adapted from http://msdn.microsoft.com/en-us/library/bb762914.aspx
		/// </remarks>
		/// <param name="sourcePath">Absolute path to copy contents from.</param>
		/// <param name="destPath">Absolute path to copy to.</param>
		/// <param name="includeSubdirectories"></param>
		/// <returns></returns>
		public static bool CopyDirectoryContents(string sourcePath, string destPath, bool includeSubdirectories, Func<FileInfo, string, bool> callback)
		{
			return CopyOrMoveDirectoryContents(new DirectoryInfo(sourcePath), destPath, true, includeSubdirectories, callback);
		}

		/// <summary>
		/// Move all files from the source to the destination directory.
		/// Creates the destination subdirectory if it doesn't exist.
		/// </summary>
		/// <remarks>
		/// Adapted from http://msdn.microsoft.com/en-us/library/bb762914.aspx
		/// </remarks>
		/// <param name="sourceDir">Absolute path to copy contents from.</param>
		/// <param name="destDir">Absolute path to copy to.</param>
		/// <param name="includeSubdirectories"></param>
		/// <returns></returns>
		public static bool MoveDirectoryContents(string sourceDir, string destDir, bool includeSubdirectories, Func<FileInfo, string, bool> callback)
		{
			return CopyOrMoveDirectoryContents(new DirectoryInfo(sourceDir), destDir, false, includeSubdirectories, callback);
		}

		private static bool CopyOrMoveDirectoryContents(DirectoryInfo sourceDirInfo, string destPath, bool isCopy, bool includeSubdirectories, Func<FileInfo, string, bool> callback)
		{
			if (!sourceDirInfo.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
					+ sourceDirInfo.FullName);
			}

			EnsureDirectoryExists(destPath);

			var files = sourceDirInfo.GetFiles();
			foreach (var file in files)
			{
				string destFile = System.IO.Path.Combine(destPath, file.Name);
				if (isCopy)
					file.CopyTo(destFile, true); // copy all files to their new location
				else
					MoveFile(file.FullName, destFile, clobber: true); // move all files to their new location
				// The callback runs after each file is transferred. Returning false stops the
				// walk, leaving the remaining files untouched.
				if (callback != null && !callback(file, destFile))
					return false;
			}

			// Copy subdirectories and their contents to the new location.
			if (includeSubdirectories)
			{
				foreach (var subdir in sourceDirInfo.GetDirectories())
				{
					string destSubdirectory = Path.Combine(destPath, subdir.Name);
					if (isCopy)
					{
						if (!CopyOrMoveDirectoryContents(subdir, destSubdirectory, isCopy, includeSubdirectories, callback))
							return false;
					}
					else
					{
						// When moving, a subdirectory is moved as a whole without the callback,
						// and MoveTo throws if the destination already exists.
						subdir.MoveTo(destSubdirectory);
					}
				}
			}

			return true;
		}

		public static bool IsDiskFull(IOException ex)
		{
			// The low 16 bits of HResult carry the Win32 error code; both codes checked here mean
			// the disk is full.
			return ((ex.HResult & 0x0000FFFF) == 39) // Handle disk full
				 || ((ex.HResult & 0x0000FFFF) == 112); // Handle disk full
		}

		public static void DeleteFiles(string dir)
		{
			var files = Directory.GetFiles(dir);
			foreach (var file in files)
			{
				File.Delete(file);
			}
		}

		public static void DeleteSubdirectories(string dir)
		{
			var files = Directory.GetDirectories(dir);
			foreach (var file in files)
			{
				Directory.Delete(file, true);
			}
		}

		public static void DeleteFilesAndSubdirectories(string dir)
		{
			DeleteFiles(dir);
			DeleteSubdirectories(dir);
		}

		public static string GetPathLastSegment(string path)
		{
			if (string.IsNullOrEmpty(path))
				return path;
			// Trailing separators are skipped, so "a\b\" yields "b".
			return path.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
		}

		public static IEnumerable<string> ProcessCommandLine
		{
			get
			{
				// The first element in the return value of GetCommandLineArgs is typically the full path to the executing program.
				// However, sometimes it is the program name as it was typed in the command window.
				// Use Environment.ProcessPath for unambiguous path.
				return Enumerable.Repeat(Environment.ProcessPath, 1).Concat(Environment.GetCommandLineArgs().Skip(1));
			}
		}
	}
}
