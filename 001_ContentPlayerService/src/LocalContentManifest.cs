/*
 * Builds a picture of the files installed in a channel's local content folder and compares it with
 * a remote manifest to find which remote entries still need downloading. Initialize hashes every
 * local file with a builder set up from the remote manifest's options. It then walks the remote
 * entries and copies any whose hash has no local match into a separate missing manifest. Matching
 * is by hash value alone, so file names and folders play no part in deciding what is missing.
 * MissingEntries requires Initialize to have run first, while the static helpers hash a single
 * file against a remote entry without an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZalvaTro.Download;
using ContentManager.DataModel;
using ContentManager.Util;


namespace ContentPlayerService
{
    /// <summary>
    /// Content manifest representing what is locally installed.
    /// </summary>
    /// <remarks>
    /// This class is very similar to <see cref="ZalvaTro.Download.ContentManifest"/> but was too
    /// different to make use of inheritance.  If something is up with one, check the other.
    /// </remarks>
    internal class LocalContentManifest
    {
        private readonly string _channelId;
        private readonly ContentManifest _remoteManifest;
        /// <summary>
        /// Built from the remote options so that local hashes are computed the same way as the
        /// remote ones and can be compared directly.
        /// </summary>
        private readonly ContentManifestEntryBuilder _localEntryBuilder;

        private readonly List<LocalContentFile> _contentFiles = new List<LocalContentFile>();
        /// <summary>
        /// Filled only by ComputeMissingManifest with entries taken from the remote manifest.
        /// </summary>
        private readonly ContentManifest _missingManifest = new ContentManifest();

        private bool _isInitialized;

        public LocalContentManifest(string channelId, ContentManifest remoteManifest, ContentManifestOptions remoteManifestOptions)
        {
            if (remoteManifest == null) throw new ArgumentNullException("remoteManifest");
            if (remoteManifestOptions == null) throw new ArgumentNullException("remoteManifestOptions");

            _channelId = channelId;
            _remoteManifest = remoteManifest;
            _localEntryBuilder = new ContentManifestEntryBuilder(remoteManifestOptions);
        }

        public void Initialize()
        {
            // Repeat calls return at once, so the missing manifest is built once per instance and
            // never appended to a second time.
            if (_isInitialized)
                return;

            ComputeLocalContentFiles();
            ComputeMissingManifest();
            _isInitialized = true;
        }

        private void ComputeLocalContentFiles()
        {
            _contentFiles.Clear();

            // PRAGMA MARK - Performance
            var totalSw = Stopwatch.StartNew();

            // Each item pairs a file with its directory relative to the channel's content folder.
            // A file that cannot be opened or hashed is logged and skipped rather than stopping
            // the scan, so it simply counts as absent.
            foreach (var tuple in IO.AllFiles(LocalContentPath))
            {
                var fileInfo = tuple.Item1;
                var relativeDir = tuple.Item2;

                try
                {
                    var entry = CreateLocalContentFile(fileInfo, relativeDir);
                    _contentFiles.Add(entry);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Warn("Problem adding file \"" + fileInfo.FullName + "\" to local manifest. File skipped.", ex);
                }
            }

            // PRAGMA MARK - INF0RMATIONAL - Deploy Logging
            if (IsLogDeployInfoEnabled)
            {
                // The elapsed time covers the whole scan including hashing, since the stopwatch
                // started before the loop.
                LogDeployInfoMessage(string.Format("local content file computation time={0}", totalSw.Elapsed));
                LogDeployInfoMessage(string.Format("local content file count={0}", _contentFiles.Count));
                foreach (var f in _contentFiles) LogDeployInfoFile(f);
            }
        }

        private bool IsLogDeployInfoEnabled
        {
            get { return Logging.IsDebugEnabled; }
        }

        private void LogDeployInfoMessage(string message)
        {
            Logging.Logger.Debug("DEPLOY INFO: " + message);
        }

        private void LogDeployInfoFile(object file)
        {
            Logging.Logger.Debug("\t" + file);
        }

        private LocalContentFile CreateLocalContentFile(FileInfo fileInfo, string relativeDir)
        {
            // Just load it.
            ContentManifestEntry.HashValueMethod method;
            long byteCount;

            string fileName;
            // The stream stays open only while the hash is computed. The full path, hash method
            // and byte count reported by the builder are kept with the file.
            using (var stream = fileInfo.OpenRead())
            {
                fileName = fileInfo.FullName;
                var hashValue = _localEntryBuilder.ComputeHashValue(stream, fileName, out method, out byteCount);
                return new LocalContentFile(fileName, relativeDir, hashValue, method, byteCount);
            }
        }

        private void ComputeMissingManifest()
        {
            foreach (var remoteEntry in _remoteManifest.Entries)
            {
                // Only the hash is compared, so a remote entry whose content exists locally under
                // another name or folder counts as present and is not downloaded.
                var foundLocalFile = FindContentFile(remoteEntry.HashValue);
                if (foundLocalFile == null)
                    _missingManifest.Entries.Add(remoteEntry);
            }

            // PRAGMA MARK - INF0RMATIONAL - Deploy Logging
            if (IsLogDeployInfoEnabled)
            {
                LogDeployInfoMessage(string.Format("files that need to be downloaded count={0}", _missingManifest.Entries.Count));
                foreach (var f in _missingManifest.Entries) LogDeployInfoFile(f);
            }
        }

        public IEnumerable<ContentManifestEntry> RemoteEntries
        {
            get { return _remoteManifest.Entries; }
        }

        public IEnumerable<ContentManifestEntry> MissingEntries
        {
            get
            {
                AssertInitialized();
                return _missingManifest.Entries;
            }
        }

        /// <summary>
        /// Looks in the missing manifest rather than the local file list, so the answer is true
        /// only for entries that ComputeMissingManifest recorded.
        /// </summary>
        public bool IsRemoteEntryMissing(ContentManifestEntry remoteEntry)
        {
            var tmp = _missingManifest.FindByHashValue(remoteEntry.HashValue);
            return tmp != null;
        }

        private string LocalContentPath
        {
            get { return Paths.LocalContentPath(_channelId); }
        }
        
        private void AssertInitialized()
        {
            if (!_isInitialized)
                throw new InvalidOperationException("LocalContentManifest was not initialized.");
        }

        public LocalContentFile FindContentFile(string hashValue)
        {
            // Returns the first local file with that hash, or null if there is none; several files
            // with equal content resolve to whichever was scanned first.
            return _contentFiles.FirstOrDefault(entry => entry.HashValueEquals(hashValue));
        }

        public LocalContentFile FindContentFile(string fileName, string relativeDir, string hashValue)
        {
            // A stricter lookup in which name, relative folder and hash must all satisfy
            // LocalContentFile.Matches.
            return _contentFiles.FirstOrDefault(contentFile => contentFile.Matches(fileName, relativeDir, hashValue));
        }

        /// <summary>
        /// Hashes the file at path using the remote entry's own settings, so no instance is needed.
        /// The file is opened with FileShare.Read, so other readers are allowed but writers are
        /// not, and a missing file throws from the FileStream constructor.
        /// </summary>
        public static bool CompareFiles(string path, ContentManifestEntry remoteEntry)
        {
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var hashValue = ContentManifestEntryBuilder.ComputeHashValue(fileStream, remoteEntry);
                return remoteEntry.Matches(hashValue);
            }
        }

        /// <summary>
        /// Does the same hashing as CompareFiles but returns the raw value instead of a match
        /// result.
        /// </summary>
        public static string GetHashValue(string path, ContentManifestEntry remoteEntry)
        {
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ContentManifestEntryBuilder.ComputeHashValue(fileStream, remoteEntry);
            }
        }
    }
}
