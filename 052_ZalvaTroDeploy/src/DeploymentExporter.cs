/*
 * Exports a machine's deployment into the file at Options.ExportFilePath and, in the app modes,
 * packages or uploads it to the cloud library, reporting through the Progress,
 * FileTransferProgress, Error and Completed events. Start validates the options, then Export runs
 * WriteDsFile on a worker task, awaits Upload, and always finishes with Cleanup. For app
 * publishes, PublishAppIntoDeployment copies documentation, icons and additional files into the
 * deployment directory and rewrites the shared AppManifest to their local names before the
 * manifest is written into the export. One CancellationTokenSource, created by each Start, is
 * checked between steps.
 */
using ZalvaTro.Contracts;
using ZALVATRO.Import.Apps;
using static Logging;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;

namespace ZalvaTro.Deploy
{
    public class DeploymentExporter
    {
        /// <summary>
        /// Entry name given to the optional thumbnail inside the configurable cloud app archive
        /// that Upload builds.
        /// </summary>
        public static readonly string ConfigurableCloudAppThumbnailName = "Thumbnail.png";

        /// <summary>
        /// Machine and options are required and throw ArgumentNullException when null. The mode
        /// alone decides which path Start and Upload follow; any mode other than Export or the
        /// three app modes makes Start do nothing.
        /// </summary>
        public DeploymentExporter(Machine machine, DeploymentOptions options, DeploymentMode mode)
        {
            Machine = machine ?? throw new ArgumentNullException("machine");
            Options = options ?? throw new ArgumentNullException("options");
            Mode = mode;
        }

        #region Event handling

        /// <summary>
        /// Occurs when the export is complete.
        /// </summary>
        public event EventHandler Completed;

        private void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        /// <summary>
        /// Reports a status step for the Export state with no sub-item. A subscriber that throws is
        /// logged as a warning and does not stop the export.
        /// </summary>
        private void RaiseProgress(DeploymentProgressEvent statusEvent)
        {
            DeploymentProgressEventArgs eventArgs = new DeploymentProgressEventArgs(statusEvent, DeploymentState.Export, Machine, null);

            try
            {
                OnProgress(eventArgs);
            }
            catch (Exception e)
            {
                Logger.Warn("Unexpected error during OnProgress callback.", e);
            }
        }

        /// <summary>
        /// Occurs when the export progress changes.
        /// </summary>
        public event EventHandler<DeploymentProgressEventArgs> Progress;

        private void OnProgress(DeploymentProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when the file transfer progress changes.
        /// </summary>
        public event EventHandler<DeploymentFileTransferProgressEventArgs> FileTransferProgress;

        private void OnFileTransferProgress(DeploymentFileTransferProgressEventArgs e)
        {
            FileTransferProgress?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the failure in DeploymentErrorEventArgs tagged with the Export state. As with
        /// progress, an exception from a handler is only logged, so error reporting cannot itself
        /// fail the export.
        /// </summary>
        private void RaiseError(string message, Exception error, bool canContinue)
        {
            DeploymentErrorEventArgs eventArgs = new DeploymentErrorEventArgs(message, error, 
                DeploymentState.Export, canContinue);

            try
            {
                OnError(eventArgs);
            }
            catch (Exception e)
            {
                Logger.Warn("Unexpected error during OnError callback.", e);
            }
        }

        /// <summary>
        /// Occurs when an error has occurred in the export process.
        /// </summary>
        public event EventHandler<DeploymentErrorEventArgs> Error;

        private void OnError(DeploymentErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }
        #endregion

        private Machine Machine { get; }

        private DeploymentOptions Options { get; }

        private DeploymentMode Mode { get; }

        /// <summary>
        /// Created fresh by each Start and read by Export, WriteDsFile and Upload. It is null until
        /// Start runs, which makes an earlier Cancel a no-op.
        /// </summary>
        private CancellationTokenSource CancelTokenSource { get; set; }

        /// <summary>
        /// True for the three modes that publish an app. These modes add the manifest, the
        /// published files and the hash entry, and they need the extra options that EnsureOptions
        /// checks.
        /// </summary>
        private bool IsAppPublish =>
            Mode == DeploymentMode.ExportApp ||
            Mode == DeploymentMode.ExportCloudApp ||
            Mode == DeploymentMode.ExportConfigurableCloudApp;

        /// <summary>
        /// Options are validated synchronously, so a missing option throws straight to the caller
        /// rather than raising Error. Export is not awaited: Start returns once Export reaches its
        /// first await, and every later outcome arrives through the Completed and Error events.
        /// </summary>
        public void Start()
        {
            if (Mode != DeploymentMode.Export && !IsAppPublish)
                return;

            EnsureOptions();

            CancelTokenSource = new CancellationTokenSource();

            Export();
        }

        private async Task Export()
        {
            // The original deployment type is captured before it is forced to Custom for the
            // export. Cleanup restores it from the finally block whether the export succeeds,
            // fails or is cancelled.
            MachineDeploymentType origDeploymentType = Machine.DeploymentType;
            Machine.DeploymentType = MachineDeploymentType.Custom;

            try
            {
                // Let UI update with progress information.
                RaiseProgress(DeploymentProgressEvent.Executing);

                // Create the new deployment.   Perform on another thread so progress display can update.
                await Task.Factory.StartNew(() => WriteDsFile(), CancelTokenSource.Token);

                // After writing *.dsFile, then contents may need to be uploaded to the cloud
                await Upload();
                
                // Reached only when both the worker task and Upload return without throwing.
                OnCompleted(EventArgs.Empty);
            }
            catch (OperationCanceledException) { }
            catch (BasicHttpResponseException e)
            {
                // HTTP failures from the cloud client are caught before the general handler so
                // they are reported as upload errors. Cancellation exceptions, from the worker
                // task or the cloud calls, are swallowed above without raising Error.
                Logger.Error("Error uploading app.", e);
                RaiseError("The app could not be uploaded.", e, false);
            }
            catch (Exception e)
            {
                // Any other failure, including I/O errors while writing, hashing or zipping, is
                // reported as an export error that cannot continue.
                Logger.Error("Error exporting sign.", e);
                RaiseError("The sign could not be exported.", e, false);
            }
            finally
            {
                Cleanup(origDeploymentType);
            }
        }

        /// <summary>
        /// Requests cancellation once; a repeat call, or a call before Start, does nothing. A step
        /// already running finishes its current operation. The token is checked between steps and
        /// is also passed to the cloud uploads.
        /// </summary>
        public void Cancel()
        {
            if (CancelTokenSource?.IsCancellationRequested == false)
            {
                CancelTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for the first missing option. Every mode needs a custom
        /// deployment path and an export file path. The app modes also need a manifest, a channel
        /// exporter and an image-size callback. ExportCloudApp needs a cloud folder, and
        /// ExportConfigurableCloudApp needs an archive path and a JSON schema, while its cloud
        /// folder stays optional.
        /// </summary>
        private void EnsureOptions()
        {
            // Check for required options.
            if(String.IsNullOrWhiteSpace(Machine.CustomDeploymentPath))
                throw new InvalidOperationException("DeploymentExporter: Machine.CustomDeploymentPath is not set.");
            if(string.IsNullOrWhiteSpace(Options.ExportFilePath))
                throw new InvalidOperationException("DeploymentExporter: Options.ExportFilePath is not set.");
            if (IsAppPublish)
            {
                if (Options.AppManifest == null)
                    throw new InvalidOperationException("DeploymentExporter: Options.AppManifest is not set.");
                if (Options.ChannelExporter == null)
                    throw new InvalidOperationException("DeploymentExporter: Options.ChannelExporter is not set.");
                if(Options.GetImageDimensions == null)
                    throw new InvalidOperationException("DeploymentExporter: Options.GetImageDimensions is not set.");
                if (Mode == DeploymentMode.ExportCloudApp && string.IsNullOrWhiteSpace(Options.CloudFolderId))
                    throw new InvalidOperationException("DeploymentExporter: Options.CloudFolderId is not set.");
                if (Mode == DeploymentMode.ExportConfigurableCloudApp)
                {
                    if(string.IsNullOrWhiteSpace(Options.CloudAppFilePath))
                        throw new InvalidOperationException("DeploymentExporter: Options.CloudAppFilePath is not set.");
                    if(string.IsNullOrWhiteSpace(Options.CloudAppJsonSchema))
                        throw new InvalidOperationException("DeploymentExporter: Options.CloudAppJsonSchema is not set.");
                }
            }
        }

        /// <summary>
        /// Does nothing for Export and ExportApp, which leave only the local export file.
        /// </summary>
        private async Task Upload()
        {
            // Progress<int> posts each callback to the synchronization context that was current
            // when it was constructed. The value is treated as a percentage out of 100 and flagged
            // as an upload, so 40 becomes Current 40, Total 100, PercentComplete 40.
            var progress = new Progress<int>(p =>
            {
                OnFileTransferProgress(new DeploymentFileTransferProgressEventArgs(
                    new ZalvaTro.Download.DynamicUrlDownloaderProgressEventArgs(p, 100, null), false));
            });

            if (Mode == DeploymentMode.ExportCloudApp)
            {
                if (CancelTokenSource.Token.IsCancellationRequested)
                    return;

                RaiseProgress(DeploymentProgressEvent.UploadingContent);

                // Uploads the finished export into CloudFolderId with the manifest description,
                // named after the manifest plus .dsapp; for example, a manifest named Menu gives
                // Menu.dsapp.
                var libraryClient = ZALVATRO.CloudClient.ContentLibrary.ContentLibraryClientFactory.CreateContentLibraryClient(
                    Options.ZalvatroCloudBaseUrl, Options.AccessTokenContainer, Options.ZalvatroCompanyId);

                var obj = new ZALVATRO.CloudClient.ContentLibrary.UploadRequest(Options.AppManifest.Name + ".dsapp", 
                    null, Options.ExportFilePath, Options.AppManifest.Description, Options.CloudFolderId)
                {
                    OriginalObjectId = Options.CloudLibraryReplaceId
                };

                // A CloudLibraryReplaceId replaces an existing library object instead of creating
                // a new one; a blank id means a fresh upload.
                if (string.IsNullOrWhiteSpace(obj.OriginalObjectId))
                    await libraryClient.UploadFileAsync(obj, progress, CancelTokenSource.Token);
                else
                    await libraryClient.ReplaceFileAsync(obj, progress, CancelTokenSource.Token);
            }
            else if (Mode == DeploymentMode.ExportConfigurableCloudApp)
            {
                if (CancelTokenSource.Token.IsCancellationRequested)
                    return;

                RaiseProgress(DeploymentProgressEvent.CommittingContent);

                // Builds the package at CloudAppFilePath, overwriting any existing file. It always
                // holds the export as App.dsapp and the schema as Schema.json. It adds the
                // thumbnail only when that file exists and the cloud app JSON only when it is not
                // blank. The archive is disposed before any upload, so its central directory is
                // written and the file is complete.
                using (var archive = new ZipArchive(File.Create(Options.CloudAppFilePath), ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(Options.ExportFilePath, "App.dsapp");
                    ZipArchiveEntry archiveEntry = archive.CreateEntry("Schema.json");
                    using (var writer = new StreamWriter(archiveEntry.Open()))
                        await writer.WriteAsync(Options.CloudAppJsonSchema);
                    if (File.Exists(Options.CloudAppThumbnailPath))
                        archive.CreateEntryFromFile(Options.CloudAppThumbnailPath, ConfigurableCloudAppThumbnailName);
                    if (!String.IsNullOrWhiteSpace(Options.CloudAppJson))
                    {
                        archiveEntry = archive.CreateEntry(CloudApp.JsonFileName);
                        using (var writer = new StreamWriter(archiveEntry.Open()))
                            await writer.WriteAsync(Options.CloudAppJson);
                    }
                }

                // Without a cloud folder the package is only built locally and kept, because
                // Cleanup deletes it only when a folder was given.
                if (!string.IsNullOrWhiteSpace(Options.CloudFolderId))
                {
                    if (CancelTokenSource.Token.IsCancellationRequested)
                        return;
                    
                    RaiseProgress(DeploymentProgressEvent.UploadingContent);
                    var libraryClient = ZALVATRO.CloudClient.ContentLibrary.ContentLibraryClientFactory.CreateAppClient(
                        Options.ZalvatroCloudBaseUrl, Options.AccessTokenContainer, Options.ZalvatroCompanyId);
                    await libraryClient.UploadAppAsync(Options.CloudAppFilePath, Options.AppManifest.Id, 
                        Options.CloudFolderId, Options.AppManifest.Version, progress, CancelTokenSource.Token);
                }

                // The callback runs after packaging whether or not an upload happened. It is
                // skipped when a cancellation check returns early.
                Options.CloudAppCallback?.Invoke();
            }
        }

        /// <summary>
        /// The deployment type is restored synchronously. The deletions run on a worker task that
        /// is not awaited, and each failure there is only logged. The export file is deleted only
        /// in the two cloud modes, where it is an intermediate for the upload or the package. The
        /// configurable package is deleted only when it was uploaded to a cloud folder.
        /// </summary>
        private void Cleanup(MachineDeploymentType originalDeploymentType)
        {
            Machine.DeploymentType = originalDeploymentType;
            Task.Factory.StartNew(() =>
            {
                // Perform on worker thread to avoid impacting app.
                try { Directory.Delete(Machine.CustomDeploymentPath, true); }
                catch (Exception e) { Logger.Warn("Could not delete machine custom deployment path: " + Machine.CustomDeploymentPath, e); }
                if (Mode == DeploymentMode.ExportCloudApp || Mode == DeploymentMode.ExportConfigurableCloudApp)
                {
                    try { File.Delete(Options.ExportFilePath); } 
                    catch (Exception e) { Logger.Warn("Could not delete Cloud App temp file: " + Options.ExportFilePath, e); }
                }
                if (Mode == DeploymentMode.ExportConfigurableCloudApp)
                {
                    if (!String.IsNullOrWhiteSpace(Options.CloudFolderId))
                    {
                        try { File.Delete(Options.CloudAppFilePath); }
                        catch (Exception e) { Logger.Warn("Could not delete configurable Cloud Appmaker temp file: " + Options.CloudAppFilePath, e); }
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the worker task. For app publishes, the files are copied into the new deployment
        /// directory first, so the manifest written afterwards holds their local names. The channel
        /// exporter is closed even on failure or cancellation. The hash is added only after Close,
        /// over the finished file, and a cancellation between steps returns before it is added.
        /// </summary>
        private void WriteDsFile()
        {
            string exportPath = Deployment.NewDeploymentPath(Machine);
            
            if (IsAppPublish)
                PublishAppIntoDeployment(exportPath);

            if (CancelTokenSource.Token.IsCancellationRequested)
                return;

            try
            {   
                Options.ChannelExporter.CreateDsFile(Options.ExportFilePath, exportPath);
                if (IsAppPublish)
                {
                    if (CancelTokenSource.Token.IsCancellationRequested)
                        return;

                    Options.ChannelExporter.WriteData(Options.AppManifest, "Manifest.xml");
                }
            }
            finally
            {
                Options.ChannelExporter.Close();
            }
            
            if (IsAppPublish)
                AddHashToExport();
        }

        /// <summary>
        /// Hashes the finished export, then rewrites it as a copy of every entry plus a
        /// HashValue.txt entry holding that hash. The hash therefore covers the archive as it was
        /// before that entry was added. The copy is written to a GUID-named file in the temp
        /// folder, which then replaces the export.
        /// </summary>
        private void AddHashToExport()
        {
            byte[] hashSum = CryptNew.HashValue(Options.ExportFilePath);
            string strHashSum = CryptNew.HashToString(hashSum);

            string tempZipFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            using (var readStream = File.Open(Options.ExportFilePath, FileMode.Open))
            using (ZipArchive readArchive = new ZipArchive(readStream, ZipArchiveMode.Read))
            using (var writeStream = File.Open(tempZipFileName, FileMode.Create))
            using (ZipArchive writeArchive = new ZipArchive(writeStream, ZipArchiveMode.Create))
            {
                // The query is lazy, so each write entry is created only after the previous
                // entry's stream has been disposed. A ZipArchive in Create mode throws IOException
                // if a new entry is created while another is still open.
                foreach ((ZipArchiveEntry readEntry, ZipArchiveEntry writeEntry) in 
                    from readEntry in readArchive.Entries
                    let writeEntry = writeArchive.CreateEntry(readEntry.FullName)
                    select (readEntry, writeEntry))
                {
                    using (var reader = readEntry.Open())
                    using (var writer = writeEntry.Open())
                        reader.CopyTo(writer);
                }
                using (var sw = new StreamWriter(writeArchive.CreateEntry("HashValue.txt").Open()))
                    sw.WriteLine(strHashSum);
            }

            // replace zip file
            IO.MoveFile(tempZipFileName, Options.ExportFilePath, true, null);
        }

        /// <summary>
        /// Renames NewDeployment.xml to Deployment.xml when only the former exists; if both exist,
        /// it logs an error and leaves both in place. It then copies documentation, icons and
        /// additional files into the deployment directory. Finally it replaces the shared
        /// AppManifest's file entries with the local names, so the manifest later written into the
        /// export points at the copies.
        /// </summary>
        private void PublishAppIntoDeployment(string deploymentDirectoryPath)
        {
            string deploymentPath = Path.Combine(deploymentDirectoryPath, "Deployment.xml");
            string newDeploymentPath = Path.Combine(deploymentDirectoryPath, "NewDeployment.xml");
            if(File.Exists(newDeploymentPath))
            {
                if(File.Exists(deploymentPath))
                    Logger.ErrorFormat("WriteDsFile: Both {0} and {1} files exist.",  "Deployment.xml", "NewDeployment.xml");
                else
                    File.Move(newDeploymentPath, deploymentPath);
            }
            
            if (!String.IsNullOrEmpty(Options.AppManifest.DocumentationFile))
                PublishAppDocumentation(Options.AppManifest.DocumentationFile, deploymentDirectoryPath);

            if(Options.AppManifest.IconFiles != null)
            {
                // Deep clone the icon file metadata so as to not alter the source app manifest (it might be used again).
                var icons = new System.Collections.Generic.List<IconFile>();
                foreach(var i in Options.AppManifest.IconFiles)
                    icons.AddRange(PublishAppIconFile(i, deploymentDirectoryPath));

                // One source entry can expand to several icons, because a .dsapp source
                // contributes all of its icons.
                Options.AppManifest.IconFiles = icons.ToArray();

                // Check if smaller icon to save to Base64 string & manifest
                IconFile iconFile = Options.AppManifest.BestIconFile(16, 16);
                // The icon BestIconFile picks for 16x16 is embedded as Base64 only when it is at
                // most 100 pixels each way; a 64x64 icon is embedded, a 128x128 one is not. Its
                // FileName is now the local name, so it is read from the deployment directory. A
                // read failure is logged and leaves SmallIconData unchanged.
                if(iconFile != null && iconFile.Width <= 100 && iconFile.Height <= 100)
                {
                    try
                    {
                        Options.AppManifest.SmallIconData = Convert.ToBase64String(
                            File.ReadAllBytes(Path.Combine(deploymentDirectoryPath, iconFile.FileName)));
                    }
                    catch(Exception ex)
                    {
                        Logger.Error("DeploymentController: Failed to write SmallIconData.", ex);
                    }
                }
            }
            
            if (Options.AppManifest.AdditionalFiles != null)
            {
                var files = new System.Collections.Generic.List<string>();
                foreach (var f in Options.AppManifest.AdditionalFiles)
                    files.AddRange(PublishAppAdditionalFile(f, deploymentDirectoryPath));

                // The stored names are plain file names for copied files, or the names listed in a
                // source .dsapp's manifest.
                Options.AppManifest.AdditionalFiles = files.ToArray();
            }
        }

        /// <summary>
        /// For a .dsapp source, the embedded documentation is extracted as Documentation plus the
        /// embedded file's extension; if there is none, the manifest's documentation entry becomes
        /// null. Any other file is copied, overwriting, as Documentation plus its own extension, so
        /// guide.pdf becomes Documentation.pdf. The manifest then holds the local name.
        /// </summary>
        private void PublishAppDocumentation(string documentationFile, string deploymentDirectoryPath)
        {
            // If an App file, save the documentation as a separate file (*.pdf) so that it can be naitively display and not reliant on app support.
            string documentationFileName;
            if (".dsapp".Equals(Path.GetExtension(documentationFile), StringComparison.OrdinalIgnoreCase))
            {
                using (var app = new AppImport(documentationFile))
                using (var sourceStream = app.OpenDocumentation())
                {
                    if (sourceStream == null)
                    {
                        documentationFileName = null;
                        Logger.Warn("PublishApp: Documentation path was the app \"" + documentationFile +
                                    "\" but it didn't have a documentation file. Ignoring.");
                    }
                    else
                    {
                        documentationFileName = "Documentation" + Path.GetExtension(app.AppManifest.DocumentationFile);
                        using (var targetStream = File.Create(Path.Combine(deploymentDirectoryPath, documentationFileName)))
                            sourceStream.CopyTo(targetStream);
                    }
                }
            }
            else
            {
                documentationFileName = "Documentation" + Path.GetExtension(documentationFile);
                File.Copy(documentationFile, Path.Combine(deploymentDirectoryPath, documentationFileName), true);
            }

            Options.AppManifest.DocumentationFile = documentationFileName;
        }

        /// <summary>
        /// Returns the manifest entries that replace iconFile. A .dsapp source yields a clone of
        /// every icon in its manifest, each extracted into the deployment directory under its file
        /// name alone.
        /// </summary>
        private System.Collections.Generic.IEnumerable<IconFile> PublishAppIconFile(IconFile iconFile, string deploymentDirectoryPath)
        {
            // If an App file, extract all the icons and save them in the Deployment app folder.
            // Create new list so to not modify the app manifest as it might be used again.
            if (".dsapp".Equals(Path.GetExtension(iconFile.FileName), StringComparison.OrdinalIgnoreCase))
            {
                var icons = new System.Collections.Generic.List<IconFile>();
                
                using (var app = new AppImport(iconFile.FileName))
                {
                    foreach (var icon in app.AppManifest.IconFiles)
                    {
                        using (var sourceStream = app.OpenIconFile(icon))
                        using (var targetStream = File.Create(Path.Combine(deploymentDirectoryPath, Path.GetFileName(icon.FileName))))
                            sourceStream.CopyTo(targetStream);

                        // Create copy so to not modify app manifest as it might be used again.
                        icons.Add((IconFile)icon.Clone());
                    }
                }

                return icons;
            }

            // Copy the Icon, and store the dimensions in the Deployment.xml document.
            double width, height;
            if (iconFile.HasSize)
            {
                width = iconFile.Width;
                height = iconFile.Height;
            }
            else
            {
                // Need to get it from the image file.
                var size = Options.GetImageDimensions(iconFile.FileName);

                width = size.Item1;
                height = size.Item2;
            }

            // The local name encodes the size and keeps the extension, so 64 by 64 with .png gives
            // Icon_64x64.png. Two sources with the same size and extension map to the same name,
            // and the copy with overwrite leaves the later one.
            string localFileName = $"Icon_{width}x{height}{Path.GetExtension(iconFile.FileName)}";
            string copyIconFullName = Path.Combine(deploymentDirectoryPath, localFileName);
            File.Copy(iconFile.FileName, copyIconFullName, true);

            // Create copy so to not modify the app manifest as it might be used again.
            return Enumerable.Repeat(new IconFile { FileName = localFileName, Width = width, Height = height }, 1);
        }

        /// <summary>
        /// Copies into the Additional Files subfolder of the deployment directory. A .dsapp source
        /// has each listed file extracted under its file name alone, and returns the names as its
        /// manifest lists them, or an empty list when it lists none. Any other path is copied,
        /// overwriting, and returned as its file name alone.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> PublishAppAdditionalFile(string additionalFile, string deploymentDirectoryPath)
        {
            string additionalFilesDirectory = Path.Combine(deploymentDirectoryPath, "Additional Files");

            // If an App file, extract all the additional files and package them in the Deployment app folder.
            // Create new list so to not modify the app manifest as it might be used again.
            if (".dsapp".Equals(Path.GetExtension(additionalFile), StringComparison.OrdinalIgnoreCase))
            {
                var files = new System.Collections.Generic.List<string>();

                using (var app = new AppImport(additionalFile))
                {
                    if (app.AppManifest.AdditionalFiles == null) return files;

                    foreach (string fileInApp in app.AppManifest.AdditionalFiles)
                    {
                        using (var sourceStream = app.OpenAdditionalFile(fileInApp))
                        using (var targetStream = File.Create(Path.Combine(additionalFilesDirectory, Path.GetFileName(fileInApp))))
                            sourceStream.CopyTo(targetStream);

                        files.Add(fileInApp);
                    }

                    return files;
                }
            }

            // Copy the additional file.
            string extraFileName = Path.GetFileName(additionalFile);

            File.Copy(additionalFile, Path.Combine(additionalFilesDirectory, extraFileName), true);

            return Enumerable.Repeat(extraFileName, 1);
        }
    }
}
