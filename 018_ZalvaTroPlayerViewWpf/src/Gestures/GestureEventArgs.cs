using System;
using System.Windows;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Provides information about a user interface gesture on the player view.
    /// </summary>
    public abstract class GestureEventArgs : EventArgs
    {
        /// <summary>
        /// Specifies the initial position of the gesture being tracked.
        /// </summary>
        public readonly Point StartPosition;

        /// <summary>
        /// Constructs an instance using the specified values.
        /// </summary>
        /// <param name="startPosition">Initial position of the gesture.</param>
        public GestureEventArgs(Point startPosition)
        {
            StartPosition = startPosition;
        }

        /// <summary>
        /// Gets the position to perform hit testing on.
        /// </summary>
        public virtual Point HitTestPosition
        {
            // The start point is used for hit testing unless a subclass overrides this.
            get { return StartPosition; }
        }
    }
}
