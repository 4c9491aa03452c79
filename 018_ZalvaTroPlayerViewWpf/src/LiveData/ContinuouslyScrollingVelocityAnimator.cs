/*
 * Drives a decaying scroll velocity from the WPF render loop. Start clamps the velocity to ±1400
 * and subscribes to CompositionTarget.Rendering. Each frame reports the distance moved since the
 * last frame through Progress, then reduces the speed by friction times the elapsed seconds. When
 * the speed falls below 10 it unsubscribes and raises Stopped with true; an external Stop raises
 * it with false. IsSlowEnoughToSelect tracks a speed of 10 or less and raises its change event
 * only when the value flips.
 */
using ContentManager.Util;
using ZalvaTro.Base;

using System;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class ContinuouslyScrollingVelocityAnimator
	{
		public bool IsSlowEnoughToSelect
		{
			get => _isSlowEnoughToSelect;
			private set
			{
				if(_isSlowEnoughToSelect != value)
				{
					_isSlowEnoughToSelect = value;

					OnSlowEnoughToSelectChanged(EventArgs.Empty);
				}
			}
		}

		private readonly Object _lock = new();
		private DateTime _lastTickTime;
		private double _velocity;
		private double _friction = 624;
		private Boolean _isRenderLoopHooked;
		private Boolean _isSlowEnoughToSelect = true;

		public event EventHandler? SlowEnoughToSelectChanged;
		protected virtual void OnSlowEnoughToSelectChanged(EventArgs e) =>
			SlowEnoughToSelectChanged?.Invoke(this, e);

		public void Start(double initialVelocity)
		{
			// For example, Start(2000) runs at 1400 and Start(-3000) at -1400.
			_velocity = initialVelocity.Clamp(-1400, 1400);
			_lastTickTime = DateTime.UtcNow;

			HookRenderLoop();
		}

		private void HookRenderLoop()
		{
			lock(_lock)
			{
				// The flag prevents a second subscription, so calling Start while already running
				// only resets the velocity and the tick time.
				if(!_isRenderLoopHooked)
				{
					_isRenderLoopHooked = true;

					CompositionTarget.Rendering += CompositionTarget_Rendering;
				}
			}
		}

		private void UnhookRenderLoop()
		{
			lock(_lock)
			{
				_isRenderLoopHooked = false;

				CompositionTarget.Rendering -= CompositionTarget_Rendering;
			}
		}

		private void CompositionTarget_Rendering(Object sender, EventArgs timerArgs)
		{
			// This uses the speed from before this frame's friction step, so it lags the velocity
			// update by one frame.
			IsSlowEnoughToSelect = Math.Abs(_velocity) <= 10;

			var tickTime = DateTime.UtcNow;
			// On the first frame after Start, the elapsed time is measured from the moment Start
			// was called.
			var secondsElapsed = (tickTime - _lastTickTime).TotalSeconds;

			_lastTickTime = tickTime;

			var tickDelta = _velocity * secondsElapsed;

			OnProgress(FieldEventArgs.Create(tickDelta));

			// Friction acts against the sign of the velocity. For example, at 1400 with a 0.016 s
			// frame, the speed drops by 624 × 0.016 ≈ 9.98, to about 1390.
			_velocity -= (Math.Sign(_velocity) * _friction * secondsElapsed);

			if(Math.Abs(_velocity) < 10)
				Complete();
		}

		public void Stop() =>
			Stop(false);

		private void Complete() =>
			Stop(true);

		private void Stop(Boolean didComplete)
		{
			UnhookRenderLoop();

			var completeArgs = FieldEventArgs.Create(didComplete);

			OnStopped(completeArgs);
		}

		public event EventHandler<FieldEventArgs<double>>? Progress;
		protected virtual void OnProgress(FieldEventArgs<double> e) =>
			Progress?.Invoke(this, e);

		public event EventHandler<FieldEventArgs<Boolean>>? Stopped;
		protected virtual void OnStopped(FieldEventArgs<Boolean> e) =>
			Stopped?.Invoke(this, e);
	}
}
