/*
 * Downloads a player's status XML and screenshot files from the Status directory of a remote
 * deploy server and fills one MachineStatusData per requested deployment. FetchStatusData blocks
 * the caller on a ManualResetEvent while the overridden callbacks do the work: checking the root
 * listing, listing Status, then downloading wanted files one at a time, each completion starting
 * the next. The event is set when the Status directory is absent, when no further file is wanted,
 * or on a fatal error, whose exception is rethrown to the caller.
 */
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using static Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    /// <summary>
    /// Retrieves ZalvaTro Player status data over SFTP/FTP
    /// </summary>
    public class RemoteStatusDataRetriever : RemoteDeployServer, IStatusDataRetriever
    {
        /// <summary>
        /// Holds the Status directory listing walked by _statusFileEnumerator.
        /// </summary>
        private readonly List<LayerFileInfo> _statusFileList = new List<LayerFileInfo>();
        /// <summary>
        /// FetchStatusData waits on this; the missing-directory, end-of-downloads and fatal-error
        /// paths set it.
        /// </summary>
        private readonly ManualResetEvent _completedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Keyed by upper-cased deployment id so file names matched case-insensitively find their
        /// entry.
        /// </summary>
        private readonly Dictionary<string, MachineStatusData> _statusData = new Dictionary<string, MachineStatusData>();
        private IEnumerator<LayerFileInfo> _statusFileEnumerator;
        private StatusDataItems _itemsToDownload;
        private Exception _fatalError;

        public RemoteStatusDataRetriever(ILayerFactory layerFactory) : base(layerFactory)
        {
        }

        public IEnumerable<MachineStatusData> FetchStatusData(StatusDataItems dataItemsToRetrieve, ContentManager.DataModel.SftpConnectionProperties connProps, IEnumerable<MachineStatusDataRequest> statusDataRequests)
        {
            // The event is reset before Connect so a Set left over from a previous call cannot
            // release the wait at once.
            _itemsToDownload = dataItemsToRetrieve;
            _completedEvent.Reset();
            _statusData.Clear();
            _fatalError = null;

            /* convert the data requests to machine status data for easier population later */
            foreach (MachineStatusDataRequest request in statusDataRequests)
            {
                MachineStatusData statusData = new MachineStatusData(request);
                // Ids differing only by case share one key, so a later request replaces an earlier
                // one. Each distinct id gets an entry even if no file for it is ever found.
                _statusData[request.DeploymentIdentifier.DeploymentId.ToUpperInvariant()] = statusData;
            }

            ConnectionProperties = connProps;
            Connect();

            // Wait for operation to complete.
            _completedEvent.WaitOne();

            // Bubble up remnants of any fatal error that occurred.
            if(_fatalError != null)
                throw _fatalError;

            // Returns a new list of the values, including entries whose status and screenshot were
            // never set.
            return new List<MachineStatusData>(_statusData.Values);
        }

        /// <see cref="RemoteDeployServerBase.OnRootDirectoryRead"/>
        protected override void OnRootDirectoryRead()
        {
            bool statusDirExists = false;
            foreach(LayerFileInfo item in Layer.CurrentFileList)
            {
                if (item.Name == RemoteDeployBase.StatusDirectoryName)
                {
                    statusDirExists = true;
                    break;
                }
            }

            // Without a Status directory there is nothing to download, so the call completes with
            // the request entries left unpopulated.
            if (!statusDirExists)
            {
                // Early exit
                _completedEvent.Set();
            }
            else
            {
                // Go read Status folder
                ReadStatusDirectory();
            }
        }

        /// <summary>
        /// Get the Status directory listing
        /// </summary>
        private void ReadStatusDirectory()
        {
            lock(_lock)
            {
                if(!_isDisposed)
                {
                    // State and directory are set first so _layer_DirectoryListReceived recognises
                    // the next listing as the Status listing.
                    _state = RemoteDeployState.OperationStatus;
                    _currentOperationDirectory = RemoteDeployDirectory.Status;

                    Layer.ReadDirectory(RemoteDeployBase.StatusDirectoryName);
                }
            }
        }

        /// <see cref="RemoteDeployServerBase._layer_DirectoryListReceived(object, EventArgs)"/>
        protected override void _layer_DirectoryListReceived(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                if (_state == RemoteDeployState.OperationStatus && _currentOperationDirectory == RemoteDeployDirectory.Status)
                {
                    PopulateDirectoryList(RemoteDeployDirectory.Status);
                    // A fresh enumerator over the new listing; DownloadStatusFile advances it to
                    // the first wanted file.
                    _statusFileEnumerator = _statusFileList.GetEnumerator();
                    DownloadStatusFile();
                }
                else
                {
                    base._layer_DirectoryListReceived(sender, e);
                }
            }
        }

        /// <see cref="RemoteDeployServerBase._layer_FileDownloadComplete(object, LayerFileTransferEventArgs)"/>
        protected override void _layer_FileDownloadComplete(object sender, LayerFileTransferEventArgs e)
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                // Process the server's response.
                StatusFileData dataItemInfo = GetStatusDataItemFromEnumerator();

                // Null when the name matched neither status prefix; such a file is skipped and the
                // chain continues.
                StatusDataItems? settingOperation = dataItemInfo.StatusData;
                if (settingOperation != null)
                {
                    try
                    {
                        MachineStatusData deployData;

                        if(_statusData.TryGetValue(dataItemInfo.DeploymentId.ToUpperInvariant(), out deployData))
                        {
                            // Rewound so XElement.Load and screenshot readers start at the
                            // beginning of the content, not wherever the transfer left the
                            // position.
                            e.Stream.Seek(0, SeekOrigin.Begin);

                            switch (settingOperation)
                            {
                                case StatusDataItems.Status:
                                    XElement statusXml = XElement.Load(e.Stream);
                                    deployData.StatusElement = statusXml;
                                    deployData.WhenUpdated = dataItemInfo.LastModifiedTime;
                                    break;
                                case StatusDataItems.Screenshot:
                                    deployData.Screenshot = e.Stream;
                                    deployData.ScreenshotTimeStamp = dataItemInfo.LastModifiedTime;
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bad file, such as malformed XML, is logged and skipped so the
                        // remaining files still download.
                        Logger.Error("Error while processing downloaded file \"" + _statusFileEnumerator.Current.Name + "\".", ex);
                    }
                }
            }

            // Runs after the lock is released and whether or not processing succeeded, so each
            // completion moves the chain on or ends it.
            DownloadStatusFile();
        }

        /// <see cref="RemoteDeployServer.ListFromRemoteDeployDirectory(RemoteDeployDirectory)"/>
        protected override List<LayerFileInfo> ListFromRemoteDeployDirectory(RemoteDeployDirectory dir)
        {
            lock (_lock)
            {
                // Status-directory lookups resolve to _statusFileList; all other directories use
                // the base lists.
                if (dir == RemoteDeployDirectory.Status)
                    return _statusFileList;

                return base.ListFromRemoteDeployDirectory(dir);
            }
        }

        /// <see cref="RemoteDeployServerBase.OnFatalError(FatalErrorEventArgs)"/>
        protected override void OnFatalError(FatalErrorEventArgs e)
        {
            base.OnFatalError(e);

            // An exception is preferred over a message; if neither is present _fatalError stays
            // null and FetchStatusData returns whatever was gathered.
            if (e.Exception != null)
                _fatalError = e.Exception;
            else if (!string.IsNullOrWhiteSpace(e.Message))
                _fatalError = new Exception(e.Message);

            _completedEvent.Set();
        }

        private void DownloadStatusFile()
        {
            // Ensure we download only the status files we care about, no more.
            bool needsDownload = false;
            // Skips files until one is a recognised kind, requested in _itemsToDownload, and for a
            // requested deployment; with only Status requested, screenshot files are passed over.
            while(_statusFileEnumerator.MoveNext())
            {
                StatusFileData downloadFileInfo = GetStatusDataItemFromEnumerator();

                var dataToDownload = downloadFileInfo.StatusData;
                needsDownload = dataToDownload != null
                    && _itemsToDownload.HasFlag(dataToDownload.Value)
                    && _statusData.ContainsKey(downloadFileInfo.DeploymentId.ToUpperInvariant());

                if (needsDownload)
                    break;
            }

            // True only if the loop broke on a wanted file; an exhausted enumerator leaves it
            // false and ends the operation.
            if(needsDownload)
            {
                string file = _statusFileEnumerator.Current.Name;
                string deviceFilePath = Layer.PathCombine(RemoteDeployBase.StatusDirectoryName, file);
                Stream destination = new MemoryStream(); // destination not used
                // The content arrives in _layer_FileDownloadComplete as e.Stream, while the
                // enumerator still points at this file.
                Layer.DownloadStream(deviceFilePath, destination, LayerFileTransferMode.Overwrite);
            }
            else
            {
                _completedEvent.Set();
            }
        }

        /// <summary>
        /// Derives kind and deployment id from the current file name. For "Status1A2B.xml" the name
        /// without extension is "Status1A2B", which starts with "Status" ignoring case, giving id
        /// "1A2B" and kind Status; "screenshot1A2B.png" gives id "1A2B" and kind Screenshot. Other
        /// names yield a null kind and empty id.
        /// </summary>
        private StatusFileData GetStatusDataItemFromEnumerator()
        {
            StatusDataItems? operation = null;
            string deploymentId = string.Empty;

            LayerFileInfo downloadCurrent = _statusFileEnumerator.Current;

            string curFile = Path.GetFileNameWithoutExtension(downloadCurrent.Name);
            // Prefixes are compared on names without extension, so the remote file's extension
            // does not affect the match.
            string statusFileName = Path.GetFileNameWithoutExtension("Status.xml");
            if (curFile.StartsWith(statusFileName, StringComparison.InvariantCultureIgnoreCase))
            {
                deploymentId = curFile.Substring(statusFileName.Length);
                operation = StatusDataItems.Status;
            }
            else
            {
                statusFileName = Path.GetFileNameWithoutExtension("screenshot.png");
                if (curFile.StartsWith(statusFileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    deploymentId = curFile.Substring(statusFileName.Length);
                    operation = StatusDataItems.Screenshot;
                }
                else
                {
                    // Must have code something wrong. Download should specify the filter if needed.
                    Logger.Info("Downloaded file was not recognized as a status file: \"" + downloadCurrent.Name + "\". Ignoring.");
                }
            }

            return new StatusFileData(deploymentId, operation, downloadCurrent.LastModifiedTime);
        }

        /// <summary>
        /// Holds what one file name yields: deployment id, status kind (null if unrecognised) and
        /// the file's last modified time, used as WhenUpdated or ScreenshotTimeStamp.
        /// </summary>
        private class StatusFileData
        {
            public StatusFileData(string deploymentId, StatusDataItems? statusItems, DateTime lastModified)
            {
                DeploymentId = deploymentId;
                StatusData = statusItems;
                LastModifiedTime = lastModified;
            }

            public string DeploymentId { get; }

            public StatusDataItems? StatusData { get; }

            public DateTime LastModifiedTime { get; }
        }
    }

}
