using System;
using System.IO;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using IO = ContentManager.Util.IO;

#nullable enable

namespace ZALVATRO.PlayerCache;

/// <summary>
/// Moves or copies a downloaded file to its permanent place, writes or removes its link file, and
/// removes legacy files.
/// </summary>
public class CachedDocumentWriter
{
	public CachedDocumentCommitResult Write(CachedDocument? cachedDocument, PermanentLocalCopy permanentLocalCopy, string localCopyDirectory, IFilePermissionsHandler? permissionsHandler)
	{
		CachedDocumentPathInfo pathInfo = permanentLocalCopy.PathInfo;
		string text = localCopyDirectory;
		string? text2 = null;
		// Each font gets its own subfolder named from the URL hash, and the link target records
		// that subfolder relatively.
		if (MimeType.IsFontType(cachedDocument?.MimeType))
		{
			text2 = "font" + cachedDocument!.DynamicUrl.GetHashCode();
			text = Path.Combine(localCopyDirectory, text2);
		}
		string text3 = Path.Combine(text, pathInfo.LocalFileName);
		bool deleteOnDispose = false;
		if (permanentLocalCopy.IsTempFile)
		{
			// An independent file sits beside the temp source with the desired extension and is
			// deleted on dispose; it gets no link file.
			if (permanentLocalCopy.IndependentFileRequired)
			{
				string? directoryName = Path.GetDirectoryName(permanentLocalCopy.SourcePath);
				if (directoryName == null)
				{
					throw new InvalidOperationException("Invalid source path.");
				}
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(permanentLocalCopy.SourcePath);
				string texExtension = permanentLocalCopy.DesiredExtension;
				text3 = Path.Combine(directoryName, fileNameWithoutExtension + texExtension);
				deleteOnDispose = true;
			}
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug($"{"CachedDocumentWriter"}: Committing permanent local copy: Move {permanentLocalCopy.SourcePath} => {text3}");
			}
			// Temp files are moved with overwrite. Files that are not temp are copied, so the
			// source stays in place.
			IO.MoveFile(permanentLocalCopy.SourcePath, text3, true, permissionsHandler);
		}
		else
		{
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug($"{"CachedDocumentWriter"}: Committing pending local copy: Copy {permanentLocalCopy.SourcePath} => {text3}");
			}
			Directory.CreateDirectory(text);
			File.Copy(permanentLocalCopy.SourcePath, text3, true);
		}
		// The server's modification time is stamped onto the file, because the lookup later
		// reports the file's write time.
		if (permanentLocalCopy.LastModifiedDate.HasValue)
		{
			File.SetLastWriteTimeUtc(text3, permanentLocalCopy.LastModifiedDate.Value);
		}
		string? text4;
		if (permanentLocalCopy.IndependentFileRequired)
		{
			text4 = null;
		}
		else
		{
			text4 = Path.Combine(localCopyDirectory, ShortcutPath(pathInfo.UniqueFileName));
			try
			{
				if (permanentLocalCopy.NeedShortcut)
				{
					string fileName = Path.GetFileName(text3);
					string target = ((text2 == null) ? fileName : Path.Combine(text2, fileName));
					new CachedDocumentLink
					{
						MimeType = permanentLocalCopy.MimeType,
						ETag = permanentLocalCopy.ETag,
						Target = target
					}.Save(text4);
				}
				else if (File.Exists(text4))
				{
					File.Delete(text4);
					text4 = null;
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Warn((object)$"{"CachedDocumentWriter"}: Error while managing shortcut \"{text4}\" for location \"{text3}\".", ex);
			}
		}
		if (permanentLocalCopy.LegacyPathInfo != null)
		{
			CleanUpLegacyFiles(permanentLocalCopy.LegacyPathInfo, localCopyDirectory);
		}
		return new CachedDocumentCommitResult(text3, deleteOnDispose, text4);
	}

	private static void CleanUpLegacyFiles(CachedDocumentPathInfo legacyPathInfo, string localCopyDirectory)
	{
		if (!string.IsNullOrWhiteSpace(legacyPathInfo.UniqueFileName))
		{
			string text = Path.Combine(localCopyDirectory, legacyPathInfo.LocalFileName);
			try
			{
				// The legacy link is removed only when the legacy content file existed and was
				// deleted first.
				if (File.Exists(text))
				{
					File.Delete(text);
					text = Path.Combine(localCopyDirectory, ShortcutPath(legacyPathInfo.UniqueFileName));
					if (File.Exists(text))
					{
						File.Delete(text);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Warn((object)("CachedDocumentWriter: Error cleaning up legacy file " + text + "."), ex);
			}
		}
	}

	public static string ShortcutPath(string sourcePath)
	{
		return sourcePath + CachedDocumentLink.DefaultExtension;
	}
}
