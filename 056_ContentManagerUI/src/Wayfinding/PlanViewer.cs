/*
 * Serves as the base for viewers that draw inside an owner control. It maps between device and
 * actual coordinates through a CoordinateSystem that is configured from a
 * CoordinateSystemDefinition. Invalidation, Update and BeginInvoke are forwarded to the owner,
 * with local rectangles offset by Bounds. StartAnimationTimer runs a stepped animation: each tick
 * disables the timer, moves to the owner's thread and calls the overridable AnimationTimerTick.
 * CheckAnimationEnd then re-enables the timer until StepsPerZoomAnimation steps have run, and
 * after that stops it and runs the stored after-action once. Painting and mouse handling are empty
 * defaults for subclasses to override.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ZalvaTro;
using ZalvaTro.Base;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Wayfinding;
using System.Collections.Generic;

namespace ContentManager.UI.Wayfinding
{
	public delegate void MoveAnimatedDelegate(PlanViewer sender);

	public abstract class PlanViewer : ITransparentControl, IPlayerSynchronizer, IDisposable
	{
		#region Variables

		public CoordinateSystem CoordinateSystem { get; } = new CoordinateSystem();

		private MultimediaTimer _animationTimer;
		private Action _afterAnimationAction;
		private CoordinateSystemDefinition _coordinateSystemDefinition;
		private Rectangle _bounds;

        /// <summary>
        /// Number of ticks in one animation; CheckAnimationEnd compares ZoomAnimationStepCount
        /// against it.
        /// </summary>
        protected int StepsPerZoomAnimation { get; set; } = 10;

		#endregion

		/// <param name="owner">
		/// 	Control to use for invalidation. Can be a Form or a Control.
		/// </param>
		public PlanViewer(Control owner)
		{
			// The owner is required because every invalidation, update and invoke goes through it.
			if (owner == null)
				throw new ArgumentNullException("owner");

			Owner = owner;
			// Assigning through the property also configures CoordinateSystem immediately.
			CoordinateSystemDefinition = new CoordinateSystemDefinition();
		}

		#region Public Properties

		public Control Owner { get; }

		protected int ZoomAnimationStepCount { get; set; }

		protected int IncrementZoomAnimationStepCount()
		{
			return ++ZoomAnimationStepCount;
		}

		public CoordinateSystemDefinition CoordinateSystemDefinition 
		{ 
			get { return _coordinateSystemDefinition; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				_coordinateSystemDefinition = value;
				// The coordinate system is reconfigured on every assignment, so it always matches
				// the current definition.
				CoordinateSystem.Configure(_coordinateSystemDefinition);
			}
		}

		protected RectangleI WindowBounds
		{
			get { return CoordinateSystem.WindowBounds; }
			set { CoordinateSystem.WindowBounds = value; }
		}

		protected RectangleI ViewportBounds
		{
			get { return CoordinateSystem.ViewportBounds; }
			set { CoordinateSystem.ViewportBounds = value; }
		}

		#endregion

		#region Public Methods

		public PointD DeviceToActual(PointI deviceP)
		{
			return CoordinateSystem.DeviceToActual(deviceP);
		}

		public PointI ActualToDevice(PointD actualP)
		{
			return CoordinateSystem.ActualToDevice(actualP);
		}

		/// <summary>
		/// Converts a length by mapping the vector (d, 0) and the origin, then taking the distance
		/// between the two results. For example, if one actual unit maps to 2 pixels, 5 gives (10,
		/// 0) minus (0, 0), which is 10. The result reflects the integer rounding of PointI.
		/// </summary>
		public double ActualToDevice(double actualDistance)
		{
			PointI v1 = ActualToDevice(new PointD(actualDistance, 0));
			PointI v0 = ActualToDevice(new PointD(0.0, 0.0));
			PointI v = new PointI(v1.X - v0.X, v1.Y - v0.Y);
			return Math.Sqrt(v.X * v.X + v.Y * v.Y);
		}

		public bool IsAnimating
		{
			get
			{
				// The viewer counts as animating exactly while a timer exists; StopAnimation
				// clears it.
				return _animationTimer != null;
			}
		}

		#endregion

		#region Protected Methods

		protected void StartAnimationTimer(Action afterAnimationAction)
		{
			// No timer is created after disposal.
			if (IsDisposed)
				return;

			// Starting again replaces a running timer, and the earlier after-action is overwritten
			// without running.
			if (_animationTimer != null)
				_animationTimer.Dispose();
			_animationTimer = new MultimediaTimer() { Interval = 40 };

			ZoomAnimationStepCount = 0;
			_animationTimer.Tick += AnimationTimer_Tick;
			_animationTimer.Start();
			_afterAnimationAction = afterAnimationAction;
		}

		private void AnimationTimer_Tick(object sender, EventArgs e)
		{
			// The timer is disabled before the step is dispatched so that ticks do not pile up
			// while a step runs; CheckAnimationEnd turns it back on.
			_animationTimer.Enabled = false;
			// When the tick arrives off the owner's thread, the step is queued onto that thread
			// with BeginInvoke.
			if (InvokeRequired)
			{
				BeginInvoke(new Action(AnimationTimerTick));
			}
			else
			{
				AnimationTimerTick();
			}
		}

		public virtual Point ActualToDevice(MapLocation location)
		{
			PointI point = CoordinateSystem.ActualToDevice(location.Position);
			return new Point(point.X, point.Y);
		}

		public void InvalidateEx()
		{
			InvalidateEx(ClientRectangle);
		}

		public void InvalidateEx(Rectangle rc)
		{
			// Bounds are in owner coordinates, so a local rectangle is shifted first. For example,
			// with Bounds at (100, 50), the local rectangle (0, 0, 10, 10) invalidates (100, 50,
			// 10, 10) on the owner.
			rc.Offset(Bounds.Location);
			Owner.Invalidate(rc);
		}

		public void InvalidateEx(Region rgn)
		{
			// Translate changes the caller's region in place.
			rgn.Translate(Bounds.Location.X, Bounds.Location.Y);
			Owner.Invalidate(rgn);
		}

        protected void Invalidate()
        {
            Owner.Invalidate();
        }

		protected Rectangle ClientRectangle
		{
			get { return new Rectangle(Point.Empty, Bounds.Size); }
		}

		protected virtual void AnimationTimerTick()
		{
		}

		protected void CheckAnimationEnd()
		{
			// For example, with 10 steps the timer keeps running until the tenth step has been
			// counted.
			if (ZoomAnimationStepCount < StepsPerZoomAnimation)
			{
				_animationTimer.Enabled = true;
			}
			else
			{
				// Update forces any pending paint of the final frame before the animation ends.
				Owner.Update();
				StopAnimation();
				if (_afterAnimationAction != null)
				{
					// Cleared before running so the action fires only once.
					Action afterAnimationAction = _afterAnimationAction;
					_afterAnimationAction = null;
					afterAnimationAction();
				}
			}
		}

		public Rectangle Bounds
		{
			get
			{
				return _bounds;
			}
			set
			{
				_bounds = value;
				// Every assignment triggers OnResize, even when the value is unchanged.
				OnResize();
			}
		}

		protected virtual void OnResize()
		{
			// Empty bounds skip invalidation.
			if (Bounds.IsEmpty == false)
				InvalidateEx();
		}

		protected void StopAnimation()
		{
			if (_animationTimer != null)
			{
				_animationTimer.Stop();
				_animationTimer.Dispose();
				_animationTimer = null;
			}
		}

		public virtual void DoPaint(PaintEventArgs e)
		{
		}

        public virtual void DrawRoute(System.Drawing.Graphics g, IEnumerable<RouteLegAnimator> animators)
        {
        }

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PlanViewer()
		{
			Dispose(false);
		}

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Only an explicit Dispose stops the timer; the finalizer path just marks the object as
		/// disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				StopAnimation();
			}

			IsDisposed = true;
		}

		#endregion

		public virtual void HandleMouseDown(MouseEventArgs e, out bool handled)
		{
			handled = false;
		}

		public virtual void HandleMouseUp(MouseEventArgs e, out bool handled)
		{
			handled = false;
		}

		public virtual void HandleMouseMove(MouseEventArgs e, out bool handled)
		{
			handled = false;
		}

		public bool InvokeRequired
		{
			get { return Owner.InvokeRequired; }
		}

		public bool CanInvoke
		{
			// True only while the owner is alive and has a window handle, which BeginInvoke needs.
			get { return (Owner.Disposing == false && Owner.IsDisposed == false && Owner.IsHandleCreated); }
		}

        public void BeginInvoke(Delegate method)
        {
            Owner.BeginInvoke(method);
        }

        public void BeginInvoke(Delegate method, params object[] args)
        {
            Owner.BeginInvoke(method, args);
        }

        public void UpdateEx()
        {
            Owner.Update();
        }
		#endregion
	}
}
