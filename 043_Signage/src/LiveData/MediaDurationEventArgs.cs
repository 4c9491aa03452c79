/*
 * Event data pairing a fixed media path with a settable, initially null duration.
 */
using System;

namespace Signage.LiveData
{
    public class MediaDurationEventArgs : EventArgs
    {
        public string MediaPath { get; }
        public TimeSpan? Duration { get; set; }

        public MediaDurationEventArgs(string mediaPath)
        {
            MediaPath = mediaPath;
        }
    }
}
