/*
 * Gives each cached document access to the shared content cache: releasing it, reporting shutdown,
 * locating an existing permanent copy on disk and committing a new copy. Lookup tries a registry
 * of initial copies by URL first, then the current on-disk name, then the legacy one. At each path
 * a shortcut sidecar, if present and pointing at an existing file, takes precedence over the plain
 * file. Commits are passed to a fresh writer aimed at the cache's local copy directory.
 */
using System;
using System.IO;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using static Logging;

#nullable enable

namespace ZALVATRO.PlayerCache;

internal class CachedDocumentService : ICachedDocumentService
{
	private readonly ContentCache _contentCache;

	public string LocalCopyDirectory => _contentCache.LocalCopyDirectory;

	public CachedDocumentService(ContentCache contentCache)
	{
		_contentCache = contentCache ?? throw new ArgumentNullException("contentCache");
	}

	public void Release(CachedDocument cachedDocument)
	{
		_contentCache.ReleaseDocument(cachedDocument);
	}

	/// <summary>
	/// Becomes false once the cache is shutting down.
	/// </summary>
	public bool CanCheckTimer => !_contentCache.IsShuttingDown;

	public bool CanNotifyChanged => true;

	public bool CompleteUpdate(bool success)
	{
		// Always reports false, whatever the success flag.
		return false;
	}

	public InitialLocalCopyInfo? FindInitialPermanentLocalCopy(CachedDocument cachedDocument)
	{
		InitialLocalCopyInfo? initialLocalCopyInfo = InitialLocalCopyRegistrar.FindInitialPermanentLocalCopy(cachedDocument.DynamicUrl);
		if (initialLocalCopyInfo == null)
		{
			string? permanentLocalPath = GetPermanentLocalPath(cachedDocument);
			initialLocalCopyInfo = FindInitialPermanentLocalCopy(permanentLocalPath);
			if (initialLocalCopyInfo == null)
			{
				string? legacyPermanentLocalPath = GetLegacyPermanentLocalPath(cachedDocument);
				// The legacy path is only probed when it differs from the current one, compared
				// case-insensitively; when both builders return null the strings are equal and the
				// probe is skipped.
				if (!string.Equals(permanentLocalPath, legacyPermanentLocalPath, StringComparison.OrdinalIgnoreCase))
				{
					initialLocalCopyInfo = FindInitialPermanentLocalCopy(legacyPermanentLocalPath);
				}
			}
		}
		return initialLocalCopyInfo;
	}

	private string? GetPermanentLocalPath(CachedDocument cachedDocument)
	{
		string uniqueFileName = CachedDocumentDownloadResult.GetUniqueFileName(cachedDocument.DynamicUrl, cachedDocument.StrategyInfo, cachedDocument.Context, LocalCopyDirectory);
		if (string.IsNullOrEmpty(uniqueFileName))
		{
			Logger.Error($"{"GetUniqueFileName"} yielded empty for URL \"{cachedDocument.DynamicUrl}\".");
			return null;
		}
		return Path.Combine(LocalCopyDirectory, uniqueFileName);
	}

	private string? GetLegacyPermanentLocalPath(CachedDocument cachedDocument)
	{
		string legacyUniqueFileName = CachedDocumentDownloadResult.GetLegacyUniqueFileName(cachedDocument.DynamicUrl, cachedDocument.Context, LocalCopyDirectory);
		if (string.IsNullOrEmpty(legacyUniqueFileName))
		{
			Logger.Error($"{"GetLegacyUniqueFileName"} yielded empty for URL \"{cachedDocument.DynamicUrl}\".");
			return null;
		}
		return Path.Combine(LocalCopyDirectory, legacyUniqueFileName);
	}

	private InitialLocalCopyInfo? FindInitialPermanentLocalCopy(string? localPath)
	{
		if (string.IsNullOrEmpty(localPath))
		{
			return null;
		}
		InitialLocalCopyInfo? initialLocalCopyInfo = LocalCopyInfoFromShortcut(localPath);
		// A shortcut's target replaces the given path as the file to check. Without a shortcut the
		// path itself is checked.
		string sourcePath = initialLocalCopyInfo?.SourcePath ?? localPath;
		if (File.Exists(sourcePath))
		{
			// Shortcut metadata (shortcut path, MIME type, ETag) is kept when present; the
			// extension and UTC write time always come from the file actually found.
			return new InitialLocalCopyInfo(sourcePath, initialLocalCopyInfo?.ShortcutPath, initialLocalCopyInfo?.MimeType, Path.GetExtension(sourcePath), File.GetLastWriteTimeUtc(sourcePath), initialLocalCopyInfo?.ETag);
		}
		// Reached when no file exists at the source path; returns whatever the shortcut lookup
		// produced, which is null when it found nothing.
		return initialLocalCopyInfo;
	}

	private InitialLocalCopyInfo? LocalCopyInfoFromShortcut(string sourcePath)
	{
		string shortcutPath = CachedDocumentWriter.ShortcutPath(sourcePath);
		try
		{
			if (File.Exists(shortcutPath))
			{
				CachedDocumentLink cachedDocumentLink = new CachedDocumentLink(shortcutPath);
				string targetPath = cachedDocumentLink.Target;
				if (string.IsNullOrEmpty(targetPath))
				{
					// An empty target is treated as an error and lands in the catch below, so it
					// is logged and yields null.
					throw new Exception("Shortcut \"" + shortcutPath + "\" yielded an empty file name.");
				}
				// Relative targets are resolved against the local copy directory, which is how the
				// writer stores them, e.g. "file.png" or "font123/file.ttf".
				if (!Path.IsPathRooted(targetPath))
				{
					targetPath = Path.Combine(LocalCopyDirectory, targetPath);
				}
				if (File.Exists(targetPath))
				{
					return new InitialLocalCopyInfo(targetPath, shortcutPath, cachedDocumentLink.MimeType, Path.GetExtension(targetPath), File.GetLastWriteTimeUtc(targetPath), cachedDocumentLink.ETag);
				}
				return null;
			}
			return null;
		}
		catch (Exception ex)
		{
			// Any failure reading the shortcut is only logged as a warning; the lookup then falls
			// back to the plain path.
			Logger.Warn((object)("LocalCopyInfoFromShortcut: Error loading shortcut \"" + shortcutPath + "\"."), ex);
			return null;
		}
	}

	public CachedDocumentCommitResult Commit(CachedDocument cachedDocument, PermanentLocalCopy pendingLocalCopy)
	{
		return new CachedDocumentWriter().Write(cachedDocument, pendingLocalCopy, LocalCopyDirectory, _contentCache.PermissionsHandler);
	}
}
