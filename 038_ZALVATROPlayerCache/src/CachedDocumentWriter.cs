/*
 * Commits a downloaded or pending copy of a document into the local copy directory and returns the
 * final path, whether that file must be deleted on dispose, and the shortcut path. Temporary files
 * are moved and other sources are copied, and the write time is set from the source's
 * last-modified date. Afterwards a shortcut sidecar is written or removed as the copy requires,
 * and leftover legacy files are deleted. Failures in shortcut or legacy handling are logged, not
 * thrown.
 */
using System;
using System.IO;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using IO = ContentManager.Util.IO;

#nullable enable

namespace ZALVATRO.PlayerCache;

public class CachedDocumentWriter
{
	public CachedDocumentCommitResult Write(CachedDocument? cachedDocument, PermanentLocalCopy permanentLocalCopy, string localCopyDirectory, IFilePermissionsHandler? permissionsHandler)
	{
		CachedDocumentPathInfo pathInfo = permanentLocalCopy.PathInfo;
		string destinationDirectory = localCopyDirectory;
		string? fontFolderName = null;
		// Font documents go into a subfolder named from the URL's hash, so each font URL gets its
		// own folder.
		if (MimeType.IsFontType(cachedDocument?.MimeType))
		{
			fontFolderName = "font" + cachedDocument!.DynamicUrl.GetHashCode();
			destinationDirectory = Path.Combine(localCopyDirectory, fontFolderName);
		}
		string localPath = Path.Combine(destinationDirectory, pathInfo.LocalFileName);
		bool deleteOnDispose = false;
		if (permanentLocalCopy.IsTempFile)
		{
			// A copy that needs an independent file stays in its source directory and only gets
			// renamed to the desired extension, e.g. "x.tmp" with ".png" becomes "x.png" beside
			// it. It is then marked for deletion on dispose.
			if (permanentLocalCopy.IndependentFileRequired)
			{
				string? directoryName = Path.GetDirectoryName(permanentLocalCopy.SourcePath);
				if (directoryName == null)
				{
					throw new InvalidOperationException("Invalid source path.");
				}
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(permanentLocalCopy.SourcePath);
				string desiredExtension = permanentLocalCopy.DesiredExtension;
				localPath = Path.Combine(directoryName, fileNameWithoutExtension + desiredExtension);
				deleteOnDispose = true;
			}
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug($"{"CachedDocumentWriter"}: Committing permanent local copy: Move {permanentLocalCopy.SourcePath} => {localPath}");
			}
			IO.MoveFile(permanentLocalCopy.SourcePath, localPath, true, permissionsHandler);
		}
		else
		{
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug($"{"CachedDocumentWriter"}: Committing pending local copy: Copy {permanentLocalCopy.SourcePath} => {localPath}");
			}
			// The copy branch creates the destination directory first, since a font subfolder may
			// not exist yet.
			Directory.CreateDirectory(destinationDirectory);
			// Overwrites any earlier copy at the same path.
			File.Copy(permanentLocalCopy.SourcePath, localPath, true);
		}
		if (permanentLocalCopy.LastModifiedDate.HasValue)
		{
			File.SetLastWriteTimeUtc(localPath, permanentLocalCopy.LastModifiedDate.Value);
		}
		string? shortcutPath;
		// Independent files never get a shortcut, so the result carries null for them.
		if (permanentLocalCopy.IndependentFileRequired)
		{
			shortcutPath = null;
		}
		else
		{
			// The shortcut is named after the unique file name, not the local file name. It sits
			// in the top-level directory even for fonts.
			shortcutPath = Path.Combine(localCopyDirectory, ShortcutPath(pathInfo.UniqueFileName));
			try
			{
				if (permanentLocalCopy.NeedShortcut)
				{
					string fileName = Path.GetFileName(localPath);
					// The target is stored relative to the local copy directory, including the
					// font subfolder when there is one.
					string target = ((fontFolderName == null) ? fileName : Path.Combine(fontFolderName, fileName));
					new CachedDocumentLink
					{
						MimeType = permanentLocalCopy.MimeType,
						ETag = permanentLocalCopy.ETag,
						Target = target
					}.Save(shortcutPath);
				}
				else if (File.Exists(shortcutPath))
				{
					File.Delete(shortcutPath);
					shortcutPath = null;
				}
			}
			catch (Exception ex)
			{
				// Shortcut errors are logged and swallowed, so the commit still succeeds with the
				// file in place.
				Logging.Logger.Warn((object)$"{"CachedDocumentWriter"}: Error while managing shortcut \"{shortcutPath}\" for location \"{localPath}\".", ex);
			}
		}
		if (permanentLocalCopy.LegacyPathInfo != null)
		{
			CleanUpLegacyFiles(permanentLocalCopy.LegacyPathInfo, localCopyDirectory);
		}
		return new CachedDocumentCommitResult(localPath, deleteOnDispose, shortcutPath);
	}

	private static void CleanUpLegacyFiles(CachedDocumentPathInfo legacyPathInfo, string localCopyDirectory)
	{
		// Cleanup is skipped when the legacy unique name is blank.
		if (!string.IsNullOrWhiteSpace(legacyPathInfo.UniqueFileName))
		{
			string legacyFilePath = Path.Combine(localCopyDirectory, legacyPathInfo.LocalFileName);
			try
			{
				if (File.Exists(legacyFilePath))
				{
					File.Delete(legacyFilePath);
					// The legacy shortcut is deleted only after the legacy file existed and was
					// removed.
					legacyFilePath = Path.Combine(localCopyDirectory, ShortcutPath(legacyPathInfo.UniqueFileName));
					if (File.Exists(legacyFilePath))
					{
						File.Delete(legacyFilePath);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Warn((object)("CachedDocumentWriter: Error cleaning up legacy file " + legacyFilePath + "."), ex);
			}
		}
	}

	public static string ShortcutPath(string sourcePath)
	{
		// Appends the shortcut extension to the whole name, e.g. "doc.png" becomes
		// "doc.png.idslnk".
		return sourcePath + CachedDocumentLink.DefaultExtension;
	}
}
