using System;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.Base;

namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Provides simulated inertial animations, such as bowl manipulation.
    /// </summary>
    internal class Manipulator
    {
        /// <summary>
        /// None means no animation. Inertial means the render loop is moving the object. Stopping
        /// means Stop was called mid-flight; the next render tick moves to None and unhooks the
        /// loop.
        /// </summary>
        enum AnimationState { None, Inertial, Stopping };


        public Manipulator()
		{
		}


        /// <summary>
        /// Called in response to the Manipulator.Move event
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnMove(ManipulatorMoveEventArgs e)
        {
            EventHandler<ManipulatorMoveEventArgs> handler = Move;

            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// A null argument keeps that component of the current velocity. Velocities are per second,
        /// since each tick multiplies them by the elapsed seconds.
        /// </summary>
        public void SetVelocities(double? linearX, double? linearY, double? angular)
        {
            // Restarts the tick clock so the first Move after this call covers only the time since
            // now, not the gap since an earlier animation ended.
            _lastTickTime = DateTime.UtcNow;

            if (linearX.HasValue)
            {
                _linearVelocity.X = linearX.Value;
            }

            if (linearY.HasValue)
            {
                _linearVelocity.Y = linearY.Value;
            }

            CheckLinearSpeed();

            if (angular.HasValue)
            {
                _angularVelocity = angular.Value;
            }

            CheckAngularSpeed();

            // While already running, new velocities may end the animation at once. From rest the
            // animation always starts, so even a slow velocity yields at least one Move.
            if (_state == AnimationState.Inertial)
            {
                StopIfSlowEnough();
            }
            else
            {
				_state = AnimationState.Inertial;

				UpdateIsSlowEnoughToSelect();
                HookRenderLoop();
            }
        }


        void HookRenderLoop()
        {
            // The flag keeps the handler attached at most once; a second subscription would run
            // two physics steps per frame.
            lock (_lock)
            {
                if (!_isRenderLoopHooked)
                {
                    _isRenderLoopHooked = true;
                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                }
            }
        }


        void UnhookRenderLoop()
        {
            lock (_lock)
            {
                _isRenderLoopHooked = false;
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
        }


		/// <summary>
        /// Stops the inertial animation, if any, of this object
        /// </summary>
        public void Stop()
        {
            // Only a running animation goes through Stopping, because only then is the render
            // handler hooked and in need of removal on its next tick. Angular velocity is left as
            // is.
            _state = _state == AnimationState.Inertial ? AnimationState.Stopping : AnimationState.None;
            _linearVelocity.X = _linearVelocity.Y = 0;
            UpdateIsSlowEnoughToSelect();
        }


        void UpdateIsSlowEnoughToSelect()
        {
            // Squared lengths avoid a square root. With the default thresholds of 0, selection is
            // allowed only when linear and angular velocity are exactly zero.
            IsSlowEnoughToSelect =
                _linearVelocity.LengthSquared <= MinLinearSpeedToSelect * MinLinearSpeedToSelect &&
                Math.Abs(_angularVelocity) <= MinAngularSpeedToSelect;
        }


        void StopIfSlowEnough()
        {
            // Example: with MinLinearSpeed 30 the test is against 900, so (18, 24), length 30,
            // stops the animation.
            if (_linearVelocity.LengthSquared <= MinLinearSpeed * MinLinearSpeed &&
                Math.Abs(_angularVelocity) <= MinAngularSpeed)
            {
                Stop();
            }
        }


        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
			DateTime now = DateTime.UtcNow;

            // Runs before the state check, so the flag also updates on the tick that follows Stop.
            UpdateIsSlowEnoughToSelect();

			// Elapsed wall time since the previous tick or SetVelocities, so distance per Move
			// does not depend on frame rate.
			double timeDelta = (now - _lastTickTime).TotalSeconds;

			_lastTickTime = now;

            switch (_state)
			{
				case AnimationState.Stopping:
					_state = AnimationState.None;

					// Stopping falls through so the loop is unhooked on the same tick.
					goto case AnimationState.None;

				case AnimationState.None:
					UnhookRenderLoop();

					return;
			}

			ManipulatorMoveEventArgs manipulatorArgs = new ManipulatorMoveEventArgs(
				_linearVelocity, _angularVelocity, timeDelta);

			OnMove(manipulatorArgs);

            // A handler that reported a bounce supplies the new velocities, which then get the
            // usual friction below.
            if (manipulatorArgs.HasCollision)
            {
                _linearVelocity = manipulatorArgs.PostCollisionLinearVelocity;
                _angularVelocity = manipulatorArgs.PostCollisionAngularVelocity;
            }
			
			// Friction applies per tick, not per second. With the default 0.95, a speed of 1000
			// becomes 50 after one tick and 2.5 after the next, which is below the default minimum
			// of 30.
			_linearVelocity *= (1 - LinearFriction);
            CheckLinearSpeed();

            _angularVelocity *= (1 - AngularFriction);
            CheckAngularSpeed();

            StopIfSlowEnough();
        }


        void CheckLinearSpeed()
        {
            // NaN or positive infinity disables the limit; positive infinity is the default.
            if (double.IsNaN(_maxLinearSpeed) || double.IsPositiveInfinity(_maxLinearSpeed))
            {
                return;
            }

            double linearSpeed = _linearVelocity.Length;

            // Scales the whole vector so direction is kept. Example: (300, 400) has length 500;
            // with a maximum of 100 it becomes (60, 80).
            if (linearSpeed > _maxLinearSpeed && !DoubleUtil.IsZero(linearSpeed))
            {
                _linearVelocity *= (_maxLinearSpeed / linearSpeed);
            }
        }


        void CheckAngularSpeed()
        {
            if (double.IsNaN(_maxAngularSpeed) || double.IsPositiveInfinity(_maxAngularSpeed))
            {
                return;
            }

            if (Math.Abs(_angularVelocity) > _maxAngularSpeed)
            {
                // Keeps the rotation direction, so -50 with a maximum of 20 becomes -20.
                _angularVelocity = Math.Sign(_angularVelocity) * _maxAngularSpeed;
            }
        }


        double _linearFriction = .95;
        double _angularFriction = .95;
        double _minLinearSpeed = 30;
        double _maxLinearSpeed = double.PositiveInfinity;
        double _minAngularSpeed = 10;
        double _maxAngularSpeed = double.PositiveInfinity;
        double _minLinearSpeedToSelect = 0;
        double _minAngularSpeedToSelect = 0;
		bool _isSlowEnoughToSelect = true;

        DateTime _lastTickTime;
        Vector _linearVelocity;
        double _angularVelocity;
        AnimationState _state;

		bool _isRenderLoopHooked = false;
        readonly object _lock = new object();


        #region Public Properties


        /// <summary>
        /// Indicates whether manipulator is actually doing inertial animation.
        /// </summary>
        public bool IsInertial { get { return _state == AnimationState.Inertial; } }


        /// <summary>
        /// Specifies the factor by which the linear movement velocity decelerates, expressed as a fraction (0 to 1).
        /// </summary>
        public double LinearFriction
        {
            get
            {
                return _linearFriction;
            }
            // Clamped to 0..1. A value of 0 means no slowdown; 1 zeroes the velocity after one
            // tick.
            set
            {
				// account for eventual malformed parameters

                _linearFriction = Math.Min(Math.Max(value, 0), 1);
            }
        }


        /// <summary>
        /// Specifies the factor by which the angular movement velocity decelerates, expressed as a fraction (0 to 1).
        /// </summary>
        public double AngularFriction
        {
            get
            {
                return _angularFriction;
            }
            set
            {
				// account for eventual malformed parameters

                _angularFriction = Math.Min(Math.Max(value, 0), 1);
            }
        }


        /// <summary>
        /// Specifies the minimum linear velocity at which a manipulatable object does not continue to move on its own.
        /// </summary>
        public double MinLinearSpeed
        {
            get
            {
                return _minLinearSpeed;
            }
            set
            {
				// account for eventual malformed parameters

                if (value < 0)
                {
                    value = 0;
                }

                _minLinearSpeed = value;
            }
        }


        /// <summary>
        /// Specifies the maximum linear velocity at which a manipulatable object can move on its own.
        /// </summary>
        public double MaxLinearSpeed
        {
            get
            {
                return _maxLinearSpeed;
            }
            set
            {
				// account for eventual malformed parameters

                if (value < 0)
                {
                    value = 0;
                }

                // A new limit clamps the current velocity at once, not only on the next tick.
                if (_maxLinearSpeed != value)
                {
                    _maxLinearSpeed = value;
                    CheckLinearSpeed();
                }
            }
        }


        /// <summary>
        /// Specifies the minimum angular velocity at which a manipulatable object does not continue to move on its own.
        /// </summary>
        public double MinAngularSpeed
        {
            get { return _minAngularSpeed; }
            set
            {
				// account for eventual malformed parameters

                if (value < 0)
                {
                    value = 0;
                }

                _minAngularSpeed = value;
            }
        }


        /// <summary>
        /// Specifies the maximum angular velocity at which a manipulatable object can move on its own.
        /// </summary>
        public double MaxAngularSpeed
        {
            get
            {
                return _maxAngularSpeed;
            }
            set
            {
				// account for eventual malformed parameters

                if (value < 0)
                {
                    value = 0;
                }

                if (_maxAngularSpeed != value)
                {
                    _maxAngularSpeed = value;
                    CheckAngularSpeed();
                }
            }
        }


		/// <summary>
        /// Specifies the maximum linear speed at which touch can report zero selection gesture.
        /// The minimum is 0.
        /// This property defaults to 0.
        /// </summary>
        public double MinLinearSpeedToSelect
        {
            get
            {
                return _minLinearSpeedToSelect;
            }
            set
            {
				// account for eventual malformed parameters

                if (value < 0)
                {
                    value = 0;
                }

                _minLinearSpeedToSelect = value;
            }
        }


		/// <summary>
        /// Specifies the maximum angular speed at which touch can report zero selection gesture.
        /// The minimum is 0.
        /// This property defaults to 0.
        /// </summary>
        public double MinAngularSpeedToSelect
        {
            get
            {
                return _minAngularSpeedToSelect;
            }
            set
            {
				// account for eventual malformed parameters

                if (value < 0)
                {
                    value = 0;
                }

                _minAngularSpeedToSelect = value;
            }
        }

		
		/// <summary>
        /// Specifies whether current speed is slow enough for touch to report a selection
        /// gesture. Defaults to true.
        /// This property is read-only.
        /// </summary>
        public bool IsSlowEnoughToSelect
        {
            get { return _isSlowEnoughToSelect; }
            private set
            {
                // The event fires only on an actual change.
                if (_isSlowEnoughToSelect != value)
                {
                    _isSlowEnoughToSelect = value;
                    OnSlowEnoughToSelectChanged(EventArgs.Empty);
                }
            }
        }


        #endregion


        /// <summary>
        /// Raised when IsSlowEnoughToSelect changes.
        /// </summary>
        public event EventHandler SlowEnoughToSelectChanged;

        /// <summary>
        /// Called in response to the SlowEnoughToSelectChanged event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected virtual void OnSlowEnoughToSelectChanged(EventArgs e)
        {
            var handler = SlowEnoughToSelectChanged;
            if (handler != null) handler(this, e);
        }


        /// <summary>
        /// Occurs on each iteration of the rendering loop while the inertial animation is running.
        /// </summary>
        public event EventHandler<ManipulatorMoveEventArgs> Move;
    }
}
