/*
 * Turns touch gestures on a region into dragging, resizing, rotating and click behaviours, and
 * keeps inertial motion going after release. A gesture flows through HandleGestureStarted, which
 * registers the gesture kinds the region accepts, then HandleGestureProgress, which starts
 * manipulation on the first allowed progress and applies deltas through the controller's clamping
 * view properties, then HandleGestureCompleted or HandleGestureCanceled. Release velocities feed a
 * lazily created Manipulator, whose Move events advance the region and bounce it off the
 * template's edges. The flags and the saved z-index carry state from one call to the next.
 */
using System;
using System.Linq;
using System.Windows;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.PlayerViewWpf.Gestures;
using Signage.Regions;

namespace ZalvaTro.PlayerViewWpf
{
    internal class RegionPlayerViewGestureHandler : IPlayerView
    {
        private RegionPlayerPropertySet RuntimeProperties
        {
            get { return _controller.RuntimeProperties; }
        }

        /// <summary>
        /// Created on the first SetVelocities call, with friction and speed limits read at that
        /// moment. Later changes to those runtime properties do not reach it until Release drops
        /// it.
        /// </summary>
        private Manipulator _manipulator;
        /// <summary>
        /// Records whether a real gesture began by interrupting inertial motion, so the tap that
        /// stops a glide does not also fire click behaviours.
        /// </summary>
        private bool _wasManipulatingWhenGestureStarted;
        private bool _isManipulating;
        /// <summary>
        /// The z-index before dragging, restored only for TopAndRestore.
        /// </summary>
        private int _preManipulationZIndex;
        /// <summary>
        /// Last point in template coordinates, used by ApplyDrag only when the gesture supplies no
        /// delta.
        /// </summary>
        private Point _lastManipulationPoint;

        private readonly RegionPlayerViewController _controller;

        public RegionPlayerViewGestureHandler(RegionPlayerViewController controller)
        {
            _controller = controller;
        }

        #region Manipulation stuff

        private void StartManipulating(Point p)
        {
            _isManipulating = true;

            // Stops any inertial motion before the finger-driven move begins.
            StopManipulator();
            _preManipulationZIndex = _controller.ViewZIndex;
            _lastManipulationPoint = p;
            switch (RuntimeProperties.DragZIndexBehavior)
            {
                case RegionManipulationZIndexBehavior.TopAndRestore:
                case RegionManipulationZIndexBehavior.TopAndStay:
                    TemplatePlayerView formatView = _controller.TemplateView;
                    if (formatView != null)
                    {
                        // Raises the region one above the highest z-index among all the template's
                        // regions, so 0, 3 and 5 give 6. With TopAndStay it stays there after
                        // release.
                        _controller.ViewZIndex = 1 + formatView.RegionControllers.Max(rc => rc.ViewZIndex);
                    }
                    break;
            }
        }

        private void StopManipulating()
        {
            if (!_isManipulating) return;
            _isManipulating = false;

            if (RuntimeProperties.DragZIndexBehavior == RegionManipulationZIndexBehavior.TopAndRestore)
            {
                _controller.ViewZIndex = _preManipulationZIndex;
            }
        }

        #endregion

        #region IPlayerView Implementation

        public GestureStartedResult HandleGestureStarted(IGestureStartInfo info)
        {
            // Returns Capture only when an inertial glide was in progress. A real gesture stops
            // the glide, while a hit test leaves it moving.
            var result = GestureStartedResult.None;
            bool wasManipulating = _manipulator != null && _manipulator.IsInertial;
            if (wasManipulating)
            {
                if (!info.IsHitTest)
                {
                    // Stop the manipulator so that we do not move
                    // while the performStop is in effect.
                    // If it's just a hit test, don't interrupt the manipulator movements.
                    _manipulator.Stop();
                }
                result = GestureStartedResult.Capture;
            }

            // Registers click-behaviour responses first, then two-touch and pan only for the touch
            // modes the region allows.
            info.RegisterResponse(this, GestureUtils.HitTestInteractiveBehaviors(_controller.Player.ScheduledRegion.ClickBehaviors));

            if (RuntimeProperties.CanManipulateWithMultiTouch)
            {
                info.RegisterResponse(this, HitTestGestureTypes.TwoTouch);
            }

            if (RuntimeProperties.CanManipulateWithSingleTouch)
            {
                info.RegisterResponse(this, HitTestGestureTypes.Pan);
            }

            // Hit tests leave the recorded flag alone, so only actual gestures decide whether
            // click behaviours run.
            if (!info.IsHitTest)
            {
                _wasManipulatingWhenGestureStarted = wasManipulating;
            }

            return result;
        }

        public GestureProgressResult HandleGestureProgress(GestureProgressEventArgs e)
        {
            // The gesture is captured when its input count matches an allowed mode; for example, a
            // one-finger move on a region that allows only multi-touch returns None.
            if ((e.IsMultiInput && RuntimeProperties.CanManipulateWithMultiTouch)
                || (!e.IsMultiInput && RuntimeProperties.CanManipulateWithSingleTouch))
            {
                if (!_isManipulating)
                {
                    StartManipulating(ManipulationPoint(e));
                }

                if (_isManipulating)
                {
                    HandleGestureProgressWhileManipulating(e);
                }

                return GestureProgressResult.Capture;
            }

            return GestureProgressResult.None;
        }

        public void HandleGestureCompleted(GestureCompletedEventArgs e)
        {
            // A manipulation in progress ends with release velocities. Otherwise click behaviours
            // run, unless the gesture began by stopping inertial motion.
            if (_isManipulating)
            {
                HandleGestureCompletedWhileManipulating(e);
            }
            else if (!_wasManipulatingWhenGestureStarted)
            {
                PerformMatchingBehaviors(e);
            }
        }

        /// <summary>
        /// Each velocity is kept only when its motion is allowed: with CanDrag false and CanRotate
        /// true, only the angular velocity goes on. When nothing qualifies, no manipulator is
        /// created or changed.
        /// </summary>
        private void HandleGestureCompletedWhileManipulating(GestureCompletedEventArgs e)
        {
            StopManipulating();

            e.Handled = true;

            double? linearX = null;
            double? linearY = null;
            double? angular = null;

            if (e.HasLinearVelocity && RuntimeProperties.CanDrag)
            {
                linearX = e.LinearVelocityX;
                linearY = e.LinearVelocityY;
            }

            if (e.HasAngularVelocity && RuntimeProperties.CanRotate)
            {
                angular = e.AngularVelocity;
            }

            if (linearX != null || linearY != null || angular != null)
            {
                SetVelocities(linearX, linearY, angular);
            }
        }

        private void PerformMatchingBehaviors(GestureCompletedEventArgs e)
        {
            var matchingBehaviors =
                e.FindMatchingBehaviors(_controller.Player.ScheduledRegion.ClickBehaviors);
            // With no matching behaviour, the event stays unhandled.
            if (!matchingBehaviors.Any()) return;
            TakeOwnershipOfInteractivityEvent(e);
            _controller.Player.PerformBehaviorsDueToInteractivity(matchingBehaviors);
        }

        private void TakeOwnershipOfInteractivityEvent(GestureCompletedEventArgs e)
        {
            // Technically this is wrong, but since we deal with templates
            // now, there really aren't any cases where another player could
            // actually handle it. The exception would be when the region
            // doesn't define any input. But I don't like the idea of the
            // background receiving events just because a user double clicked
            // an image.
            e.Handled = true;

            // Attach interaction to region. This way,
            // backwards-compatibility with template interactivity
            // will work.
            var region = _controller.Player.ScheduledRegion.Region;
            // Without a region, the event stays handled but carries no region name or id.
            if (region == null) return;
            e.Interaction.RegionName = region.Name;
            e.Interaction.Guid = region.UniqueId;
        }

        public void HandleGestureCanceled(GestureCanceledEventArgs e)
        {
            if (_isManipulating)
            {
                StopManipulating();
            }
        }

        #endregion

        /// <summary>
        /// Also called by the controller when the LinearVelocity or AngularVelocity runtime
        /// properties change.
        /// </summary>
        public void SetVelocities(double? linearX, double? linearY, double? angular)
        {
            EnsureManipulatorCreated();
            _manipulator.SetVelocities(linearX, linearY, angular);
        }

        #region Template boundaries

        /// <summary>
        /// Each step moves the region's centre by the manipulator's delta. The segment from the old
        /// centre to the new one is tested against the template edges, and the first edge hit is
        /// reported as a collision. Penetration is the fraction of the step reached before the
        /// edge, so an edge 100 px away on a 400 px step gives 0.25.
        /// </summary>
        private void Manipulator_Move(object sender, ManipulatorMoveEventArgs e)
        {
            Vector origDelta = e.InitialLinearDelta;
            var center = new Point(_controller.ViewLeft + (_controller.ActualWidth / 2), _controller.ViewTop + (_controller.ActualHeight / 2));
            Point oldPoint = center;
            Point newPoint = oldPoint + origDelta;
            double ix = 0, iy = 0, itx = 0, ity = 0;
            foreach (var b in TemplateBoundaries)
            {
                IntersectionType result = MathUtil.Intersection(b.Item1.X, b.Item1.Y, b.Item2.X, b.Item2.Y,
                    oldPoint.X, oldPoint.Y, newPoint.X, newPoint.Y, out ix, out iy, out itx, out ity);
                if (result != IntersectionType.Disjoint)
                {
                    Vector actualDelta = new Vector(ix - oldPoint.X, iy - oldPoint.Y);
                    double penetration = Math.Sqrt(actualDelta.LengthSquared / origDelta.LengthSquared);
                    var normal = new Vector(b.Item2.X - b.Item1.X, b.Item2.Y - b.Item1.Y);
                    e.ReportCollisionWithBoundary(new Vector(normal.X, normal.Y),
                        penetration, RuntimeProperties.LinearRestitution,
                        RuntimeProperties.AngularRestitution);
                    break;
                }
            }

            double deltaX, deltaY, deltaAngle;
            // After a collision, the applied motion is the part before the hit plus the rebound
            // after it; otherwise it is the full initial delta.
            if (e.HasCollision)
            {
                deltaX = e.PreCollisionLinearDelta.X + e.PostCollisionLinearDelta.X;
                deltaY = e.PreCollisionLinearDelta.Y + e.PostCollisionLinearDelta.Y;
                deltaAngle = e.PreCollisionAngularDelta + e.PostCollisionAngularDelta;
            }
            else
            {
                deltaX = origDelta.X;
                deltaY = origDelta.Y;
                deltaAngle = e.InitialAngularDelta;
            }

            // Position goes through the centre clamp, while the angle is added unclamped.
            MoveToViewLeft(_controller.ViewLeft + deltaX);
            MoveToViewTop(_controller.ViewTop + deltaY);

            _controller.ViewAngle += deltaAngle;
        }

        /// <summary>
        /// Keeps the region's centre inside the template horizontally. Left stays within [−width/2,
        /// template width − width/2], so width 200 in a 1920-wide template gives [−100, 1820].
        /// </summary>
        private void MoveToViewLeft(double value)
        {
            double actualWidthDiv2 = _controller.ActualWidth / 2;
            double minLeft = -actualWidthDiv2;
            double maxLeft = _controller.TemplateView.ActualWidth - actualWidthDiv2;

            _controller.ViewLeft = Math.Min(Math.Max(value, minLeft), maxLeft);
        }

        /// <summary>
        /// The same centre clamp as MoveToViewLeft, applied vertically with the heights.
        /// </summary>
        private void MoveToViewTop(double value)
        {
            double controllerHeightDiv2 = _controller.ActualHeight / 2;
            double minTop = -controllerHeightDiv2;
            double maxTop = _controller.TemplateView.ActualHeight - controllerHeightDiv2;

            _controller.ViewTop = Math.Min(Math.Max(value, minTop), maxTop);
        }

        /// <summary>
        /// Template edges as point pairs, in the order top, right, bottom, left. Built once from
        /// the template's size at first use and not rebuilt afterwards.
        /// </summary>
        private Tuple<Point, Point>[] _templateBoundaries;

        private Tuple<Point, Point>[] TemplateBoundaries
        {
            get
            {
                if (_templateBoundaries == null)
                {
                    var f = _controller.TemplateView;
                    double w = f.ActualWidth;
                    double h = f.ActualHeight;
                    _templateBoundaries = new[]
                    {
                        new Tuple<Point, Point>(new Point(w, 0), new Point(0, 0)),
                        new Tuple<Point, Point>(new Point(w, 0), new Point(w, h)),
                        new Tuple<Point, Point>(new Point(w, h), new Point(0, h)),
                        new Tuple<Point, Point>(new Point(0, h), new Point(0, 0))
                    };
                }
                return _templateBoundaries;
            }
        }

        #endregion

        private void HandleGestureProgressWhileManipulating(GestureProgressEventArgs e)
        {
            #region Zoom

            // Resizing and rotation apply only to multi-touch input, each only when allowed; width
            // and height go through the controller's min/max clamp.
            if (e.IsMultiInput)
            {
                if (RuntimeProperties.CanSize)
                {
                    var delta = e.SourceArgs.CurrentDelta;
                    if (delta != null)
                    {
                        _controller.ViewWidth += delta.ExpansionX;
                        _controller.ViewHeight += delta.ExpansionY;
                    }
                }

                if (RuntimeProperties.CanRotate)
                {
                    var delta = e.SourceArgs.CurrentDelta;
                    if (delta != null)
                    {
                        _controller.ViewAngle += delta.Rotation;
                    }
                }
            }

            #endregion

            #region Drag

            // Dragging applies to single-touch and multi-touch input alike.
            if (RuntimeProperties.CanDrag)
            {
                ApplyDrag(e);
            }

            #endregion
        }

        /// <summary>
        /// Converts the gesture's screen coordinates into the template view's coordinates.
        /// </summary>
        private Point ManipulationPoint(GestureProgressEventArgs e)
        {
            return _controller.TemplateView.PointFromScreen(new Point(e.SourceArgs.X, e.SourceArgs.Y));
        }

        /// <summary>
        /// Uses the gesture's own translation when present. Without it, the move is the difference
        /// from the previous point, which is then updated.
        /// </summary>
        private void ApplyDrag(GestureProgressEventArgs e)
        {
            double deltaX, deltaY;
            var delta = e.SourceArgs.CurrentDelta;
            if (delta != null)
            {
                deltaX = delta.TranslationX;
                deltaY = delta.TranslationY;
            }
            else
            {
                Point p = ManipulationPoint(e);
                Vector d = p - _lastManipulationPoint;
                deltaX = d.X;
                deltaY = d.Y;
                _lastManipulationPoint = p;
            }

            MoveToViewLeft(_controller.ViewLeft + deltaX);
            MoveToViewTop(_controller.ViewTop + deltaY);
        }

        private void EnsureManipulatorCreated()
        {
            if (_manipulator != null) return;
            _manipulator = new Manipulator
            {
                LinearFriction = RuntimeProperties.LinearFriction,
                AngularFriction = RuntimeProperties.AngularFriction,
                MaxLinearSpeed = RuntimeProperties.MaxLinearSpeed,
                MaxAngularSpeed = RuntimeProperties.MaxAngularSpeed
            };
            _manipulator.Move += Manipulator_Move;
        }

        private void StopManipulator()
        {
            if (_manipulator == null) return;
            _manipulator.Stop();
        }

        /// <summary>
        /// Clears the field before stopping, so a later SetVelocities creates a fresh manipulator
        /// with current friction and speed values. The Move handler is detached, so the old
        /// manipulator no longer moves the region.
        /// </summary>
        public void Release()
        {
            var oldManipulator = _manipulator;
            _manipulator = null;
            if (oldManipulator != null)
            {
                oldManipulator.Move -= Manipulator_Move;
                oldManipulator.Stop();
            }
        }
    }
}
