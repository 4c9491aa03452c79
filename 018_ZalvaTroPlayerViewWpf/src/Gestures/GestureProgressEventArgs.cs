using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ContentManager.DataModel;
using ZalvaTro.Contracts.Gestures;

// ReSharper disable once CheckNamespace
namespace ZalvaTro.PlayerViewWpf.Gestures
{
    /// <summary>
    /// Provides information about a user interface gesture in progress.
    /// </summary>
    public class GestureProgressEventArgs : GestureEventArgs
    {
        #region Properties
        /// <summary>
        /// Specifies if the gesture was performed using multiple mouse points.
        /// </summary>
        public readonly bool IsMultiInput;

        /// <summary>
        /// The event arguments associated with the original mouse event.
        /// </summary>
        public readonly InputDragEventArgs SourceArgs;
        #endregion

        /// <summary>
        /// Constructs an instance using the specified values.
        /// </summary>
        /// <param name="startPosition">Initial position of the gesture.</param>
        /// <param name="isMultiInput">Specifies if the gesture was performed using multiple mouse points.</param>
        /// <param name="sourceArgs">The event arguments associated with the original mouse event.</param>
        /// <exception cref="System.ArgumentNullException">
        /// The 'sourceArgs' parameter is null (Nothing in Visual Basic).
        /// </exception>
        public GestureProgressEventArgs(Point startPosition, bool isMultiInput, InputDragEventArgs sourceArgs)
            : base(startPosition)
        {
            // SourceArgs is never null after construction, so handlers can read drag data without
            // checking.
            if (sourceArgs == null)
                throw new ArgumentNullException("sourceArgs");

            IsMultiInput = isMultiInput;
            SourceArgs = sourceArgs;
        }

        public IEnumerable<InteractiveClickBehavior> FindMatchingBehaviors(IEnumerable<InteractiveClickBehavior> behaviors)
        {
            if (behaviors == null)
                return Enumerable.Empty<InteractiveClickBehavior>();

            // Multi-input progress matches only MultiTouch behaviours. Single input matches Swipe
            // and Pan, whatever their direction.
            return IsMultiInput ?
                behaviors.Where(b => b.Gesture == GestureType.TwoTouch) :
                behaviors.Where(b => b.Gesture == GestureType.Swipe || b.Gesture == GestureType.Pan);
        }
    }
}
