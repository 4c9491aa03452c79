using System;
using System.Collections.Generic;
using System.Linq;

using ZalvaTro.Contracts.PlayerViews;

using static Logging;

namespace Signage.Contents
{
	/// <summary>
	/// Context information that is given to <see cref="ContentPlayer.Start(StartOperation)">ContentPlayer.Start(StartOperation)</see>.
	/// </summary>
	public class StartOperation : IDisposable
	{
		#region Properties & Fields
		/// <summary>
		/// Waiters created by WaitForListener; null until the first one is requested, and set back
		/// to null by DisposeWaiters so a canceled or expired operation holds no live timers.
		/// </summary>
		private List<StartWaiter> _waiters;
		/// <summary>
		/// Invoked at most once per Begin call: InvokeCompleteCallback clears it before calling, so
		/// a later state change cannot call the same callback twice.
		/// </summary>
		private Action<StartOperation> _completeCallback;

		/// <summary>
		/// Gets the <see cref="ContentPlayer"/> that is starting.
		/// </summary>
		public ContentPlayer Player
		{
			get;
		}

		/// <summary>
		/// Gets the current mode of operation for this <see cref="StartOperation"/>.
		/// </summary>
		public StartOperationState State
		{
			get;
			private set;
		}
		#endregion

		#region Constructor & Deferred Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="StartOperation"/> class.
		/// </summary>
		/// <param name="player">
		/// The <see cref="ContentPlayer"/> that is starting.
		/// </param>
		public StartOperation(ContentPlayer player)
		{
			Player = player;
			State = StartOperationState.Collecting;
		}
		#endregion

		#region State-Checking
		/// <summary>
		/// Returns null when the state matches, otherwise a message naming the method, so callers
		/// can choose whether to throw.
		/// </summary>
		private string CheckState(StartOperationState expectedState, string methodName)
		{
			if (this.State != expectedState)
			{
				return $"ContentPlayerStartOperation.{methodName}: Expected state to be {expectedState} but it was {this.State}.";
			}
			return null;
		}

		private void CheckStateAndThrow(StartOperationState expectedState, string methodName)
		{
			string message = CheckState(expectedState, methodName);
			if (!string.IsNullOrEmpty(message))
			{
				throw new InvalidOperationException(message);
			}
		}
		#endregion

		#region Cancelation
		/// <summary>
		/// Cancels the <see cref="StartOperation">start operation</see> in process and changes <see cref="State"/> to
		/// <see cref="StartOperationState.Canceled"/>.
		/// </summary>
		/// <param name="message">
		/// A message about the reason for cancelation or <see langword="null"/> or <b>empty</b> if no such information
		/// is available.
		/// </param>
		public void Cancel(string message)
		{
			Cancel(message, null);
		}

		/// <summary>
		/// Cancels the <see cref="StartOperation">start operation</see> in process and changes <see cref="State"/> to
		/// <see cref="StartOperationState.Canceled"/>.
		/// </summary>
		/// <param name="ex">
		/// The exception that caused the cancelation of this <see cref="StartOperation">start operation</see> or
		/// <see langword="null"/> if no such information is available.
		/// </param>
		public void Cancel(Exception ex)
		{
			Cancel(null, ex);
		}

		/// <summary>
		/// Cancels the <see cref="StartOperation">start operation</see> in process and changes <see cref="State"/> to
		/// <see cref="StartOperationState.Canceled"/>.
		/// </summary>
		/// <param name="message">
		/// A message about the reason for cancelation or <see langword="null"/> or <b>empty</b> if no such information
		/// is available.
		/// </param>
		/// <param name="exception">
		/// The exception that caused the cancelation of this <see cref="StartOperation">start operation</see> or
		/// <see langword="null"/> if no such information is available.
		/// </param>
		public void Cancel(string message, Exception exception)
		{
			// Waiters are disposed before the state changes so no timer can raise Expired after
			// cancelation has already completed.
			DisposeWaiters();
			CancelMessage = message;
			CancelException = exception;
			State = StartOperationState.Canceled;
			// Cancel is allowed from any state; if a Begin call is pending its callback sees State
			// Canceled.
			InvokeCompleteCallback();
		}

		/// <summary>
		/// Gets the reason why this start operation was canceled.
		/// </summary>
		public string CancelMessage
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the exception that caused the cancelation of this <see cref="StartOperation"/>.
		/// </summary>
		public Exception CancelException
		{
			get;
			private set;
		}
		#endregion

		#region Synchronization

		// The flag is set via SyncRequired() and is unset via SyncReceived().
		public bool WantWaitForSync
		{
			get;
			private set;
		}

		/// <summary>
		/// <b>For use by inheritors of <see cref="ContentPlayer"/>:</b><br />
		/// Sets an internal flag that signifies current playback cannot yet be considered completed until
		/// <see cref="SyncReceived()"/> is called.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// This method was called outside of the collecting state of a start operation.
		/// </exception>
		public void SyncRequired()
		{
			CheckStateAndThrow(StartOperationState.Collecting, nameof(SyncRequired));

			WantWaitForSync = true;
		}

		/// <summary>
		/// <b>For use by inheritors of ContentPlayer:</b><br />
		/// Clears a flag set by <see cref="SyncRequired()"/>.
		/// </summary>
		public void SyncReceived()
		{
			// The flag is cleared even when not yet waiting, so a sync that arrives before
			// BeginWaitingForSync makes that call complete immediately.
			WantWaitForSync = false;
			if (State == StartOperationState.WaitingForSync)
			{
				TransitionToCollectingAfterSync();
			}
		}

		private void TransitionToCollectingAfterSync()
		{
			State = StartOperationState.Collecting;
			InvokeCompleteCallback();
		}
		#endregion

		#region Synchronous Listener Handling
		/// <summary>
		/// <b>For use by inheritors of ContentPlayer:</b><br />
		/// Creates an <see cref="StartWaiter"/> that <see cref="ContentPlayer"/> inheritors can use to wait for a
		/// "listener" of its content to be prepared (downloading media, window generation, etc.) so that it can be
		/// started at approximately the same time as other ContentPlayers.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method creates an <see cref="StartWaiter"/> instance that should be used as an argument to
		/// <see cref="ListenerReady(object)">ListenerReady(Object)</see> once the listener is no longer required by the
		/// <see cref="ContentPlayer"/> inheritor that is being started.
		/// </para>
		/// <para>
		/// If <see cref="ListenerReady(object)">ListenerReady(Object)</see> is not called within the specified
		/// <paramref name="timeout"/> period then the <see cref="State"/> will change to
		/// <see cref="StartOperationState.Expired"/>.
		/// </para>
		/// </remarks>
		/// <param name="timeout">
		/// The maximum amount of time to wait before assuming the listener is ready or because something is
		/// misconfigured in a way that prevents it from signaling that it is ready.
		/// </param>
		/// <returns>
		/// An arbitrary object that is required by <see cref="ListenerReady(object)">ListenerReady(Object)</see>.
		/// </returns>
		public ZalvaTro.Base.Operation.Timing.OperationToken WaitForListener(TimeSpan timeout)
		{
			// The list is created lazily, so HasWaiters must treat a null list as having no
			// waiters.
			if (_waiters == null)
			{
				_waiters = new List<StartWaiter>();
			}

			// Player is passed as the synchronizer, so Expired is marshaled onto the player's
			// thread before it reaches Waiter_Expired.
			StartWaiter waiter = new StartWaiter(timeout, Player);
			waiter.Expired += Waiter_Expired;
			_waiters.Add(waiter);
			return waiter;
		}

		/// <summary>
		/// <b>For use by inheritors of <see cref="ContentPlayer"/>:</b><br />
		/// Signals that a listener is ready and the <see cref="ContentPlayer"/> that is starting can continue (see
		/// <see cref="WaitForListener(TimeSpan)">WaitForListener(TimeSpan)</see>).
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is intended for use by inheritors of <see cref="ContentPlayer"/> that need to wait for a
		/// "listener" of their content to be prepared (downloading media, window generation, etc.) so that they can
		/// be started at approximately the same time as other ContentPlayers.
		/// </para>
		/// </remarks>
		/// <param name="token">
		/// The value returned by the <see cref="WaitForListener(TimeSpan)">WaitForListener(TimeSpan)</see> method.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="token"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="token"/> is not the value of the same name that was returned by the
		/// <see cref="WaitForListener(TimeSpan)">WaitForListener(TimeSpan)</see> method.
		/// </exception>
		public void ListenerReady(object token)
		{
			if (token == null)
			{
				throw new ArgumentNullException(nameof(token));
			}

			if (token is not StartWaiter waiter)
			{
				throw new ArgumentException(
					$"{nameof(ListenerReady)}: invalid token type \"" + token.GetType() + "\" used.",
					nameof(token));
			}

			// A token from an already canceled or expired operation is not found because
			// DisposeWaiters set the list to null; it is still disposed and only a warning is
			// logged.
			bool didRemoveWaiter = _waiters != null && _waiters.Remove(waiter);
			waiter.Dispose();

			if (didRemoveWaiter)
			{
				// Readiness is only signaled after BeginWaitingForListeners has run; tokens
				// released earlier just shrink the list so that call can complete at once.
				if (State == StartOperationState.WaitingForListeners && !HasWaiters)
				{
					// We are waiting for listeners to be ready and there are no ~more~ waiting for listeners so we will
					// transition the state to Ready and have the ContentPlayer actually start playback.
					TransitionToReady();
				}
			}
			else
			{
				Logger.Warn($"{nameof(StartOperation)}.{nameof(ListenerReady)} called" +
				            $" with token \"{waiter}\" but no matching waiter was found.");
			}
		}

		private bool HasWaiters => _waiters != null && _waiters.Any();

		private void TransitionToReady()
		{
			State = StartOperationState.Ready;
			InvokeCompleteCallback();
		}

		private void InvokeCompleteCallback()
		{
			if (_completeCallback != null)
			{
				// The field is cleared before the call so a callback that starts another Begin
				// step can install its own callback without it being overwritten.
				Action<StartOperation> callback = _completeCallback;
				_completeCallback = null;
				callback(this);
			}
		}

		private void Waiter_Expired(object sender, EventArgs e)
		{
			StartWaiter waiter = (StartWaiter) sender;
			// An expiry from a waiter that was already released or disposed, or one arriving after
			// the state has moved on, is ignored; one expired waiter expires the whole operation.
			if (_waiters != null && _waiters.Contains(waiter) && State == StartOperationState.WaitingForListeners)
			{
				DisposeWaiters();
				State = StartOperationState.Expired;
				InvokeCompleteCallback();
			}
		}
		#endregion

		#region Complete Callback
		/// <summary>
		/// Waits until any requested sync has been received so the <see cref="ContentPlayer"/> that is starting can
		/// continue.
		/// </summary>
		/// <remarks>
		/// If no sync was requested via <see cref="SyncRequired()"/>, then the <paramref name="callback"/> is invoked
		/// immediately because an <i>asynchronous operation</i> is not necessary.
		/// </remarks>
		/// <param name="callback">
		/// A method to invoke when the <see cref="State"/> of this <see cref="StartOperation"/> returns to
		/// <see cref="StartOperationState.Collecting"/> or becomes <see cref="StartOperationState.Canceled"/>.
		/// </param>
		public void BeginWaitingForSync(Action<StartOperation> callback)
		{
			CheckStateAndThrow(StartOperationState.Collecting, nameof(BeginWaitingForSync));

			// The callback is stored before the state change because
			// TransitionToCollectingAfterSync may invoke it synchronously.
			_completeCallback = callback;
			if (WantWaitForSync)
			{
				// We are waiting for a sync packet. State will change back to Collecting when SyncReceived() is called.
				State = StartOperationState.WaitingForSync;
			}
			else
			{
				// No sync was requested so State changes back to Collecting immediately.
				TransitionToCollectingAfterSync();
			}
		}

		/// <summary>
		/// Signals that everything is ready to be started so <see cref="ContentPlayer"/> that is starting can continue.
		/// </summary>
		/// <remarks>
		/// If <see cref="State"/> is currently set to <see cref="StartOperationState.Collecting"/> and there are are no
		/// <see cref="StartWaiter">waiters</see> then the <paramref name="callback"/> is invoked immediately because an
		/// <i>asynchronous operation</i> is not necessary.
		/// </remarks>
		/// <param name="callback">
		/// A method to invoke when the <see cref="State"/> of this <see cref="StartOperation"/> is
		/// <see cref="StartOperationState.Ready"/> or <see cref="StartOperationState.Canceled"/>.
		/// </param>
		public void BeginWaitingForListeners(Action<StartOperation> callback)
		{
			CheckStateAndThrow(StartOperationState.Collecting, nameof(BeginWaitingForListeners));

			_completeCallback = callback;
			if (HasWaiters)
			{
				// We are waiting for things to be ready--changes State to WaitingForListeners. State will change to
				// Ready when all waiters have become ready.
				State = StartOperationState.WaitingForListeners;
				// Timers start only here, so the timeout counts from the moment waiting begins,
				// not from when each waiter was created.
				foreach (StartWaiter waiter in _waiters)
				{
					waiter.Start();
				}
			}
			else
			{
				// We have not requested waiters, State will Ready immediately.
				TransitionToReady();
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// <em>Finalizer</em>.
		/// </summary>
		~StartOperation()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources used by this instance.
		/// </summary>
		/// <param name="disposing">
		/// <para>
		/// true to release both managed and unmanaged resources; false to release only unmanaged resources.
		/// </para>
		/// </param>
		/// <remarks>
		/// If a derived classes overrides this method it must call the base
		/// class's method from within the new <c>Dispose(bool)</c> method.
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
			// Only managed waiters are released; the finalizer path does nothing because the
			// waiters have their own finalizers.
			if (disposing)
			{
				DisposeWaiters();
			}
		}
		#endregion

		#region Non-Public Methods
		private void DisposeWaiters()
		{
			// The field is detached first so an expiry handler running during disposal sees no
			// waiters.
			List<StartWaiter> waiters = _waiters;
			_waiters = null;

			if (waiters != null)
			{
				foreach (StartWaiter waiter in waiters)
				{
					waiter.Dispose();
				}

				waiters.Clear();
			}
		}
		#endregion
	}
}
