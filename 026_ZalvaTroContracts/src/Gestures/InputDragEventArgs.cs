/*
 * Immutable description of one drag step: position, timestamp, input count, origin, and optional
 * current and cumulative deltas.
 */
using System;

namespace ZalvaTro.Contracts.Gestures
{
    public class InputDragEventArgs : EventArgs
    {
        public readonly double X;
        public readonly double Y;
        public readonly long Timestamp;
        public readonly int InputCount;
        public readonly double OriginX;
        public readonly double OriginY;
        /// <summary>
        /// Either delta may be null; the short constructor passes null for both.
        /// </summary>
        public readonly IInputDelta CurrentDelta;
        public readonly IInputDelta CumulativeDelta;

        /// <summary>
        /// Single-input form: the count is 1, the origin equals the position, and both deltas are
        /// null. For example, (10, 20, t) gives origin (10, 20).
        /// </summary>
        public InputDragEventArgs(double x, double y, long timestamp)
            : this(x, y, timestamp, 1, x, y, null, null)
        { }

        public InputDragEventArgs(double x, double y, long timestamp, int inputCount, double originX, double originY, IInputDelta currentDelta, IInputDelta cumulativeDelta)
        {
            X = x;
            Y = y;
            Timestamp = timestamp;
            InputCount = inputCount;
            OriginX = originX;
            OriginY = originY;
            CurrentDelta = currentDelta;
            CumulativeDelta = cumulativeDelta;
        }
    }
}
