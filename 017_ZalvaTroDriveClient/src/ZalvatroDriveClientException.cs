/*
 * Wraps a failed delete or duplicate call, keeping the inner exception's message and the download
 * URL involved.
 */
using System;

namespace ZalvaTro.DriveClient
{
    public class ZalvatroDriveClientException : Exception
    {
        public ZalvatroDriveClientException(Exception ex, string downloadUrl) : base(ex.Message, ex)
        {
            DownloadUrl = downloadUrl;
        }

        public string DownloadUrl { get; private set; }
    }
}
