/*
 * Downloads a software update package for one update event and unpacks it into a fresh temporary
 * directory, reporting progress as it goes. Execute asks the update service for the package URL,
 * streams the file through DownloadOperation, extracts it and returns the directory, which the
 * caller then owns. On failure the directory is removed and null is returned. Status messages go
 * to the reporter with the event id, and reporting errors are logged and ignored. Dispose cancels
 * a running Execute through the shared cancellation source and stops further progress reports.
 */
using ZALVATRO.UtilWebApiClient;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    internal class SoftwareUpdate : IDisposable
    {
        private readonly ISoftwareUpdateService _service;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly string _companyId;
        private readonly string _deviceId;
        private readonly SoftwareUpdateInfo _info;
        private readonly ISoftwareUpdateStatusReporter _reporter;

        public SoftwareUpdate(
            string companyId, 
            string deviceId, 
            SoftwareUpdateInfo info, 
            string accessToken,
            ISoftwareUpdateStatusReporter reporter,
            IHttpClientFactory httpClientFactory
        ) {
            _httpClientFactory = httpClientFactory;
            _companyId = companyId ?? throw new ArgumentNullException(nameof(companyId));
            _deviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
            _info = info ?? throw new ArgumentNullException(nameof(info));
            _reporter = reporter ?? throw new ArgumentNullException(nameof(reporter));
            // A configured Settings.SoftwareUpdateServiceFactory takes precedence. The access
            // token is used only when the default service is built.
            _service = Settings.SoftwareUpdateServiceFactory?.Invoke()
                ?? new DefaultSoftwareUpdateService(_httpClientFactory, accessToken);
        }

        /// <summary>
        /// This holds the source for the Execute call currently running so that Dispose can cancel
        /// it. It is null between runs.
        /// </summary>
        private CancellationTokenSource? _cancelSource;

        /// <summary>
        /// Downloads and unzips a software update
        /// after notifying the server at various stages.
        /// </summary>
        /// <returns>Update package directory, if created</returns>
        public async Task<DirectoryInfo?> Execute()
        {
            // Each call gets a new source. Keeping a local copy lets finally dispose this call's
            // source even if the field has been replaced.
            var cancelSource = _cancelSource = new CancellationTokenSource();
            var cancelToken = cancelSource.Token;
            try
            {
                Logging.LogAdmin("Starting software update for event " + _info.EventId + ".");
                ReportStatus(SoftwareUpdateStatus.InProgress, "Starting software update. Retrieving URL of package.");
                string url = await _service.GetPackageUrl(_companyId, _deviceId, cancelToken).ConfigureAwait(false);
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("SoftwareUpdate: Package URL: " + url + ".");
                }
                ReportStatus(SoftwareUpdateStatus.InProgress, "Downloading software update package.");
                var packageDir = await DownloadAndUnzipPackage(url, cancelToken).ConfigureAwait(false);
                ReportStatus(SoftwareUpdateStatus.InProgress, "Software update package downloaded. Executing update.");
                return packageDir;
            }
            catch (OperationCanceledException cancelEx) when (cancelEx.CancellationToken == cancelToken)
            {
                Logging.Logger.Warn("Software update operation was canceled.");
                return null;
            }
            catch (Exception exc)
            {
                Logging.Logger.Error("Error updating software.", exc);
                ReportStatus(SoftwareUpdateStatus.Failed, "Error updating software: " + exc.Message);
                return null;
            }
            finally
            {
                // The field is cleared before disposal, so a later Dispose finds no source to
                // cancel.
                _cancelSource = null;
                cancelSource.Dispose();
            }
        }

        /// <summary>
        /// Downloads the package from the URL and unzips its contents.
        /// </summary>
        /// <returns>Path to package directory</returns>
        private async Task<DirectoryInfo> DownloadAndUnzipPackage(string url, CancellationToken cancelToken)
        {
            // The zip is downloaded into the same directory it is unpacked into. Success deletes
            // only the zip; any failure deletes the whole directory and rethrows for Execute to
            // report.
            var packageDir = CreatePackageDirectory();
            var packageFilePath = Path.Combine(packageDir.FullName, "package.zip");
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("SoftwareUpdate: Downloading to package file " + packageFilePath);
            }
            try
            {
                await DownloadPackage(url, packageFilePath, cancelToken).ConfigureAwait(false);
                await UnzipPackage(packageFilePath, packageDir, cancelToken).ConfigureAwait(false);
                DeletePackageFile(packageFilePath);
                return packageDir;
            }
            catch
            {
                DeletePackageDirectory(packageDir);
                throw;
            }
        }

        private static DirectoryInfo CreatePackageDirectory()
        {
            // GetRandomFileName gives each update its own new directory under the temp path.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            return Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Downloads the software update package from the specified URL.
        /// </summary>
        /// <param name="url">Package URL</param>
        /// <param name="packageFilePath">Where to save the downloaded file</param>
        private async Task DownloadPackage(string url, string packageFilePath, CancellationToken cancelToken)
        {
            var httpClient = _httpClientFactory.GetHttpClient(url, null, TimeSpan.FromMinutes(15), true);
            using var response = await httpClient.GetAsync(url, cancelToken).ConfigureAwait(false);
            // ContentLength is null when the response has no Content-Length header, and
            // DownloadOperation receives it as is.
            long? maybeContentLength = response.Content.Headers.ContentLength;
            using var downloadStream = await response.Content.ReadAsStreamAsync(cancelToken).ConfigureAwait(false);
            // The using declarations dispose the file, then the download stream, then the
            // response, at method end after the copy has finished.
            using var packageFile = File.Create(packageFilePath);
            await DownloadOperation.Execute(
                downloadStream,
                packageFile,
                maybeContentLength,
                TimeSpan.FromSeconds(10),
                DownloadPackageCallback,
                cancelToken
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Callback function for DownloadPackage().
        /// Periodically notifies the service about the progress of the download.
        /// </summary>
        /// <param name="progress">Progress information</param>
        private void DownloadPackageCallback(DownloadOperationProgress progress)
        {
            // After Dispose, progress callbacks stop reporting even while the download is still
            // finishing.
            if (IsDisposed)
            {
                return;
            }
            // Percentage and time-remaining text is used when the progress says a rate can be
            // computed; otherwise the raw byte count and elapsed time are reported.
            string message = progress.CanComputeRate
                ? $"{progress.PercentComplete}% downloaded. Estimated time remaining: {progress.TimeRemaining}."
                : $"{progress.CurrByteCount} bytes downloaded in {progress.Elapsed}";
            ReportStatus(SoftwareUpdateStatus.InProgress, message);
        }

        private static async Task UnzipPackage(string packageFilePath, FileSystemInfo packageDir, CancellationToken cancelToken)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("SoftwareUpdate: Opening package zip " + packageFilePath);
            }
            var baseDir = Path.GetFullPath(packageDir.FullName);
            // The trailing separator makes the prefix check exact. Against base "…\abc\", an entry
            // resolving to "…\abc2\f" fails the check, whereas it would pass against "…\abc".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            using var archive = ZipFile.OpenRead(packageFilePath);
            foreach (var entry in archive.Entries)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("SoftwareUpdate: Writing package zip entry " + entry.FullName);
                }
                // GetFullPath resolves ".." segments, so an entry such as "../x.dll" lands outside
                // baseDir and throws InvalidDataException. DownloadAndUnzipPackage then deletes
                // the directory.
                var entryPath = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
                if (!entryPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException("Package zip entry \"" + entry.FullName + "\" is outside the package directory.");
                }
                // An entry with an empty Name has a FullName ending in a slash and stands for a
                // directory, so only that directory is created.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(entryPath);
                    continue;
                }
                // Parent directories are created first because file entries can appear without
                // their own directory entries. File.Create overwrites any existing file.
                Directory.CreateDirectory(Path.GetDirectoryName(entryPath)!);
                using var entryStream = entry.Open();
                using var entryFile = File.Create(entryPath);
                await entryStream.CopyToAsync(entryFile, 81920, cancelToken).ConfigureAwait(false);
            }
        }

        private static void DeletePackageFile(string packageFilePath)
        {
            try
            {
                File.Delete(packageFilePath);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error deleting update package file \"" + packageFilePath + "\". Ignoring.", ex);
            }
        }

        public static void DeletePackageDirectory(DirectoryInfo packageDir)
        {
            try
            {
                // Being public and static, this method can also remove a directory that Execute
                // returned. Errors are logged, not thrown.
                packageDir.Delete(true);    // recursive
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error deleting update package directory \"" + packageDir.FullName + "\". Ignoring.", ex);
            }
        }

        private async Task ReportStatus(SoftwareUpdateStatus status, string message)
        {
            // Reporter failures are logged as warnings and never reach the update flow, so a
            // broken status channel does not stop the download.
            try
            {
                await _reporter.SendSoftwareUpdateStatus(status, message, _info.EventId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Error reporting update status. Ignoring and continuing.", ex);
            }
        }

        private bool IsDisposed { get; set; }

        ~SoftwareUpdate()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose does any work. It cancels the running Execute's token, which
        /// ends in Execute's cancel path, and sets IsDisposed to mute progress reports. The
        /// finalizer path does nothing. Exceptions from Cancel, such as those thrown by registered
        /// callbacks, are logged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    _cancelSource?.Cancel();
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("SoftwareUpdate: Error disposing of CTS.", ex);
                }
                IsDisposed = true;
            }
        }
    }
}
