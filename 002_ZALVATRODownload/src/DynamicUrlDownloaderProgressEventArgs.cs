using System;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.Caching;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZALVATRO.UtilWebApiClient;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Progress information for a download of a DynamicUrl value.
    /// </summary>
    public class DynamicUrlDownloaderProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Current number of bytes transferred.
        /// </summary>
        public readonly long Current;

        /// <summary>
        /// The total number of bytes in the download.
        /// </summary>
        public readonly long Total;

        /// <summary>
        /// The user-supplied state object of the download.
        /// 
        /// This object is available to event listener by way of the DynamicUrlDownloader object's UserState property.
        /// This property is for convenience only and may be used for any purpose.
        /// </summary>
        public readonly object UserState;

        public int PercentComplete
        {
            get
            {
                // Zero when Total is unknown or zero, so no division by zero happens. The 100L
                // multiply runs first in long arithmetic: 512 of 2048 bytes gives 51200 / 2048 =
                // 25, while Current / Total first would always truncate to 0.
                return this.Total > 0 ? (int) (100L * this.Current / this.Total) : 0;
            }
        }

        /// <summary>
        /// Values are stored as given; Current is not checked against Total, so a percentage above
        /// 100 is possible.
        /// </summary>
        public DynamicUrlDownloaderProgressEventArgs(long current, long total, object userState)
        {
            this.Current = current;
            this.Total = total;
            this.UserState = userState;
        }
    }
}
