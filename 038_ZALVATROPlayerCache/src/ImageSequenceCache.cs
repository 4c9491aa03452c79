/*
 * Unpacks zip archives of images into folders under a working directory. For each archive path it
 * remembers the sorted file list and the pixel size of the first image. Each path has one info
 * object, created under the list lock, and that info's own monitor serialises preparation. So only
 * one caller extracts a given archive, while others wait up to their timeout. A folder that
 * already holds files is taken as done, which is why a failed extraction deletes its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;
using static Logging;

namespace ZALVATRO.PlayerCache
{
    internal class ImageSequenceCache
    {
        private const string ImageSequenceDirectoryNameSuffix = " Images";

        /// <summary>
        /// Uses a linear scan with a case-insensitive path match. So "C:\A\Clip.zip" and
        /// "c:\a\clip.zip" get the same info and therefore share one lock.
        /// </summary>
        private ImageSequenceInfo GetOrCreateInfo(string path)
        {
            lock (_infos)
            {
                ImageSequenceInfo info = _infos.FirstOrDefault(it =>
                    it.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
                if (info == null)
                {
                    info = new ImageSequenceInfo(path);
                    _infos.Add(info);
                }
                return info;
            }
        }

        public void ClearInfos()
        {
            lock (_infos)
            {
                _infos.Clear();
            }
        }

        public ImageSequenceInfo PrepareImageSequence(string workingDirectory, string path, TimeSpan timeout, IImageSizeRetriever sizeRetriever)
        {
            if (sizeRetriever == null)
                throw new ArgumentNullException(nameof(sizeRetriever));
            
            ImageSequenceInfo info = GetOrCreateInfo(path);
            // Kept apart from info because the catch below sets info to null, and Monitor.Exit
            // must still release the object that was entered.
            ImageSequenceInfo lockedInfo = info;
            // On timeout nothing is prepared; the call logs and returns null, which the caller
            // cannot tell apart from a failed extraction.
            if (!Monitor.TryEnter(info, timeout))
            {
                Logger.Error("ImageSequenceStrategy.PrepareImageSequence: failed to acquire lock before timeout of " + timeout.ToString());
                return null;
            }
            try
            {
                if (!info.IsReady)
                {
                    // For path "media/intro.zip" this gives "<workingDirectory>/intro Images".
                    string directory = Path.Combine(workingDirectory, Path.GetFileNameWithoutExtension(path) + ImageSequenceDirectoryNameSuffix);
                    ContentManager.Util.IO.EnsureDirectoryExists(directory);
                    IEnumerable<string> files = FilesFromDirectory(directory);
                    // Files already in the folder are reused without extraction, and the size
                    // comes from the first file in sorted order.
                    if (files.Any())
                    {
                        var size = sizeRetriever.GetImageDimensions(files.First());
                        info.Width = size.Width;
                        info.Height = size.Height;
                    }
                    else
                    {
                        try
                        {
                        using (var archive = System.IO.Compression.ZipFile.OpenRead(path))
                        {
                            if(!ZipUtil.IsZipArchiveValid(archive))
                                throw new System.Security.SecurityException("Zip archive for image sequence is determined to pose a security threat.");
                            bool first = true;
                            // Entries are flattened to their file names, so files in archive
                            // subfolders land directly in the folder. Two entries with the same
                            // name make ExtractToFile throw, because this overload does not
                            // overwrite.
                            foreach (var entry in archive.Entries)
                            {
                                // A folder entry has no name and nothing to write.
                                if (string.IsNullOrEmpty(entry.Name))
                                    continue;
                                string destinationPath = Path.Combine(directory, Path.GetFileName(entry.FullName));
                                entry.ExtractToFile(destinationPath);
                                // The size is taken from the first entry in archive order. That
                                // entry can differ from the first file in the sorted list read
                                // afterwards.
                                if (first)
                                {
                                    var size = sizeRetriever.GetImageDimensions(destinationPath);
                                    info.Width = size.Width;
                                    info.Height = size.Height;
                                    first = false;
                                }
                            }
                        }
                        }
                        catch
                        {
                            // A half-filled folder would be reused as complete on the next call.
                            Directory.Delete(directory, true);
                            throw;
                        }
                        // Re-read from disk so that Files is filtered and sorted the same way as
                        // on the reuse path.
                        files = FilesFromDirectory(directory);
                    }
                    info.Files = files;
                    // Set last, so a failure part way leaves IsReady false and the next call tries
                    // again; a failed extraction removes its folder, so nothing partial is reused.
                    info.IsReady = true;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the security check and extraction errors rethrown above,
                // is logged and becomes a null result. IsReady stays false, so a later call tries
                // again.
                Logger.Error("ImageSequenceStrategy: PrepareImageSequence operation failed.", e);
                info = null;
            }
            finally
            {
                Monitor.Exit(lockedInfo);
            }
            return info;
        }

        private static IEnumerable<string> FilesFromDirectory(string directory)
        {
            // Skips thumbs.db and sorts ordinally ignoring case, so "img10.png" comes before
            // "img2.png". The result is copied into a list so Files never re-enumerates the disk.
            return Directory.EnumerateFiles(directory)
                .Where(f => !Path.GetFileName(f).Equals("thumbs.db", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        public void DeleteFiles(string directory)
        {
            // Each folder is deleted on its own; a failure is logged and the remaining folders are
            // still tried.
            foreach (string subdir in Directory.GetDirectories(directory, "* Images"))
            {
                try
                {
                    Directory.Delete(subdir, true);
                }
                catch (Exception e)
                {
                    Logger.Error("ImageSequenceCache: Failed to clear image sequence directory \"" + subdir + "\".", e);
                }
            }
            // Eliminate legacy .imgseq file from cache, if someone forgot to delete it
            string imageSequenceLinkFileNameSuffix = ".imgseq" + CachedDocumentLink.DefaultExtension;
            foreach (string file in Directory.GetFiles(directory).Where(x => x.EndsWith(".imgseq", StringComparison.OrdinalIgnoreCase) || 
                                                                       x.EndsWith(imageSequenceLinkFileNameSuffix, StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Logger.Error("ImageSequenceCache: Failed to clear the cached file \"" + file +
                                            "\".", e);
                }
            }
        }

        private readonly List<ImageSequenceInfo> _infos = new List<ImageSequenceInfo>();
    }

    public class ImageSequenceInfo
    {
        /// <summary>
        /// The constructor rejects an empty path as well as null, both with ArgumentNullException.
        /// </summary>
        public readonly string Path;
        public ImageSequenceInfo(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            Path = path;
            IsReady = false;
        }

        public bool IsReady { get; internal set; }
        /// <summary>
        /// Null until preparation succeeds. The setters are internal, so only this assembly fills
        /// these values in.
        /// </summary>
        public IEnumerable<string> Files { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public interface IImageSizeRetriever
    {
        SizeI GetImageDimensions(string imagePath);
    }
}
