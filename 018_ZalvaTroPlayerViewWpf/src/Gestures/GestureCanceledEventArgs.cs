using System.Windows;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Provides information about a user interface gesture that was canceled.
    /// </summary>
    public class GestureCanceledEventArgs : GestureEventArgs
    {
        /// <summary>
        /// Constructs an instance using the specified values.
        /// </summary>
        /// <param name="startPosition">Initial position of the gesture.</param>
        public GestureCanceledEventArgs(Point startPosition)
           : base(startPosition)
        {
        }
    }
}
