using System;
using System.Timers;
using ContentManager.DataModel;
using Signage.Contents;

namespace Signage.Sync
{
    /// <summary>
    /// A content synchronizer that maintains the current content index
    /// and sends that index to the synchronization group.
    /// </summary>
    internal class ContentSyncLeader : ContentSyncer
    {
        /// <summary>
        /// -1 means there is no valid index, and sends are suppressed while it stays negative.
        /// </summary>
        private int _contentIndex = -1;
        private System.Timers.Timer _timer;
        private bool _hasLoggedSendContentSyncError;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="provider">
        /// A content sync provider that mediates access to content, players,
        /// and operations.</param>
        /// <param name="multicastHandler">
        /// Component that handles incoming signals about the sync status.</param>
        /// <param name="syncGroupName">
        /// The name of the group this content syncer is a member of.</param>
        public ContentSyncLeader(
            ContentSyncProvider provider,
            PlaylistPlayerMulticastHandler multicastHandler,
            string syncGroupName)
            : base(provider, multicastHandler, syncGroupName)
        {}

        /// <summary>
        /// The periodic resend is stopped before the index is re-read. If the new index is
        /// negative, the timer stays stopped and nothing is sent.
        /// </summary>
        protected override void HandleContentPlayerChanged(ContentPlayer contentPlayer)
        {
            // Stops if it was running
            this.StopTimer();
            // Get current index and tell the playlist to update its sync state.
            if (this.UpdateContentIndex())
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug(
                        $"{nameof(ContentSyncLeader)}: sending sync index {this._contentIndex} for {contentPlayer.Content}.");
                }
                // Sends once right away on each content change. The timer then repeats the same
                // index until the next change.
                this.SendContentSyncMessageAsync();
                this.StartTimer(contentPlayer);
            }
        }

        private bool UpdateContentIndex()
        {
            this._contentIndex = this.Provider.ContentSetPlayer.CurrentIndex;
            if (this._contentIndex < 0)
            {
                Logging.Logger.Error(
                    $"{nameof(ContentSyncLeader)}.{nameof(HandleContentPlayerChanged)}: " +
                    $"current index reported as {this._contentIndex}.");
                return false;
            }
            return true;
        }

        // This is apparently not enough. Sync messages are being dropped,
        // because during high-bandwidth video playback, the sync thread just dies.
        // For now, this timer task will correct it.
        private void StopTimer()
        {
            if (this._timer != null)
            {
                this._timer.Enabled = false;
            }
        }

        private void StartTimer(ContentPlayer contentPlayer)
        {
            // The timer is created once, so its interval comes from the first content player's
            // variables. Later players reuse that interval.
            if (this._timer == null)
            {
                this._timer = new System.Timers.Timer
                {
                    AutoReset = true,
                    Interval = this.TimerInterval(contentPlayer).TotalMilliseconds,
                };
                this._timer.Elapsed += SendSyncTimer_Elapsed;
            }
            this._timer.Enabled = true;
        }

        // Returns the duration of time between reiteration of sync group indices.
        // May be specified in a variable; if not defined then a default  value will be used.
        private const string SyncIntervalSecsVarName = "SyncIntervalSecs";
        /// <summary>
        /// The SyncIntervalSecs variable is parsed with the current culture. For example, "0.5"
        /// gives 500 ms, while "0", "-2" or unparsable text fall back to 1 second with a warning.
        /// </summary>
        private TimeSpan TimerInterval(ContentPlayer cp)
        {
            const double defaultTimerIntervalSeconds = 1;
            TimeSpan timerInterval = TimeSpan.FromSeconds(defaultTimerIntervalSeconds);
            string syncIntervalSecsValue;
            if (cp.Context.TryGetVariableValue(SyncIntervalSecsVarName, out syncIntervalSecsValue))
            {
                double timerIntervalSeconds;
                if (double.TryParse(syncIntervalSecsValue, out timerIntervalSeconds))
                {
                    if (timerIntervalSeconds > 0)
                    {
                        timerInterval = TimeSpan.FromSeconds(timerIntervalSeconds);
                    }
                    else
                    {
                        Logging.Logger.Warn(
                            $"{nameof(ContentSyncLeader)}: Invalid {SyncIntervalSecsVarName} value {timerIntervalSeconds}." +
                            $" Using default value of {timerInterval}.");
                    }
                }
                else
                {
                    Logging.Logger.Warn(
                        $"{nameof(ContentSyncLeader)}: Could not parse {SyncIntervalSecsVarName} value \"{syncIntervalSecsValue}\"." +
                        $" Using default value of {timerInterval}.");
                }
            }
            return timerInterval;
        }

        /// <summary>
        /// Timers.Timer raises Elapsed on a thread-pool thread, so the send is marshaled through
        /// the provider.
        /// </summary>
        private void SendSyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Must invoke on main thread
            Provider.BeginInvoke(new Action(this.SendContentSyncMessageAsync));
        }

        private void SendContentSyncMessageAsync()
        {
            // Also guards sends that were queued by the timer but run after Dispose has reset the
            // index.
            if (this.IsDisposed || this._contentIndex < 0)
            {
                return;
            }
            try
            {
                MulticastHandler.SendContentSyncMessage(RootSyncGroupName, this._contentIndex);
            }
            catch (Exception e1)
            {
                // Only the first failure is logged for this leader. Later failures are swallowed
                // silently, so a send error that keeps happening shows up only once in the log.
                if (!this._hasLoggedSendContentSyncError)
                {
                    Logging.Logger.Error(
                        $"{nameof(ContentSyncLeader)}: error sending sync index. " +
                        $"This is usually due to a multicast address not being specified.",
                        e1);
                    this._hasLoggedSendContentSyncError = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
            {
                return;
            }
            // Reset before the timer is torn down, so a send already queued through BeginInvoke
            // finds a negative index and does nothing.
            this._contentIndex = -1;
            if (disposing && this._timer != null)
            {
                this._timer.Elapsed -= this.SendSyncTimer_Elapsed;
                this._timer.Dispose();
                this._timer = null;
            }
            base.Dispose(disposing);
        }
    }
}
