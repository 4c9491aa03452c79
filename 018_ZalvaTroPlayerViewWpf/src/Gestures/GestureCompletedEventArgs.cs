using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Gestures;
using ZalvaTro.Download;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Provides information about a user interface gesture that completed.
    /// </summary>
    public class GestureCompletedEventArgs : GestureEventArgs
    {
        /// <summary>
        /// Specifies the gesture type.
        /// </summary>
        public readonly GestureType GestureType;
        /// <summary>
        /// Specifies the direction of the gesture.
        /// </summary>
        public readonly GestureDirection Direction;

        // Velocity
        /// <summary>
        /// Specifies if the linear veolocity of the gesture is known.
        /// </summary>
        public bool HasLinearVelocity { get; private set; }
        /// <summary>
        /// Specifies the horizontal linear velocity of the gesture.
        /// </summary>
        public double LinearVelocityX { get; private set; }
        /// <summary>
        /// Specifies the vertical linear velocity of the gesture.
        /// </summary>
        public double LinearVelocityY { get; private set; }

        /// <summary>
        /// Specifies if the angular velocity of the gesture is known.
        /// </summary>
        public bool HasAngularVelocity { get; private set; }
        /// <summary>
        /// Specifies the angular velocity of the gesture.
        /// </summary>
        public double AngularVelocity { get; private set; }

        /// <summary>
        /// Logged interaction with a gesture type, direction, and position.
        /// </summary>
        public LoggedInteraction Interaction { get; private set; }

        /// <summary>
        /// Enables or disables further processing to indicate the event has been completely or partially handled.
        /// </summary>
        public bool Handled { get; set; }

        #region Constructor(s)
        /// <summary>
        /// Constructs an instance using the specified values.
        /// </summary>
        /// <param name="startPosition">Initial position of the gesture.</param>
        /// <param name="gestureType">Specifies the gesture type.</param>
        /// <param name="direction">Specifies the direction of the gesture.</param>
        private GestureCompletedEventArgs(Point startPosition, GestureType gestureType, GestureDirection direction, InputCompleteEventArgs sourceArgs)
            : base(startPosition)
        {
            GestureType = gestureType;
            Direction = direction;

            // Touch gestures pass null and always report zero velocities, with the Has flags
            // false.
            if (sourceArgs == null)
            {
                HasLinearVelocity = false;
                LinearVelocityX = LinearVelocityY = 0;
                HasAngularVelocity = false;
                AngularVelocity = 0;
            }
            else
            {
                HasLinearVelocity = sourceArgs.HasLinearVelocity;
                LinearVelocityX = sourceArgs.LinearVelocityX;
                LinearVelocityY = sourceArgs.LinearVelocityY;
                HasAngularVelocity = sourceArgs.HasAngularVelocity;
                AngularVelocity = sourceArgs.AngularVelocity;
            }

            // Interaction is built after the velocity fields are set, because DirectionalSpeed
            // reads them.
            Interaction = new LoggedInteraction
            {
                GestureDirection = direction,
                GesturePositionX = StartPosition.X,
                GesturePositionY = StartPosition.Y,
                GestureSpeed = DirectionalSpeed,
                GestureType = gestureType
            };
        }

        /// <summary>
        /// Linear velocity in the direction of the gesture.
        /// </summary>
        private double DirectionalSpeed
        {
            get
            {
                // Only the velocity component along the gesture direction counts, as a magnitude.
                // For example, a Left swipe with X=-800 and Y=50 gives 800. An unspecified
                // direction gives 0.
                switch (Direction)
                {
                    case GestureDirection.Left:
                    case GestureDirection.Right:
                        return System.Math.Abs(LinearVelocityX);
                    case GestureDirection.Up:
                    case GestureDirection.Down:
                        return System.Math.Abs(LinearVelocityY);
                    default:
                        return 0;
                }
            }
        }
        #endregion

        public IEnumerable<InteractiveClickBehavior> FindMatchingBehaviors(IEnumerable<InteractiveClickBehavior> behaviors)
        {
            // A null collection yields an empty sequence rather than throwing.
            return behaviors?.Where(b => IsMatch(b.Gesture, b.GestureDirection)) ?? Enumerable.Empty<InteractiveClickBehavior>();
        }

        public IEnumerable<TriggeredBehavior> FindMatchingTriggers(IEnumerable<TriggeredBehavior> triggers)
        {
            return triggers?.Where(trigger => IsMatch(trigger.Event)) ?? Enumerable.Empty<TriggeredBehavior>();
        }

        private bool IsMatch(TriggerEvent triggerEvent)
        {
            // Trigger events that are not interactive never match.
            return triggerEvent is InteractiveTriggerEvent interactive &&
                   IsMatch(interactive.Gesture, interactive.GestureDirection);
        }

        /// <summary>
        /// Determines if an InteractiveTriggerEvent or InteractiveClickBehavior matches a gesture completed event.
        /// </summary>
        /// <param name="gesture">Gesture specified in the model.</param>
        /// <param name="direction">Direction specified in the model.</param>
        /// <returns>True if this completed gesture satisfies the gesture criteria; else false.</returns>
        private bool IsMatch(GestureType gesture, GestureDirection direction)
        {
            if (gesture != GestureType)
                return false;

            // For Swipe and Pan, a behaviour with no direction matches any direction. Other
            // gesture types match on type alone.
            switch (gesture)
            {
                case GestureType.Swipe:
                case GestureType.Pan:
                    // Match event/behavior with no specified direction.
                    return direction == GestureDirection.Any || direction == Direction;
                default:
                    return true;
            }
        }

        #region Object Overrides
        /// <summary>
        /// Converts this instance into a human readable format.
        /// </summary>
        /// <returns>A human readable format.</returns>
        public override string ToString()
        {
            return string.Format("{0}: {1} @ ({2}, {3})", GestureType, Direction, LinearVelocityX, LinearVelocityY);
        }
        #endregion

        #region Static Builder Methods
        public static GestureCompletedEventArgs CreateTouch(Point startPosition)
        {
            return new GestureCompletedEventArgs(startPosition, GestureType.Touch, GestureDirection.Any, null);
        }

        public static GestureCompletedEventArgs CreatePan(Point startPosition, InputCompleteEventArgs sourceArgs)
        {
            return new GestureCompletedEventArgs(startPosition, GestureType.Pan, GestureDirection.Any, sourceArgs);
        }

        public static GestureCompletedEventArgs CreateSwipe(Point startPosition, InputCompleteEventArgs sourceArgs, GestureDirection swipeDirection)
        {
            // A completed swipe must carry a concrete direction, while pan, touch and multi-touch
            // are always Unspecified.
            if (swipeDirection == GestureDirection.Any)
                throw new System.ArgumentException("Invalid swipe direction for completed swipe gesture: " + swipeDirection, "swipeDirection");

            return new GestureCompletedEventArgs(startPosition, GestureType.Swipe, swipeDirection, sourceArgs);
        }

        public static GestureCompletedEventArgs CreateMultiTouch(Point startPosition, InputCompleteEventArgs sourceArgs)
        {
            return new GestureCompletedEventArgs(startPosition, GestureType.TwoTouch, GestureDirection.Any, sourceArgs);
        }
        #endregion
    }
}
