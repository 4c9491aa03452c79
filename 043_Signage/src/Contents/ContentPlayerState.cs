/*
 * Tracks one play of a content player through before-start, after-start, transitioning-out and
 * stopped, using timestamps and a start operation. Each transition checks the values set so far
 * and either throws or returns false when called out of order. Stopping is allowed from any
 * earlier state. The transaction id and guid created at before-start go into the start and stop
 * event args, so those events can be matched up. Nothing resets the timestamps, so once stopped,
 * an instance cannot start again.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Util;

namespace Signage.Contents
{
class ContentPlayerState
    {
        private readonly ContentPlayer _owner;
        private StartOperation? _startOperation;
        private DateTime? _whenStarted;
        /// <summary>
        /// Stays -1 until TransitionToBeforeStart assigns a new id.
        /// </summary>
        private long _transactionId = -1L;
        private Guid _transactionGuid;
        private DateTime? _whenTransitionedOutUtc;
        private DateTime? _whenStopped;

        public ContentPlayerState(ContentPlayer owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        /// <summary>
        /// Stays true while transitioning out, because only a stop ends playing.
        /// </summary>
        public bool IsPlaying { get { return _whenStarted != null && _whenStopped == null; } }
        public bool CanTransitionToPlaying
        {
            get { return _startOperation == null && _whenStarted == null && _whenTransitionedOutUtc == null && _whenStopped == null; }
        }
        public StartOperation? StartOperation { get { return _startOperation; } }
        public BeforeStartEventArgs TransitionToBeforeStart()
        {
            if (!CanTransitionToPlaying)
            {
                throw new InvalidOperationException("ContentPlayerState: Cannot transition to playing.");
            }

            _transactionId = PlayLogItem.NewTransactionId();
            _transactionGuid = Guid.NewGuid();
            _startOperation = new StartOperation(_owner);
            return new BeforeStartEventArgs(_startOperation, _transactionId, _transactionGuid);
        }
        /// <summary>
        /// Has no guard, so calling it before TransitionToBeforeStart yields a null operation and
        /// transaction id -1.
        /// </summary>
        public StartingEventArgs TransitionToStarting()
        {
            return new StartingEventArgs(_startOperation, _transactionId, _transactionGuid);
        }
        /// <summary>
        /// Returns false instead of throwing, so a repeated or late start notification is ignored.
        /// It does not require the before-start step to have run.
        /// </summary>
        public bool TryTransitionToAfterStart(out AfterStartEventArgs? afterStartArgs)
        {
            if (_whenStarted != null || _whenTransitionedOutUtc != null || _whenStopped != null)
            {
                if (Logging.IsDebugEnabled)
                    Logging.Logger.DebugFormat("ContentPlayerState.TryTransitionAfterStart returned false: _whenStarted={0}, _whenTransitionedOutUtc={1}, _whenStopped={2}.", _whenStarted, _whenTransitionedOutUtc, _whenStopped);
                afterStartArgs = null;
                return false;
            }

            // Uses local time, while the transition-out time uses UTC.
            _whenStarted = DateTime.Now;
            afterStartArgs = new AfterStartEventArgs(_owner, _transactionId, _transactionGuid);
            return true;
        }
        public TransitionOutEventArgs TransitionToTransitioningOut(TimeSpan outTransDuration)
        {
            if (!CanTransitionToTransitioningOut)
                throw new InvalidOperationException("ContentPlayerState: Cannot transition to transitioning out.");

            _whenTransitionedOutUtc = DateTime.UtcNow;
            return new TransitionOutEventArgs(outTransDuration, _whenTransitionedOutUtc.Value);
        }
        /// <summary>
        /// Also true before start, since it only requires no earlier transition-out or stop.
        /// </summary>
        public bool CanTransitionToTransitioningOut
        {
            get { return _whenTransitionedOutUtc == null && _whenStopped == null; }
        }

        public StopEventArgs TransitionToStopped(ContentPlayerStopReason reason)
        {
            if (!CanTransitionToStopped)
                throw new InvalidOperationException("ContentPlayerState: Cannot transition to stopped.");

            _whenStopped = DateTime.Now;
            return new StopEventArgs(_owner, _whenStopped.Value, reason, _transactionId, _transactionGuid);
        }
        public bool CanTransitionToStopped { get { return _whenStopped == null; } }
        public bool HasStopped { get { return _whenStopped != null; } }

        /// <summary>
        /// True only when a start operation exists and has reached the Expired state.
        /// </summary>
        public bool DidListenerReadyTimeout
        {
            get { return _startOperation != null && _startOperation.State == StartOperationState.Expired; }
        }
        public Guid TransactionGuid { get { return _transactionGuid; } }

        /// <summary>
        /// Clears the field before disposing, so calling this again does nothing.
        /// </summary>
        public void DisposeStartOperation()
        {
            StartOperation startOperation = _startOperation!;
            _startOperation = null;

            if (startOperation != null)
            {
                startOperation.Dispose();
            }
        }
    }
}
