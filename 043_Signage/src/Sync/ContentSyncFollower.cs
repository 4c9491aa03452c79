/*
 * Keeps a follower player's content in step with its sync group by reacting to index updates from
 * the multicast handler and by gating each content start on the group's last received index. When
 * a start is about to happen at an index that differs from the group's, the start operation is put
 * on hold in a single pending slot. The next group update either releases that held start (indexes
 * match) or drops it and plays the candidate at the group's index instead. With nothing held, an
 * update that differs from the current index restarts playback at the group's index.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;
using Signage.ContentSets;
using Signage.Contents;

namespace Signage.Sync
{
    /// <summary>
    /// A content synchronizer that follows the content of the sync group.
    /// </summary>
    internal class ContentSyncFollower : ContentSyncer
    {
        /// <summary>
        /// Holds at most one start operation that is waiting for a matching group index; set by
        /// TellStartOperationToWait and taken out by CheckSyncGroupIndex.
        /// </summary>
        private PendingStartOperation _pendingStartOp;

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
        public ContentSyncFollower(
            ContentSyncProvider provider,
            PlaylistPlayerMulticastHandler multicastHandler,
            string syncGroupName)
            : base(provider, multicastHandler, syncGroupName)
        {
            // Subscribing before reading the stored state means an update arriving from this point
            // on is not missed.
            MulticastHandler.GroupIndexChanged += PlaylistMulticastHandler_GroupIndexChanged;
            SyncGroupState existingGroupState;
            // A group state received before this follower existed is applied right away instead of
            // waiting for the next message.
            if (MulticastHandler.TryGetGroupState(this.RootSyncGroupName, out existingGroupState))
            {
                this.CheckSyncGroupIndex(existingGroupState);
            }
        }

        //
        // Handle receiving sync messages. These messages mean the parent channel (where the
        // message came from) has changed the playing content of the sync group. Need to
        // compare key values and then take appropriate action.
        //
        private void PlaylistMulticastHandler_GroupIndexChanged(
            object sender, FieldEventArgs<SyncGroupState> groupState)
        {
            // Updates are ignored while the provider is inactive, so nothing is started or held
            // for an inactive region.
            if (!this.Provider.IsActive)
            {
                return;
            }
            SyncGroupState syncGroupState = groupState.Value;
            // Group names are compared without regard to case, so "Lobby" and "LOBBY" address the
            // same group.
            if (!ZalvaTro.Base.Text.StringsMatch(
                this.RootSyncGroupName, syncGroupState.GroupName,
                StringComparison.InvariantCultureIgnoreCase))
            {
                // This syncer is not interested in this sync group
                return;
            }
            this.CheckSyncGroupIndex(syncGroupState);
        }

        private void CheckSyncGroupIndex(SyncGroupState groupState)
        {
            // Both paths below rely on this check: a non-null set player and a non-negative index.
            if (!this.VerifyGroupStateSanity(groupState))
            {
                return;
            }
            // Grab and clear out pending operation field
            PendingStartOperation pendingOp = this._pendingStartOp;
            // Clearing the slot before acting means a held start is resumed or replaced at most
            // once, even if further updates arrive.
            this._pendingStartOp = null;
            if (pendingOp != null)
            {
                // This signage player is waiting to start content until the sync
                // group that it belongs to is in sync.
                this.ResumePendingStartOperation(groupState, pendingOp);
                return;
            }
            // No pending op. Check if this player is already in sync with the
            // sync sync group, and start content if not.
            this.CheckSyncGroupWithCurrentContent(groupState);
        }

        /// <summary>
        /// Returns false, logging an error for the last two cases, when the provider is inactive,
        /// there is no set player, or the index is negative; callers then do nothing.
        /// </summary>
        private bool VerifyGroupStateSanity(SyncGroupState groupState)
        {
            if (!this.Provider.IsActive)
            {
                return false;
            }
            if (this.Provider.ContentSetPlayer == null)
            {
                Logging.Logger.Error(
                    $"{nameof(ContentSyncFollower)}.{nameof(VerifyGroupStateSanity)}: " +
                    $"active ContentSetPlayer is null for region \"{this.Provider.RegionDescription}\".");
                return false;
            }
            if (groupState.LastIndexReceived < 0)
            {
                Logging.Logger.Error(
                    $"{nameof(ContentSyncFollower)}.{nameof(VerifyGroupStateSanity)}: " +
                    $"sync index is {groupState.LastIndexReceived} for region \"{this.Provider.RegionDescription}\".");
                return false;
            }
            return true;
        }

        private void ResumePendingStartOperation(
            SyncGroupState groupState, PendingStartOperation pendingStartOp)
        {
            // On a mismatch the held operation is not resumed. For example, held at index 2 with
            // the group at 3, TryResume returns false and candidate 3 is played instead.
            if (!pendingStartOp.TryResume(groupState))
            {
                this.StartContentAtSyncGroupIndex(groupState);
            }
        }

        private void StartContentAtSyncGroupIndex(SyncGroupState groupState)
        {
            ContentSetPlayer setPlayer = this.Provider.ContentSetPlayer;
            int targetContentIndex = groupState.LastIndexReceived;
            int candidateCount = setPlayer.CandidateCount;
            // The index has already been checked as non-negative, so only the upper bound is
            // tested here. For example, an index of 5 with 5 candidates (valid 0–4) returns
            // without playing anything.
            if (targetContentIndex >= candidateCount)
            {
                // This can happen when sync indexes outpace follower feed refresh.
                // Not fatal.
                if (Logging.IsDebugEnabled)
                {
                    // Picks the singular or plural word for the debug message.
                    string denoter = candidateCount == 1 ? "candidate" : "candidates";
                    Logging.Logger.Debug(
                        $"{nameof(ContentSyncFollower)}.{nameof(StartContentAtSyncGroupIndex)}: " +
                        $"sync index is {targetContentIndex} " +
                        $"but current set player for region \"{this.Provider.RegionDescription}\" " +
                        $"only has {candidateCount} {denoter}." +
                        $" This is likely due to the follower content feed refreshing its contents simultaneous" +
                        $" to receiving a new sync index, in which case this is a benign message, but could be due" +
                        $" to mismatched content sets in leader/follower.");
                }
                return;
            }
            ScheduledContent targetContent = setPlayer.CandidateAt(targetContentIndex);
            // The provider carries out the actual switch, which fires a new before-start event and
            // passes back through HandleContentPlayerBeforeStart.
            this.Provider.PlayScheduledContent(targetContent);
        }

        private void CheckSyncGroupWithCurrentContent(SyncGroupState groupState)
        {
            int currentIndex = this.Provider.ContentSetPlayer.CurrentIndex;
            // Matching indexes mean the follower is already showing the group's content, so
            // playback is left as it is.
            if (currentIndex == groupState.LastIndexReceived)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug(
                        $"{nameof(ContentSyncFollower)}: index values {groupState.LastIndexReceived} match" +
                        $" for region \"{this.Provider.RegionDescription}\". Already in sync, no action taken.");
                }
                return;
            }
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug(
                    $"{nameof(ContentSyncFollower)}: current index is {currentIndex}" +
                    $" and sync index is {groupState.LastIndexReceived}" +
                    $" for region \"{this.Provider.RegionDescription}\". Stopping content and syncing.");
            }
            this.StartContentAtSyncGroupIndex(groupState);
        }

        /// <summary>
        /// Runs before each content start. Returning without holding the operation lets the start
        /// go ahead; on a mismatch the start is held until a group update with the same index
        /// arrives.
        /// </summary>
        protected override void HandleContentPlayerBeforeStart(BeforeStartEventArgs beforeStartArgs)
        {
            int currentContentIndex = this.Provider.ContentSetPlayer.CurrentIndex;
            if (currentContentIndex < 0)
            {
                Logging.Logger.Error(
                    $"{nameof(ContentSyncFollower)}.{nameof(HandleContentPlayerBeforeStart)}: " +
                    $"current index reported as {currentContentIndex}.");
                // With a negative current index the start is neither compared nor held, so it
                // proceeds.
                return;
            }
            // Creates an empty state for the group if no message has been received yet, so the
            // comparison below always has a state to read.
            SyncGroupState groupState = this.MulticastHandler.GetOrCreateGroupState(this.RootSyncGroupName);
            if (groupState.LastIndexReceived != currentContentIndex)
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug(
                        $"{nameof(ContentSyncFollower)}: sync state for {beforeStartArgs.ContentPlayer.Content}:" +
                        $" last index received {groupState.LastIndexReceived}" +
                        $" does not equal current index {currentContentIndex}. Waiting.");
                }
                // The content was requested, but we got out of sync.
                // Put a hold on the content playback.
                this.TellStartOperationToWait(beforeStartArgs.Operation, currentContentIndex);
                return;
            }
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug(
                    $"{nameof(ContentSyncFollower)}: sync index for {beforeStartArgs.ContentPlayer.Content} " +
                    $"matches. Playing.");
            }
        }

        private void TellStartOperationToWait(StartOperation startOperation, int contentIndex)
        {
            // Only one held start is kept. An older one is passed to Discard, which logs it, and
            // the newer operation takes its place.
            if (this._pendingStartOp != null)
            {
                this._pendingStartOp.Discard();
                this._pendingStartOp = null;
            }
            // Create an encapsulation of the start operation and index
            var pendingStartOp = new PendingStartOperation(startOperation, contentIndex);
            this._pendingStartOp = pendingStartOp;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing stops the handler from reaching this instance after disposal and
                // lets the handler drop its reference to it.
                MulticastHandler.GroupIndexChanged -= PlaylistMulticastHandler_GroupIndexChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A pending start operation for the synchronizer.
        /// </summary>
        private class PendingStartOperation
        {
            /// <summary>
            /// The start operation being held; SyncRequired is called on it at construction and
            /// SyncReceived only when the indexes match.
            /// </summary>
            private readonly StartOperation _operation;
            /// <summary>
            /// The set-player index the held content would start at; compared against each later
            /// group index.
            /// </summary>
            private readonly int _contentIndex;

            public PendingStartOperation(StartOperation operation, int contentIndex)
            {
                this._operation = operation ?? throw new ArgumentNullException(nameof(operation));
                this._contentIndex = contentIndex;
                // Called as soon as the wrapper exists, so every start recorded as pending is put
                // on hold.
                this._operation.SyncRequired();
            }

            /// <summary>
            /// Returns true and releases the hold when the group index equals the held index;
            /// otherwise returns false without touching the operation, leaving the caller to play
            /// the group's index.
            /// </summary>
            public bool TryResume(SyncGroupState groupState)
            {
                // pop waiting content operation if content is waiting
                if (groupState.LastIndexReceived == this._contentIndex)
                {
                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug(
                            $"{nameof(ContentSyncFollower)}: index values {groupState.LastIndexReceived} match" +
                            $" for region {this._operation.Player.HostRegionPlayer?.ScheduledRegion}. Resuming start" +
                            $" operation for content {this._operation.Player}.");
                    }
                    this._operation.SyncReceived();
                    return true;
                }
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug(
                        $"{nameof(PendingStartOperation)}.{nameof(TryResume)}: " +
                        $"sync index {groupState.LastIndexReceived} " +
                        $"does not match pending start-op index {this._contentIndex}. " +
                        $"Canceling operation and starting content at sync index.");
                }
                return false;
            }

            /// <summary>
            /// Only writes an error log entry naming the player whose held start is being replaced.
            /// </summary>
            public void Discard()
            {
                Logging.Logger.Error(
                    $"{nameof(ContentSyncFollower)}: start operation for {this._operation.Player} " +
                    $"already exists. Discarding and replacing.");
            }
        }
    }
}
