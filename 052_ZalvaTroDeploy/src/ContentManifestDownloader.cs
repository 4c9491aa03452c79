/*
 * Downloads and parses the content manifest from a remote deploy server, driven by the base
 * class's layer callbacks. ExecuteAsync stores the connection properties, connects and returns a
 * task that later callbacks complete. The callbacks check the root listing for the content
 * directory, list that directory, and if a manifest file is present download it into memory and
 * deserialise it. A missing directory, a missing file or an empty download completes the task with
 * an empty ContentManifest, while layer errors and parse failures fault it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;

namespace ZalvaTro.Deploy
{
    public class ContentManifestDownloader : RemoteDeployServer, IContentManifestDownloader
    {
        private static readonly string ContentManifestFileName = "Manifest.xml";

        private string ContentManifestPath => Layer.PathCombine(ContentDirectoryName, ContentManifestFileName);
        /// <summary>
        /// One result per instance: the first TrySet call wins and later ones are ignored, so a
        /// second ExecuteAsync on the same object returns the task that already finished.
        /// </summary>
        private readonly TaskCompletionSource<ContentManifest> _tcs = new TaskCompletionSource<ContentManifest>();

        private RemoteDeployDirectory Directory { get; } = RemoteDeployDirectory.Content;

        public ContentManifestDownloader(ILayerFactory layerFactory)
            : base(layerFactory)
        {
        }

        public Task<ContentManifest> ExecuteAsync(SftpConnectionProperties connectionProperties)
        {
            ConnectionProperties = connectionProperties;
            Connect();

            return _tcs.Task;
        }

        /// <summary>
        /// Lists the content directory on every read; a null or empty listing gives an empty set
        /// rather than null.
        /// </summary>
        public ISet<string> ContentFilenames
        {
            get
            {
                var files = ListFromRemoteDeployDirectory(RemoteDeployDirectory.Content);
                if (files == null || !files.Any())
                {
                    return new HashSet<string>();
                }

                return new HashSet<string>(files.Select(x => x.Name));
            }
        }

        /// <summary>
        /// Compares exact names in the root listing. If the content directory is there, the state
        /// moves to ReadingDirectory so the next DirectoryListReceived is handled as the content
        /// listing.
        /// </summary>
        protected override void OnRootDirectoryRead()
        {
            var found = false;
            var dirName = DirNameFromRemoteDeployDirectory(Directory);
            foreach (var nextFileInfo in Layer.CurrentFileList)
            {
                if (nextFileInfo.Name == dirName)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                _state = RemoteDeployState.ReadingDirectory;
                _currentOperationDirectory = RemoteDeployDirectory.Content;
                Layer.ReadDirectory(ContentDirectoryName);
            }
            else
            {
                _tcs.TrySetResult(new ContentManifest());
            }
        }

        /// <summary>
        /// Builds an exception from the message when the event carries none, so the task faults
        /// with something that describes the error.
        /// </summary>
        protected override void OnFatalError(FatalErrorEventArgs e)
        {
            var ex = e.Exception;
            if (ex == null && !string.IsNullOrWhiteSpace(e.Message))
            {
                ex = new Exception(e.Message);
            }

            Logging.Logger.Error("Unexpected exception downloading content manifest.", ex);
            _tcs.TrySetException(ex);
        }

        protected override void _layer_FileDownloadComplete(object sender, LayerFileTransferEventArgs e)
        {
            // Locked and checked for disposal so a download that finishes after disposal is
            // dropped.
            lock (_lock)
            {
                if (IsDisposed)
                {
                    return;
                }

                CompleteContentManifestDownload(e.Stream);
            }
        }

        private void CompleteContentManifestDownload(Stream stream)
        {
            // A null or zero-length download is treated as an empty manifest, not as an error.
            if (stream == null || stream.Length == 0)
            {
                ContentManifest = new ContentManifest();
                _tcs.TrySetResult(ContentManifest);
            }
            else
            {
                // Rewinds before reading so deserialisation starts at the first byte.
                stream.Seek(0, SeekOrigin.Begin);

                var serializer = new XmlSerializer<ContentManifest>();
                try
                {
                    ContentManifest = serializer.FromStream(stream);
                    _tcs.TrySetResult(ContentManifest);
                }
                catch (Exception ex)
                {
                    // ContentManifest is left empty, and the task is faulted through OnFatalError,
                    // which also logs the parse error.
                    ContentManifest = new ContentManifest();
                    OnFatalError(new FatalErrorEventArgs(ex));
                }
            }
        }

        protected override void _layer_DirectoryListReceived(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Listings that arrive in any other state are ignored.
                if (_state == RemoteDeployState.ReadingDirectory)
                {
                    PopulateDirectoryList(_currentOperationDirectory);

                    if (_currentOperationDirectory == RemoteDeployDirectory.Root)
                    {
                        OnRootDirectoryRead();
                    }
                    else if (_currentOperationDirectory == RemoteDeployDirectory.Content)
                    {
                        // Matches any name containing Manifest.xml, while the download always
                        // requests ContentManifestPath inside the content directory.
                        var hasContentManifest = Layer.CurrentFileList.Any(x => x.Name.Contains(ContentManifestFileName));
                        if (hasContentManifest)
                        {
                            // The state changes before the request so that the file-download
                            // callback is what completes the task.
                            _state = RemoteDeployState.DownloadingContentManifest;
                            Layer.DownloadStream(ContentManifestPath, new MemoryStream(), LayerFileTransferMode.Overwrite);
                        }
                        else
                        {
                            ContentManifest = new ContentManifest();
                            _tcs.TrySetResult(ContentManifest);
                        }
                    }
                }
            }
        }
    }
}
