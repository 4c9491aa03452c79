using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZalvaTro.DriveClient
{
    /// <summary>
    /// Only two states exist, and there is no idle or finished value, so once an operation ends the
    /// client stays in Executing.
    /// </summary>
    public enum ZalvatroDriveClientState
    {
        Connecting,
        Executing
    }

    /// <summary>
    /// Passed to FetchDrivesAsync to choose which drives are listed.
    /// </summary>
    public enum ZalvatroDriveClientPermission
    {
        Upload,
        Quota
    }

    /// <summary>
    /// Contract for drive clients. Every asynchronous call takes a cancellation token, and State
    /// changes are announced through StateChanged.
    /// </summary>
    public interface IZalvatroDriveClient
    {
        /// <summary>
        /// Gets the Current state.
        /// </summary>
        ZalvatroDriveClientState State { get; }

        /// <summary>
        /// Authenticate and retrieve security token for communication with ZalvaTro Drive.
        /// </summary>
        Task<OperationAuthData> TestConnection(string instanceType, CancellationToken cancelToken);

        /// <summary>
        /// Transfer file to ZalvaTro Drive asynchronously.
        /// </summary>
        Task<string> UploadFileAsync(UploadRequest request, IProgress<int> onProgressChanged, CancellationToken cancelToken);

        /// <summary>
        /// Delete file on ZalvaTro Drive asynchronously.
        /// </summary>
        Task DeleteFileAsync(DeleteOrDuplicateRequest request, CancellationToken cancelToken);

        /// <summary>
        /// Duplicate file on ZalvaTro Drive asynchronously.
        /// </summary>
        Task DuplicateFileAsync(DeleteOrDuplicateRequest request, CancellationToken cancelToken);

        /// <summary>
        /// Fetch Quota Report asynchronously.
        /// </summary>
        Task<QuotaReport> FetchQuotaReportAsync(string instanceType, CancellationToken cancelToken);

        /// <summary>
        /// Fetch list of available drives on server.
        /// </summary>
        Task<IEnumerable<string>> FetchDrivesAsync(string instanceType, ZalvatroDriveClientPermission permission, CancellationToken cancelToken);

        /// <summary>
        /// Client state changed.
        /// </summary>
        event EventHandler<StateChangedEventArgs> StateChanged;
    }
}
