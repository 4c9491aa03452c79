/*
 * Accumulates counts of rendering problems and frame totals for one video, identified by Path. The
 * three problem counters are simply incremented, and index mismatches are counted the same way.
 * The two frame totals are overwritten with the latest value passed in. Lock timeouts and index
 * mismatches also log a debug line immediately. WriteToLog reports everything in one debug entry.
 */
using static Logging;

namespace ZalvaTro.PlayerViewWpf.Video
{
    internal class ComServerRendererStatistics
    {
        /// <summary>
        /// Nothing resets these counters, so they accumulate for the life of the instance.
        /// </summary>
        private int _invalidRenderTargetIndexCount;
        private int _lockTimeoutCount;
        private int _frontBufferUnavailableCount;
        private int _predictedIndexMismatchCount;
        /// <summary>
        /// Overwritten both by RecordTotalZalvaTroMoviePlayerFramesDrawn and by
        /// RecordPredictedFrameCountMismatch, so it holds the most recent value from either method.
        /// </summary>
        private int _zalvatroMoviePlayerFrameDrawn;
        private int _contentPlayerFramesDrawn;

        public string Path { get; set; }

        public ComServerRendererStatistics()
        {
        }

        public void RecordInvalidRenderTargetIndex()
        {
            _invalidRenderTargetIndexCount++;
        }

        public void RecordLockTimeout()
        {
            _lockTimeoutCount++;
            if (Logger.IsDebugEnabled)
                Logging.Logger.Debug("SharedTextureComServerRenderer: failed to acquire lock in time.");
        }

        /// <summary>
        /// Front Buffer is the texture to which currently is being written, so we can't render the current
        /// frame with that.
        /// </summary>
        public void RecordFrontBufferUnavailable()
        {
            _frontBufferUnavailableCount++;
        }

        public void RecordPredictedFrameCountMismatch(int predictedIndex, int predictedFramesDrawn, int currentIndex, int zalvatroMPFramesDrawn)
        {
            // Besides counting the mismatch, this records the player's frame total reported at
            // that moment.
            _zalvatroMoviePlayerFrameDrawn = zalvatroMPFramesDrawn;
            _predictedIndexMismatchCount++;
            if (Logger.IsDebugEnabled)
                Logger.DebugFormat("The predicted index from the last successful render is not the current index, so we're late showing frames. Predicted Index: {0}\tTotal CP Frames Drawn:{1}\tActual: {2}\tZalvaTro Movie Player Frames Drawn:{3}",
                    predictedIndex, predictedFramesDrawn, currentIndex, zalvatroMPFramesDrawn);
        }

        public void RecordTotalZalvaTroMoviePlayerFramesDrawn(int framesDrawn)
        {
            _zalvatroMoviePlayerFrameDrawn = framesDrawn;
        }

        public void RecordTotalContentPlayerFramesDrawn(int framesDrawn)
        {
            _contentPlayerFramesDrawn = framesDrawn;
        }

        public void WriteToLog()
        {
            // Writes only when debug logging is on. Entries are separated by CRLF, and the first
            // placeholder is Path.
            if (Logger.IsDebugEnabled)
                Logger.DebugFormat("Video statistics for {0}:\r\nInvalid render target index count = {1}\r\nLock timeout count = {2}\r\nFront buffer unavailable count = {3}\r\nPredicted index error count = {4}\r\nTotal ZalvaTro Movie Player Frames Drawn = {5}\r\nTotal Content Player Frames Drawn = {6}\r\n",
                    Path, _invalidRenderTargetIndexCount, _lockTimeoutCount, _frontBufferUnavailableCount, _predictedIndexMismatchCount, _zalvatroMoviePlayerFrameDrawn,
                    _contentPlayerFramesDrawn);
        }
    }
}
